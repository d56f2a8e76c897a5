// Stand-in for Infragistics.Windows.DataPresenter.Events used by RCEdit: the event args XamDataGrid raises.
using System;

namespace Infragistics.Windows.DataPresenter.Events
{
    /// <summary>
    /// Carries no FieldLayout in this stub, unlike the Infragistics class, which exposes the
    /// initialized layout.
    /// </summary>
    public class FieldLayoutInitializedEventArgs : EventArgs
    {
    }

    public class SelectedItemsChangedEventArgs : EventArgs
    {
    }

    public class CellActivatedEventArgs : EventArgs
    {
        public CellActivatedEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; private set; }
    }

    public class CellDeactivatingEventArgs : EventArgs
    {
        public CellDeactivatingEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; private set; }

        public bool Cancel { get; set; }
    }

    public class InitializeRecordEventArgs : EventArgs
    {
        public InitializeRecordEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; private set; }
    }

    public class SortingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}
