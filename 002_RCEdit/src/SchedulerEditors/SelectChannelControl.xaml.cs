/*
 * A combo box editor for a Channel that keeps the selection and DataContext in step: selecting a
 * channel writes it to DataContext, and a Channel DataContext becomes the selection. The list
 * holds the active project's channels that can be used in a scene, rebuilt on Loaded and on each
 * Language change reported by WorkspaceOptions. updateDataContext lets a rebuild restore the
 * previous channel without the first SelectionChanged writing to DataContext.
 */
using RCEdit.Core;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RCEdit.SchedulerEditors
{
    /// <summary>
    /// Interaction logic for SelectChannelControl.xaml
    /// </summary>
    [Butler.Library.Processors.GUI.Scheduler_GUI.EditorType(typeof(Core.Channel))]
    public partial class SelectChannelControl : ComboBox
    {
        /// <summary>
        /// Cleared before a rebuild; SelectionChanged always sets it back to true, so exactly one
        /// event skips the write.
        /// </summary>
        private bool updateDataContext = true;
        /// <summary>
        /// The handler on the WorkspaceOptions singleton is attached while the control is loaded.
        /// </summary>
        public SelectChannelControl()
        {
            InitializeComponent();
            // The metadata default is one collection shared by every instance, so each control
            // gets its own.
            Values = new ObservableCollection<Channel>();
        }

        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register("Values", typeof(ObservableCollection<Channel>), typeof(SelectChannelControl), new PropertyMetadata(new ObservableCollection<Channel>()));

        public ObservableCollection<Channel> Values
        {
            get { return (ObservableCollection<Channel>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        private void CustomList_Loaded(object sender, RoutedEventArgs e)
        {
            ObservableCollection<Channel> channels = new ObservableCollection<Channel>();
            foreach (Channel c in Core.Project.ActiveProject.GetActiveChannels())
            {
                if (c.CanBeUsedInScene())
                {
                    channels.Add(c);
                }
            }
            Values = channels;
            updateDataContext = false;
            // Whichever SelectionChanged comes first is skipped and re-arms the flag, so an event
            // from restoring the selection writes DataContext again.
            var previousValue = DataContext;
            SelectedItem = null;
            SelectedItem = previousValue;//otherwise DataContext stays empty
            updateDataContext = true;
            // Subscribed while loaded; Unloaded unsubscribes.
            WorkspaceOptions.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Instance_PropertyChanged);
        }

        private void CustomList_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate removes the handler because delegates compare equal by target and
            // method.
            WorkspaceOptions.Instance.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Instance_PropertyChanged);
        }

        private void CustomList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (updateDataContext)
            {
                DataContext = SelectedItem;
            }
            updateDataContext = true;
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Language":
                    // The previous value here comes from SelectedItem, and the flag is left for
                    // SelectionChanged to reset.
                    updateDataContext = false;
                    // Filtered by CanBeUsedInScene, like the Loaded path.
                    Values = new ObservableCollection<Channel>(Core.Project.ActiveProject.GetActiveChannels().Where(c => c.CanBeUsedInScene()));
                    var previousValue = SelectedItem;
                    SelectedItem = null;
                    SelectedItem = previousValue;//otherwise DataContext stays empty
                    break;
            }
        }

        private void CustomList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Values that aren't a Channel, null included, leave the selection as it is.
            if(DataContext is Core.Channel)
                SelectedItem = DataContext;
        }
    }
}
