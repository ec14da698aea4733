/*
 * Wraps one integer Type; DeliveryStatusBody holds an instance of it.
 */
namespace GarvaRel.Shared.Network
{
    internal class TaskResult
    {
        public int Type { get; set; }
    }
}
