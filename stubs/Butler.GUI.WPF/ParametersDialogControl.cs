// Stand-in for the Butler.GUI.WPF ParametersDialogControl used by RCEdit: a list of the device's parameter pages beside a ParametersEditor.
using System.Collections.Generic;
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

        public ParametersDialogControl()
        {
            // A local value, so the editor does not inherit the Device: it holds the selected page or null.
            editor.DataContext = null;
            pages.SelectionChanged += (s, e) => editor.DataContext = pages.SelectedItem;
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
