using System;

namespace RCEdit.Hierarchy
{
    /// <summary>
    /// The item added to or removed from an EventList.
    /// </summary>
    public class EventListEventArgs<T> : EventArgs
    {
        public EventListEventArgs(T listItem)
        {
            ListItem = listItem;
        }

        public T ListItem { get; private set; }
    }
}
