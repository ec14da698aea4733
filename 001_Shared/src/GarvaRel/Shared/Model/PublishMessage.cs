/*
 * Plain data shapes for a remote delivery task. They hold whether it is full, the task and device
 * ids, the alert, and the recipient's id and display name. They also hold the status, with an
 * update stamp stored as a long and a response id.
 */
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Utils;
using Xamarin.Auth;
using GarvaRel.Shared.Model.Iws;

namespace GarvaRel.Shared.Model
{
    public class RemoteTaskDeliveryInfo
    {
        public bool IsFull { get; set; }
        public string DeliveryTaskId { get; set; }
        public string ExternalDeviceId { get; set; }
        public RemoteAlert AlertMessageInfo { get; set; }
        public RemoteRecipientInfo Recipient { get; set; }
        public string Status { get; set; }
        public long StatusUpdatedOn { get; set; }
        public int StatusResponseId { get; set; }
    }

    public class RemoteRecipientInfo
    {
        public string RecipientId { get; set; }
        public string DisplayName { get; set; }
    }
}
