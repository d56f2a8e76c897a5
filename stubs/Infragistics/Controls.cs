// Stand-in for Infragistics.Windows.Controls(.Events) used by RCEdit: the tab control, selection type and command event args.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Infragistics.Windows.Controls
{
    public class XamTabControl : TabControl
    {
        private bool started;

        // Hosted controls expect their first Loaded at start-up: every tab is shown once, then the selection is restored.
        public XamTabControl()
        {
            Loaded += (s, e) =>
            {
                if (started) return;
                started = true;
                ShowTab(0, SelectedItem);
            };
        }

        // One tab per dispatcher step, below Loaded priority, so each tab's Loaded runs before the next is selected.
        private void ShowTab(int index, object selected)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (index >= Items.Count)
                {
                    SelectedItem = selected;
                    return;
                }
                SelectedIndex = index;
                UpdateLayout();
                ShowTab(index + 1, selected);
            }));
        }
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
