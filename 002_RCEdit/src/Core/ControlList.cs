using System;
using System.Collections.Generic;

namespace RCEdit.Core
{
    /// <summary>
    /// The values a function steps through on one button (Library.xml ControlListValues); each
    /// item gets its own picture.
    /// </summary>
    public class ControlList : ICloneable
    {
        public ControlList()
        {
            Items = new List<ControlListItem>();
        }

        /// <summary>
        /// Key of the function the list belongs to
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Source of items added at generation time, e.g. "Language" adds one item per active
        /// project language
        /// </summary>
        public string Dependency { get; set; }

        public List<ControlListItem> Items { get; private set; }

        /// <summary>
        /// The items are cloned, so filling the copy leaves the library list as it is.
        /// </summary>
        public object Clone()
        {
            ControlList clone = new ControlList();
            clone.Reference = this.Reference;
            clone.Dependency = this.Dependency;
            foreach (ControlListItem item in Items)
            {
                clone.Items.Add((ControlListItem)item.Clone());
            }
            return clone;
        }
    }
}
