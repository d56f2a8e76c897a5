using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RCEdit.Core
{
    /// <summary>
    /// A picture symbol getting used in summary of functions
    /// </summary>
    public class Symbol
    {
        private string _FileName;
        private string _Name;
        private BitmapImage _Picture;
        private string _Category;
        private int _Id;

        /// <summary>
        /// create object
        /// </summary>
        /// <param name="name">name of symbol</param>
        /// <param name="fileName">filename of picture</param>
        public Symbol(string name, string fileName): this (null, name, fileName)
        {
        }

        /// <summary>
        /// create object
        /// </summary>
        /// <param name="image">image bitmap</param>
        /// <param name="name">name of symbol</param>
        /// <param name="fileName">filename of picture</param>
        public Symbol(BitmapImage image, string name, string fileName)
        {
            // Picture may be null here, because the name-only constructor passes null. Width and
            // Height then throw, so Picture has to be set before they are read.
            this.Picture = image;
            this.Name = name;
            this.FileName = fileName;
        }
        /// <summary>
        /// filename of picture
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        /// <summary>
        /// name of symbol
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// bitmap of image
        /// </summary>
        public BitmapImage Picture
        {
            get { return _Picture; }
            set { _Picture = value; }
        }

        /// <summary>
        /// category of symbol
        /// </summary>
        public string Category
        {
            get { return _Category; }
            set { _Category = value; }
        }

        /// <summary>
        /// name of the picture category that should be used for display
        /// </summary>
        public string CategoryDisplay
        {
            get
            {
                // Category holds a lookup key. The shown name comes from the library entry and
                // falls back to the raw key when the entry is missing or its name is empty. Each
                // read does a fresh lookup.
                SymbolCategory category = RCEdit.Persistence.Library.Instance.GetSymbolCategory(Category);
                if (null != category)
                {
                    string name = category.Name;
                    if (!string.IsNullOrEmpty(name))
                        return name;
                }
                return Category;

            }
        }

        /// <summary>
        /// sortorder of symbol that should be used for display
        /// </summary>
        public int SortOrder
        {

            get
            {
                // Symbols without a known category sort after every categorized one, since
                // Int32.MaxValue is above any other sort order.
                SymbolCategory category = RCEdit.Persistence.Library.Instance.GetSymbolCategory(Category);
                if (null != category)
                    return category.SortOrder;
                else
                    return Int32.MaxValue;
            }
        }

        /// <summary>
        /// visibility flag of symbol
        /// </summary>
        public bool Visible
        {

            get
            {
                // Unknown categories count as visible, so uncategorized symbols are never hidden
                // by this flag.
                SymbolCategory category = RCEdit.Persistence.Library.Instance.GetSymbolCategory(Category);
                if (null != category)
                    return category.Visible;
                else
                    return true;
            }
        }

        /// <summary>
        /// width of the symbol
        /// </summary>
        public int Width
        {
            // BitmapSource.Width is in device-independent units of 1/96 inch and is truncated
            // here, so a 100-pixel-wide image stored at 72 DPI gives 133.
            get { return (int)Picture.Width; }
        }

        /// <summary>
        /// height of the symbol
        /// </summary>
        public int Height
        {
            get { return (int)Picture.Height; }
        }

        /// <summary>
        /// id that references the picture
        /// </summary>
        public int ID
        {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// convert object to readable string
        /// </summary>
        /// <returns>returns string</returns>
        public override string ToString()
        {
            return String.Format("{0}: {1}", Name, FileName);
        }
    }
}
