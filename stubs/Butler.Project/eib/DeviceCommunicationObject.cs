// Stand-in for the Butler.Project.eib DeviceCommunicationObject used by RCEdit: a communication object of the device description.
namespace Butler.Project.eib
{
    public class DeviceCommunicationObject : Descriptor
    {
        public short Number { get; set; }
        public string Function { get; set; }
        public short DataLength { get; set; }

        // The main KNX data point type of the object's size (ETS length code): 1 bit 1, 2 bits 2,
        // 4 bits 3, 1 byte 5, 2 bytes 7, 3 bytes 10, 4 bytes 12, 14 bytes 16; 0 for other sizes.
        public int DefaultDataType
        {
            get
            {
                switch (DataLength)
                {
                    case 0: return 1;
                    case 1: return 2;
                    case 3: return 3;
                    case 7: return 5;
                    case 8: return 7;
                    case 9: return 10;
                    case 10: return 12;
                    case 14: return 16;
                    default: return 0;
                }
            }
        }

        // Null: shown whenever a controlling parameter is visible.
        public string ParentParameterValue { get; set; }
        public bool WriteEnabled { get; set; }
        public bool ReadEnabled { get; set; }
        public bool TransmissionEnabled { get; set; }
        public bool UpdateEnabled { get; set; }
        public bool CommunicationEnabled { get; set; }
        public bool ReadOnInitEnabled { get; set; }
        public bool Visible { get; set; }
        public Device Parent { get; set; }
    }
}
