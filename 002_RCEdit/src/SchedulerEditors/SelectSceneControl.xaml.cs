/*
 * A combo box editor for a Scene that keeps the selection and DataContext in step: selecting a
 * scene writes it to DataContext, and a Scene DataContext becomes the selection. The list holds
 * the active project's scenes that pass IsConsistent, in project order, and is rebuilt on Loaded
 * and on each Language change reported by WorkspaceOptions. A selected scene with a null or empty
 * key clears DataContext.
 */
using RCEdit.Core;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RCEdit.SchedulerEditors
{

    /// <summary>
    /// Interaction logic for SelectSceneControl.xaml
    /// </summary>
    [Butler.Library.Processors.GUI.Scheduler_GUI.EditorType(typeof(Core.Scene))]
    public partial class SelectSceneControl : ComboBox
    {
        private Scene emptyScene = new Scene("");
        /// <summary>
        /// Cleared before a rebuild; SelectionChanged always sets it back to true, so exactly one
        /// event skips the write.
        /// </summary>
        private bool updateDataContext = true;
        /// <summary>
        /// The shared WorkspaceOptions instance is subscribed to while the control is loaded only,
        /// so the singleton does not keep the control alive.
        /// </summary>
        public SelectSceneControl()
        {
            InitializeComponent();
            // The metadata default is one collection shared by every instance, so each control
            // gets its own.
            Values = new ObservableCollection<Core.Scene>();
        }

        public static readonly DependencyProperty ValuesProperty =
        DependencyProperty.Register("Values", typeof(ObservableCollection<Core.Scene>), typeof(SelectSceneControl), new PropertyMetadata(new ObservableCollection<Scene>()));

        public ObservableCollection<Core.Scene> Values
        {
            get { return (ObservableCollection<Core.Scene>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>
        /// A new collection is built on every call, so assigning it replaces the list instead of
        /// editing the current one.
        /// </summary>
        private ObservableCollection<Scene> GetScenes()
        {
            ObservableCollection<Scene> scenes = new ObservableCollection<Scene>();
            foreach (Scene s in Core.Project.ActiveProject.Scenes)
            {
                if (s.IsConsistent())
                {
                        scenes.Add(s);
                }
            }
            return scenes;
        }

        private void CustomList_Loaded(object sender, RoutedEventArgs e)
        {
            Values = GetScenes();
            updateDataContext = false;
            // Whichever SelectionChanged comes first is skipped and re-arms the flag, so an event
            // from restoring the selection writes DataContext again.
            var previousValue = DataContext;
            SelectedItem = null;
            SelectedItem = previousValue;//otherwise DataContext stays empty
            updateDataContext = true;
            // Subscribed while loaded; Unloaded unsubscribes.
            WorkspaceOptions.Instance.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);
        }

        private void CustomList_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate removes the handler because delegates compare equal by target and
            // method.
            WorkspaceOptions.Instance.PropertyChanged -= new PropertyChangedEventHandler(Instance_PropertyChanged);
        }

        private void CustomList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection or one that isn't a Scene leaves DataContext unchanged, even when
            // the flag is set.
            if (updateDataContext)
            {
                Scene scene = SelectedItem as Scene;
                if (scene != null)
                {
                    if (string.IsNullOrEmpty(scene.Key))
                    {
                        DataContext = null;
                    }
                    else
                    {
                        DataContext = SelectedItem;
                    }
                }
            }
            updateDataContext = true;
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Language":
                    // The previous value here comes from SelectedItem, and the flag is left for
                    // SelectionChanged to reset.
                    updateDataContext = false;
                    Values = GetScenes();
                    var previousValue = SelectedItem;
                    SelectedItem = null;
                    SelectedItem = previousValue;//otherwise DataContext stays empty
                    break;
            }
        }

        private void CustomList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Values that aren't a Scene, null included, leave the selection as it is.
            if(DataContext is Core.Scene)
                SelectedItem = DataContext;
        }
    }
}
