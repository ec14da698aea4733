/*
 * Builds the PUBLISH-SCENARIO request from an app AlertTemplate, a scenario id and optional user
 * data, response options and target devices. The constructor copies the template into a
 * RemoteAlertTemplate, wraps the id in a ScenarioSelector, and keeps only the selected devices as
 * delivery settings. The three properties are then written as scenario, alertData and userData
 * elements beneath the action attributes inherited from RequestPayload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using GarvaRel.Shared.Model.Iws;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class PublishRequestPayLoad : RequestPayload
    {
        public PublishRequestPayLoad()
        {
        }

        /// <summary>
        /// Shorthand with no user data and no devices, which sets DeliverySettings to null, and
        /// with shouldSendResponse true, so the given responses are always included.
        /// </summary>
        public PublishRequestPayLoad(string scenarioId, AlertTemplate alertTemplate, List<ResponseOption> responses)
            : this(scenarioId, alertTemplate, null, responses, true, null)
        {
        }

        public PublishRequestPayLoad(string scenarioId, AlertTemplate alertTemplate, RemoteUserData userData,
            List<ResponseOption> responses, bool shouldSendResponse, Dictionary<string, TargetDevice> devices)
            : base("PUBLISH-SCENARIO", "")
        {
            Scenario = new ScenarioSelector() { Id = scenarioId };
            UserData = userData;
            // alertTemplate must not be null because it is dereferenced here; Title becomes
            // header. When shouldSendResponse is false, response options become null. When devices
            // is null, DeliverySettings becomes null instead of the empty default from
            // RemoteAlertTemplate. Otherwise only the dictionary's selected values are used, and
            // keys are ignored. A type equal to "mass" in any letter case maps to Mass, and any
            // other type, null included, maps to Personal. Example: A selected with type "MASS"
            // and B not selected give a single RemoteDevice of type Mass.
            AlertData = new RemoteAlertTemplate()
            {
                Header = alertTemplate.Title,
                Body = alertTemplate.Body,
                Type = alertTemplate.Type,
                Severity = alertTemplate.Severity,
                Url = alertTemplate.Url,
                ResponseOptions = shouldSendResponse ? responses : null,
                DeliverySettings = devices == null ? null : new RemoteDeliverySettings()
                {
                    Device = devices.Values
                        .Where(d => d.Selected)
                        .Select(d => new RemoteDevice()
                        {
                            CommonName = d.DeviceCommonName,
                            DeliveryPriority = d.DeliveryPriority,
                            DeviceType = "mass".Equals(d.Type, System.StringComparison.OrdinalIgnoreCase) ? DeviceType.Mass : DeviceType.Personal
                        })
                        .ToList()
                }
            };
        }

        [XmlElement("scenario")]
        public ScenarioSelector Scenario { get; set; }

        [XmlElement("alertData")]
        public RemoteAlertTemplate AlertData { get; set; }

        [XmlElement("userData")]
        public RemoteUserData UserData { get; set; }
    }
}
