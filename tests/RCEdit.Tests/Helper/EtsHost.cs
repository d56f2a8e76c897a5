using System.Diagnostics;
using EIBA.Interop.EtecDOM;

namespace RCEdit.Tests.Helper
{
    // What the host does before the helper's classes are used: the "RCEdit.Splash" trace listener is registered.
    static class EtsHost
    {
        public static void RegisterSplashListener()
        {
            if (Debug.Listeners["RCEdit.Splash"] == null)
                Debug.Listeners.Add(new DefaultTraceListener { Name = "RCEdit.Splash" });
        }

        public static DeviceClass NewDevice()
        {
            RegisterSplashListener();
            return new DeviceClass(new ProjectClass()) { StdText = "RC 1", RoomName = "Kitchen", Description = "Panel" };
        }
    }
}
