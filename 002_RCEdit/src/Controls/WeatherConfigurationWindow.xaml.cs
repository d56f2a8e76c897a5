/*
 * Shows the library's weather settings in a dialog and writes the choices back only when OK is
 * pressed. The constructor fills the mode list and one check box per weather info, with the info
 * object in each box's Tag; btnOK_Click reads the Tags back to set IsUsed.
 */
using System.Windows;
using System.Windows.Controls;

using RCEdit.Core;
using RCEdit.Persistence;

namespace RCEdit.Controls
{
    /// <summary>
    /// Edits the library's weather settings: the display mode and which weather infos are shown.
    /// The changes are applied on OK only; WorkspaceOptions.Save stores them in the user settings.
    /// </summary>
    public partial class WeatherConfigurationWindow : Window
    {
        public WeatherConfigurationWindow()
        {
            InitializeComponent();

            WeatherSetup weather = Library.Instance.WeatherSettings;
            cboDisplayMode.ItemsSource = weather.DisplayModes;
            cboDisplayMode.SelectedItem = weather.CurrentDisplayMode;

            foreach (WeatherInfo info in weather.DisplayInfo)
            {
                CheckBox chk = new CheckBox();
                chk.Content = info.Name;
                chk.IsChecked = info.IsUsed;
                // The Tag links each check box to its info, so OK can write the check state back
                // without matching names.
                chk.Tag = info;
                lstInfos.Items.Add(chk);
            }
        }

        private void cboDisplayMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WeatherDisplayMode mode = cboDisplayMode.SelectedItem as WeatherDisplayMode;
            // For example, a mode with MaxInfo 3 shows "Shown information (at most 3)".
            txtInfos.Text = (null == mode) ? "Shown information" : "Shown information (at most " + mode.MaxInfo + ")";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            WeatherSetup weather = Library.Instance.WeatherSettings;
            weather.CurrentDisplayMode = cboDisplayMode.SelectedItem as WeatherDisplayMode;
            foreach (CheckBox chk in lstInfos.Items)
            {
                ((WeatherInfo)chk.Tag).IsUsed = chk.IsChecked == true;
            }
            // Setting DialogResult closes the window, and ShowDialog returns true.
            DialogResult = true;
        }
    }
}
