// Stand-in for the Butler.Project.ServiceDescription parameter description types used by RCEdit: type, range, enum values, access, page flag.
using System.Collections.Generic;
using Butler.Project.eib;

namespace Butler.Project.ServiceDescription
{
    public enum ParameterAccessRight
    {
        None,
        Read,
        ReadWrite
    }

    public class UIParameter : Descriptor
    {
        private readonly ParameterType paramType = new ParameterType();
        private readonly List<DeviceCommunicationObject> dependentCommunicationObjects = new List<DeviceCommunicationObject>();

        public ParameterAccessRight HighAccess { get; set; }
        public ParameterAccessRight LowAccess { get; set; }
        public string DefaultValue { get; set; }
        public long DisplayOrder { get; set; }
        public bool IsPageParameter { get; set; }
        // The parent's value that shows this parameter; null: shown whenever the parent is shown.
        public string ParentParameterValue { get; set; }

        public ParameterType ParamType
        {
            get { return paramType; }
        }

        public List<DeviceCommunicationObject> DependentCommunicationObjects
        {
            get { return dependentCommunicationObjects; }
        }
    }

    public class ParameterType
    {
        private readonly List<ParameterEnumerationValue> enumValues = new List<ParameterEnumerationValue>();

        public ParameterBaseType BaseType { get; set; }
        public string Hint { get; set; }
        public object MinimumValue { get; set; }
        public object MaximumValue { get; set; }

        // An enum parameter's Value is an index into this list.
        public List<ParameterEnumerationValue> EnumValues
        {
            get { return enumValues; }
        }
    }

    public class ParameterEnumerationValue
    {
        public string Description { get; set; }
        public string DisplayedValue { get; set; }
        public long RealValue { get; set; }
        public long DisplayOrder { get; set; }
        public string BinaryValue { get; set; }
    }
}
