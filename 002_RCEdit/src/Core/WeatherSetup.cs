using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RCEdit.Core
{
    /// <summary>
    /// The weather display modes and weather infos of the library, and which of them the user
    /// chose.
    /// </summary>
    public class WeatherSetup
    {
        private ObservableCollection<WeatherDisplayMode> _DisplayModes;
        private List<WeatherInfo> _DisplayInfo;
        private WeatherDisplayMode _CurrentDisplayMode;

        public WeatherSetup()
        {
            _DisplayModes = new ObservableCollection<WeatherDisplayMode>();
            _DisplayInfo = new List<WeatherInfo>();
        }

        public ObservableCollection<WeatherDisplayMode> DisplayModes
        {
            get { return _DisplayModes; }
        }

        public List<WeatherInfo> DisplayInfo
        {
            get { return _DisplayInfo; }
        }

        /// <summary>
        /// The chosen display mode. Until one is set, it is the mode whose ID the workspace
        /// options hold (the one saved in the user settings), or null.
        /// </summary>
        public WeatherDisplayMode CurrentDisplayMode
        {
            get
            {
                if (null == _CurrentDisplayMode)
                {
                    int id = WorkspaceOptions.Instance.WeatherDisplayModeID;
                    _CurrentDisplayMode = _DisplayModes.FirstOrDefault(mode => mode.ID == id);
                }
                return _CurrentDisplayMode;
            }
            set { _CurrentDisplayMode = value; }
        }

        public void Clear()
        {
            _DisplayModes.Clear();
            _DisplayInfo.Clear();
            _CurrentDisplayMode = null;
        }

        /// <summary>
        /// The weather infos marked as used, in library order.
        /// </summary>
        public IEnumerable<WeatherInfo> GetDisplayedInfo()
        {
            return _DisplayInfo.Where(info => info.IsUsed);
        }
    }
}
