using System;
using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    ///     One stop shop for event categories.
    ///     Contains constants, so that we don't mix them up around the code.
    ///     Contains simple search functions.
    ///     Knows, where to look for e.g. 'report' category.
    /// </summary>
    public class EventCategories
    {
        /// <summary>
        /// Type values stored on categories; FindByType matches them exactly and is case-sensitive.
        /// </summary>
        public const string CheckinType = "Checkin";
        public const string CheckoutType = "Checkout";
        public const string ReportType = "Report";
        public const string EmergencyType = "Panic";

        private readonly List<EventCategory> categories;

        public EventCategories(IEnumerable<EventCategory> categories)
        {
            // Copied into a new list, so later changes to the passed sequence do not affect this
            // object.
            this.categories = categories.ToList();
        }

        /// <summary>
        ///     Immutable copy of all categories
        /// </summary>
        public IReadOnlyList<EventCategory> All => categories.AsReadOnly();

        /// <summary>
        /// First throws InvalidOperationException when no category has this type; Checkin and
        /// CheckOut behave the same way.
        /// </summary>
        public EventCategory Panic => FindByType(EmergencyType).First();
        public List<EventCategory> Reports
        {
            get
            {
                // A new list on every get, so callers may reorder or change it without touching
                // the stored categories.
                List<EventCategory> result = new List<EventCategory>(FindByType(ReportType));
                // Case-insensitive title order in the culture resolved at each call, so the order
                // follows the current language.
                result.Sort((ec1, ec2) => string.Compare(ec1.Title, ec2.Title, true, DiContainer.Default.Resolve<ILocalize>().CurrentCulture));
                return result;
            }
        }

        public EventCategory Checkin => FindByType(CheckinType).First();

        public EventCategory CheckOut => FindByType(CheckoutType).First();

        private IReadOnlyList<EventCategory> FindByType(string type) => categories.FindAll(c => c.Type.Equals(type)).AsReadOnly();

        /// <summary>
        /// Returns null when no id matches; with duplicate ids the first in list order wins.
        /// </summary>
        public EventCategory FindById(int id) => categories.FirstOrDefault(c => c.Id == id);
    }
}
