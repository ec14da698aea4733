/*
 * Holds one profile field for display and editing: its key, display and hint text, value with a
 * separate extension, flags, field type and the validator that checks input.
 */
using Shared.Model.SelfService;

namespace Shared.Model.SelfService
{
    public class ProfileItem
    {
        public string CommonName { get; set; }
        public string DisplayName { get; set; }
        public string HintText { get; set; }
        public string Value { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsEditable { get; set; }
        public bool IsEdited { get; set; }
        public string Extn { get; set; }
        public FieldType FieldType { get; set; }

        public IValidator validator { get; set; }
    }
}
