/*
 * Shows a status icon with a hover text for an item: Ok clears the icon and hides the text host,
 * while Warning and Error load a warning or error image from the RCEdit assembly resources and
 * show the given text. SetStatusControl is the only public entry point, and each call overwrites
 * what the previous call displayed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using swc = System.Windows.Controls;

namespace RCEdit.Controls
{
    /// <summary>
    /// Interaktionslogik für StateItemControl.xaml
    /// </summary>
    public partial class StateItemControl : UserControl
    {      
        private swc.ToolTip mToolTip = new swc.ToolTip();

        public StateItemControl()
        {
            InitializeComponent();

            // The text host starts hidden, so nothing is shown until SetStatusControl is called
            // with Warning or Error.
            imgToolTip.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Wraps the text in a TextBlock inside a BulletDecorator and sets it as the Content of
        /// imgToolTip, which replaces any earlier text.
        /// </summary>
        private void setToolTip(string txt)
        {
            swc.Primitives.BulletDecorator bd = new swc.Primitives.BulletDecorator();

            TextBlock tb = new TextBlock();
            tb.Text = txt;

            bd.Child = tb;

            imgToolTip.Content = bd;
        }

        #region Public functions
        /// <summary>
        /// Ok hides imgToolTip but leaves its old content in place. A status value without a case
        /// leaves the control unchanged.
        /// </summary>
        public void SetStatusControl(ItemStatus status, string toolTipText)
        {
            switch (status)
            {
                case ItemStatus.Ok:
                    this.imgToolTip.Visibility = Visibility.Hidden;
                    this.stateItemImage.Source = null;
                    break;
                case ItemStatus.Warning:
                    this.imgToolTip.Visibility = Visibility.Visible;
                    setToolTip(toolTipText);
                    
                    // The pack URI resolves to a gif compiled into the RCEdit assembly, and each
                    // call creates a new BitmapImage.
                    this.stateItemImage.Source = new BitmapImage(new Uri("pack://application:,,,/RCEdit;component/Resources/Images/icon_warning.gif"));
                    break;
                case ItemStatus.Error:
                    this.imgToolTip.Visibility = Visibility.Visible;
                    setToolTip(toolTipText);
      
                    this.stateItemImage.Source = new BitmapImage(new Uri("pack://application:,,,/RCEdit;component/Resources/Images/icon_error.gif"));
                    break;
            }
        }
        #endregion
    }
}
