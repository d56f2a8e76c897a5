using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RCEdit.Core
{
    /// <summary>
    /// List class to handle and collect errors during the validation of the configuration.
    /// </summary>
    [SuppressMessage("Microsoft.Usage","CA2227:CollectionPropertiesShouldBeReadOnly",Justification="Equals is used.")]
    public class GenerationErrorHandler : List<GenerationError>
    {
        /// <summary>
        /// Get if an error occured.
        /// </summary>
        public bool IsError
        {
            get
            {
                // Entries with IsError false do not count. An empty list yields false.
                foreach (GenerationError e in this)
                {
                    if (e.IsError)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Format errors.
        /// </summary>
        /// <param name="withItem">Pass true to add item name, otherwise pass false.</param>
        /// <returns>Formatted string.</returns>
        public string FormatErrors(bool withItem)
        {
            // An empty list returns an empty string.
            string error = "";
            foreach (GenerationError e in this)
            {
                // The separator goes only between entries, so "A" and "B" give "A\nB". If the
                // first message is empty, the next entry gets no separator.
                error += "".Equals(error)?"":"\n";
                if (withItem)
                {
                    error += e.Item + ": ";
                }
                error += e.Message;
            }
            return error;
        }
    }
}
