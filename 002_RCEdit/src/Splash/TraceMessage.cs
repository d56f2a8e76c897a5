using System;
using System.Diagnostics;

namespace RCEdit.Splash
{
    /// <summary>
    /// One trace event as the splash window lists it.
    /// </summary>
    public class TraceMessage
    {
        public TraceMessage(string source, DateTime time, TraceEventType eventType, int id, string message)
        {
            Source = source;
            Time = time;
            EventType = eventType;
            ID = id;
            Message = message;
        }

        public string Source { get; private set; }

        public DateTime Time { get; private set; }

        public TraceEventType EventType { get; private set; }

        /// <summary>
        /// The event id; a Start and its Stop share it.
        /// </summary>
        public int ID { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// For a Stop, the seconds since its Start.
        /// </summary>
        public double Duration { get; set; }
    }
}
