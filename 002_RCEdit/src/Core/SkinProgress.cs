namespace RCEdit.Core
{
    /// <summary>
    /// progress indicator, value info text or status indicator of a display setting
    /// </summary>
    public class SkinProgress
    {
        private string _TargetType;
        private string _TargetKey;
        private ItemType? _Type;
        private string _RenderType;
        private int _XOffset;
        private int _YOffset;
        private int _ProgressWidth;
        private int _ProgressHeight;
        private string _FontKey;
        private string _PreviewInfo;

        /// <summary>
        /// "Function" or "FunctionType"; null for status indicators
        /// </summary>
        public string TargetType
        {
            get { return _TargetType; }
            set { _TargetType = value; }
        }

        /// <summary>
        /// function key or function type key; null for status indicators
        /// </summary>
        public string TargetKey
        {
            get { return _TargetKey; }
            set { _TargetKey = value; }
        }

        /// <summary>
        /// item type the entry is used for, null for every type
        /// </summary>
        public ItemType? Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        /// <summary>
        /// "Circle", "Bar", "Slider" or "Info"
        /// </summary>
        public string RenderType
        {
            get { return _RenderType; }
            set { _RenderType = value; }
        }

        /// <summary>
        /// horizontal position in the item, 65535 centres it
        /// </summary>
        public int XOffset
        {
            get { return _XOffset; }
            set { _XOffset = value; }
        }

        /// <summary>
        /// vertical position in the item
        /// </summary>
        public int YOffset
        {
            get { return _YOffset; }
            set { _YOffset = value; }
        }

        /// <summary>
        /// width of the indicator (the radius for circles)
        /// </summary>
        public int ProgressWidth
        {
            get { return _ProgressWidth; }
            set { _ProgressWidth = value; }
        }

        /// <summary>
        /// height of the indicator
        /// </summary>
        public int ProgressHeight
        {
            get { return _ProgressHeight; }
            set { _ProgressHeight = value; }
        }

        /// <summary>
        /// key of the font in the library's font mapping
        /// </summary>
        public string FontKey
        {
            get { return _FontKey; }
            set { _FontKey = value; }
        }

        /// <summary>
        /// font of the info text, looked up in the library's font mapping on each read (the
        /// default font when the key is unknown)
        /// </summary>
        public SkinFont Font
        {
            get { return RCEdit.Persistence.Library.Instance.GetFont(FontKey, null); }
        }

        /// <summary>
        /// sample text drawn by "Info" entries in the preview
        /// </summary>
        public string PreviewInfo
        {
            get { return _PreviewInfo; }
            set { _PreviewInfo = value; }
        }
    }
}
