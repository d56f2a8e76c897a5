// Stand-in for the converter's enums used by RCEdit: function, control, device and timing identifiers.
namespace IconConverter
{
    public enum FunctionIDs
    {
        OnOff = 1,
        Lightning = 2,
        Dimming = 3,
        Blinds = 4,
        Heating = 5,
        TargetHumidity = 6,
        Value = 7,
        SceneShort = 8,
        SceneLong = 9,
        ChangeLayer = 10,
        Alarm = 11,
        AlarmAcknowledge = 12,
        AlarmEmbed = 13,
        Message = 14,
        MessageEblemd = 15,
        ForcibleControlDetail = 16,
    }

    // The number is written to MenuStructure.xml as the item's ControlType; numbering starts at 1.
    public enum ControlType
    {
        Button = 1,
        StaticText = 2,
        DynamicText = 3,
        Symbol = 4,
        Progress = 5,
    }

    public enum DeviceFamily
    {
        DeviceFamily_RCE = 1,
    }

    public enum DeviceType
    {
        RC = 1,
    }

    public enum Version
    {
        RasareB = 1,
    }

    // Heating mode numbers (Library.xml HeatingMode@Value), as the KNX HVAC modes.
    public enum HeaterModes
    {
        Auto = 0,
        Comfort = 1,
        Standby = 2,
        Night = 3,
        FrostProtection = 4,
    }

    // Same numbers as RCEdit.Core.SchedulerDataCategory (Heating, Scene, Channel).
    public enum TimeSwitchModes
    {
        HeaterTimeSwitch = 2,
        SzeneTimeSwitch = 4,
        ChannelTimeSwitch = 6,
    }
}
