namespace RCEdit.Core
{
    /// <summary>
    /// Symbol-Kategorie für das Codedevice-Tool
    /// </summary>
    public class SymbolCategory
    {
        private string mKey;
        private string mName;
        private int mSortOrder;
        private bool mDoNotInvert;
        private bool mVisible;

        #region Constructor
        /// <summary>
        /// Erstellt eine neue Symbolkategorie mit einem Schlüssel und einem Namen
        /// </summary>
        public SymbolCategory(string key, string name)
        {
            // Key and Name have private setters, so they are fixed once constructed; to change
            // them, create a new category.
            this.Key = key;
            this.Name = name;
            // With the int.MaxValue default, an ascending sort places categories never given an
            // order after every category that has one.
            this.SortOrder = int.MaxValue;
            this.DoNotInvert = false;
            // New categories start visible and with inversion allowed.
            this.Visible = true;
        }    
        #endregion

        #region Key
        /// <summary>
        /// Interner Schlüssel, für verschiedene Übersetzungen müssen für die Schlüssel
        /// die gleichen Namen vergeben werden
        /// </summary>
        public string Key
        {
            // Identify a category by Key, not Name: Name is translated, while Key stays the same
            // across translations.
            get { return this.mKey; }
            private set { this.mKey = value; }
        }

        #endregion

        #region Name
        /// <summary>
        /// Name der Symbolkategorie (übersetzt)
        /// </summary>
        public string Name
        {
            get { return this.mName; }
            private set { this.mName = value; }
        }
        #endregion

        #region SortOrder
        /// <summary>
        /// Sortierreihenfolge, Default = Int.Max
        /// </summary>
        public int SortOrder
        {
            get { return this.mSortOrder; }
            set { this.mSortOrder = value; }
        }
        #endregion

        #region DoNotInvert
        /// <summary>
        /// Symbole in dieser Kategorie sollen nicht invertiert werden 
        /// </summary>
        public bool DoNotInvert
        {
            get { return this.mDoNotInvert; }
            set { this.mDoNotInvert = value; }
        }

        #endregion

        #region Visible
        /// <summary>
        /// Kategorie ist sichtbar
        /// </summary>
        public bool Visible
        {
            get { return this.mVisible; }
            set { this.mVisible = value; }
        }

        #endregion

    }
}
