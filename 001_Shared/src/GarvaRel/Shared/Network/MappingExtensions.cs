/*
 * Converts PSS transfer objects into app models: organization settings, users, recipients,
 * response options, attachments and alerts. An alert delivery becomes a
 * PersonnelAccountabilityEvent when its message carries PA info with a non-empty Id, and a plain
 * Alert otherwise. In both cases MapRemoteAlert then fills the shared fields. Server times are
 * numbers converted with SecToDateTime, and in a DEBUG environment a tester processes the delivery
 * before any of this.
 */
using GarvaRel.Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;
using GeoJSON.Net.Feature;
using Newtonsoft.Json;
using Shared.Interface;

namespace GarvaRel.Shared.Network
{
    static class MappingExtensions
    {
        /// <summary>
        /// Statuses that count as already read; MapRemoteAlert sets IsRead by checking the parsed
        /// status against this list.
        /// </summary>
        static readonly List<AlertStatus> readStatuses = new List<AlertStatus> { AlertStatus.Sent, AlertStatus.Ipc, AlertStatus.Error, AlertStatus.Error2, AlertStatus.Done };
        /// <summary>
        /// The three maps are copied with ToDictionary, so the Organization does not share the
        /// remote collections. A null map throws ArgumentNullException, and a null VpsResource
        /// throws NullReferenceException.
        /// </summary>
        internal static Organization Map(this RemoteSettings remoteSettings, VerifiedEmail verifiedEmail, OrganizationUser user)
        {
            return new Organization(verifiedEmail, user)
            {
                DebugEmailAddress = remoteSettings.DebugEmailAddress,
                DefaultPhotoQuality = remoteSettings.DefaultPhotoQuality,
                DefaultVideoQuality = remoteSettings.DefaultVideoQuality,
                IwsBaseUrl = remoteSettings.IwsBaseUrl,
                IwsVersion = remoteSettings.IwsVersion,
                IwsID = remoteSettings.IwsId,
                TrackingInterval = remoteSettings.TrackerDefaultSecInterval,
                EmergencyContactNumber = remoteSettings.VpsResource.EmergencyContactNumber,
                LogoId = remoteSettings.VpsResource.LogoMediaId,
                Name = remoteSettings.VpsResource.VpsName,
                MobileFeatures = remoteSettings.MobileFeatureEnabled.ToDictionary(p => p.Key, p => p.Value),
                MobileFlags = remoteSettings.MobileFlags.ToDictionary(p => p.Key, p => p.Value),
                OtherSettings = remoteSettings.OtherSettings.ToDictionary(p => p.Key, p => p.Value),
                VpsId = remoteSettings.VpsResource.VpsId,
                UserLocationPreference = remoteSettings.UserLocationPreference,
                ShowDeviceLocationDialog = remoteSettings.ShowDeviceLocationDialog
            };
        }

        internal static bool IsInvalid(this RemotePersonnelAccountabilityInfo paInfo)
        {
            return string.IsNullOrEmpty(paInfo.Id);
        }

        internal static Alert Map(this RemoteTaskDeliveryInfo remoteTaskDeliveryInfo, int organizationId)
        {
            var remoteAlert =  remoteTaskDeliveryInfo.AlertMessageInfo;
            // The tester runs before PaEventInfo is read, so any change it makes to the delivery
            // affects which alert type is created.
            if (DiContainer.Default.Resolve<IEnvironment>().IsDEBUG)
            {
                PreProcessAlert(remoteTaskDeliveryInfo);
            }

            var remotePaInfo = remoteAlert.PaEventInfo;
            Alert alert;
            // A missing PA info, or one whose Id is null or empty, falls back to a plain Alert.
            if (remotePaInfo == null || IsInvalid(remotePaInfo))
            {
                alert = CreateAlert(organizationId, remoteTaskDeliveryInfo);
            }
            else
            {
                alert = CreatePersonnelAccountabilityEvent(organizationId, remoteTaskDeliveryInfo);
            }

            // Shared fields are applied after either constructor path, so both alert kinds get the
            // same status, responses and attachments.
            MapRemoteAlert(remoteTaskDeliveryInfo, remoteAlert, alert);

            return alert;
        }

        static Alert CreateAlert(int organizationId, RemoteTaskDeliveryInfo remoteTaskDeliveryInfo)
        {
            var remoteAlert = remoteTaskDeliveryInfo.AlertMessageInfo;

            return new Alert(organizationId)
            {
                Body = remoteAlert.MessageBody,
                Title = remoteAlert.MessageTitle,
                Start = remoteAlert.StartDate.SecToDateTime()
            };
        }

        static void PreProcessAlert(RemoteTaskDeliveryInfo remoteTaskDeliveryInfo)
        {
            var paEventTester = new Debug.PaEventTester();
            paEventTester.ProcessAlert(remoteTaskDeliveryInfo);
        }

        /// <summary>
        /// Builds the PA variant. Its end time prefers the PA EventEndTime when it is positive and
        /// otherwise uses the alert EndDate; for example, EventEndTime 0 uses EndDate. A null
        /// Target becomes "usr".
        /// </summary>
        static Alert CreatePersonnelAccountabilityEvent(int organizationId, RemoteTaskDeliveryInfo remoteTaskDeliveryInfo)
        {
            var remoteAlert = remoteTaskDeliveryInfo.AlertMessageInfo;

            var paEvent = new PersonnelAccountabilityEvent(organizationId)
            {
            }
            ;
            var remotePaInfo = remoteAlert.PaEventInfo;
            paEvent.PersonnelAccountabilityInfo = new PersonnelAccountabilityInfo()
            {
                Title = remoteAlert.MessageTitle,
                RemoteId = remotePaInfo.Id,
                When = remoteAlert.StartDate.SecToDateTime(),
                Description = remoteAlert.MessageBody,
                Type = remotePaInfo.AlertType,
                EventEndTime = remotePaInfo.EventEndTime > 0 ? remotePaInfo.EventEndTime.SecToDateTime() : remoteAlert.EndDate.SecToDateTime(),
                Target = remotePaInfo.Target != null ? remotePaInfo.Target : "usr"
            };
            //Target: defaults to "usr"
            if (paEvent.PersonnelAccountabilityInfo.Target.ToLower().Trim().Equals("opr"))
            {
                // The target matches "opr" after lowercasing and trimming, so " OPR " also takes
                // this branch. In that case the title and body come from the alert message, and
                // OrgCode comes from the officer info or is null.
                paEvent.Title = remoteAlert.MessageTitle.Trim(); // Needed for CheckInReport & DetailsPage1
                paEvent.Body = remoteAlert.MessageBody.Trim(); // Needed for CheckInReport & DetailsPage1
                paEvent.OrgCode = remoteAlert.AccountabilityOfficerInfo == null ? null : remoteAlert.AccountabilityOfficerInfo.OrgCode;
            }
            else
            {
                // Every other target takes its title and body from the PA info; a null Title or
                // Description throws here.
                paEvent.Title = remotePaInfo.Title.Trim();
                paEvent.Body = remotePaInfo.Description.Trim();
            }

            // A PA event starts at the PA EventTime, whereas a plain alert starts at the message
            // StartDate.
            paEvent.Start = remotePaInfo.EventTime.SecToDateTime();
            paEvent.End = remotePaInfo.EventEndTime > 0 ? remotePaInfo.EventEndTime.SecToDateTime() : remoteAlert.EndDate.SecToDateTime();
            return paEvent;
        }

        static void MapRemoteAlert(RemoteTaskDeliveryInfo remoteTaskDeliveryInfo, RemoteAlert remoteAlert, Alert alert)
        {
            alert.RemoteId = remoteTaskDeliveryInfo.DeliveryTaskId;
            /// Start value is set in CreateAlert()
            if (!(alert is PersonnelAccountabilityEvent))
                alert.End = remoteAlert.EndDate.SecToDateTime();
            alert.Status = AlertStatus.Parse(remoteTaskDeliveryInfo.Status);
            alert.MessageId = remoteAlert.AlertMessageId;
            alert.ExternalDeviceId = remoteTaskDeliveryInfo.ExternalDeviceId;
            alert.IsEmergency = remoteAlert.Emergency;
            alert.Publisher = remoteAlert.Publisher;
            // Missing response options become an empty list, whereas missing attachments below
            // leave SsaObjects and AttachmentType null.
            alert.Responses = remoteAlert.ResponseOptions == null ? new List<ResponseOption>() : remoteAlert.ResponseOptions.Select(r => r.Map()).ToList();
            alert.RepliedResponseRemoteId = remoteTaskDeliveryInfo.StatusResponseId;
            alert.Replied = remoteTaskDeliveryInfo.StatusUpdatedOn.SecToDateTime();
            alert.SystemName = remoteAlert.SystemName;
            alert.Url = remoteAlert.MessageUrl;
            alert.Recipient = remoteTaskDeliveryInfo.Recipient == null ? null : remoteTaskDeliveryInfo.Recipient.Map();
            // The GeoJSON string is parsed here, so malformed JSON makes the whole Map call throw.
            alert.GeoJson = remoteAlert.GeoJson == null ? null : JsonConvert.DeserializeObject<FeatureCollection>(remoteAlert.GeoJson);
            alert.IsFull = remoteTaskDeliveryInfo.IsFull;
            alert.SsaObjects = remoteAlert.Attachments == null ? null : remoteAlert.Attachments.Select(r => r.Id).ToList();
            // The attachment type is taken from the first attachment only.
            alert.AttachmentType = remoteAlert.Attachments == null ? null : remoteAlert.Attachments.Select(r => r.Type).FirstOrDefault();
            alert.IsRead = readStatuses.Contains(alert.Status);
            // Attachments whose MIME type and file name resolve to MediaType.Other are dropped.
            alert.AlertAttachments = remoteAlert.AlertAttachments == null
                ? new List<AlertAttachmentFile>()
                : remoteAlert.AlertAttachments.Select(r => r.Map())
                    .Where(r => r.MainMimeType.ToMediaType(r.MainFileName) != MediaType.Other)
                    .ToList();


            try
            {
                // Enum.Parse is case-sensitive here and also accepts numeric strings. An unknown
                // name falls back to Unknown, and a null priority leaves the alert's existing
                // value.
                if (remoteAlert.Priority != null)
                    alert.Priority = (AlertPriority)Enum.Parse(typeof(AlertPriority), remoteAlert.Priority);
            }
            catch (Exception)
            {
                alert.Priority = AlertPriority.Unknown;
            }
            try
            {
                // Category uses the same rules, but unparsable values fall back to Other.
                if (remoteAlert.Category != null)
                    alert.Category = (AlertCategory)Enum.Parse(typeof(AlertCategory), remoteAlert.Category);
            }
            catch (Exception)
            {
                alert.Category = AlertCategory.Other;
            }
        }

        internal static AlertAttachmentFile Map(this RemoteAlertAttachment remoteAlertAttachment)
        {
            return new AlertAttachmentFile
            {
                MainMediaId = remoteAlertAttachment.MediaId,
                MainMimeType = remoteAlertAttachment.MimeType,
                MainFileName = remoteAlertAttachment.Filename,
                ThumbnailId = remoteAlertAttachment.ThumbnailId
            };
        }

        internal static ResponseOption Map(this RemoteResponseOption remoteOption)
        {
            return new ResponseOption
            {
                CallBridgeNumber = remoteOption.CallBridgeNumber,
                RemoteId = remoteOption.OptionId,
                Text = remoteOption.ResponseText
            };
        }

        internal static Recipient Map(this RemoteRecipientInfo remoteInfo)
        {
            return new Recipient
            {
                Id = remoteInfo.RecipientId,
                Name = remoteInfo.DisplayName
            };
        }

        /// <summary>
        /// Copies the verification result into the user model, including the auth token and PIN.
        /// </summary>
        internal static OrganizationUser Map(this VerifyDeviceAddressResult remoteUserDetails)
        {
            return new OrganizationUser
            {
                AuthToken = remoteUserDetails.AuthToken,
                IsOperator = remoteUserDetails.IsOperator,
                OperatorId = remoteUserDetails.OperatorId,
                OperatorUserName = remoteUserDetails.OperatorUsername,
                Pin = remoteUserDetails.Pin,
                UserId = remoteUserDetails.UserId
            };
        }

    }
}
