namespace RCEdit.Core
{
    /// <summary>
    /// An alarm channel in the output together with the detail layer generated for it.
    /// </summary>
    public class AlarmOutputElement
    {
        public AlarmOutputElement(Channel channel)
        {
            Channel = channel;
            IsAlarm = AlarmOutputHandler.IsAlarmFunction(channel);
        }

        public Channel Channel { get; private set; }

        /// <summary>
        /// True for an alarm, false for a message (fixed when the element is created)
        /// </summary>
        public bool IsAlarm { get; private set; }

        public Layer DetailLayer { get; set; }
    }
}
