namespace RCEdit.Core
{
    /// <summary>
    /// Names of the alarm parameters of an alarm channel. The device parameter of a channel is
    /// named "&lt;name&gt;_&lt;channel number&gt;" (Channel.GetDevParameterValue appends the "_"),
    /// and the name is also the attribute name in Alarm.xml.
    /// </summary>
    public enum AlarmParamName
    {
        /// <summary>
        /// 1 = alarm, 0 = message
        /// </summary>
        AlarmType,
        AlarmPriority,
        AlarmText,
        /// <summary>
        /// Symbol of an alarm
        /// </summary>
        AlarmSymbol,
        /// <summary>
        /// Text on the detail page of an alarm
        /// </summary>
        AlarmTextDisplay,
        /// <summary>
        /// Symbol of a message while its value is 0
        /// </summary>
        AlarmSymbolValue0,
        /// <summary>
        /// Symbol of a message while its value is 1
        /// </summary>
        AlarmSymbolValue1,
        /// <summary>
        /// Text of a message while its value is 0
        /// </summary>
        AlarmTextValue0,
        /// <summary>
        /// Text of a message while its value is 1
        /// </summary>
        AlarmTextValue1,
    }
}
