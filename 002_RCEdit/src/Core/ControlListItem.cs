/*
 * Holds one control list entry, whose symbol is resolved by its path against the active project's
 * active skin.
 */
using System;
using Butler.Library.CustomLocalization;

namespace RCEdit.Core
{
    public class ControlListItem : ICloneable
    {
        public string SymbolPath { get; set; }
        public string Text { get; set; }
        public Symbol Symbol 
        { 
            // Resolved on every read rather than stored, so the result follows the current active
            // skin.
            get { return Project.ActiveProject.ActiveSkin.FindSymbol(this.SymbolPath); }
        }
        public LocalizedResource FileNames { get; set; }
        public int IconID { get; set; }
        public bool IsLanguageDependent { get; set; }

        /// <summary>
        /// The copy carries only Text and SymbolPath; FileNames, IconID and IsLanguageDependent
        /// keep their defaults.
        /// </summary>
        public object Clone()
        {
            ControlListItem clone = new ControlListItem();
            clone.Text = this.Text;
            clone.SymbolPath = this.SymbolPath;
            return clone;
        }
    }
}
