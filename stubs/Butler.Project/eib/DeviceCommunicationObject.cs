// Stand-in for the Butler.Project.eib DeviceCommunicationObject used by RCEdit: a communication object of the device description.
namespace Butler.Project.eib
{
    public class DeviceCommunicationObject : Descriptor
    {
        public short Number { get; set; }
        public string Function { get; set; }
        public short DataLength { get; set; }
        public int DefaultDataType { get; set; }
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
