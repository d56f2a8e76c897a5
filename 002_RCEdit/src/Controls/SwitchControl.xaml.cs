/*
 * A combo box that, whenever its DataContext changes, fills itself from the context's ListValues
 * and binds its selected Value two-way to the Val property of the object held in Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RCEdit.Core;


namespace RCEdit.Controls
{
    /// <summary>
    /// Interaction logic for SwitchControl.xaml
    /// </summary>
    public partial class SwitchControl : ComboBox
    {
        public SwitchControl()
        {
            InitializeComponent();
        }

        private void SwitchCtrl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (null != this.DataContext)
            {
                Binding b = new Binding("ListValues");
                // When DataContext is not a FunctionValueFormat, the cast yields null and the
                // binding has no source.
                b.Source = this.DataContext as FunctionValueFormat;
                b.Mode = BindingMode.OneWay;
                this.SetBinding(ComboBox.ItemsSourceProperty, b);

                // Items are displayed by Name, and the selection is read and written through
                // Value.
                this.SelectedValuePath = "Value";
                this.DisplayMemberPath = "Name";

                Binding s = new Binding("Val");
                // Tag is captured at the moment DataContext changes, so it must already be set; a
                // later change to Tag is not followed. PropertyChanged writes each new selection
                // back to Val at once.
                s.Source = this.Tag;
                s.Mode = BindingMode.TwoWay;
                s.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                this.SetBinding(ComboBox.SelectedValueProperty, s);
            }
        }
    }
}
