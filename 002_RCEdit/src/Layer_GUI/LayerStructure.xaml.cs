/*
 * Shows or collapses a hidden section and its splitter depending on
 * WorkspaceOptions.DevelopmentMode when the control loads. The very first Loaded event is skipped,
 * and after that the layout is applied once per Loaded/Unloaded cycle.
 */
using System.Windows;
using System.Windows.Controls;

namespace RCEdit.Layer_GUI
{
    /// <summary>
    /// Interaktionslogik für LayerStructure.xaml
    /// </summary>
    public partial class LayerStructure : UserControl
    {
        /// <summary>
        /// Starts true so that the first Loaded event returns without applying any layout.
        /// </summary>
        private bool _IgnoreLoaded = true;
        private bool _IsLoadedFlag = false;

        public LayerStructure()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_IgnoreLoaded)
            {
                _IgnoreLoaded = false;
                return;
            }
            else
            {
                // Guards against repeated Loaded events when no Unloaded event came in between.
                if (_IsLoadedFlag)
                    return;

                _IsLoadedFlag = true;

                if (Core.WorkspaceOptions.DevelopmentMode)
                {
                    // Only development mode raises row 2's MinHeight. The collapsed branch leaves
                    // that MinHeight as it was.
                    this.gridHolder.RowDefinitions[2].MinHeight = 80;
                    this.sectionHidden.Visibility = Visibility.Visible;
                    this.splitter2.Visibility = Visibility.Visible;
                }
                else
                {
                    this.sectionHidden.Visibility = Visibility.Collapsed;
                    this.splitter2.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Lets the next Loaded event apply the layout again. _IgnoreLoaded stays false, so it
            // is not skipped.
            _IsLoadedFlag = false;
        }
    }
}
