// Stand-in for the scheduler configurator control used by RCEdit: lists scenarios and edits weekdays, intervals and values.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler;

namespace Butler.Library.Processors.GUI.Scheduler_GUI
{
    public class SchedulerConfigurator : UserControl
    {
        private static readonly DayOfWeek[] days = { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
        private readonly Dictionary<string, SchedulerCategory> categories = new Dictionary<string, SchedulerCategory>();
        private readonly ObservableCollection<SchedulerCategory> categoryList = new ObservableCollection<SchedulerCategory>();
        private readonly ComboBox categoryBox = new ComboBox { DisplayMemberPath = "Name", MinWidth = 100 };
        private readonly ListBox list = new ListBox { MinWidth = 200 };
        private readonly StackPanel details = new StackPanel { Margin = new Thickness(4) };
        private ObservableCollection<SchedulerScenario> scenarios;

        public SchedulerConfigurator()
        {
            categoryBox.ItemsSource = categoryList;
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal };
            bar.Children.Add(categoryBox);
            bar.Children.Add(MakeButton("Add", AddScenario));
            bar.Children.Add(MakeButton("Remove", delegate { if (scenarios != null) scenarios.Remove(list.SelectedItem as SchedulerScenario); }));
            DockPanel.SetDock(bar, Dock.Top);
            DockPanel.SetDock(list, Dock.Left);
            list.SelectionChanged += delegate { ShowScenario(); };
            DockPanel root = new DockPanel();
            root.Children.Add(bar);
            root.Children.Add(list);
            root.Children.Add(new ScrollViewer { Content = details });
            Content = root;
            // Channel programs (a channel, and its values per interval) are offered besides the categories asked for.
            GetSchedulerCategory("Channel");
        }

        public ObservableCollection<SchedulerScenario> Scenarios
        {
            get { return scenarios; }
            set
            {
                if (scenarios != null) scenarios.CollectionChanged -= ScenariosChanged;
                scenarios = value;
                if (value != null)
                {
                    value.CollectionChanged += ScenariosChanged;
                    foreach (SchedulerScenario s in value) s.Owner = value;
                }
                list.ItemsSource = value;
            }
        }

        public SchedulerCategory GetSchedulerCategory(string name)
        {
            SchedulerCategory c;
            if (!categories.TryGetValue(name, out c))
            {
                c = new SchedulerCategory(name);
                categories.Add(name, c);
                categoryList.Add(c);
            }
            return c;
        }

        // Redraws the texts (e.g. after a language change); resetSelection also drops the selected scenario.
        public void RefreshScheduler(bool resetSelection)
        {
            list.Items.Refresh();
            if (resetSelection) list.SelectedItem = null;
            ShowScenario();
        }

        private void ScenariosChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (SchedulerScenario s in e.NewItems) s.Owner = scenarios;
            }
        }

        private void AddScenario(object sender, RoutedEventArgs e)
        {
            SchedulerCategory c = categoryBox.SelectedItem as SchedulerCategory;
            if (c == null || scenarios == null || c.TemplateNewScenario == null) return;
            SchedulerScenario s = c.TemplateNewScenario.Copy();
            s.Category = c.Name;
            scenarios.Add(s);
            list.SelectedItem = s;
        }

        private void ShowScenario()
        {
            details.Children.Clear();
            SchedulerScenario s = list.SelectedItem as SchedulerScenario;
            if (s == null) return;
            SchedulerCategory c = FindCategory(s.Category);
            Type named = EditorManager.FindEditedType(s.Category);
            // A null value takes its type from the category: the template's, else the type named like the
            // category, which is the reference's type when the template has no reference, else the values'.
            object templateReference = c == null ? null : c.TemplateNewScenario.Reference;
            Type referenceType = s.Reference != null ? s.Reference.GetType() : templateReference != null ? templateReference.GetType() : named;
            details.Children.Add(CreateEditor(referenceType, s.Reference, null, v =>
            {
                s.Reference = v;
                list.Items.Refresh();
                Dispatcher.BeginInvoke(new Action(ShowScenario));
            }));
            StackPanel week = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (DayOfWeek d in days)
            {
                CheckBox box = new CheckBox { Content = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(d), Margin = new Thickness(2) };
                box.SetBinding(CheckBox.IsCheckedProperty, new Binding(d + "Active") { Source = s.Period });
                week.Children.Add(box);
            }
            details.Children.Add(week);
            object known = s.Intervals.Select(i => i.Value).FirstOrDefault(v => v != null) ?? (c == null ? null :
                c.DefaultIntervalValue ?? c.TemplateNewScenario.Intervals.Select(i => i.Value).FirstOrDefault(v => v != null));
            // Where the reference is the named type, the values are of the type named like the category with "Value".
            Type valueType = known != null ? known.GetType() : referenceType != named ? named : EditorManager.FindEditedType(s.Category + "Value");
            foreach (SchedulerInterval interval in s.Intervals)
            {
                SchedulerInterval i = interval;
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
                TextBox start = new TextBox { Width = 70 };
                start.SetBinding(TextBox.TextProperty, new Binding("Start") { Source = i });
                row.Children.Add(start);
                CheckBox ignore = new CheckBox { Content = "Ignore", Margin = new Thickness(2) };
                ignore.SetBinding(CheckBox.IsCheckedProperty, new Binding("IgnoreValue") { Source = i });
                row.Children.Add(ignore);
                row.Children.Add(CreateEditor(i.Value != null ? i.Value.GetType() : valueType, i.Value, s.Reference, v => { i.Value = v; s.OnPropertyChanged("Intervals"); }));
                row.Children.Add(MakeButton("x", delegate { s.Intervals.Remove(i); s.OnPropertyChanged("Intervals"); ShowScenario(); }));
                details.Children.Add(row);
            }
            details.Children.Add(MakeButton("Add interval", delegate
            {
                TimeSpan start = s.Intervals.Count == 0 ? TimeSpan.Zero : TimeSpan.FromHours(Math.Min(23, s.Intervals.Max(i => i.Start).TotalHours + 1));
                s.Intervals.Add(new SchedulerInterval { Start = start, Value = c == null ? null : c.DefaultIntervalValue });
                s.Intervals.Sort((a, b) => a.Start.CompareTo(b.Start));
                s.OnPropertyChanged("Intervals");
                ShowScenario();
            }));
        }

        // Looking a category up does not offer it: only the callers' GetSchedulerCategory does.
        private SchedulerCategory FindCategory(string name)
        {
            SchedulerCategory c;
            categories.TryGetValue(name ?? "", out c);
            return c;
        }

        // The editor registered for the type, given the value as DataContext; a text for types without editor.
        private static FrameworkElement CreateEditor(Type type, object value, object tag, Action<object> write)
        {
            Type editorType = type == null ? null : EditorManager.GetEditor(type);
            if (editorType == null)
            {
                return new TextBlock { Text = Convert.ToString(value), MinWidth = 120, Margin = new Thickness(2) };
            }
            FrameworkElement editor = (FrameworkElement)Activator.CreateInstance(editorType);
            editor.MinWidth = 120;
            editor.Tag = tag;
            editor.DataContext = value;
            editor.DataContextChanged += delegate { write(editor.DataContext); };
            ICustomEditor custom = editor as ICustomEditor;
            if (custom != null) custom.ContentValueChanged += delegate { write(editor.DataContext); };
            return editor;
        }

        private static Button MakeButton(string text, RoutedEventHandler click)
        {
            Button b = new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
            b.Click += click;
            return b;
        }
    }
}
