namespace RCEdit.Core
{
    /// <summary>
    /// An element of the library identified by a numeric id and a key, with a localized name.
    /// </summary>
    public class BaseElement
    {
        private int _ID;
        private string _Key;
        private string _Name;

        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// The name in the library language.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
    }
}
