using System.Linq;
using System.Windows;
using System.Windows.Controls;

using RCEdit.Core;
using RCEdit.Persistence;

namespace RCEdit.Layer_GUI
{
    /// <summary>
    /// Lets the user pick the template of a new layer and name it. The caller reads cboLayers
    /// (selected template Layer) and txtLayer (name) after an OK.
    /// </summary>
    public partial class LayerSelectionWindow : Window
    {
        public LayerSelectionWindow()
        {
            InitializeComponent();

            // GetVisibleTemplates is deferred and checks the feature parameters on every
            // enumeration, so it is read once here.
            cboLayers.ItemsSource = Library.Instance.GetVisibleTemplates().ToList();
            if (cboLayers.Items.Count > 0)
            {
                cboLayers.SelectedIndex = 0;
            }
        }

        private void cboLayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The template name is offered as the name of the new layer.
            Layer template = cboLayers.SelectedItem as Layer;
            if (null != template)
            {
                txtLayer.Text = template.Name;
                txtLayer.SelectAll();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The caller clones the selected template, so OK needs one.
            if (null == cboLayers.SelectedItem)
            {
                return;
            }
            DialogResult = true;
        }
    }
}
