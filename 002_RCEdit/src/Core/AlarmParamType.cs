namespace RCEdit.Core
{
    /// <summary>
    /// How an alarm parameter is written to Alarm.xml.
    /// </summary>
    public enum AlarmParamType
    {
        /// <summary>
        /// Translatable text, written as text ID
        /// </summary>
        Text,
        /// <summary>
        /// Symbol key, written as picture ID for message channels only
        /// </summary>
        SymbolOnlyForMessage,
        /// <summary>
        /// Symbol key, written as picture ID for alarm channels only
        /// </summary>
        SymbolOnlyForAlarm,
        /// <summary>
        /// Time value, written as number
        /// </summary>
        Time,
        /// <summary>
        /// Written as number
        /// </summary>
        Numerical,
    }
}
