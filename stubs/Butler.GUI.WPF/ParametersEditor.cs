// Stand-in for the Butler.GUI.WPF ParametersEditor used by RCEdit: one label + text box/combo box row per visible parameter of a TopParameter.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Butler.Project.eib;

namespace Butler.GUI.WPF.ParameterDialog
{
    public class ParametersEditor : UserControl
    {
        private readonly StackPanel rows = new StackPanel();
        private TopParameter shown;

        private bool displayTypeMapping;

        public ParametersEditor()
        {
            ReadOnlyTarget = new ObservableCollection<string>();
            ReadOnlyTarget.CollectionChanged += delegate { Fill(); };
            SymbolMapping = new Dictionary<string, string>();
            TypeMapping = new TypeMappingDictionary();
            TypeMapping.Added += delegate { Fill(); };
            Content = new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public event EventHandler<DevParametersEventArgs> ParameterGotFocus;
        public event EventHandler<DevParamNewValueEventArgs> ParameterLostFocus;
        public event EventHandler ExitOnTab;

        // Shows the TypeMapping icon of each parameter's Target. The rows follow this setting, ReadOnlyTarget
        // and TypeMapping whenever they change.
        public bool DisplayTypeMapping
        {
            get { return displayTypeMapping; }
            set { displayTypeMapping = value; Fill(); }
        }

        // Parameters whose Target is listed here cannot be edited.
        public ObservableCollection<string> ReadOnlyTarget { get; private set; }

        // Symbol key -> image path.
        public Dictionary<string, string> SymbolMapping { get; private set; }

        // Target -> image path, e.g. "ets" -> "/Skin;component/Resources/Images/param_ets.png".
        public TypeMappingDictionary TypeMapping { get; private set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != DataContextProperty) return;
            if (shown != null) shown.ValueParameters.CollectionChanged -= ValueParameters_CollectionChanged;
            shown = DataContext as TopParameter;
            if (shown != null) shown.ValueParameters.CollectionChanged += ValueParameters_CollectionChanged;
            Fill();
        }

        private void ValueParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A parameter replaced by itself only announces a new value: its bound row already shows it.
            if (e.Action == NotifyCollectionChangedAction.Replace && e.OldItems[0] == e.NewItems[0]) return;
            Fill();
        }

        private void Fill()
        {
            rows.Children.Clear();
            if (shown == null) return;
            foreach (DeviceParameter parameter in shown.ValueParameters.ToList())
            {
                rows.Children.Add(CreateRow(parameter));
            }
        }

        private DockPanel CreateRow(DeviceParameter parameter)
        {
            DockPanel row = new DockPanel { Margin = new Thickness(2) };
            string icon;
            if (DisplayTypeMapping && parameter.Target != null && TypeMapping.TryGetValue(parameter.Target, out icon))
            {
                Image image = new Image { Width = 16, Height = 16, Source = new BitmapImage(new Uri("pack://application:,,," + icon)) };
                DockPanel.SetDock(image, Dock.Left);
                row.Children.Add(image);
            }
            Label label = new Label { Content = parameter.Description ?? parameter.Name, Width = 200 };
            DockPanel.SetDock(label, Dock.Left);
            row.Children.Add(label);

            bool readOnly = ReadOnlyTarget.Contains(parameter.Target);
            Control editor;
            if (parameter.Parameter.ParamType.EnumValues.Count > 0)
            {
                ComboBox box = new ComboBox { IsEnabled = !readOnly };
                box.ItemsSource = parameter.Parameter.ParamType.EnumValues.Select(v => v.DisplayedValue).ToList();
                // An enum parameter's value is the index of the chosen entry.
                box.SetBinding(Selector.SelectedIndexProperty, new Binding("Value") { Source = parameter, Mode = BindingMode.TwoWay });
                editor = box;
            }
            else
            {
                TextBox box = new TextBox { IsReadOnly = readOnly };
                box.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = parameter, Mode = BindingMode.OneWay });
                // The focus events are for the text rows only.
                box.GotFocus += (s, e) =>
                {
                    EventHandler<DevParametersEventArgs> handler = ParameterGotFocus;
                    if (handler != null) handler(this, new DevParametersEventArgs(parameter));
                };
                box.LostFocus += (s, e) =>
                {
                    if (!readOnly) parameter.Value = box.Text;
                    EventHandler<DevParamNewValueEventArgs> handler = ParameterLostFocus;
                    if (handler != null) handler(this, new DevParamNewValueEventArgs(parameter, parameter.Value));
                };
                editor = box;
            }
            editor.PreviewKeyDown += Editor_PreviewKeyDown;
            row.Children.Add(editor);
            return row;
        }

        // Tab on the last row leaves the editor.
        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EventHandler handler = ExitOnTab;
            if (e.Key != Key.Tab || Keyboard.Modifiers != ModifierKeys.None || handler == null) return;
            if (((DockPanel)rows.Children[rows.Children.Count - 1]).Children.Contains((UIElement)sender))
            {
                e.Handled = true;
                handler(this, EventArgs.Empty);
            }
        }
    }

    // Reports each mapping added, so that the editor's rows show it.
    public class TypeMappingDictionary : Dictionary<string, string>
    {
        public event EventHandler Added;

        public new void Add(string target, string image)
        {
            base.Add(target, image);
            if (Added != null) Added(this, EventArgs.Empty);
        }
    }
}
