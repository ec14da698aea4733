/*
 * Drives publishing one alert scenario: it loads the scenario's details into a
 * PublishAlertContext, builds the targeting rows from it, checks the title and body, publishes,
 * and returns home through OpenHome whether the request succeeds or fails. Each call to the
 * context passes ExecuteOnError as the callback for errors met during the request. Response
 * options edited on another screen are staged in TempResponseList. UpdateResponseList copies them
 * into the template only when they differ from the current ones, and a successful publish clears
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model.Publish;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Network.IWSAPI;

namespace GarvaRel.Shared.ViewModel.PublishAlert
{
    public class BasePublishAlertViewModel : ViewModel
    {
        /// <summary>
        /// Static, so one staged list is shared by every instance and outlives any single view
        /// model until a successful publish sets it to null.
        /// </summary>
        private static List<ResponseOption> tempResponseList;
        public PublishAlertContext AlertContext { get; private set; }
        public string ActionBarRightButtonText
        {
            get
            {
                return Res.strings.publish;
            }
        }

        public Action OpenHome;
        private Action OnScenarioLoadFinished;

        public int TitleMaxLength
        {
            get
            {
                return 100;
            }
        }

        public int MessageMaxLength
        {
            get
            {
                return 4000;
            }
        }

        public List<ResponseOption> TempResponseList
        {
            get
            {
                return tempResponseList;
            }
            set
            {
                tempResponseList = new List<ResponseOption>();
                tempResponseList = value;
            }
        }

        public List<TargetingRowViewModel> CellsList = new List<TargetingRowViewModel>();

        /// <summary>
        /// Reads straight through to the loaded template, so it needs AlertContext.Scenario to be
        /// loaded first.
        /// </summary>
        protected List<ResponseOption> ResponseList
        {
            get
            {
                return AlertContext.Scenario.AlertTemplate.Responses;
            }
            set
            {

            }
        }

        /// <summary>
        /// Builds a new context for the scenario id on the shared organization connection, so the
        /// scenario details still have to be loaded with GetTemplateDetailAsync.
        /// </summary>
        public BasePublishAlertViewModel(string scenarioId, Action onScenarioLoadFinished, Action openHome)
        {
            AlertContext = new PublishAlertContext(OrganizationConnection.Instance, scenarioId);
            OpenHome = openHome;
            OnScenarioLoadFinished = onScenarioLoadFinished;
        }

        public BasePublishAlertViewModel(string scenarioId, Action onScenarioLoadFinished, Action openHome, Action stopLoadingSpinner, PublishAlertContext alertContext)
        {
            AlertContext = alertContext;
            OpenHome = openHome;
            OnScenarioLoadFinished = onScenarioLoadFinished;
        }

        /// <summary>
        /// Leaves OnScenarioLoadFinished unset, so a successful detail load then notifies nobody,
        /// because the call is null-conditional.
        /// </summary>
        public BasePublishAlertViewModel(PublishAlertContext alertContext, Action openHome)
        {
            AlertContext = alertContext;
            OpenHome = openHome;
        }

        /// <summary>
        /// Clears the rows before adding, because FetchDistributionLists only appends and calling
        /// it twice would give two distribution-list rows.
        /// </summary>
        public void InitScenario(PublishAlertContext publishAlertContext)
        {
            AlertContext = publishAlertContext;
            CellsList.Clear();
            FetchDistributionLists(AlertContext);
        }

        /// <summary>
        /// Adds nothing when the context or its scenario is null, so CellsList can stay empty.
        /// </summary>
        public void FetchDistributionLists(PublishAlertContext AlertContext)
        {
            if (AlertContext?.Scenario != null)
            {
                CellsList.Add(new DetailedTargetingRowViewModel(Model.Iws.TargetMethod.DistributionLists, AlertContext.Scenario.DistributionLists));
            }
        }

        public void UpdateDistributionLists()
        {
            // Refreshes only the first row whose method is DistributionLists, and does nothing if
            // FetchDistributionLists has not added one yet.
            var distributionListRow = CellsList.Find(a => a.Method ==  Model.Iws.TargetMethod.DistributionLists);
            if (distributionListRow != null)
            {
                distributionListRow.UpdateRow(AlertContext.Scenario.DistributionLists);
            }
        }

        /// <summary>
        /// Reports only the first rule broken and returns false. For example, " Hi " trims to "Hi",
        /// which has 2 characters and fails the 3-character minimum, and a 101-character title
        /// fails the 100 limit.
        /// </summary>
        public bool IsValidateAlertContent(string title, string msg)
        {
            title = title.Trim();
            if (string.IsNullOrEmpty(title) || title.Length < 3)
            {
                ErrorHandler.Handle(Error.PublishingShortTitle);
                return false;
            }
            if (title.Length > TitleMaxLength)
            {
                ErrorHandler.Handle(Error.InfraShortTextMaximumLength);
                return false;
            }
            // The body is not trimmed, so surrounding whitespace counts toward the 4000-character
            // limit.
            if (msg.Length > MessageMaxLength)
            {
                ErrorHandler.Handle(Error.InfraLongTextMaximumLength);
                return false;
            }
            return true;
        }

        private async Task<bool> HandleCertAuthErrorAsync()
        {
            return await CheckFallbackAuthenticationPrefAsync();
        }

        /// <summary>
        /// Certificate authentication failures go to the fallback-authentication check and its
        /// result is returned. Every other error is reported and yields true, and the value is
        /// handed back to the context call that invoked this callback.
        /// </summary>
        public async Task<bool> ExecuteOnError(Error error)
        {
            if (error == Error.CertificateAuthenticationFails)
                return await HandleCertAuthErrorAsync();

            await ErrorHandler.HandleAsync(error);

            return true;
        }

        public async Task GetTemplateDetailAsync()
        {
            RemoteIWSAPIResponse<Model.Iws.Scenario> response;
            // The busy indicator is disposed as soon as the request returns, so error dialogs and
            // navigation below run without it.
            using (await CreateBusyIndicator(Res.strings.getting_scenario_details))
            {
                response = await AlertContext.GetTemplateDetailAsync(ExecuteOnError);
            }

            if (response.IsResponseSuccess())
            {
                FetchDistributionLists(AlertContext);
                OnScenarioLoadFinished?.Invoke();
            }
            else
            {
                // A cancelled request is not reported, but the screen still navigates home.
                if (response.ErrorStatusCode != Error.IWSAPICancelled)
                {
                    await ErrorHandler.HandleAsync(response.ErrorStatusCode);
                }
                OpenHome?.Invoke();
            }
        }

        public async Task PublishAlertAsync()
        {
            // Validation runs on the template's current title and body, so any edits must already
            // be written into AlertContext before this is called.
            if (!IsValidateAlertContent(AlertContext.Scenario.AlertTemplate.Title, AlertContext.Scenario.AlertTemplate.Body))
                return;

            RemoteIWSAPIResponse<Model.Iws.AlertData> response;
            using (await CreateBusyIndicator(Res.strings.publishing_alert_scenario))
            {
                response = await AlertContext.PublishAlertAsync(ExecuteOnError);
            }

            if (response.IsResponseSuccess())
            {
                DiContainer.Default.Resolve<IAppCenter>().SendAnalyticsEvent("Alert_Published");
                // Clears the static staged responses so the next publish flow starts without them.
                TempResponseList = null;
                OpenHome?.Invoke();
            }
            else
            {
                if (response.ErrorStatusCode != Error.IWSAPICancelled)
                {
                    // The structured service error is preferred when the response carries one, and
                    // the plain status code is used otherwise.
                    if (response.IWSAPIError != null)
                    {
                        await ErrorHandler.HandleAsync(response.IWSAPIError.ErrorInfo);
                    }
                    else
                    {
                        await ErrorHandler.HandleAsync(response.ErrorStatusCode);
                    }
                }
                OpenHome?.Invoke();
            }
        }

        public void UpdateResponseList()
        {
            // Replaces the template's responses in place and marks the alert to send responses,
            // but only when the staged list exists and differs from the current one.
            if (IsResponseOptionsUpdated() && TempResponseList != null)
            {
                this.AlertContext.Scenario.AlertTemplate.ShouldSendResponse = true;
                this.AlertContext.Scenario.AlertTemplate.Responses.Clear();
                this.AlertContext.Scenario.AlertTemplate.Responses.AddRange(TempResponseList);
            }
        }

        private bool IsResponseOptionsUpdated()
        {
            var isUpdated = false;
            if(TempResponseList == null)
            {
                isUpdated = false;
            }
            else
            {
                // Compares element by element and in order using ResponseOption equality, so the
                // same options in a different order count as updated.
                isUpdated = !ResponseList.SequenceEqual(TempResponseList);
            }
            
            return isUpdated;
        }
    }
}
