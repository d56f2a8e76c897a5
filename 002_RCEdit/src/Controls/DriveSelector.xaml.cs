/*
 * Shows a dialog listing drives, each with a checkbox, and collects the drives the user checks
 * into Drives. The constructor binds the list's items to the window's own DataContext, so the
 * caller supplies the drives by setting DataContext. On Loaded, each generated list item is
 * searched for its template checkbox, and that checkbox is tagged with the drive at the same
 * index. The check and uncheck handlers then add or remove the tagged drive, and OK reports
 * success only when at least one drive was checked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.IO;

namespace RCEdit.Controls
{
    /// <summary>
    /// Interaction logic for DriveSelector.xaml
    /// </summary>
    public partial class DriveSelector : Window
    {
        #region Constructor
        public DriveSelector()
        {
            InitializeComponent();
            // Starts empty so that the selection is built only from the user's check events.
            Drives = new List<DriveInfo>();
            // Binding to the "DataContext" path of this window, rather than copying it once, makes
            // the list follow a DataContext assigned after construction.
            Binding b = new Binding("DataContext");
            b.Source = this;
            DriveList.SetBinding(ListBox.ItemsSourceProperty, b);
        }
        #endregion

        #region Members

        private List<DriveInfo> dt;

        List<CheckBox> CheckBoxes = new List<CheckBox>();
        #endregion

        #region Access

        public List<DriveInfo> Drives
        {
            get { return dt; }
            set { dt = value; }
        }
        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetCheckBoxesList();
        }

        #endregion

        #region Helper Methods

        private void SetCheckBoxesList()
        {
            // Only a List<DriveInfo> context is handled; any other type or null leaves every
            // checkbox without a tag, so checking them adds nothing to Drives.
            List<DriveInfo> tmpDriveList = this.DataContext as List<DriveInfo>;
            if (null == tmpDriveList)
                return;

            // Index i addresses both the container and tmpDriveList because ItemsSource is that
            // same list; containers exist only once generated, which is why this runs from Loaded.
            for (int i = 0; i < DriveList.Items.Count; ++i)
            {
                ListBoxItem lItem = (ListBoxItem)DriveList.ItemContainerGenerator.ContainerFromIndex(i);
                ContentPresenter cPresenter = FindVisualChild<ContentPresenter>(lItem);
                CheckBox c = (CheckBox)cPresenter.ContentTemplate.FindName("CheckB", cPresenter);
                c.Tag = tmpDriveList[i];
                if (null != c)
                    CheckBoxes.Add(c);
            }
            
        }


        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of the requested
        /// type, or null when there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                System.Windows.DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        #endregion

        #region GUI

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (null != Drives &&
                Drives.Count > 0)
            {
                // Setting DialogResult closes the window, and ShowDialog then returns this value:
                // true only with a non-empty selection.
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }


        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CheckB_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
            if (null != c)
            { 
                // Get tag
                DriveInfo dt = c.Tag as DriveInfo;
                if (null != dt)
                {
                    this.Drives.Add(dt);
                }
            }

        }

        private void CheckB_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
            if (null != c)
            {
                // Get tag
                DriveInfo dt = c.Tag as DriveInfo;
                if (null != dt)
                {
                    // List.Remove drops the first matching reference and quietly returns false if
                    // the drive is not in the list.
                    this.Drives.Remove(dt);
                }
            }
        }

        #endregion
    }
}
