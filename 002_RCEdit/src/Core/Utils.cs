/*
 * Static helpers for number strings, file paths and logging. They rewrite the current culture's
 * decimal separator to ".", join two paths with exactly one separator, and compute a relative path
 * between two locations. They also configure log4net once from a log4net-config.xml file in a
 * given directory.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

using log4net;
using log4net.Config;

namespace RCEdit.Core
{
    public class Utils
    {
        /// <summary>
        /// Reads CurrencyDecimalSeparator, not NumberDecimalSeparator, of the current culture and
        /// replaces every occurrence. With "," the input "3,5" becomes "3.5" and "1,2,3" becomes
        /// "1.2.3". Null or empty input is returned as is.
        /// </summary>
        public static string ConvertNumberValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            string newValue = value;
            CultureInfo cultureOriginal = CultureInfo.CurrentCulture;
            string decimalSeparatorOriginal = cultureOriginal.NumberFormat.CurrencyDecimalSeparator;
            string decimalSeparatorConvert = ".";

            // The culture already uses ".", so the string is returned untouched.
            if (decimalSeparatorConvert.Equals(decimalSeparatorOriginal))
                return newValue;

            if (value.Contains(decimalSeparatorOriginal))
            {
                newValue = value.Replace(decimalSeparatorOriginal, decimalSeparatorConvert);
            }
            return newValue;
        } 
        
        /// <summary>
        /// If one side is null or empty the other is returned, so two nulls give null. With
        /// separator '\', "a" + "b" gives "a\b", "a\" + "b" gives "a\b", and "a\" + "\b" gives
        /// "a\b".
        /// </summary>
        public static string ConcatenatePath( string strPath1, string strPath2)
        {                 
            if ((strPath1 == null) || (strPath1.Length == 0))
                return strPath2;
            if ((strPath2 == null) || (strPath2.Length == 0))
                return strPath1;

            String zSeperator = Convert.ToString(Path.DirectorySeparatorChar);

            string strPath = strPath1;
            // When both sides carry a separator, the trailing one of the first is dropped to avoid
            // doubling it.
            if ((strPath1.EndsWith(zSeperator)) && (strPath2.StartsWith(zSeperator)))
                return strPath1.Substring(0, strPath1.Length- zSeperator.Length) + strPath2;
            if ((!strPath1.EndsWith(zSeperator)) && (!strPath2.StartsWith(zSeperator)))
                strPath += zSeperator;
            return strPath + strPath2;
        }

        /// <summary>
        /// Splits only on DirectorySeparatorChar and compares segments case-insensitively. For
        /// example, from "C:\a\b" to "C:\a\c\d.txt" the segments [C:,a,b] and [C:,a,c,d.txt] match
        /// through index 1. That gives one ".." for b, then c and d.txt, so the result is
        /// "..\c\d.txt".
        /// </summary>
        public static string RelativePathTo(string fromDirectory, string toPath)
        {
            if (fromDirectory == null)
                throw new ArgumentNullException("fromDirectory");

            if (toPath == null)
                throw new ArgumentNullException("toPath");

            bool isRooted = (Path.IsPathRooted(fromDirectory) && Path.IsPathRooted(toPath));

            if (isRooted)
            {
                // Paths on different roots have no relative form, so toPath is returned unchanged.
                bool isDifferentRoot = (string.Compare(Path.GetPathRoot(fromDirectory), Path.GetPathRoot(toPath), true) != 0);

                if (isDifferentRoot)
                    return toPath;
            }

            StringCollection relativePath = new StringCollection();
            string[] fromDirectories = fromDirectory.Split(Path.DirectorySeparatorChar);

            string[] toDirectories = toPath.Split(Path.DirectorySeparatorChar);

            int length = Math.Min(fromDirectories.Length, toDirectories.Length);

            int lastCommonRoot = -1;

            // find common root
            for (int x = 0; x < length; x++)
            {
                if (string.Compare(fromDirectories[x], toDirectories[x], true) != 0)
                    break;

                lastCommonRoot = x;
            }
            // When not even the first segment matches, toPath is returned. Otherwise each
            // non-empty remaining segment of fromDirectory adds one "..", so a trailing separator
            // adds none.
            if (lastCommonRoot == -1)
                return toPath;

            // add relative folders in from path
            for (int x = lastCommonRoot + 1; x < fromDirectories.Length; x++)
                if (fromDirectories[x].Length > 0)
                    relativePath.Add("..");

            // add to folders to path
            for (int x = lastCommonRoot + 1; x < toDirectories.Length; x++)
                relativePath.Add(toDirectories[x]);

            // create relative path
            string[] relativeParts = new string[relativePath.Count];
            relativePath. CopyTo(relativeParts, 0);

            // Equal paths leave no parts, and the result is an empty string.
            return string.Join(Path.DirectorySeparatorChar.ToString(), relativeParts);
        }

        /// <summary>
        /// Does nothing when the directory is null or empty, or when the log4net repository is
        /// already configured. BasePath and OutputPath are set as global properties before the file
        /// is read, so they are available while it is being applied.
        /// </summary>
        public static void ConfigureLogSettings(string configFileDirectory, string setupBasePath, string outputBasePath)
        {
            // If configFileDirectory is null, it can't be used on Log configuration
            if (String.IsNullOrEmpty(configFileDirectory))
                return;
            // Configure log only if there isn't another instance already working
            if (!LogManager.GetRepository().Configured)
            {
                if (!String.IsNullOrEmpty(setupBasePath))
                {
                    log4net.GlobalContext.Properties["BasePath"] = setupBasePath;
                }
                if (!String.IsNullOrEmpty(outputBasePath))
                {
                    log4net.GlobalContext.Properties["OutputPath"] = outputBasePath;
                }

                // Set Login configuration path
                String configFile = System.IO.Path.Combine(configFileDirectory, "log4net-config.xml");
                // ConfigureAndWatch keeps watching this file and reconfigures logging whenever it
                // changes.
                FileInfo fileInfoXMLConfigFile = new FileInfo(configFile);

                // Configure Log settings form the corresponding configuration file
                XmlConfigurator.ConfigureAndWatch(fileInfoXMLConfigFile);
            }
        }
    }
}
