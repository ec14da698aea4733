/*
 * Builds the list of organisation subscriptions for a picker, filtered by a search string. Entries
 * are sorted by name in the current culture and split into letter sections, each with a header
 * row. The flat WorkingSubscriptionsList mixes Header and ListEntry rows and is rebuilt on each
 * search change or fetch. OnResultReady is raised afterwards so the view can redraw. Picking a row
 * produces a new subscription that starts today.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GarvaRel.Shared.Utils;
using Res;
using Shared.Model.SelfService;

namespace Shared.ViewModel.SelfService
{
    /// <summary>
    /// The common row type, so that headers and organisation rows can share one list and the view
    /// can choose a cell by RowType.
    /// </summary>
    public abstract class BaseEntry
    {
        public abstract string Name { get; }
        public abstract RowType RowType { get; }
    }

    public class Header : BaseEntry
    {
        private readonly string name;

        public override string Name => name;
        public override RowType RowType => RowType.HEADER_ITEM;

        public Header(string name)
        {
            this.name = name;
        }
    }

    public class ListEntry : BaseEntry
    {
        private OrgSubscription subscription;
        public override RowType RowType => RowType.LIST_ITEM;
        public override string Name => subscription.OrganizationName;
        public string OrgCode => subscription.OrgCode;

        public ListEntry(OrgSubscription subscription)
        {
            this.subscription = subscription;
        }
    }

    public class SelectOrgSubscriptionViewModel: GarvaRel.Shared.ViewModel.ViewModel
    {
        public List<BaseEntry> WorkingSubscriptionsList { get; private set; }
        public List<OrgSubscription> AvailableSubscriptions;
        public System.Action OnResultReady { get; set; }
        private readonly CultureInfo info;

        /// <summary>
        /// The culture is resolved once here and used for every later sort.
        /// </summary>
        public SelectOrgSubscriptionViewModel(List<OrgSubscription> availableSubscriptions, System.Action onResultReady)
        {
            OnResultReady = onResultReady;
            AvailableSubscriptions = availableSubscriptions;
            info = DiContainer.Default.Resolve<ILocalize>().CurrentCulture;
        }

        private string searchString = string.Empty;
        public string SearchString
        {
            get => searchString;
            set
            {
                // Setting the same text again skips the rebuild and the OnResultReady callback.
                if (searchString == value)
                {
                    return;
                }
                searchString = value;
                UpdateSearchResult();
            }
        }

        void UpdateSearchResult()
        {
            // A case-insensitive substring match against the trimmed search text. An empty search
            // keeps every subscription.
            var searchResults = AvailableSubscriptions
                .Where(l => l.OrganizationName.ToLower().Contains(searchString.ToLower().Trim()))
                .ToList();
            SearchResultOfSubscriptions(searchResults);
        }

        private void SearchResultOfSubscriptions(List<OrgSubscription> searchResults)
        {
            // Also drops names whose first character is not an ASCII letter a–z. Sorting uses a
            // case-sensitive culture comparer, and grouping keys on the uppercased first letter.
            // GroupBy keeps the sorted order of first appearance. For example, "beta", "Alpha",
            // "apex" and "3D" become A: Alpha, apex; then B: beta. "3D" is left out.
            var items = searchResults.Where(l =>
                        l.OrganizationName.ToLower().Contains(searchString.ToLower().Trim()) &&
                        Regex.IsMatch(l.OrganizationName[0].ToString().ToLower(), @"[a-z]", RegexOptions.IgnoreCase)
                    )
                .OrderBy(l => l.OrganizationName, StringComparer.Create(info, false))
                .GroupBy(l => l.OrganizationName[0].ToString().ToUpper());

            // A new list is built each time instead of changing the old one, so a reference taken
            // earlier still holds the previous result.
            WorkingSubscriptionsList = new List<BaseEntry>();
            foreach (var item in items)
            {
                var ch = item.Key.ToUpper();
                this.WorkingSubscriptionsList.Add(new Header(ch));
                WorkingSubscriptionsList.AddRange(item.Select(l => new ListEntry(l)));
            }
            OnResultReady?.Invoke();
        }

        public void FetchSubscriptions()
        {
            // Starts from the full list but still applies the current search text inside
            // SearchResultOfSubscriptions.
            SearchResultOfSubscriptions(AvailableSubscriptions);
        }

        /// <summary>
        /// Builds a fresh subscription from the row's name and code, rather than returning the
        /// stored one. Its start date is today and its end date is the localised "none" text.
        /// </summary>
        public OrgSubscription GetSelectedSubscription(ListEntry data)
        {
            return new OrgSubscription()
            {
                OrganizationName = data.Name,
                OrgCode = data.OrgCode,
                StartDate = DateTimeExtensions.ToDateString(System.DateTime.Today),
                EndDate = strings.none,
            };
        }
    }
}
