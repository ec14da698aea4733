/*
 * Turns one responded user, given as JSON, into a flat list of section and row entries for a
 * detail screen. It starts with an untitled section holding a header row of display name and login
 * id. A "numbers" section and an "online addresses" section follow, each only when that group has
 * entries. Each row gets flags for its position in its group. The three getters filter the flat
 * list back into call rows, email rows or section headers.
 */
using System;
using System.Collections.Generic;
using GarvaRel.Shared.Model.Reporting;
using Newtonsoft.Json;

namespace GarvaRel.Shared.ViewModel.Reporting
{
    public class AlertSummaryUserDetailsViewModel : ViewModel
    {
        private RespondedUser respondedUser;
        public List<ResponsedUserDetails> responsedUserDetails = new List<ResponsedUserDetails>();
        public AlertSummaryUserDetailsViewModel(string respondedUserDetails)
        {
            // The JSON must deserialize to a RespondedUser object, because the header row reads
            // DisplayName and LOGIN_ID from it right away.
            respondedUser = JsonConvert.DeserializeObject<RespondedUser>(respondedUserDetails);
            PrepareItemSource();
        }

        public string ActionBarTitle
        {
            get
            {
                return respondedUser.DisplayName;
            }
        }

        private void PrepareItemSource()
        {
            CreateSection();
            RowItem rowItem = new RowItem
            {
                Title = respondedUser.DisplayName,
                Value = respondedUser.LOGIN_ID,
            };
            CreateRow(rowItem, true, false, false, true);

            // The comparison gives false when the user or the group is null, so those cases skip
            // the section instead of throwing.
            if (respondedUser?.PhoneGroup?.Count > 0 == true)
            {
                CreateSection(Res.strings.numbers, true);

                var rowItems = new List<RowItem>();
                // Each dictionary value is a pair, with Item1 used as the row title and Item2 as
                // the row value, and rows follow the dictionary's key enumeration order.
                foreach (var key in respondedUser.PhoneGroup.Keys)
                {
                    RowItem number = new RowItem();
                    number.Title = respondedUser.PhoneGroup[key].Item1;
                    number.Value = respondedUser.PhoneGroup[key].Item2;
                    number.Type = ViewType.CALL;
                    rowItems.Add(number);
                }

                CreateAllRow(rowItems);
            }

            if (respondedUser?.EmailGroup?.Count > 0 == true)
            {
                CreateSection(Res.strings.onlineAddresses, true);

                var rowItems = new List<RowItem>();
                foreach (var key in respondedUser.EmailGroup.Keys)
                {
                    RowItem address = new RowItem();
                    address.Title = respondedUser.EmailGroup[key].Item1;
                    address.Value = respondedUser.EmailGroup[key].Item2;
                    address.Type = ViewType.EMAIL;
                    rowItems.Add(address);
                }

                CreateAllRow(rowItems);
            }
        }

        /// <summary>
        /// Sets the position flags from the group size. One item is marked single. Two items are
        /// marked top and bottom. Three or more get top on the first, bottom on the last and no
        /// flag in between, so a group of 4 comes out as top, plain, plain, bottom.
        /// </summary>
        private void CreateAllRow(List<RowItem> list)
        {
            if (list.Count == 1)
            {
                CreateRow(list[0], true);
            }
            else if (list.Count == 2)
            {
                CreateRow(list[0], false, true);
                CreateRow(list[1], false, false, true);
            }
            else
            {
                foreach (var item in list)
                {
                    if (list.IndexOf(item) == 0)
                    {
                        CreateRow(item, false, true);
                    }
                    else if (list.IndexOf(item) == list.Count - 1)
                    {
                        CreateRow(item, false, false, true);
                    }
                    else
                    {
                        CreateRow(item);
                    }
                }
            }
        }

        /// <summary>
        /// The section title defaults to an empty string, which is how the header section is added.
        /// </summary>
        private void CreateSection(string sectionTitle = "", bool IsRequired = false)
        {
            SectionItem sectionItem = new SectionItem { IsRequired = IsRequired, Section = sectionTitle };
            ResponsedUserDetails.CreateSection(sectionItem);
            responsedUserDetails.Add(ResponsedUserDetails.CreateSection(sectionItem));
        }

        /// <summary>
        /// Overwrites all four flags on the passed RowItem, so omitted arguments reset them to
        /// false.
        /// </summary>
        private void CreateRow(RowItem rowItem, bool IsSingle = false, bool IsTop = false, bool IsBottom = false, bool ChangeStyle = false)
        {
            rowItem.IsTop = IsTop;
            rowItem.IsBottom = IsBottom;
            rowItem.IsSingle = IsSingle;
            rowItem.ChangeStyle = ChangeStyle;
            responsedUserDetails.Add(ResponsedUserDetails.CreateRow(rowItem));
        }

        /// <summary>
        /// Returns call rows in the order they were built, leaving out section entries and email
        /// rows.
        /// </summary>
        public List<RowItem> GetCallDataFromItemSource()
        {
            List<RowItem> rowDetails = new List<RowItem>();
            foreach (var item in responsedUserDetails)
            {
                if (item.IsRow())
                {
                    var row = item.GetRow();
                    if (row.Type == ViewType.CALL)
                    {
                        rowDetails.Add(row);
                    }
                }
            }
            return rowDetails;
        }

        public List<RowItem> GetEmailDataFromItemSource()
        {
            List<RowItem> rowDetails = new List<RowItem>();
            foreach (var item in responsedUserDetails)
            {
                if (item.IsRow())
                {
                    var row = item.GetRow();
                    if (row.Type == ViewType.EMAIL)
                    {
                        rowDetails.Add(row);
                    }
                }
            }
            return rowDetails;
        }

        /// <summary>
        /// Returns section entries in build order, including the untitled header section.
        /// </summary>
        public List<SectionItem> GetSectionHeadersFromItemSource()
        {
            List<SectionItem> sectionDetails = new List<SectionItem>();
            foreach (var item in responsedUserDetails)
            {
                if (!item.IsRow())
                {
                    var section = item.GetSection();
                    if (section != null)
                    {
                        sectionDetails.Add(section);
                    }
                }
            }
            return sectionDetails;
        }
    }

    public class SectionItem
    {
        public string Section { get; set; }
        public bool IsRequired { get; set; }
    }

    public class RowItem
    {
        public string Title { get; set; }
        public string Value { get; set; }
        public bool IsTop { get; set; }
        public bool IsBottom { get; set; }
        public bool IsSingle { get; set; }
        public bool ChangeStyle { get; set; }
        public ViewType Type { get; set; }
    }
}
