// Stand-in for Infragistics.Windows.Controls(.Events) used by RCEdit: the tab control, selection type and command event args.
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Infragistics.Windows.Controls
{
    public class XamTabControl : TabControl
    {
    }

    public enum SelectionType
    {
        Extended,
        Single
    }
}

namespace Infragistics.Windows.Controls.Events
{
    public class ExecutingCommandEventArgs : EventArgs
    {
        public ExecutingCommandEventArgs(RoutedCommand command)
        {
            Command = command;
        }

        public RoutedCommand Command { get; private set; }

        // True: a handler did the work, the grid skips its own action.
        public bool Handled { get; set; }
    }

    public class ExecutedCommandEventArgs : EventArgs
    {
        public ExecutedCommandEventArgs(RoutedCommand command)
        {
            Command = command;
        }

        public RoutedCommand Command { get; private set; }
    }
}
