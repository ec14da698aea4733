/*
 * Builds a searchable, alphabetically grouped list of distribution-list targets and keeps each
 * target's state in a staging dictionary until it is written back. Init filters the lists by the
 * search text into WorkingDistributionList, where each header row is followed by its entries. It
 * then seeds TempDLStateDictionary from the scenario for targets not already staged and calls
 * ReloadData. GetState and SetState touch only the staging dictionary, and Update writes the
 * staged states back to the scenario for every listed target. Select and Deselect track at most
 * one selected entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Model.Publish;

namespace GarvaRel.Shared.ViewModel
{
    /// <summary>
    /// Common row type so headers and targets can share one list; RowType lets the view pick a row
    /// layout without type checks.
    /// </summary>
    public abstract class BaseEntry
    {
        public abstract string Name { get; }
        public abstract DistributionListRowType RowType { get; }
    }

    // Distribution list group entry
    public class Header : BaseEntry
    {
        private readonly string name;
        public override string Name
        {
            get { return name; }
        }
        public override DistributionListRowType RowType
        {
            get { return DistributionListRowType.Header; }
        }

        public Header(string name)
        {
            this.name = name;
        }
    }

    // Distribution list entry
    public class ListEntry : BaseEntry
    {
        private readonly PublishAlertContext context;
        /// <summary>
        /// Used as the key into TempDLStateDictionary and into the scenario's state store.
        /// </summary>
        public Target target;
        public override DistributionListRowType RowType
        {
            get { return DistributionListRowType.ListEntry; }
        }

        /// <summary>
        /// Reads and writes the scenario's state directly, unlike the view model's GetState and
        /// SetState, which go through the staging dictionary.
        /// </summary>
        public TargetState Status
        {
            get { return context.Scenario.DistributionLists.GetState(target);}
            set { context.Scenario.DistributionLists.SetState(target, value);}
        }
        public override string Name
        {
            get { return target.Name; }
        }

        public ListEntry(Target target, PublishAlertContext context)
        {
            this.target = target;
            this.context = context;
        }
    }

    public class DistributionListViewModel : ViewModel
    {
        private PublishAlertContext alertContext;

        public Action ReloadData;
        private readonly System.Globalization.CultureInfo info;

        // Selected distribution list entry
        private ListEntry selectedEntry;
        /// <summary>
        /// Entries persist across searches because Init only adds missing keys, so staged edits
        /// survive changes to the filter.
        /// </summary>
        public Dictionary<Target, TargetState> TempDLStateDictionary = new Dictionary<Target, TargetState>();
        public List<BaseEntry> WorkingDistributionList { get; private set; }

        // The search string typed by user
        private string searchString = string.Empty;
        public string SearchString
        {
            get { return searchString; }
            // Assigning the current value is ignored; any real change clears the selection,
            // rebuilds the list and refreshes the view through Init.
            set {
                    if(searchString == value)
                {
                    return;
                }
                searchString = value;
                Init();
            }
        }

        public DistributionListViewModel(PublishAlertContext alertContext,  Action reloadData)
        {
            this.alertContext = alertContext;
            ReloadData = reloadData;
            // Culture used for the case-sensitive, culture-aware ordering of list names.
            info = DiContainer.Default.Resolve<ILocalize>().CurrentCulture;
        }

        // Initialize string search controller
        public void Init()
        {
            // The rebuilt list holds new ListEntry objects, and IsSelected compares references, so
            // an old selection would match no row.
            selectedEntry = null;
            // filter distribution list according to search string
            FilterDistributionLists();

            foreach (var entry in WorkingDistributionList)
            {
                if (entry is ListEntry targetEntry)
                {
                    var tar = targetEntry.target;
                    var state = alertContext.Scenario.DistributionLists.GetState(tar);
                    // Existing keys are left alone so an edit staged earlier is not replaced by
                    // the scenario's saved state.
                    if (!TempDLStateDictionary.ContainsKey(tar))
                    {
                        TempDLStateDictionary.Add(tar, state);
                    }
                }
            }
            ReloadData();
        }

        // Filter the distribution list according to the search string
        private void FilterDistributionLists()
        {
            // Keeps names that contain the trimmed search text (case-insensitive) and start with
            // an ASCII letter, sorts them, then groups them by uppercase first character. For
            // example, "apple", "Beta" and "alpha" with an empty search give group A (alpha,
            // apple) and group B (Beta).
            var filteredDistributionLists = alertContext.DistributionLists
                    .Where(list => list.Name.ToLower().Contains(searchString.ToLower().Trim()) && Regex.IsMatch(list.Name[0].ToString().ToLower(), "[a-z]", RegexOptions.IgnoreCase))
                    .OrderBy(list => list.Name, StringComparer.Create(info, false))
                    .GroupBy(list => list.Name[0].ToString().ToUpper()); // create groups base on first character of list's name

            // create target entries list
            WorkingDistributionList = new List<BaseEntry>();

            // add distribution list's entries according to groups
            foreach (var listGroup in filteredDistributionLists)
            {
                var key = listGroup.Key.ToUpper();
                WorkingDistributionList.Add(new Header(key));

                WorkingDistributionList.AddRange(listGroup.Select(l => new ListEntry(l, alertContext)));
            }

            // Names starting with a digit form a "0-9" section after the letter groups, kept in
            // source order rather than sorted.
            var arabicDlListWithNumber = alertContext.DistributionLists.Where(l => l.Name.ToLower().Contains(searchString.ToLower().Trim()) && Regex.IsMatch(l.Name[0].ToString().ToLower(), "[0-9]", RegexOptions.IgnoreCase));
            if (arabicDlListWithNumber.Count() > 0)
            {
                WorkingDistributionList.Add(new Header("0-9"));
                WorkingDistributionList.AddRange(arabicDlListWithNumber.Select(l => new ListEntry(l, alertContext)));
            }

            // Names whose first character is neither an ASCII letter nor a digit, such as Arabic
            // script or symbols, go last under "#", also unsorted.
            var arabicDlListWithCharacter = alertContext.DistributionLists.Where(l => l.Name.ToLower().Contains(searchString.ToLower().Trim()) && !Regex.IsMatch(l.Name[0].ToString().ToLower(), "[a-z0-9]", RegexOptions.IgnoreCase));
            if (arabicDlListWithCharacter.Count() > 0)
            {
                WorkingDistributionList.Add(new Header("#"));
                WorkingDistributionList.AddRange(arabicDlListWithCharacter.Select(l => new ListEntry(l, alertContext)));
            }
                    
        }

        // Called when one of the list entry is selected 
        public void Select(BaseEntry pressedEntry)
        {
            // A header becomes null here, so pressing a header while nothing is selected matches
            // the check below and returns without a refresh.
            ListEntry pressedListEntry = pressedEntry as ListEntry;
            if (pressedListEntry == selectedEntry)
            {
                // ignore Header or same entry is pressed.
                return;
            }
            // Selection toggles rather than moves: with A selected, pressing B clears the
            // selection, and a second press selects B. Pressing a header also clears it.
            if (pressedListEntry == null || HasSelected())
            {
                selectedEntry = null;
            }
            else
            {
                selectedEntry = pressedListEntry;
            }
            ReloadData();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a target that neither Init nor SetState has staged.
        /// </summary>
        public TargetState GetState(Target target)
        {
            return TempDLStateDictionary[target];
        }
        /// <summary>
        /// Changes only the staged value; the scenario is not updated until Update runs.
        /// </summary>
        public void SetState(Target target, TargetState state)
        {
            if (TempDLStateDictionary.ContainsKey(target))
            {
                TempDLStateDictionary[target] = state;
            }
            else
            {
                TempDLStateDictionary.Add(target, state);
            }
        }
        public void Update()
        {
            // The field is cleared directly, bypassing the setter, so Init and ReloadData do not
            // run. The unfiltered list is then rebuilt so that every target is written back, not
            // only the visible ones.
            searchString = string.Empty;
            FilterDistributionLists();
            foreach (var entry in WorkingDistributionList)
            {
                if (entry is ListEntry targetEntry)
                {
                    var tar = targetEntry.target;
                    var state = TempDLStateDictionary[tar];
                    // Each listed target must already be staged, or the indexer above throws.
                    alertContext.Scenario.DistributionLists.SetState(tar, state);
                }
            }
        }

        public void Deselect()
        {
            selectedEntry = null;
            ReloadData();
        }

        /// <summary>
        /// Reference comparison, so only the exact ListEntry instance that was stored counts as
        /// selected.
        /// </summary>
        public bool IsSelected(BaseEntry entry)
        {
            return selectedEntry == entry;
        }

        // Checks if any entry is selected
        internal bool HasSelected()
        {
            return selectedEntry != null;
        }
    }
}
