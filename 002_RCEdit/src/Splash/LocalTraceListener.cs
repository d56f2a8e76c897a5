/*
 * Carries trace events to the splash screen. One listener instance, created on first use,
 * registers itself in Debug.Listeners as "RCEdit.Splash". It turns each TraceEvent call into a
 * single text message and raises the static OnMessage event with a TraceMessage. Write, WriteLine,
 * TraceData, Fail and TraceTransfer output is dropped. EventTypeBrushConverter maps event types to
 * display brushes and works one way only.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace RCEdit.Splash
{
    public class LocalTraceListener : TraceListener
    {
        #region Properties

        /// <summary>
        /// The static initializer creates the only instance; the private constructor stops any
        /// other from being made.
        /// </summary>
        static LocalTraceListener This = new LocalTraceListener();

        public static LocalTraceListener Listener { get { return This; } }

        #endregion

        #region Delegates

        public delegate void TraceMessageHandler(TraceMessage traceMessage);
        /// <summary>
        /// Static event: subscribers stay referenced until they remove their handler.
        /// </summary>
        public static event TraceMessageHandler OnMessage;

        #endregion

        #region Constructor

        private LocalTraceListener()
        { 
            Name = "RCEdit.Splash";
            // Joining Debug.Listeners also routes Debug and Trace writes here, but those arrive
            // through Write and WriteLine, which discard them.
            Debug.Listeners.Add(this);
        }

        #endregion

        #region System.Diagnostics.TraceListener Overrides

        public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
        {
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
        }

        public override void Fail(string message)
        {
        }
        public override void Fail(string message, string detailMessage)
        {
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // A null args array makes the formatting overload use the message text as it is.
            TraceEvent(eventCache, source, eventType, id, message, null);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            // With no message, the event is forwarded with empty text.
            TraceEvent(eventCache, source, eventType, id, null, null);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            StringBuilder sb = new StringBuilder();

            // A null format leaves the message text empty, though the event is still reported.
            if (format != null)
            {
                if (args != null)
                {
                    try
                    {
                        sb.AppendFormat(format, args);
                    }
                    catch (Exception ex)
                    {
                        // A format string that does not fit its arguments does not throw out of
                        // the listener; the text becomes an error note that quotes the format
                        // string.
                        sb.AppendFormat("Error [{0}] formating the message[{1}]", ex.Message, format);
                    }
                }
                else
                {
                    sb.Append(format);
                }
            }

            ClientTrace(source, eventCache.DateTime, eventType, id, sb.ToString());
        }

        private void ClientTrace(string source, DateTime time, TraceEventType eventType, int id, string message)
        {
            // Raised on the tracing thread, so subscribers must marshal to the UI thread
            // themselves.
            if (OnMessage != null)
                OnMessage(new TraceMessage(source, time, eventType, id, message));
        }


        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        #endregion

    }

    class EventTypeBrushConverter : System.Windows.Data.IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and non-TraceEventType values get a transparent brush.
            if (!(value is TraceEventType))
                return System.Windows.Media.Brushes.Transparent;

            switch ((TraceEventType)value)
            {
                case TraceEventType.Start:
                    return System.Windows.Media.Brushes.Blue;

                case TraceEventType.Stop:
                    return System.Windows.Media.Brushes.Green;

                case TraceEventType.Information:
                    return System.Windows.Media.Brushes.Black;

                case TraceEventType.Verbose:
                    return System.Windows.Media.Brushes.Gray;

                case TraceEventType.Warning:
                    return System.Windows.Media.Brushes.Orange;

                case TraceEventType.Error:
                    return System.Windows.Media.Brushes.Red;

                case TraceEventType.Critical:
                    return System.Windows.Media.Brushes.Magenta;

                case TraceEventType.Suspend:
                    return System.Windows.Media.Brushes.Orange;

                case TraceEventType.Resume:
                    return System.Windows.Media.Brushes.YellowGreen;
            }

            // Event types without a case above, such as Transfer, also get a transparent brush.
            return System.Windows.Media.Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way conversion only; a two-way binding would throw here.
            throw new NotImplementedException("EventTypeBrushConverter.ConvertBack()");
        }

        #endregion
    }
}
