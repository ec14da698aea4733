/*
 * Drives the action button on a personnel accountability event's details screen. The button label
 * depends on whether the user is the accountability officer and whether the event has ended.
 * ClickAction simply exposes NavigateToNextScreen, which the caller assigns.
 */
using System;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class EventButtonCellViewModel : DetailsRowDescriptor
    {
        public EventButtonCellViewModel() {}

        /// <summary>
        /// This is null when the descriptor event is not a PersonnelAccountabilityEvent, so the
        /// members below rely on it being one.
        /// </summary>
        PersonnelAccountabilityEvent PaEvent
        {
            get
            {
                return DescriptorEvent as PersonnelAccountabilityEvent;
            }
        }

        public bool IsPersonnelAccountabilityOfficer
        {
            get
            {
                // The target is lower-cased before the comparison, so "OPR" or "Opr" also mark the
                // officer.
                return PaEvent.PersonnelAccountabilityInfo.Target.ToLower().Equals("opr");
            }
        }

        public bool IsPaOfficerEventEnded
        {
            get
            {
                if (IsPersonnelAccountabilityOfficer)
                {
                    // For the officer, the event counts as ended when its info Type is "close" (in
                    // any case) or when HasEnded is true. Non-officers always get false.
                    return PaEvent.PersonnelAccountabilityInfo.Type.ToLower().Equals("close") || PaEvent.HasEnded;
                }
                return false;
            }
        }

        public string ButtonLabel
        {
            get
            {
                if (IsPaOfficerEventEnded)
                {
                    // Officers whose event has ended see the view label; everyone else sees the
                    // update label. Both labels are upper-cased with the invariant culture.
                    return Res.strings.view_users_status.ToUpperInvariant();
                }
                else
                {
                    return Res.strings.update_users_status.ToUpperInvariant();
                }
            }
        }

        public bool HasReplied
        {
            get
            {
                return PaEvent.HasReplied;
            }
        }

        public override GeneralRowType RowType { get { return GeneralRowType.EventButtonCell; } }

		public Action NavigateToNextScreen { get; set; }

		public Action ClickAction
		{
			get
			{
				return NavigateToNextScreen;
			}
		}
    }
}
