/*
 * Supplies the text for a single-line detail row, chosen from an override title, the row's event
 * or an SSA object, plus a flag for personnel accountability officer rows.
 */
using System;

using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class OneLinerCellViewModel : DetailsRowDescriptor
    {
        #region Overrides of ViewModel

        public override GeneralRowType RowType
        {
            get { return GeneralRowType.OneLinerCell; }
        }

        #endregion

        public SsaObject SsaObj { get; set; }
		public string OverrideTitle { get; set; }

        public bool IsPersonnelAccountabilityOfficer
        {
            get
            {
                // True only for a PersonnelAccountabilityEvent whose target, lowercased, is opr;
                // any other event, or none, gives false.
                if (DescriptorEvent != null && DescriptorEvent is PersonnelAccountabilityEvent && (DescriptorEvent as PersonnelAccountabilityEvent).PersonnelAccountabilityInfo.Target.ToLower().Equals("opr"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public string Title
        {
            get
            {
				string title = null;

				// Precedence is OverrideTitle first, then the event when no SSA object is set,
				// then the SSA object; a case with no match yields an empty string.
				if (OverrideTitle != null)
				{
					title = OverrideTitle;
				}
                else if (DescriptorEvent != null && SsaObj == null)
                {
                    if (DescriptorEvent is Alert)
                    {
                        // The call bridge note is appended after a blank line only while the alert
                        // has a call bridge number and is neither replied to nor ended.
                        if ((DescriptorEvent as Alert).HasCallBridgeNumber && !(DescriptorEvent as Alert).HasReplied && !(DescriptorEvent as Alert).HasEnded)
                        {
                            title = (DescriptorEvent as Alert).Body.Trim() + "\n\n" + Res.strings.CallBridgeNote + "\n";
                        }
                        else 
                        {
                            title = (DescriptorEvent as Alert).Body.Trim();
                        }
                    }
                    else if (DescriptorEvent is ReportEvent)
                    {
                        title = (DescriptorEvent as ReportEvent).Report.Message;
                    }
                    else if (DescriptorEvent is TrackingEvent)
                    {
                        var tracking = DescriptorEvent as TrackingEvent;
                        if (tracking.TrackingEventType == Model.TrackingEventType.Start)
                        {
                            // A started tracking event takes its text from a
                            // TrackMeDetailsViewModel built anew on every read; other tracking
                            // types give an empty title.
                            var vm = new TrackMeDetailsViewModel(tracking, Utils.OrganizationConnection.Instance);
                            return vm.StartDescription;
                        }
                    }
                }
                else if (SsaObj != null)
                {
                    switch (SsaObj.Type)
                    {
                        case SsaObjectType.Event:

                            title = (SsaObj as EventSsaObject).Description;
                            // SOS events replace their description with the localized emergency
                            // text; SSA object types other than Event and Shape give an empty
                            // title.
                            if ((SsaObj as EventSsaObject).EventType == SsaEventType.Sos)
                            {
                                title = Res.strings.i_have_an_emergency;
                            }
                            break;
                        case SsaObjectType.Shape:
                            title = (SsaObj as ShapeSsaObject).Description;
                            break;
                    }
                }
                return title ?? "";
            }
        }
    }
}
