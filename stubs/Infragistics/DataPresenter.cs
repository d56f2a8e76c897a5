// Stand-in for the Infragistics.Windows.DataPresenter model used by RCEdit: fields, records, cells, settings, commands.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Infragistics.Windows.DataPresenter
{
    public enum AllowRecordFixing
    {
        No,
        Top
    }

    public enum FixedFieldLocation
    {
        Scrollable,
        FixedToNearEdge,
        FixedToFarEdge
    }

    public enum FixedRecordLocation
    {
        Scrollable,
        FixedToTop
    }

    public enum FixedRecordUIType
    {
        None,
        Button
    }

    public enum GroupByAreaLocation
    {
        None,
        AboveDataArea
    }

    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand CellBelow = new RoutedCommand("CellBelow", typeof(DataPresenterCommands));
        public static readonly RoutedCommand CellFirstDisplayed = new RoutedCommand("CellFirstDisplayed", typeof(DataPresenterCommands));
        public static readonly RoutedCommand CellLastDisplayed = new RoutedCommand("CellLastDisplayed", typeof(DataPresenterCommands));
        public static readonly RoutedCommand CellNextByTab = new RoutedCommand("CellNextByTab", typeof(DataPresenterCommands));
        public static readonly RoutedCommand CellPreviousByTab = new RoutedCommand("CellPreviousByTab", typeof(DataPresenterCommands));
    }

    public class FieldLayoutSettings
    {
        public FieldLayoutSettings()
        {
            SelectionTypeRecord = Controls.SelectionType.Extended;
            SelectionTypeCell = Controls.SelectionType.Extended;
        }

        public AllowRecordFixing AllowRecordFixing { get; set; }

        public FixedRecordUIType FixedRecordUIType { get; set; }

        // 0 means no limit; 1 keeps a single selected record.
        public int MaxSelectedRecords { get; set; }

        public Controls.SelectionType SelectionTypeRecord { get; set; }

        public Controls.SelectionType SelectionTypeCell { get; set; }
    }

    public class FieldSettings
    {
        public FieldSettings()
        {
            AllowEdit = true;
            AllowResize = true;
            CellMaxWidth = double.PositiveInfinity;
        }

        public bool AllowEdit { get; set; }

        public bool AllowResize { get; set; }

        public double CellMinWidth { get; set; }

        public double CellMaxWidth { get; set; }

        public Style CellValuePresenterStyle { get; set; }
    }

    public class Field
    {
        internal readonly PropertyDescriptor Descriptor;
        internal readonly string Label;

        internal Field(PropertyDescriptor descriptor, int index, string label)
        {
            Descriptor = descriptor;
            Index = index;
            Label = label;
            Settings = new FieldSettings();
        }

        public string Name
        {
            get { return Descriptor.Name; }
        }

        public int Index { get; private set; }

        public FieldSettings Settings { get; private set; }

        public FixedFieldLocation FixedLocation { get; set; }
    }

    public class FieldCollection : ReadOnlyCollection<Field>
    {
        internal FieldCollection(IList<Field> fields) : base(fields)
        {
        }

        public Field this[string name]
        {
            get { return this.FirstOrDefault(f => f.Name == name); }
        }
    }

    public class FieldLayout
    {
        internal FieldLayout(IList<Field> fields)
        {
            Fields = new FieldCollection(fields);
        }

        public FieldCollection Fields { get; private set; }
    }

    public class Record
    {
        internal readonly XamDataGrid Grid;
        internal bool Selected;

        internal Record(XamDataGrid grid, int index)
        {
            Grid = grid;
            Index = index;
        }

        public int Index { get; private set; }

        public FixedRecordLocation FixedLocation { get; set; }

        public bool IsSelected
        {
            get { return Selected; }
            set
            {
                if (Selected != value)
                {
                    Selected = value;
                    Grid.OnSelectionChanged(this);
                }
            }
        }

        // Records here have no parents: the top record is the record itself.
        public Record UltimateParentRecord
        {
            get { return this; }
        }
    }

    public class DataRecord : Record
    {
        internal DataRecord(XamDataGrid grid, int index, object dataItem, FieldLayout layout) : base(grid, index)
        {
            DataItem = dataItem;
            Cells = new CellCollection(layout.Fields.Select(f => new Cell(this, f)).ToList());
        }

        public object DataItem { get; private set; }

        public CellCollection Cells { get; private set; }
    }

    public class CellCollection : ReadOnlyCollection<Cell>
    {
        internal CellCollection(IList<Cell> cells) : base(cells)
        {
        }

        public Cell this[string name]
        {
            get { return this.FirstOrDefault(c => c.Field.Name == name); }
        }
    }

    public class Cell
    {
        internal Border Box;
        internal bool Selected;

        internal Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        public DataRecord Record { get; private set; }

        public Field Field { get; private set; }

        public XamDataGrid DataPresenter
        {
            get { return Record.Grid; }
        }

        // Read live from the data item.
        public object Value
        {
            get { return Field.Descriptor.GetValue(Record.DataItem); }
        }

        // The value as shown: DBNull becomes null.
        public object ConvertedValue
        {
            // Infragistics gives here the cell value converted to the field's edit type, while
            // this stub converts nothing but DBNull, so the result keeps whatever type the data
            // item's property returns.
            get
            {
                object v = Value;
                return v is DBNull ? null : v;
            }
        }

        public bool IsSelected
        {
            get { return Selected; }
            set
            {
                if (Selected != value)
                {
                    Selected = value;
                    Record.Grid.OnSelectionChanged(this);
                }
            }
        }
    }

    public class RecordCollection : ReadOnlyCollection<Record>
    {
        private readonly XamDataGrid _grid;

        internal RecordCollection(XamDataGrid grid, IList<Record> records) : base(records)
        {
            _grid = grid;
        }

        public void RefreshSort()
        {
            _grid.Sort(false);
        }
    }

    public class RecordManager
    {
        internal RecordManager()
        {
            Sorted = new List<DataRecord>().AsReadOnly();
        }

        // Records in display order: fixed-to-top first, then by the sort field if any.
        public ReadOnlyCollection<DataRecord> Sorted { get; internal set; }
    }

    public class CellValuePresenter : ContentControl
    {
        internal Cell Cell;
    }

    public class LabelPresenter : ContentControl
    {
        internal LabelPresenter(Field field)
        {
            Field = field;
        }

        public Field Field { get; private set; }
    }
}
