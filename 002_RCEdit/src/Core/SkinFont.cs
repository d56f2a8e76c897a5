using System.Xml.Serialization;
using System.Drawing;
using System.Resources;

namespace RCEdit.Core
{
    /// <summary>
    /// The mighty utility to handle a font in a skin
    /// </summary>
    public class SkinFont
    {
        /// <summary>
        /// Values are stored exactly as given. No setter checks its input, so key, size and family
        /// accept any value, including null or zero.
        /// </summary>
        private string _Key;
        private int _FontSize;
        private string _FontFamily;
        private int _FontID;
        private FontStyle _FontStyle;

        /// <summary>
        /// Constructor, set the defaults
        /// </summary>
        public SkinFont()
        {
            // The default key matches the default family and size. It is stored separately,
            // though, so setting FontSize or FontFamily later leaves Key unchanged.
            Key = "Arial14";
            FontSize = 14;
            FontFamily = "Arial";
            FontID = 0;
            FontStyle = FontStyle.Regular;
        }


        /// <summary>
        /// Get/Set the key
        /// </summary>
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }


        /// <summary>
        /// Get/Set the font size
        /// </summary>
        public int FontSize
        {
            get { return _FontSize; }
            set { _FontSize = value; }
        }

        /// <summary>
        /// Get/Set the font family
        /// </summary>
        public string FontFamily
        {
            get { return _FontFamily; }
            set { _FontFamily = value; }
        }

        /// <summary>
        /// Get/Set the font id
        /// </summary>
        public int FontID
        {
            get { return _FontID; }
            set { _FontID = value; }
        }

        /// <summary>
        /// Get/Set the font style
        /// </summary>
        public FontStyle FontStyle
        {
            get { return _FontStyle; }
            set { _FontStyle = value; }
        }
    }
}
