/*
 * Static helper for ETS3 plugins that caches environment settings and offers lookups on devices
 * and communication objects. The static constructor runs once and fills three static fields: the
 * default LCID read from LocaliseClass, whether group addresses have two levels (found by
 * formatting a sample address), and a registered window message identifier. The read-only
 * properties return these cached values without querying ETS again. The remaining methods are
 * stateless: one maps a communication object length code to a size in bits, and the other finds
 * the device parameter that controls an object's visibility.
 */
using System;
using System.Runtime.InteropServices;

using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecFwk;

namespace Ets.Plugin.Helper
{
    public class Ets3Helper
    {
        private delegate int GetLifeDeviceConnection(IDevice device, bool localConnection, bool connectionless, uint accessKey, ref Guid riid, out IntPtr deviceManagement);

        [DllImport("User32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern int SendMessageA(IntPtr hwnd, int message, int wparam, int lparam);

        [DllImport("User32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern UInt32 RegisterWindowMessageA([MarshalAs(UnmanagedType.LPStr)] string messageName);

        static uint s_ets3LCID = 0;
        static bool s_twoLevelGroups = false;
        /// <summary>
        /// Identifier returned by RegisterWindowMessageA in the static constructor.
        /// </summary>
        static uint s_windowMessageHotParameter;

        /// <summary>
        /// Runs once, before the first use of any member; if one of these calls throws, the type
        /// fails to initialize and every later access to Ets3Helper fails as well.
        /// </summary>
        static Ets3Helper()
        {
            ReadLCIDfromEts3();
            ReadTwoLevelGroupAddresses();

            // get the window message
            s_windowMessageHotParameter = RegisterWindowMessageA("ETS3:GETAPPPROC");
        }

        /// <summary>
        /// Codes 0 to 7 map to 1 to 8 bits, and higher codes map to whole-byte sizes; for example 9
        /// gives 24. Any code outside 0 to 14, including negative ones, returns -1.
        /// </summary>
        public static short ConvertCommunicationLengthToSizeInBits(short communicationObjectLength)
        {
            switch (communicationObjectLength)
            {
                case 0:
                    return 1;

                case 1:
                    return 2;

                case 2:
                    return 3;

                case 3:
                    return 4;

                case 4:
                    return 5;

                case 5:
                    return 6;

                case 6:
                    return 7;

                case 7:
                    return 8;

                case 8:
                    return 16;

                case 9:
                    return 24;

                case 10:
                    return 32;

                case 11:
                    return 48;

                case 12:
                    return 64;

                case 13:
                    return 80;

                case 14:
                    return 112;
            }

            // undefined length
            return -1;
        }

        /// <summary>
        /// The locale of the running ETS instance (or the locale of this dll in case it was not called within the context of ETS)
        /// </summary>
        public static UInt32 CurrentRunningEts3Language
        {
            get { return s_ets3LCID; }
        }

        /// <summary>
        /// Gets the parameter determining the visibility of <paramref name="deviceCommObject"/>
        /// </summary>
        /// <param name="deviceCommObject">device communication object</param> 
        /// <returns>the parameter</returns>
        public static IDeviceParameter GetVisibilityParameterFor(IDeviceCommunicationObject deviceCommObject)
        {
            // The owning device's parameters are searched for the one that wraps this UI
            // parameter.
            IUIParameter param = deviceCommObject.CommunicationObject.ParentParameter;

            // The cast assumes the object's parent is an IDevice and throws InvalidCastException
            // if it is not.
            foreach (IDeviceParameter pm in ((IDevice)deviceCommObject.Parent).DeviceParameters)
            {
                // Interface-typed operands make this a reference comparison.
                if (pm.Parameter == param)
                {
                    return pm;
                }
            }
            // No device parameter refers to the controlling parameter.
            return null;
        }

        /// <summary>
        /// Check whether group addresses consists of 2 parts
        /// </summary>
        public static bool UsesTwoLevelGroupaddresses
        {
            get { return s_twoLevelGroups; }
        }

        private static void ReadLCIDfromEts3()
        {
            ILocalise loc = new LocaliseClass();
            uint lcid = 1033;

            // The value written by GetDefaultLCID replaces the initial value.
            loc.GetDefaultLCID(out lcid);

            s_ets3LCID = lcid;
        }

        private static void ReadTwoLevelGroupAddresses()
        {
            FormatterParserClass fpc = new FormatterParserClass();
            string str = fpc.Format(1, "eteC.GroupAddress", 0);

            // For example, "0/1" splits into 2 parts and gives true, and "0/0/1" splits into 3
            // parts and gives false.
            s_twoLevelGroups = str.Split(new char[] { '/' }).Length == 2;
        }
    }
}
