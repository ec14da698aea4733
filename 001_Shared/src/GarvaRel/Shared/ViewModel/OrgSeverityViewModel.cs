/*
 * Maps an optional alert priority to an image resource name for its severity icon, and gives a
 * fixed icon name for user status updates.
 */
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel
{
    public class OrgSeverityViewModel
    {
        public static string OrgSeverityIconImageFileName(AlertPriority? priority)
        {
            // Returned for a null priority and for any value the switch does not list.
            string colorIconImageFileName = "ic_default_org";

            if(priority != null)
            {
                switch (priority)
                {
                    case AlertPriority.Unknown:
                        colorIconImageFileName = "ic_severity_unknown";
                        break;
                    case AlertPriority.High:
                        colorIconImageFileName = "ic_severity_high";
                        break;
                    // Severe shares the High icon.
                    case AlertPriority.Severe:
                        colorIconImageFileName = "ic_severity_high";
                        break;
                    case AlertPriority.Moderate:
                        colorIconImageFileName = "ic_severity_medium";
                        break;
                    case AlertPriority.Low:
                        colorIconImageFileName = "ic_severity_low";
                        break;
                    case AlertPriority.Informational:
                        colorIconImageFileName = "ic_severity_informational";
                        break;
                }
            }

            return colorIconImageFileName;
        }

        public static string AOIconImageFileName()
        {
            return "ic_update_user_status";
        }
    }
}
