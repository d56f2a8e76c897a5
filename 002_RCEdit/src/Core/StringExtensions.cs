using System;

namespace RCEdit.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// The reverse of string.Format for a format with one placeholder {0}: returns the trimmed
        /// part of the text that stands at the placeholder. For example "25 %" with the format
        /// "{0} %" gives { "25" }. A text that does not fit the format gives an empty array.
        /// </summary>
        public static string[] ParseExact(this string text, string format)
        {
            int index = format.IndexOf("{0}");
            string prefix = format.Substring(0, index).Trim();
            string suffix = format.Substring(index + 3).Trim();
            string trimmed = text.Trim();
            if (trimmed.Length < prefix.Length + suffix.Length
                || !trimmed.StartsWith(prefix, StringComparison.Ordinal)
                || !trimmed.EndsWith(suffix, StringComparison.Ordinal))
            {
                return new string[0];
            }
            return new string[] { trimmed.Substring(prefix.Length, trimmed.Length - prefix.Length - suffix.Length).Trim() };
        }
    }
}
