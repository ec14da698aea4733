/*
 * View model for the targeting step of publishing an alert. It supplies the screen title and
 * warning text and seeds the cell list with one detailed row for the scenario's distribution
 * lists.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Model.Publish;
using GarvaRel.Shared.Utils;
using Res;
using System;

namespace GarvaRel.Shared.ViewModel.PublishAlert
{
    public class TargetingViewModel : BasePublishAlertViewModel
    {
        public string ScreenTitle { get => Res.strings.targeting_title; }

        public string WarningMessage { get => Res.strings.target_users_screen_text; }

        public TargetingViewModel(PublishAlertContext alertContext, Action openHomeAction) : base(alertContext, openHomeAction)
        {
            CellsList.Add(new DetailedTargetingRowViewModel(TargetMethod.DistributionLists, AlertContext.Scenario.DistributionLists));
        }
    }
}
