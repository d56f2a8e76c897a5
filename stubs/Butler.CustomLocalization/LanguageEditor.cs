// Stand-in for the Butler.CustomLocalization.GUI LanguageEditor used by RCEdit: one text box per active language of Languages, editing Names.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Butler.Library.CustomLocalization;

namespace Butler.CustomLocalization.GUI
{
    public class LanguageEditor : UserControl
    {
        private readonly TextBlock _TitleBlock = new TextBlock();
        private readonly StackPanel _Rows = new StackPanel();
        private ObservableCollection<Language> _Languages;
        private LocalizedResource _Names;
        private int _MaxLength;

        public event EventHandler<ItemUpdatedEventArgs> ItemUpdated;

        public LanguageEditor()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(_TitleBlock);
            panel.Children.Add(_Rows);
            Content = panel;
        }

        public ObservableCollection<Language> Languages
        {
            get { return _Languages; }
            set { _Languages = value; Rebuild(); }
        }

        public LocalizedResource Names
        {
            get { return _Names; }
            set { _Names = value; Rebuild(); }
        }

        public string Title
        {
            get { return _TitleBlock.Text; }
            set { _TitleBlock.Text = value; }
        }

        // 0 means no limit, as for TextBox.MaxLength.
        public int MaxLength
        {
            get { return _MaxLength; }
            set
            {
                _MaxLength = value;
                foreach (DockPanel row in _Rows.Children)
                    ((TextBox)row.Children[1]).MaxLength = value;
            }
        }

        private void Rebuild()
        {
            _Rows.Children.Clear();
            LocalizedResource names = _Names;
            if (null == names || null == _Languages)
                return;
            foreach (Language lang in _Languages)
            {
                if (!lang.IsActive)
                    continue;
                string id = lang.Id;
                TextBlock name = new TextBlock { Text = lang.DisplayName, Width = 100 };
                DockPanel.SetDock(name, Dock.Left);
                TextBox box = new TextBox { Text = names.GetString(id), MaxLength = _MaxLength };
                box.TextChanged += (s, e) =>
                {
                    names.SetString(id, box.Text);
                    if (null != ItemUpdated)
                        ItemUpdated(this, new ItemUpdatedEventArgs(names.First(i => i.LanguageKey == id)));
                };
                DockPanel row = new DockPanel();
                row.Children.Add(name);
                row.Children.Add(box);
                _Rows.Children.Add(row);
            }
        }
    }
}
