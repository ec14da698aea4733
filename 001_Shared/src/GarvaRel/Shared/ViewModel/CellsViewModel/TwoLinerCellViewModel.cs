/*
 * Describes a two-line row for an SSA object; assigning SsaObj fills in the title, subtitle and
 * arrow visibility, which cannot be set from outside.
 */
using System;
using GarvaRel.Shared.Model.Ssa;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class TwoLinerCellViewModel:DetailsRowDescriptor
    {
        #region Properties

        public string Title { get; private set; }
        public string Subtitle { get; private set; }
        public bool IsArrowVisible { get; private set; }

        public Action ArrowAction { get; set; }

        private SsaObject obj;
        #endregion


        #region Overrides of ViewModel

        public override GeneralRowType RowType
        {
            get { return GeneralRowType.TwoLinerCell; }
        }

        #endregion

        public SsaObject SsaObj {
            get { return obj; }
            // The value must be non-null because its Type is read. The subtitle is always
            // recomputed. A shape uses the helper title with an arrow, a check-in shows the
            // person's first and last name without an arrow, and SOS or running-late events use
            // the helper title with an arrow. Other event or object types leave Title and
            // IsArrowVisible as they were.
            set
            {
                obj = value;
                Subtitle = SsaHelper.GetSubtitle(value);
                switch (value.Type)
                {
                    case SsaObjectType.Shape:
                        Title = SsaHelper.GetTitle(value);
                        IsArrowVisible = true;                        
                        break;
                    case SsaObjectType.Event:
                        var @event = value as EventSsaObject;
                        switch (@event.EventType)
                        {
                            case SsaEventType.Checkin:
                                Title = @event.Who.FirstName + " " + @event.Who.LastName;
                                IsArrowVisible = false;
                                break;
                            case SsaEventType.Sos:
                            case SsaEventType.RunningLate:
                                Title = SsaHelper.GetTitle(value);
                                IsArrowVisible = true;
                                break;
                        }
                        break;
                }
            }
        }
    }
}
