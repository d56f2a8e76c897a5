using System.IO;
using IconConverter;

namespace RCEdit.Core
{
    /// <summary>
    /// A firmware file of the room controller. The header is read when the object is created; a
    /// file without a readable header is never compatible.
    /// </summary>
    public class Firmware
    {
        private string _Content;
        private FirmwareHeader _Header;

        public Firmware(string file)
        {
            _Content = file;
            FirmwareHeader header;
            if (new FirmwarePacker().TryReadHeader(file, out header))
            {
                _Header = header;
            }
        }

        /// <summary>
        /// The path of the firmware file, as FirmwarePacker.UnpackToDir takes it.
        /// </summary>
        public string Content
        {
            get { return _Content; }
        }

        /// <summary>
        /// Whether a firmware with this header fits the device the library describes.
        /// </summary>
        public static bool IsCompatible(FirmwareHeader header)
        {
            return null != header
                && Persistence.Library.Instance.CurrentDeviceType == header.DeviceType
                && DeviceFamily.DeviceFamily_RCE == header.DeviceFamily;
        }

        /// <summary>
        /// Whether the given firmware can be used instead of this one (the default firmware, which
        /// itself fits the device): it fits the device as well.
        /// </summary>
        public bool IsCompatible(Firmware firmware)
        {
            return null != firmware && IsCompatible(firmware._Header);
        }

        /// <summary>
        /// File name and version, as the firmware list shows it, e.g. "rc-firmware.fw (1.2.3)".
        /// </summary>
        public override string ToString()
        {
            string name = Path.GetFileName(_Content);
            if (null == _Header)
            {
                return name;
            }
            return string.Format("{0} ({1}.{2}.{3})", name, _Header.Major, _Header.Minor, _Header.Build);
        }
    }
}
