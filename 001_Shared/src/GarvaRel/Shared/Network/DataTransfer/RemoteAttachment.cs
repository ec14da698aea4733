/*
 * Attachment reference that holds only an id and a type.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteAttachment
    {
        public string Id { get; set; }
        public string Type { get; set; }
    }
}
