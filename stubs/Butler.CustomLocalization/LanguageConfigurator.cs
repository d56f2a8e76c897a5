// Stand-in for the Butler.CustomLocalization.GUI LanguageConfigurator used by RCEdit: toggles, adds and removes project languages.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Butler.Library.CustomLocalization;

namespace Butler.CustomLocalization.GUI
{
    public class LanguageConfigurator : UserControl
    {
        private readonly StackPanel _Rows = new StackPanel();
        private readonly TextBox _NewId = new TextBox { MaxLength = 2 };
        private ObservableCollection<Language> _Languages;

        public event EventHandler<LanguageUpdatedEventArgs> ItemUpdated;

        public LanguageConfigurator()
        {
            Button add = new Button { Content = "Add" };
            add.Click += Add_Click;
            DockPanel.SetDock(add, Dock.Right);
            DockPanel addRow = new DockPanel();
            addRow.Children.Add(add);
            addRow.Children.Add(_NewId);

            StackPanel panel = new StackPanel();
            panel.Children.Add(_Rows);
            panel.Children.Add(addRow);
            Content = panel;
        }

        public ObservableCollection<Language> Languages
        {
            get { return _Languages; }
            set
            {
                if (null != _Languages)
                    _Languages.CollectionChanged -= Languages_CollectionChanged;
                _Languages = value;
                if (null != _Languages)
                    _Languages.CollectionChanged += Languages_CollectionChanged;
                Rebuild();
            }
        }

        private void Languages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            _Rows.Children.Clear();
            if (null == _Languages)
                return;
            foreach (Language lang in _Languages)
            {
                CheckBox box = new CheckBox { Content = lang.DisplayName + " (" + lang.Id + ")", IsChecked = lang.IsActive };
                Language target = lang;
                box.Click += (s, e) =>
                {
                    target.IsActive = true == box.IsChecked;
                    OnItemUpdated();
                };
                Button remove = new Button { Content = "Remove" };
                remove.Click += (s, e) =>
                {
                    _Languages.Remove(target);
                    OnItemUpdated();
                };
                DockPanel.SetDock(remove, Dock.Right);
                DockPanel row = new DockPanel();
                row.Children.Add(remove);
                row.Children.Add(box);
                _Rows.Children.Add(row);
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string id = _NewId.Text.Trim().ToLowerInvariant();
            if (null == _Languages || 2 != id.Length)
                return;
            Language lang = new Language(id, true);
            if (_Languages.Contains(lang))
                return;
            _Languages.Add(lang);
            _NewId.Text = "";
            OnItemUpdated();
        }

        private void OnItemUpdated()
        {
            if (null != ItemUpdated)
                ItemUpdated(this, new LanguageUpdatedEventArgs());
        }
    }
}
