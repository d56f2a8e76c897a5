namespace RCEdit.Core
{
    /// <summary>
    /// One alarm parameter written per alarm channel to Alarm.xml: Name is both the device
    /// parameter name (without the "_&lt;channel number&gt;" suffix) and the attribute name.
    /// </summary>
    public class AlarmAttributeSetup
    {
        public AlarmAttributeSetup(string name, AlarmParamType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        public AlarmParamType Type { get; private set; }

        /// <summary>
        /// Converts a device parameter value for the output. Numbers get the invariant decimal
        /// separator and a missing number becomes "0"; texts and symbol keys stay as they are.
        /// </summary>
        public string ConvertValue(string value)
        {
            switch (Type)
            {
                case AlarmParamType.Numerical:
                case AlarmParamType.Time:
                    if (string.IsNullOrEmpty(value))
                    {
                        return "0";
                    }
                    return Utils.ConvertNumberValue(value);
                default:
                    return value;
            }
        }
    }
}
