// Stand-in for the converter's ConfigEncoder used by RCEdit: the configuration id kept in an ETS parameter and in rcconfig.bin.
// Encoding: 12 hex digits "FFTTAAIIBBBB" = family, device type, major, minor (one byte each) and build (two bytes);
// shorter strings, the empty one included, read as if padded with leading zeros.
using System;

namespace IconConverter
{
    public class ConfigEncoder
    {
        private DeviceFamily _family;
        private DeviceType _type;
        private byte _major;
        private byte _minor;
        private ushort _build;

        public ConfigEncoder()
        {
        }

        public ConfigEncoder(DeviceFamily family, DeviceType type, byte major, byte minor, ushort build)
        {
            _family = family;
            _type = type;
            _major = major;
            _minor = minor;
            _build = build;
        }

        public string ToETSParameterString()
        {
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X4}", (byte)_family, (byte)_type, _major, _minor, _build);
        }

        public void FromETSParameterString(string value)
        {
            string digits = value.Trim();
            ulong v = 0 == digits.Length ? 0 : Convert.ToUInt64(digits, 16);
            _family = (DeviceFamily)(byte)(v >> 40);
            _type = (DeviceType)(byte)(v >> 32);
            _major = (byte)(v >> 24);
            _minor = (byte)(v >> 16);
            _build = (ushort)v;
        }
    }
}
