/*
 * Maps a RemoteScenario to a Scenario that has only an Id and an AlertTemplate, with no targeting;
 * ScenarioMapper overrides GetScenario to add targets. The Id comes from the remote summary
 * through MapScenarioSummary. The template copies the header into Title and takes TargetAllUsers
 * and TargetLocation from the user data. Devices come from TargetDevices, which must be set before
 * GetScenario or the template's Devices will be null.
 */
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using System;
using System.Collections.Generic;

namespace GarvaRel.Shared.Network.Iws
{
    public class SimpleScenarioMapper
    {
        protected readonly RemoteScenario remoteScenario;
        public SimpleScenarioMapper(RemoteScenario remoteScenario) { this.remoteScenario = remoteScenario; }

        public virtual Scenario GetScenario()
        {
            return new Scenario
            {
                Id = GetId(),
                AlertTemplate = GetAlertTemplate(),
            };
        }

        private string GetId()
        {
            return MapScenarioSummary(remoteScenario.Summary).Id;
        }

        public Dictionary<string, TargetDevice> TargetDevices { get; set; }

        private AlertTemplate GetAlertTemplate()
        {
            return new AlertTemplate
            {
                Title = remoteScenario.AlertTemplate.Header,
                Body = remoteScenario.AlertTemplate.Body,
                Type = remoteScenario.AlertTemplate.Type,
                Severity = remoteScenario.AlertTemplate.Severity,
                Url = remoteScenario.AlertTemplate.Url,
                Responses = remoteScenario.AlertTemplate.ResponseOptions,
                TargetAllUsers = remoteScenario.UserData.TargetAllUsers,
                TargetLocation = remoteScenario.UserData.TargetLocation,
                Devices = TargetDevices
            };
        }

        /// <summary>
        /// This method is static, so a remote summary can be mapped without building a full
        /// scenario mapper.
        /// </summary>
        public static ScenarioSummary MapScenarioSummary(RemoteScenarioSummary rs)
        {
            return new ScenarioSummary
            {
                Id = rs.Id,
                Name = rs.Name,
                AlertTitle = rs.AlertTitle,
                CommonName = rs.CommonName,
                Description = rs.Description
            };
        }
    }
}
