using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RCEdit.Core
{
    /// <summary>
    /// Reads the alarm parameters of the alarm channels and keeps the output elements (channel and
    /// detail layer) that ControlLayerHandler builds and the generator writes to Alarm.xml.
    /// </summary>
    public class AlarmOutputHandler
    {
        private static readonly List<AlarmOutputElement> _OutputElements = new List<AlarmOutputElement>();
        private static readonly AlarmOutputHandler _Setup = new AlarmOutputHandler();

        /// <summary>
        /// Creates the setup of the alarm parameters written per alarm channel.
        /// </summary>
        public AlarmOutputHandler()
        {
            Attributes = new List<AlarmAttributeSetup>();
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmType.ToString(), AlarmParamType.Numerical));
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmPriority.ToString(), AlarmParamType.Numerical));
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmText.ToString(), AlarmParamType.Text));
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmTextDisplay.ToString(), AlarmParamType.Text));
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmTextValue0.ToString(), AlarmParamType.Text));
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmTextValue1.ToString(), AlarmParamType.Text));
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmSymbol.ToString(), AlarmParamType.SymbolOnlyForAlarm));
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmSymbolValue0.ToString(), AlarmParamType.SymbolOnlyForMessage));
            Attributes.Add(new AlarmAttributeSetup(AlarmParamName.AlarmSymbolValue1.ToString(), AlarmParamType.SymbolOnlyForMessage));
        }

        public List<AlarmAttributeSetup> Attributes { get; private set; }

        /// <summary>
        /// The alarm and message channels of the last synchronization with their detail layers
        /// </summary>
        public static List<AlarmOutputElement> OutputElements
        {
            get { return _OutputElements; }
        }

        /// <summary>
        /// Null if the name is not an alarm parameter.
        /// </summary>
        public AlarmAttributeSetup GetAttribute(string name)
        {
            return Attributes.FirstOrDefault(attribute => attribute.Name.Equals(name));
        }

        /// <summary>
        /// Removes the alarm elements (isAlarm) or the message elements before they are built again.
        /// </summary>
        public static void CleanUpOutputElements(bool isAlarm)
        {
            _OutputElements.RemoveAll(element => element.IsAlarm == isAlarm);
        }

        /// <summary>
        /// The output element of the channel; null if the channel has none.
        /// </summary>
        public static AlarmOutputElement GetOutputElement(Channel channel)
        {
            return _OutputElements.FirstOrDefault(element => element.Channel == channel);
        }

        /// <summary>
        /// True if the alarm channel is set up as alarm (AlarmType 1), false for a message (0).
        /// </summary>
        public static bool IsAlarmFunction(Channel channel)
        {
            return "1".Equals(channel.GetDevParameterValue(AlarmParamName.AlarmType.ToString()));
        }

        /// <summary>
        /// The converted value (see AlarmAttributeSetup.ConvertValue) of the channel's device
        /// parameter name; a text or symbol parameter the channel does not have is null, a missing
        /// number "0".
        /// </summary>
        public static string GetAlarmParameter(Channel channel, string name)
        {
            return _Setup.GetAttribute(name).ConvertValue(channel.GetDevParameterValue(name));
        }

        /// <summary>
        /// The priority of the alarm channel; a low value means a high priority.
        /// </summary>
        public static int GetAlarmPriority(Channel channel)
        {
            return Convert.ToInt32(GetAlarmParameter(channel, AlarmParamName.AlarmPriority.ToString()), CultureInfo.InvariantCulture);
        }
    }
}
