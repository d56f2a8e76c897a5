// Stand-in for the Butler.Project.eib enums used by RCEdit: parameter base types and KNX transmission priorities.
namespace Butler.Project.eib
{
    public enum ParameterBaseType
    {
        UNKNOWN,
        // A text kept per project language: RCEdit asks for it as POINTER (channel texts), as String
        // (editor length, language refresh) and as Byte (localized project value), so these share a value.
        POINTER,
        String = POINTER,
        Byte = POINTER,
        NUMBER_SIGNED,
        NUMBER_UNSIGNED,
        Enum,
        // A plain text, the same in every language (the configuration id).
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
