/*
 * Pairs a delivery task id with its TaskResult in one data object.
 */
namespace GarvaRel.Shared.Network
{
    internal class DeliveryStatusBody
    {
        public string DeliveryTaskId { get; set; }
        public TaskResult TaskResult { get; set; }        
    }
}
