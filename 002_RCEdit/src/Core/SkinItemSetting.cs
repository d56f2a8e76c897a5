namespace RCEdit.Core
{
    /// <summary>
    /// drawing settings of the items of one type and style (or, when custom, of one function or
    /// function type) for a display size
    /// </summary>
    public class SkinItemSetting
    {
        private ItemType _Type;
        private ItemStyle? _Style;
        private bool _IsCustom;
        private string _TargetType;
        private string _TargetKey;
        private int _ButtonWidth;
        private int _ButtonHeight;
        private int _FrameTop;
        private int _SymbolWidth;
        private int _SymbolHeight;
        private string _FontKey;
        private SkinTextAlign _TextAlign;
        private int _TextXOffset;
        private int _TextYOffset;
        private SkinMarkSettings _Mark;

        /// <summary>
        /// item type the setting is used for
        /// </summary>
        public ItemType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        /// <summary>
        /// item style the setting is used for, null for every style of the type
        /// </summary>
        public ItemStyle? Style
        {
            get { return _Style; }
            set { _Style = value; }
        }

        /// <summary>
        /// true when the setting belongs to a function ("Function") or function type ("FunctionType")
        /// </summary>
        public bool IsCustom
        {
            get { return _IsCustom; }
            set { _IsCustom = value; }
        }

        /// <summary>
        /// "Function" or "FunctionType" for custom settings
        /// </summary>
        public string TargetType
        {
            get { return _TargetType; }
            set { _TargetType = value; }
        }

        /// <summary>
        /// function key or function type key for custom settings
        /// </summary>
        public string TargetKey
        {
            get { return _TargetKey; }
            set { _TargetKey = value; }
        }

        /// <summary>
        /// width of the button picture, centred in the item
        /// </summary>
        public int ButtonWidth
        {
            get { return _ButtonWidth; }
            set { _ButtonWidth = value; }
        }

        /// <summary>
        /// height of the button picture
        /// </summary>
        public int ButtonHeight
        {
            get { return _ButtonHeight; }
            set { _ButtonHeight = value; }
        }

        /// <summary>
        /// distance of the button picture from the top edge of the item
        /// </summary>
        public int FrameTop
        {
            get { return _FrameTop; }
            set { _FrameTop = value; }
        }

        /// <summary>
        /// width a symbol is drawn with
        /// </summary>
        public int SymbolWidth
        {
            get { return _SymbolWidth; }
            set { _SymbolWidth = value; }
        }

        /// <summary>
        /// height a symbol is drawn with
        /// </summary>
        public int SymbolHeight
        {
            get { return _SymbolHeight; }
            set { _SymbolHeight = value; }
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
        /// font of the item text, looked up in the library's font mapping on each read (the
        /// default font when the key is unknown)
        /// </summary>
        public SkinFont Font
        {
            get { return RCEdit.Persistence.Library.Instance.GetFont(FontKey, null); }
        }

        /// <summary>
        /// alignment of the item text
        /// </summary>
        public SkinTextAlign TextAlign
        {
            get { return _TextAlign; }
            set { _TextAlign = value; }
        }

        /// <summary>
        /// horizontal text position in the item
        /// </summary>
        public int TextXOffset
        {
            get { return _TextXOffset; }
            set { _TextXOffset = value; }
        }

        /// <summary>
        /// vertical text position in the item, a negative value counts up from the bottom edge
        /// </summary>
        public int TextYOffset
        {
            get { return _TextYOffset; }
            set { _TextYOffset = value; }
        }

        /// <summary>
        /// mark drawn on the empty pictures of the item, null if none
        /// </summary>
        public SkinMarkSettings Mark
        {
            get { return _Mark; }
            set { _Mark = value; }
        }
    }
}
