/*
 * One response choice with its numeric id, its text and a call bridge number.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteResponseOption
    {
        public int OptionId { get; set; }
        public string ResponseText { get; set; }
        public string CallBridgeNumber { get; set; }
    }
}
