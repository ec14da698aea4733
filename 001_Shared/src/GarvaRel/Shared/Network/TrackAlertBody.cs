/*
 * Data object bundling a delivery event string with its task id, recipient id and RemoteLocation.
 */
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Services;

namespace GarvaRel.Shared.Network
{
    internal class TrackAlertBody
    {
        public string DeliveryEvent { get; set; }
        public string DeliveryTaskId { get; set; }
        public string RecipientId { get; set; }
        public RemoteLocation Location { get; set; }
    }
}
