// Stand-in for the Infragistics.Windows.DataPresenter XamDataGrid used by RCEdit: lists its DataSource as records and cells in a plain Grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter.Events;

namespace Infragistics.Windows.DataPresenter
{
    public class XamDataGrid : OneChildControl
    {
        private readonly Grid _table = new Grid();
        private readonly ScrollViewer _view = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly List<Record> _records = new List<Record>();
        private readonly List<FieldLayout> _layouts = new List<FieldLayout>();
        private IEnumerable _dataSource;
        private Cell _activeCell;
        private Record _activeRecord;
        private Field _sortField;

        static XamDataGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XamDataGrid), new FrameworkPropertyMetadata(typeof(XamDataGrid)));
        }

        public XamDataGrid()
        {
            Records = new RecordCollection(this, _records);
            FieldLayouts = _layouts.AsReadOnly();
            RecordManager = new RecordManager();
            FieldLayoutSettings = new FieldLayoutSettings();
            _view.Content = _table;
            SetRoot(_view);
            // Bubbling and handledEventsToo: runs after the caller's PreviewMouseDown handlers.
            AddHandler(MouseDownEvent, new MouseButtonEventHandler(OnAnyMouseDown), true);
        }

        public event EventHandler<FieldLayoutInitializedEventArgs> FieldLayoutInitialized;
        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;
        public event EventHandler<CellActivatedEventArgs> CellActivated;
        public event EventHandler<CellDeactivatingEventArgs> CellDeactivating;
        public event EventHandler<InitializeRecordEventArgs> InitializeRecord;
        public event EventHandler<SortingEventArgs> Sorting;
        public event EventHandler<ExecutingCommandEventArgs> ExecutingCommand;
        public event EventHandler<ExecutedCommandEventArgs> ExecutedCommand;

        public bool AutoFit { get; set; }

        /// <summary>
        /// Stored but never read in this stub, so no group-by area is shown, whereas Infragistics
        /// places its group-by area by this value.
        /// </summary>
        public GroupByAreaLocation GroupByAreaLocation { get; set; }

        public FieldLayoutSettings FieldLayoutSettings { get; private set; }

        public IList<FieldLayout> FieldLayouts { get; private set; }

        public RecordCollection Records { get; private set; }

        public RecordManager RecordManager { get; private set; }

        // Every assignment rebuilds fields and records (a DataView gives one field per column).
        public IEnumerable DataSource
        {
            get { return _dataSource; }
            set
            {
                // A plain CLR property here, so it cannot be the target of a binding, unlike the
                // Infragistics DataSource, which is a dependency property.
                _dataSource = value;
                Load();
            }
        }

        public Cell ActiveCell
        {
            get { return _activeCell; }
            set { Activate(value); }
        }

        public Record ActiveRecord
        {
            get { return _activeRecord; }
            set
            {
                _activeRecord = value;
                if (_activeCell != null && _activeCell.Record != value)
                {
                    _activeCell = null;
                }
                ShowSelection();
            }
        }

        // Returns false when the command cannot move the active cell.
        public bool ExecuteCommand(RoutedCommand command)
        {
            ExecutingCommandEventArgs executing = new ExecutingCommandEventArgs(command);
            if (ExecutingCommand != null)
            {
                ExecutingCommand(this, executing);
            }
            if (executing.Handled)
            {
                return true;
            }
            Cell target = Target(command);
            if (target == null || !Activate(target))
            {
                return false;
            }
            if (ExecutedCommand != null)
            {
                ExecutedCommand(this, new ExecutedCommandEventArgs(command));
            }
            return true;
        }

        private Cell Target(RoutedCommand command)
        {
            IList<DataRecord> rows = RecordManager.Sorted;
            List<Cell> cells = rows.SelectMany(r => r.Cells).ToList();
            if (cells.Count == 0)
            {
                return null;
            }
            int pos = cells.IndexOf(_activeCell);
            if (command == DataPresenterCommands.CellFirstDisplayed || (pos < 0 && command == DataPresenterCommands.CellNextByTab))
            {
                return cells[0];
            }
            if (command == DataPresenterCommands.CellLastDisplayed || (pos < 0 && command == DataPresenterCommands.CellPreviousByTab))
            {
                return cells[cells.Count - 1];
            }
            if (pos < 0)
            {
                return null;
            }
            if (command == DataPresenterCommands.CellNextByTab)
            {
                return pos + 1 < cells.Count ? cells[pos + 1] : null;
            }
            if (command == DataPresenterCommands.CellPreviousByTab)
            {
                return pos > 0 ? cells[pos - 1] : null;
            }
            if (command == DataPresenterCommands.CellBelow)
            {
                int row = rows.IndexOf(_activeCell.Record);
                return row + 1 < rows.Count ? rows[row + 1].Cells[_activeCell.Field.Index] : null;
            }
            // Other commands find no target, so ExecuteCommand returns false for them here, though
            // the Infragistics grid carries out many more DataPresenterCommands.
            return null;
        }

        private bool Activate(Cell cell)
        {
            if (cell == _activeCell)
            {
                return true;
            }
            if (_activeCell != null && CellDeactivating != null)
            {
                CellDeactivatingEventArgs args = new CellDeactivatingEventArgs(_activeCell);
                CellDeactivating(this, args);
                if (args.Cancel)
                {
                    return false;
                }
            }
            _activeCell = cell;
            if (cell != null)
            {
                _activeRecord = cell.Record;
            }
            ShowSelection();
            if (cell != null && CellActivated != null)
            {
                CellActivated(this, new CellActivatedEventArgs(cell));
            }
            return true;
        }

        internal void OnSelectionChanged(object item)
        {
            Record record = item as Record;
            Cell cell = item as Cell;
            bool single = record != null
                ? FieldLayoutSettings.SelectionTypeRecord == Controls.SelectionType.Single || FieldLayoutSettings.MaxSelectedRecords == 1
                : FieldLayoutSettings.SelectionTypeCell == Controls.SelectionType.Single;
            if (single && (record != null ? record.Selected : cell.Selected))
            {
                foreach (DataRecord r in _records)
                {
                    if (record != null && r != record)
                    {
                        r.Selected = false;
                    }
                    foreach (Cell c in r.Cells.Where(c => cell != null && c != cell))
                    {
                        c.Selected = false;
                    }
                }
            }
            ShowSelection();
            if (SelectedItemsChanged != null)
            {
                SelectedItemsChanged(this, new SelectedItemsChangedEventArgs());
            }
        }

        private void Load()
        {
            Cell oldActive = _activeCell;
            List<int> selected = _records.Where(r => r.Selected).Select(r => r.Index).ToList();
            _records.Clear();
            _layouts.Clear();
            _activeCell = null;
            _activeRecord = null;
            _sortField = null;
            if (_dataSource != null)
            {
                PropertyDescriptorCollection props = ItemProperties(_dataSource);
                DataView view = _dataSource as DataView;
                List<Field> fields = new List<Field>();
                foreach (PropertyDescriptor p in props)
                {
                    string label = view != null && view.Table.Columns.Contains(p.Name) ? view.Table.Columns[p.Name].Caption : p.DisplayName;
                    fields.Add(new Field(p, fields.Count, label));
                }
                // All items share this one layout, built from the source's item properties,
                // whereas Infragistics can create a separate field layout for each item type.
                FieldLayout layout = new FieldLayout(fields);
                _layouts.Add(layout);
                if (FieldLayoutInitialized != null)
                {
                    FieldLayoutInitialized(this, new FieldLayoutInitializedEventArgs());
                }
                foreach (object item in _dataSource)
                {
                    DataRecord r = new DataRecord(this, _records.Count, item, layout);
                    r.Selected = selected.Contains(r.Index);
                    _records.Add(r);
                    if (InitializeRecord != null)
                    {
                        InitializeRecord(this, new InitializeRecordEventArgs(r));
                    }
                }
                // Keep the active cell at the same row and column.
                if (oldActive != null && oldActive.Record.Index < _records.Count && oldActive.Field.Index < fields.Count)
                {
                    _activeCell = ((DataRecord)_records[oldActive.Record.Index]).Cells[oldActive.Field.Index];
                    _activeRecord = _activeCell.Record;
                }
            }
            Sort(true);
        }

        private static PropertyDescriptorCollection ItemProperties(IEnumerable source)
        {
            ITypedList typed = source as ITypedList;
            if (typed != null)
            {
                return typed.GetItemProperties(null);
            }
            Type itemType = source.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0]).FirstOrDefault();
            if (itemType != null)
            {
                return TypeDescriptor.GetProperties(itemType);
            }
            return PropertyDescriptorCollection.Empty;
        }

        internal void Sort(bool rebuild)
        {
            IOrderedEnumerable<DataRecord> order = _records.Cast<DataRecord>()
                .OrderBy(r => r.FixedLocation == FixedRecordLocation.FixedToTop ? 0 : 1);
            if (_sortField != null)
            {
                int index = _sortField.Index;
                order = order.ThenBy(r => r.Cells[index].ConvertedValue, Comparer<object>.Create(CompareValues));
            }
            List<DataRecord> sorted = order.ToList();
            // Rebuild only when the order changed, so focus inside the cells stays put.
            if (rebuild || !sorted.SequenceEqual(RecordManager.Sorted))
            {
                RecordManager.Sorted = sorted.AsReadOnly();
                Build();
            }
        }

        private static int CompareValues(object a, object b)
        {
            if (a is IComparable && b != null && a.GetType() == b.GetType())
            {
                return ((IComparable)a).CompareTo(b);
            }
            return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);
        }

        private void RequestSort(Field field)
        {
            SortingEventArgs args = new SortingEventArgs();
            if (Sorting != null)
            {
                Sorting(this, args);
            }
            if (!args.Cancel)
            {
                // Sorting is always ascending, and a second click on the same label changes
                // nothing, whereas Infragistics toggles the sort direction.
                _sortField = field;
                Sort(false);
            }
        }

        // Header row of LabelPresenters, then one row of CellValuePresenters per record in display order.
        private void Build()
        {
            // Each rebuild discards and recreates every label and cell presenter with no
            // virtualization, unlike the Infragistics grid.
            _table.Children.Clear();
            _table.RowDefinitions.Clear();
            _table.ColumnDefinitions.Clear();
            _view.HorizontalScrollBarVisibility = AutoFit ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            if (_layouts.Count == 0)
            {
                return;
            }
            _table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            foreach (Field f in _layouts[0].Fields)
            {
                _table.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = AutoFit ? new GridLength(1, GridUnitType.Star) : GridLength.Auto,
                    MinWidth = f.Settings.CellMinWidth,
                    MaxWidth = f.Settings.CellMaxWidth
                });
                Place(new LabelPresenter(f) { Content = f.Label }, 0, f.Index);
            }
            foreach (DataRecord r in RecordManager.Sorted)
            {
                _table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                foreach (Cell c in r.Cells)
                {
                    object value = c.ConvertedValue;
                    // A control shown before sits in an old presenter: take it out first.
                    FrameworkElement element = value as FrameworkElement;
                    ContentControl owner = element != null ? element.Parent as ContentControl : null;
                    if (owner != null)
                    {
                        owner.Content = null;
                    }
                    CellValuePresenter p = new CellValuePresenter { Cell = c, Style = c.Field.Settings.CellValuePresenterStyle, Content = value };
                    c.Box = Place(p, _table.RowDefinitions.Count - 1, c.Field.Index);
                }
            }
            ShowSelection();
        }

        private Border Place(FrameworkElement element, int row, int column)
        {
            Border box = new Border { Child = element, BorderThickness = new Thickness(0, 0, 1, 1), BorderBrush = Brushes.LightGray };
            Grid.SetRow(box, row);
            Grid.SetColumn(box, column);
            _table.Children.Add(box);
            return box;
        }

        private void ShowSelection()
        {
            foreach (DataRecord r in _records)
            {
                foreach (Cell c in r.Cells.Where(c => c.Box != null))
                {
                    c.Box.Background = c.Selected || r.Selected ? SystemColors.ControlLightBrush : null;
                    c.Box.BorderBrush = c == _activeCell ? SystemColors.HighlightBrush : Brushes.LightGray;
                }
            }
        }

        // A click on a cell activates it and selects its record; a left click on a label sorts by its field.
        private void OnAnyMouseDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject d = e.OriginalSource as DependencyObject;
            while (d != null && d != this && !(d is CellValuePresenter) && !(d is LabelPresenter))
            {
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            LabelPresenter label = d as LabelPresenter;
            CellValuePresenter presenter = d as CellValuePresenter;
            if (label != null && e.ChangedButton == MouseButton.Left)
            {
                RequestSort(label.Field);
            }
            else if (presenter != null && Activate(presenter.Cell))
            {
                foreach (Record r in _records.Where(r => r != presenter.Cell.Record))
                {
                    r.Selected = false;
                }
                presenter.Cell.Record.IsSelected = true;
                ShowSelection();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Tab)
            {
                bool back = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
                // Only Tab and Shift+Tab move the active cell in this stub, whereas in
                // Infragistics the arrow keys move it too.
                e.Handled = ExecuteCommand(back ? DataPresenterCommands.CellPreviousByTab : DataPresenterCommands.CellNextByTab);
            }
        }
    }
}
