/*
 * Supplies the text of the reply row in an alert's details: the label and the chosen response,
 * when the reply was made, and the call-bridge labels and number. The alert is read from
 * DescriptorEvent on every access, so the row always reflects the event the descriptor currently
 * holds.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Location;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class EventReplyCellViewModel : DetailsRowDescriptor
    {
        public EventReplyCellViewModel() {}

        public override GeneralRowType RowType { get { return GeneralRowType.EventReplyCell; } }

        Alert alert
        {
            get
            {
                // This needs DescriptorEvent to be an Alert, because the text properties below
                // read from it.
                return DescriptorEvent as Alert;
            }
        }
        ResponseOption responseOptions
        {
            get
            {
                return DescriptorEvent as ResponseOption;
            } 
        }

        public string TitleLabel
        {
            get
            {
                // Personnel accountability events get the status wording, with a trailing space
                // before the value. Other alerts get the reply wording.
                if (alert is PersonnelAccountabilityEvent)
                {
                    return Res.strings.my_status + " ";
                }
                else
                {
                    return Res.strings.my_reply;
                }
            }
        }

        public string TitleValue
        {
            get
            {
                if (alert is PersonnelAccountabilityEvent)
                {
                    // Both branches read the same property. A missing selection is shown as empty
                    // text rather than null.
                    return alert.SelectedResponseString ?? "";
                }
                else
                {
                    return alert.SelectedResponseString ?? "";
                }

            }
        }

        public string Subtitle
        {
            get
            {
				// This is the time of the reply, formatted by ToLocalizedString.
				return alert.Replied.ToLocalizedString();
            }
        }

        public string ConfIdLabel
        {
            get
            {
                return Res.strings.CallBridgeAlertDetails;
            }
        }
        public string PasscodeLabel
        {
            get
            {
                return Res.strings.CallBridgeAlertDetailsPassCode;
            }
        }
        public string CallInfo
        {
            get
            {
                // The number chosen for the call bridge is taken directly from the alert.
                return alert.SelectedCallBridgeNumber;
            }
        }
    }
}
