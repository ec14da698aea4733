/*
 * Null-tolerant trim that returns null for null input, otherwise the trimmed string.
 */
namespace GarvaRel.Shared.Utils
{
    public static class StringExtensions
    {
        public static string SafeTrim(this string text)
        {
            return text?.Trim();
        }
    }
}
