// Stand-in for the Butler.Project.eib TopParameter used by RCEdit: a parameter page and its currently visible parameters.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Butler.Project.eib
{
    public class TopParameter
    {
        private readonly ParameterCollection valueParameters = new ParameterCollection();

        internal TopParameter(DeviceParameter page, List<DeviceParameter> members)
        {
            Page = page;
            Members = members;
        }

        public string Name
        {
            get { return Page.Name; }
        }

        public ObservableCollection<DeviceParameter> ValueParameters
        {
            get { return valueParameters; }
        }

        internal DeviceParameter Page { get; private set; }

        // Every parameter below the page (nested pages excluded), ordered by DisplayOrder.
        internal List<DeviceParameter> Members { get; private set; }

        // Raises a Replace of a shown parameter by itself (its value changed).
        internal void Announce(DeviceParameter parameter)
        {
            valueParameters.Announce(parameter);
        }

        // The list itself is not changed, so callers enumerating it while they set values go on.
        private class ParameterCollection : ObservableCollection<DeviceParameter>
        {
            public void Announce(DeviceParameter parameter)
            {
                int index = IndexOf(parameter);
                if (index >= 0) OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, parameter, parameter, index));
            }
        }
    }
}
