// Stand-in for the ETS3 framework COM classes (EIBA.Interop.EtecFwk): the host's language and group address style.
namespace EIBA.Interop.EtecFwk
{
    public interface ILocalise
    {
        void GetDefaultLCID(out uint lcid);
    }

    public class LocaliseClass : ILocalise
    {
        // The language the stand-in host runs in.
        public static uint DefaultLCID { get; set; } = 1033;

        public void GetDefaultLCID(out uint lcid)
        {
            lcid = DefaultLCID;
        }
    }

    public class FormatterParserClass
    {
        // The group address style of the stand-in host: "main/sub" when true, "main/middle/sub" otherwise.
        public static bool TwoLevelGroupAddresses { get; set; }

        // Only group addresses are formatted; formatName and flags are not looked at.
        public string Format(int value, string formatName, int flags)
        {
            if (TwoLevelGroupAddresses)
                return (value >> 11) + "/" + (value & 0x7FF);
            return (value >> 11 & 0x1F) + "/" + (value >> 8 & 7) + "/" + (value & 0xFF);
        }
    }
}
