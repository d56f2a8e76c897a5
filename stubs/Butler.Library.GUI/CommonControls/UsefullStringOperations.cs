// Stand-in for the common-controls UsefullStringOperations used by RCEdit: rounding and comparing numbers held as strings.
using System;
using System.Globalization;

namespace Butler.Library.Processors.GUI.CommonControls
{
    public static class UsefullStringOperations
    {
        // True when both parse and first > second after rounding both to decimalPlaces.
        public static bool CompareStrings(string first, string second, int decimalPlaces, bool useCurrentCulture)
        {
            decimal a, b;
            if (!TryParse(first, useCurrentCulture, out a) || !TryParse(second, useCurrentCulture, out b))
            {
                return false;
            }
            return Round(a, decimalPlaces) > Round(b, decimalPlaces);
        }

        // An unparsable value is returned unchanged.
        public static string RoundToDecimalPlaces(string value, int decimalPlaces, bool useCurrentCulture)
        {
            decimal d;
            if (!TryParse(value, useCurrentCulture, out d))
            {
                return value;
            }
            return Format(Round(d, decimalPlaces), decimalPlaces, useCurrentCulture);
        }

        internal static bool TryParse(string value, bool useCurrentCulture, out decimal result)
        {
            return decimal.TryParse(value, NumberStyles.Float, Culture(useCurrentCulture), out result);
        }

        internal static decimal Round(decimal value, int decimalPlaces)
        {
            return Math.Round(value, Math.Max(0, Math.Min(28, decimalPlaces)), MidpointRounding.AwayFromZero);
        }

        internal static string Format(decimal value, int decimalPlaces, bool useCurrentCulture)
        {
            return value.ToString("F" + Math.Max(0, decimalPlaces), Culture(useCurrentCulture));
        }

        private static CultureInfo Culture(bool useCurrentCulture)
        {
            return useCurrentCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
        }
    }
}
