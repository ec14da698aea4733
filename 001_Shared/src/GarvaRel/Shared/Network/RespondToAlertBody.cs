/*
 * Data object for answering an alert: the chosen option id, the task, alert, device and recipient
 * ids, a RemoteLocation and free text.
 */
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Services;

namespace GarvaRel.Shared.Network
{
    internal class RespondToAlertBody
    {
        public int OptionId { get; set; }
        public string DeliveryTaskId { get; set; }
        public string AlertMessageId { get; set; }
        public string ExternalDeviceId { get; set; }
        public string RecipientId { get; set; }
        public RemoteLocation Location { get; set; }
        public string Description { get; set; }
    }
}
