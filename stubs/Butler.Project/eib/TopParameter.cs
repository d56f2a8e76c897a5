// Stand-in for the Butler.Project.eib TopParameter used by RCEdit: a parameter page and its currently visible parameters.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Butler.Project.eib
{
    public class TopParameter
    {
        private readonly ObservableCollection<DeviceParameter> valueParameters = new ObservableCollection<DeviceParameter>();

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
    }
}
