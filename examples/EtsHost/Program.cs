// Plays ETS3's part and no more: it stands in for the host program. It builds a device in the
// stand-in ETS object model (stubs/EIBA.Interop) with the parameters and communication objects of
// LibraryParameters.xml and hands it to the plug-in start, which shows the editor in plug-in
// mode. A commit ends the run at the helper's COM release (Marshal.ReleaseComObject), which only
// ETS3's objects pass.
using System;
using System.IO;

using Butler.Project.eib;
using EIBA.Interop.EtecDOM;
using Ets.Plugin.Helper;

namespace EtsHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // RCEdit's build output (AppConfig.xml, log4net-config.xml, Input/, Skins/) is copied here.
            string folder = AppDomain.CurrentDomain.BaseDirectory;

            DeviceClass device = new DeviceClass(new ProjectClass())
            {
                StdText = "Room controller RC-1",
                RoomName = "Living room",
                Description = "Room controller"
            };

            RCEditDeviceAdapter description = new RCEditDeviceAdapter();
            description.Load(Path.Combine(folder, "LibraryParameters.xml"));
            foreach (Butler.Project.eib.DeviceParameter p in description.DeviceParameters.Values)
            {
                ParameterBaseType type = p.Parameter.ParamType.BaseType;
                bool text = type == ParameterBaseType.Text || type == ParameterBaseType.POINTER;
                device.AddParameter(p.Key, p.Name,
                    new UIParameterClass(text ? EtecBaseType.Text : EtecBaseType.Number, p.Parameter.IsPageParameter), p.Value);
            }
            foreach (DeviceCommunicationObject c in description.DeviceCommunicationObjects.Values)
                device.AddCommunicationObject(c.Key, c.Number, c.Name);

            try
            {
                RCEdit.EtsPlugin.Edit(device, folder);
            }
            catch (ArgumentException e)
            {
                // The helper releases ETS3's objects with Marshal.ReleaseComObject, which only COM objects pass.
                Console.WriteLine("The stand-in device is no COM object: {0}", e.Message);
            }
        }
    }
}
