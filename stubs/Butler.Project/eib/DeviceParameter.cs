// Stand-in for the Butler.Project.eib DeviceParameter used by RCEdit: a parameter value whose changes update the device's visibility.
using System.Collections.Generic;
using System.ComponentModel;
using Butler.Project.ServiceDescription;

namespace Butler.Project.eib
{
    public class DeviceParameter : Descriptor, INotifyPropertyChanged
    {
        private readonly Device device;
        private readonly UIParameter parameter = new UIParameter();
        private string value;
        private bool visible;

        public DeviceParameter(Device device)
        {
            this.device = device;
            Dependents = new List<DeviceParameter>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public UIParameter Parameter
        {
            get { return parameter; }
        }

        public string Target { get; set; }

        public string Value
        {
            get { return value; }
            set
            {
                if (this.value == value) return;
                this.value = value;
                OnPropertyChanged("Value");
                device.ValueChanged(this);
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value) return;
                visible = value;
                OnPropertyChanged("Visible");
            }
        }

        internal DeviceParameter ParentParameter { get; set; }

        internal List<DeviceParameter> Dependents { get; private set; }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
