namespace RCEdit.Core
{
    /// <summary>
    /// This class holds information about whether preview static info exists for weather variables.
    /// <para>For use in Forecast and Radar packets</para>
    /// </summary>
    public class WeatherInfo : BaseElement, System.ComponentModel.INotifyPropertyChanged
    {
        private string _PreviewInfo;

        /// <summary>
        /// Setting this raises no change notification, so bound views do not refresh when it
        /// changes.
        /// </summary>
        public string PreviewInfo
        {
            get { return _PreviewInfo; }
            set { _PreviewInfo = value; }
        }

        private bool _IsUsed;
        public bool IsUsed
        {
            get
            {
                return _IsUsed;
            }
            set
            {
                _IsUsed = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsUsed"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handles the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        public void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The null check avoids a NullReferenceException when no listener is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
