using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace RCEdit.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// The reverse of string.Format: returns the parts of the text that stand at the
        /// placeholders of the format, indexed by placeholder number. For example "25 %" with the
        /// format "{0} %" gives { "25" }. Whitespace in the format matches any whitespace (or
        /// none) and the parts are trimmed. A text that does not fit the format gives an empty
        /// array.
        /// </summary>
        public static string[] ParseExact(this string text, string format)
        {
            StringBuilder pattern = new StringBuilder("^");
            List<int> indexes = new List<int>();
            int maxIndex = -1;
            bool inWhitespace = false;
            int pos = 0;
            while (pos < format.Length)
            {
                char c = format[pos];
                if ('{' == c && pos + 1 < format.Length && '{' == format[pos + 1])
                {
                    pattern.Append(Regex.Escape("{"));
                    inWhitespace = false;
                    pos += 2;
                }
                else if ('}' == c && pos + 1 < format.Length && '}' == format[pos + 1])
                {
                    pattern.Append(Regex.Escape("}"));
                    inWhitespace = false;
                    pos += 2;
                }
                else if ('{' == c)
                {
                    // A placeholder such as {0}, {1,5} or {0:F1}; only its number matters here.
                    int end = format.IndexOf('}', pos);
                    if (end < 0)
                    {
                        throw new FormatException("Input string was not in a correct format.");
                    }
                    string item = format.Substring(pos + 1, end - pos - 1);
                    int separator = item.IndexOfAny(new char[] { ',', ':' });
                    int index = int.Parse(separator < 0 ? item : item.Substring(0, separator));
                    indexes.Add(index);
                    maxIndex = Math.Max(maxIndex, index);
                    pattern.Append("(.*?)");
                    inWhitespace = false;
                    pos = end + 1;
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (!inWhitespace)
                    {
                        pattern.Append(@"\s*");
                        inWhitespace = true;
                    }
                    pos++;
                }
                else
                {
                    pattern.Append(Regex.Escape(c.ToString()));
                    inWhitespace = false;
                    pos++;
                }
            }
            pattern.Append("$");

            Match match = Regex.Match(text, pattern.ToString(), RegexOptions.Singleline);
            if (!match.Success)
            {
                return new string[0];
            }

            string[] values = new string[maxIndex + 1];
            for (int i = 0; i < indexes.Count; i++)
            {
                // A number used twice keeps the part of its first place.
                if (null == values[indexes[i]])
                {
                    values[indexes[i]] = match.Groups[i + 1].Value.Trim();
                }
            }
            for (int i = 0; i < values.Length; i++)
            {
                if (null == values[i])
                {
                    values[i] = "";
                }
            }
            return values;
        }
    }
}
