/*
 * Shows the splash trace as a scrolling list. It subscribes to LocalTraceListener.OnMessage,
 * marshals each message onto the UI thread and appends it to Messages. Start messages set
 * CurrentMainAction, and Verbose or Information messages set CurrentSubAction. A Stop message
 * replaces the earlier message with the same ID and records the elapsed seconds. The list is
 * trimmed once it grows past 500 entries. Expanding or collapsing the details section raises
 * OnDetailsExpanded with true or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;

namespace RCEdit.Splash
{
    /// <summary>
    /// Interaction logic for TraceListenerControl
    /// </summary>
    public partial class TraceListenerControl : UserControl
    {
        #region Constructor

        public TraceListenerControl()
        {
            // Created before InitializeComponent so bindings made while the XAML loads find the
            // collection; the property raises no change notification.
            this.Messages = new ObservableCollection<TraceMessage>();

            this.InitializeComponent();

            // A static event holds this control until its window's dispatcher shuts down.
            LocalTraceListener.OnMessage += new LocalTraceListener.TraceMessageHandler(LocalTraceListener_OnMessage);
            Dispatcher.ShutdownStarted += delegate { LocalTraceListener.OnMessage -= new LocalTraceListener.TraceMessageHandler(LocalTraceListener_OnMessage); };
        }

        #endregion

        #region Properties

        public ObservableCollection<TraceMessage> Messages { get; private set; }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Current Main dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentMainActionProperty =
        DependencyProperty.Register("CurrentMainAction", typeof(string), typeof(TraceListenerControl));

        public string CurrentMainAction
        {
            get { return (string)GetValue(CurrentMainActionProperty); }
            set { SetValue(CurrentMainActionProperty, value); }
        }

        /// <summary>
        /// Current Sub Action dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentSubActionProperty =
        DependencyProperty.Register("CurrentSubAction", typeof(string), typeof(TraceListenerControl));

        public string CurrentSubAction
        {
            get { return (string)GetValue(CurrentSubActionProperty); }
            set { SetValue(CurrentSubActionProperty, value); }
        }

        #endregion

        #region Methods

        public void Clear()
        {
            Messages.Clear();
            CurrentMainAction = null;
            CurrentSubAction = null;
        }

        #endregion

        #region Event Handlers

        private void LocalTraceListener_OnMessage(TraceMessage traceMessage)
        {
            // Invoke at Send priority blocks the tracing thread until the message has been added
            // on the UI thread.
            Dispatcher.Invoke(new LocalTraceListener.TraceMessageHandler(this.OnMessage), DispatcherPriority.Send, traceMessage);
        }

        private void OnMessage(TraceMessage traceMessage)
        {
            // Trimming starts when there are more than 500 entries: 501 entries lose the 25
            // oldest, leaving 476, and the new message makes 477.
            if (Messages.Count > 500)
            {
                int number = 25;
                while (number-- > 0)
                    Messages.RemoveAt(0);
            }

            if (traceMessage.EventType == TraceEventType.Stop)
            {
                // The first earlier message with the same ID is removed, whatever its event type.
                // Example: a Start at 10.0 s and a Stop at 12.5 s give a Duration of 2.5.
                foreach (TraceMessage message in Messages)
                {
                    if (message.ID == traceMessage.ID)
                    {
                        traceMessage.Duration = (traceMessage.Time - message.Time).TotalSeconds;
                        Messages.Remove(message);
                        // The loop must stop right after Remove, because the collection cannot
                        // change while it is being enumerated.
                        break;
                    }
                }

            }

            if (traceMessage.EventType == TraceEventType.Start)
                CurrentMainAction = traceMessage.Message;
            if (traceMessage.EventType == TraceEventType.Verbose || traceMessage.EventType == TraceEventType.Information)
                CurrentSubAction = traceMessage.Message;

            Messages.Add(traceMessage);
            // Keeps the newest message in view.
            messageListBox.ScrollIntoView(traceMessage);
        }

        public delegate void DetailsExpanded(bool expanded);

        /// <summary>
        /// Handlers live in this private field so the expander handlers below can call them.
        /// </summary>
        private DetailsExpanded _DetailsExpandedEvent;
        public event DetailsExpanded OnDetailsExpanded
        {
            add { _DetailsExpandedEvent += value; }
            remove { _DetailsExpandedEvent -= value; }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (_DetailsExpandedEvent != null)
                _DetailsExpandedEvent(true);
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (_DetailsExpandedEvent != null)
                _DetailsExpandedEvent(false);
        }

        #endregion

    }

}
