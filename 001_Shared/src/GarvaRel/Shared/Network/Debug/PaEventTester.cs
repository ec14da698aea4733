using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.Network.Debug
{
    // Debug builds: logs what an incoming delivery task carries for personnel accountability before it is mapped.
    public class PaEventTester
    {
        public void ProcessAlert(RemoteTaskDeliveryInfo remoteTaskDeliveryInfo)
        {
            // Either the alert message info or its PA info can be null. Both cases return quietly
            // without logging.
            var paInfo = remoteTaskDeliveryInfo.AlertMessageInfo?.PaEventInfo;
            if (paInfo == null)
            {
                return;
            }
            Logger.Verbose($"PA event in delivery task {remoteTaskDeliveryInfo.DeliveryTaskId}: id={paInfo.Id}, target={paInfo.Target}, type={paInfo.AlertType}");
        }
    }
}
