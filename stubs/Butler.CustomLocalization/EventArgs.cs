// Stand-in for the Butler.Library.CustomLocalization event argument classes used by RCEdit.
using System;

namespace Butler.Library.CustomLocalization
{
    public class BeforePropertyChangedEventArgs : EventArgs
    {
        public BeforePropertyChangedEventArgs(string propertyName, object oldValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
        }

        public string PropertyName { get; private set; }

        public object OldValue { get; private set; }
    }

    public class ItemUpdatedEventArgs : EventArgs
    {
        public ItemUpdatedEventArgs(LocalizedItem item)
        {
            Item = item;
        }

        public LocalizedItem Item { get; private set; }
    }

    public class LanguageUpdatedEventArgs : EventArgs
    {
    }
}
