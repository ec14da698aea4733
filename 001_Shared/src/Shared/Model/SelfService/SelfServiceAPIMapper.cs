/*
 * Turns a dictionary of profile field keys and values into ProfileItem objects, using a cache that
 * maps group names to dictionaries of field definitions. For each key, CreateProfileItem strips a
 * Device: prefix, finds the field's definition in each group that has it, and sets field type and
 * validator from the group name. Phone values are split at x into number and extension. The list
 * follows the input's enumeration order, one item per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared;
using Res;

namespace Shared.Model.SelfService
{
    public class DeviceGroup
    {
        public string CommonName { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
    }

    public class SelfServiceDevice
    {
        public string CommonName { get; set; }
        public string Name { get; set; }
        public bool Required { get; set; }

        public bool IsReadOnly { get; set; }
        public DeviceGroup DeviceGroup { get; set; }
    }

    /// <summary>
    /// Field definition from the cache; AttributeValidator converts MinValue and MaxValue to
    /// integers as length limits, and IsMandatory makes empty input invalid in the validators.
    /// </summary>
    public class DeviceOrAttribute
    {
        public string DisplayName { get; set; }
        public bool IsEditable { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public bool IsMandatory { get; set; }
    }

    public class SelfServiceAPIMapper
    {
        public SelfServiceAPIMapper()
        {
        }

        /// <summary>
        /// One item is produced per entry even when no group defines the key; such items keep every
        /// property at its default.
        /// </summary>
        public static List<ProfileItem> MapToProfileItems(Dictionary<string, string> remoteProfileData, Dictionary<string, Dictionary<string, DeviceOrAttribute>> selfServiceCache)
        {
            var profileItems = new List<ProfileItem>();

            foreach (var pair in remoteProfileData)
            {
                ProfileItem profileModel = CreateProfileItem(pair.Key, pair.Value, selfServiceCache);
                profileItems.Add(profileModel);
            }

            return profileItems;
        }

        private static ProfileItem CreateProfileItem(string key, string value, Dictionary<string, Dictionary<string, DeviceOrAttribute>> selfServiceCache)
        {
            string extn = null;
            IValidator validator = null;
            var fieldType = key;
            // A key of Device:Mobile is looked up as Mobile; keys without the prefix are used as
            // they are.
            if (fieldType.StartsWith("Device:"))
            {
                fieldType = fieldType.Substring("Device:".Length);
            }
            var phoneNum = value;

            var profileItem = new ProfileItem();
            // Every group is scanned; if several contain the field, a later match overwrites what
            // an earlier one set.
            foreach (var keyValue in selfServiceCache)
            {
                var groupName = keyValue.Key;
                var deviceOrAttrs = keyValue.Value;

                if (deviceOrAttrs != null && deviceOrAttrs.Count > 0 && deviceOrAttrs.ContainsKey(fieldType))
                {
                    var deviceOrAttr = deviceOrAttrs[fieldType];
                    // ATTRIBUTE gives TEXT with length checks, EMAIL a pattern check, and PHONE
                    // and TEXT-MESSAGING a check that rejects letters.
                    switch (groupName)
                    {
                        case "ATTRIBUTE":
                            profileItem.FieldType = FieldType.TEXT;
                            validator = new AttributeValidator(deviceOrAttr);
                            break;
                        case "EMAIL":
                            profileItem.FieldType = FieldType.EMAIL;
                            validator = new EmailValidator(deviceOrAttr);
                            break;
                        case "PHONE":
                            profileItem.FieldType = FieldType.PHONE;
                            // For 5551234x22 the value becomes 5551234 and the extension 22; parts
                            // after a second x are dropped, and TEXT-MESSAGING values are not
                            // split.
                            if (!string.IsNullOrEmpty(phoneNum) && phoneNum.Contains("x"))
                            {
                                var phoneSplit = phoneNum.Split(new[] { "x" }, StringSplitOptions.None);
                                phoneNum = phoneSplit[0];
                                extn = phoneSplit[1];
                            }

                            validator = new PhoneValidator(deviceOrAttr);
                            break;
                        case "TEXT-MESSAGING":
                            profileItem.FieldType = FieldType.SMS;
                            validator = new PhoneValidator(deviceOrAttr);
                            break;
                        default:
                            // An unknown group only logs; the fields below are still filled, while
                            // FieldType and validator keep any earlier values.
                            Logger.Error("Invalid Group Common Name");
                            break;
                    }

                    profileItem.CommonName = fieldType;
                    profileItem.DisplayName = deviceOrAttr.DisplayName;
                    // The hint is built before the mandatory marker is appended, so it never
                    // contains the asterisk.
                    profileItem.HintText = string.Format("{0} {1}", strings.enter, profileItem.DisplayName);
                    if (deviceOrAttr.IsMandatory)
                    {
                        profileItem.DisplayName += " *";
                    }
                    profileItem.IsEditable = deviceOrAttr.IsEditable;
                    profileItem.IsMandatory = deviceOrAttr.IsMandatory;
                    // phoneNum is the original value unless a PHONE split changed it, so this
                    // covers every group.
                    profileItem.Value = phoneNum;
                    profileItem.Extn = extn;
                    profileItem.validator = validator;
                }
            }
            return profileItem;
        }
    }
}
