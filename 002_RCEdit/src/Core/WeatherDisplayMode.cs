namespace RCEdit.Core
{
    /// <summary>
    /// A way of showing the weather on the controller, with the symbol that stands for it and the
    /// number of weather infos it can show.
    /// </summary>
    public class WeatherDisplayMode : BaseElement
    {
        private string _SymbolPath;
        private int _SymbolWidth;
        private int _SymbolHeight;
        private int _MaxInfo;

        public string SymbolPath
        {
            get { return _SymbolPath; }
            set { _SymbolPath = value; }
        }

        public int SymbolWidth
        {
            get { return _SymbolWidth; }
            set { _SymbolWidth = value; }
        }

        public int SymbolHeight
        {
            get { return _SymbolHeight; }
            set { _SymbolHeight = value; }
        }

        /// <summary>
        /// How many weather infos can be shown at once.
        /// </summary>
        public int MaxInfo
        {
            get { return _MaxInfo; }
            set { _MaxInfo = value; }
        }
    }
}
