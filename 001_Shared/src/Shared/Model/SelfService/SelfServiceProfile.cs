using System.Collections.Generic;

namespace Shared.Model.SelfService
{
    /// <summary>
    /// Represents the user's profile.
    /// </summary>
    public class SelfServiceProfile
    {
        public bool IsEdited { get; set; }
        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<ProfileItem> ProfileItems { get; set; }
    }
}
