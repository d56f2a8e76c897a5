using EIBA.Interop.EtecDOM;

namespace RCEdit.Tests.Helper
{
    // What the host does before the helper's classes are used: the "RCEdit.Splash" trace listener is registered.
    static class EtsHost
    {
        public static void RegisterSplashListener()
        {
            RCEdit.Splash.LocalTraceListener listener = RCEdit.Splash.LocalTraceListener.Listener;
        }

        public static DeviceClass NewDevice()
        {
            RegisterSplashListener();
            return new DeviceClass(new ProjectClass()) { StdText = "RC 1", RoomName = "Kitchen", Description = "Panel" };
        }
    }
}
