/*
 * A detail row that shows an alert's category as display text, automation text and an icon
 * resource name.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class CategoryCellViewModel : DetailsRowDescriptor
    {
        public override GeneralRowType RowType => GeneralRowType.CategoryCell;

        /// <summary>
        /// This is null when the descriptor's event is not an Alert.
        /// </summary>
        public Alert AlertEvent => DescriptorEvent as Alert;

        public string Text => AlertEvent.Category.ToFriendlyString();

        /// <summary>
        /// Gives the text for accessibility automation, which is separate from the visible Text.
        /// </summary>
        public string AccessibiltyText => AlertEvent.Category.ToFriendlyStringForAutomation();

        /// <summary>
        /// Maps each category to an icon name. For example, Met gives "ic_type_weather" and Geo
        /// gives "ic_type_geophysical". Any category not listed leaves the result as an empty
        /// string.
        /// </summary>
        public string ImageFilename
        {
            get
            {
                var result = "";
                switch (AlertEvent.Category)
                {
                    case AlertCategory.CBRNE:
                        result = "ic_type_cbrne";
                        break;
                    case AlertCategory.Env:
                        result = "ic_type_environmental";
                        break;
                    case AlertCategory.Fire:
                        result = "ic_type_fire";
                        break;
                    case AlertCategory.Geo:
                        result = "ic_type_geophysical";
                        break;
                    case AlertCategory.Health:
                        result = "ic_type_health";
                        break;
                    case AlertCategory.Infra:
                        result = "ic_type_infrastructure";
                        break;
                    case AlertCategory.Met:
                        result = "ic_type_weather";
                        break;
                    case AlertCategory.Other:
                        result = "ic_type_other";
                        break;
                    case AlertCategory.Rescue:
                        result = "ic_type_rescue";
                        break;
                    case AlertCategory.Safety:
                        result = "ic_type_safety";
                        break;
                    case AlertCategory.Security:
                        result = "ic_type_security";
                        break;
                    case AlertCategory.Transport:
                        result = "ic_type_transportation";
                        break;
                }
                return result;
            }
        }
    }
}
