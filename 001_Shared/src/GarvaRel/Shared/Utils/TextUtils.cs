/*
 * Stateless input checks and conversions built on static precompiled regexes: email format and
 * length, organization codes, Base64 of UTF-8 text, and cutting version strings down to a leading
 * numeric form.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace GarvaRel.Shared.Utils
{
    public static class TextUtils
    {
        public const int MaxEmailLength = 254;
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);
        private static readonly Regex OrgCodeRegex = new Regex(@"^[A-Za-z0-9_\-]+$");
        private static readonly Regex SemVerRegex = new Regex(@"^\d+(\.\d+){0,3}");

        public static bool ValidateEmail(string email)
        {
            // The input is trimmed before matching, so surrounding spaces pass, while a
            // whitespace-only string trims to empty and fails.
            return !string.IsNullOrEmpty(email) && EmailRegex.IsMatch(email.Trim());
        }

        public static bool ValidateEmailLength(string email)
        {
            // Checks length only; empty gives true and null gives false, so pair it with
            // ValidateEmail.
            return email != null && email.Trim().Length <= MaxEmailLength;
        }

        public static bool ValidateOrgCode(string orgCode)
        {
            return !string.IsNullOrWhiteSpace(orgCode) && OrgCodeRegex.IsMatch(orgCode.Trim());
        }

        public static string Base64Encode(string text)
        {
            return Base64Encode(Encoding.UTF8.GetBytes(text));
        }

        public static string Base64Encode(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        // "7.13.2-beta" -> "7.13.2", so that System.Version can read it.
        public static string ParseSemVer(string version)
        {
            var match = SemVerRegex.Match(version?.Trim() ?? string.Empty);
            if (!match.Success)
            {
                return "0.0";
            }
            return match.Value.Contains(".") ? match.Value : match.Value + ".0";
        }
    }
}
