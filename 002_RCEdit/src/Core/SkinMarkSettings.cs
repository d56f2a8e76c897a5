namespace RCEdit.Core
{
    /// <summary>
    /// position of a mark drawn on a button, and for item settings the picture of the mark
    /// </summary>
    public class SkinMarkSettings
    {
        private string _TargetKey;
        private string _SymbolPath;
        private int _XOffset;
        private int _YOffset;

        /// <summary>
        /// create object
        /// </summary>
        public SkinMarkSettings()
        {
            // SkinBackgroundImage.GetMark compares every TargetKey, so it is never null; "" marks
            // the setting used for every function type without an own one.
            this.TargetKey = "";
        }

        /// <summary>
        /// function type key the mark is used for, "" for all
        /// </summary>
        public string TargetKey
        {
            get { return _TargetKey; }
            set { _TargetKey = value; }
        }

        /// <summary>
        /// absolute path of the mark picture (item settings only), null if none
        /// </summary>
        public string SymbolPath
        {
            get { return _SymbolPath; }
            set { _SymbolPath = value; }
        }

        /// <summary>
        /// horizontal offset in pixels
        /// </summary>
        public int XOffset
        {
            get { return _XOffset; }
            set { _XOffset = value; }
        }

        /// <summary>
        /// vertical offset in pixels, a negative value counts up from the bottom edge
        /// </summary>
        public int YOffset
        {
            get { return _YOffset; }
            set { _YOffset = value; }
        }
    }
}
