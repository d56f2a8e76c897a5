// Stand-in for the Butler.Project.eib enums used by RCEdit: parameter base types and KNX transmission priorities.
namespace Butler.Project.eib
{
    public enum ParameterBaseType
    {
        UNKNOWN,
        POINTER,
        NUMBER_SIGNED,
        NUMBER_UNSIGNED,
        Enum,
        Byte,
        String,
        Text,
        Channel,
        CompoundChar,
        MultiChar
    }

    public enum TransmissionPriority
    {
        System,
        High,
        Alarm,
        Low
    }
}
