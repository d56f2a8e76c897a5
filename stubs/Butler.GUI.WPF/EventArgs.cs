// Stand-in for the Butler.GUI.WPF.ParameterDialog event arguments used by RCEdit: the parameter in focus and its entered text.
using System;
using Butler.Project.eib;

namespace Butler.GUI.WPF.ParameterDialog
{
    public class DevParametersEventArgs : EventArgs
    {
        public DevParametersEventArgs(DeviceParameter device)
        {
            Device = device;
        }

        public DeviceParameter Device { get; private set; }
    }

    public class DevParamNewValueEventArgs : DevParametersEventArgs
    {
        public DevParamNewValueEventArgs(DeviceParameter device, string textValue) : base(device)
        {
            TextValue = textValue;
        }

        public string TextValue { get; private set; }
    }
}
