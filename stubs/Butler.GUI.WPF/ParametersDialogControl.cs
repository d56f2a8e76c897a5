// Stand-in for the Butler.GUI.WPF ParametersDialogControl used by RCEdit: a list of the device's parameter pages beside a ParametersEditor.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Butler.Project.eib;

namespace Butler.GUI.WPF.ParameterDialog
{
    public class ParametersDialogControl : UserControl
    {
        private readonly ListBox pages = new ListBox { DisplayMemberPath = "Name", MinWidth = 150 };
        private readonly ParametersEditor editor = new ParametersEditor();
        private object removed;

        public ParametersDialogControl()
        {
            // A local value, so the editor does not inherit the Device: it holds the selected page or null.
            editor.DataContext = null;
            pages.SelectionChanged += Pages_SelectionChanged;
            ((INotifyCollectionChanged)pages.Items).CollectionChanged += Pages_ItemsChanged;
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(pages, Dock.Left);
            panel.Children.Add(pages);
            panel.Children.Add(editor);
            Content = panel;
        }

        public ParametersEditor ParamEditorControl
        {
            get { return editor; }
        }

        // The device removes and adds again the page of a changed value: the editor keeps showing it and
        // it is selected again; if it does not come back, the editor is cleared afterwards.
        private void Pages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            removed = null;
            if (pages.SelectedItem == null && e.RemovedItems.Count == 1 && !pages.Items.Contains(e.RemovedItems[0]))
            {
                removed = e.RemovedItems[0];
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (pages.SelectedItem == null) editor.DataContext = null;
                }));
                return;
            }
            editor.DataContext = pages.SelectedItem;
        }

        private void Pages_ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (removed != null && e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Contains(removed)) pages.SelectedItem = removed;
        }

        // DataContext is the Device; Tag may hold a list of page names not to show (the channel pages).
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != DataContextProperty && e.Property != TagProperty) return;
            Device device = DataContext as Device;
            if (device == null)
            {
                pages.ItemsSource = null;
                return;
            }
            IList<string> hidden = Tag as IList<string>;
            ListCollectionView view = new ListCollectionView(device.TopParameters);
            view.Filter = page => hidden == null || !hidden.Contains(((TopParameter)page).Name);
            pages.ItemsSource = view;
        }
    }
}
