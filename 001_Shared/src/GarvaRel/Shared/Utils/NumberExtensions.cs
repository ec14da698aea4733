/*
 * Current-culture digit grouping, no decimals: 1234567 becomes 1,234,567 in English cultures.
 */
using System.Globalization;

namespace GarvaRel.Shared.Utils
{
    public static class NumberExtensions
    {
        public static string ToLocalizedNumber(this int number)
        {
            return number.ToString("N0", CultureInfo.CurrentCulture);
        }
    }
}
