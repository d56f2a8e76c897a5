/*
 * Runs a single trace window on its own background STA thread with its own dispatcher loop, so it
 * stays responsive while the rest of the application is busy. Create starts that thread and blocks
 * until the window has been shown. Afterwards the static methods read the shared s_window and
 * marshal their work onto the window's dispatcher with Dispatcher.Invoke. Expanding the details
 * area blocks HideWindow until the next ShowWindow, and OnCreated and OnClosed tell other code
 * when s_window becomes available or is cleared.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RCEdit.Splash
{
    /// <summary>
    /// Interaction logic for TraceListenerWindow.xaml
    /// </summary>
    public partial class TraceListenerWindow : Window
    {
        /// <summary>
        /// Set once the user expands or collapses the details, so later HideWindow calls leave the
        /// window visible; ShowWindow resets it.
        /// </summary>
        static bool s_blockhide = false;
        static AutoResetEvent m_waitWindowOpen = 	new AutoResetEvent(false);
        static TraceListenerWindow s_window = null;

        #region Thread safe calls
        private delegate bool BoolDelegate();
        private delegate void ProgressDelegate(int value);
        private delegate void StringDelegate(string text);
        private delegate void VisibilityDelegate(Rect parent,Visibility visibility);
        #endregion

        protected TraceListenerWindow()
        {
            InitializeComponent();
            listenerControl.OnDetailsExpanded += new TraceListenerControl.DetailsExpanded(listenerControl_OnDetailsExpanded);
        }

        /// <summary>
        /// Grows or shrinks the window by a fixed 280 units per toggle and reveals the close button
        /// so the user can hide the window manually.
        /// </summary>
        void listenerControl_OnDetailsExpanded(bool expanded)
        {
            s_blockhide = true;
            closeButton.Visibility = Visibility.Visible;
            if (expanded)
                Height += 280;
            else
                Height -= 280;
        }

        public static void Create()
        {
            if (s_window !=null)
                return;

            // WPF windows need an STA thread; as a background thread it does not keep the process
            // alive on exit.
            Thread t = new Thread(OnWindowThread);
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();

            // Wait for the window to open because the system tries sending
            // trace messages to the window before the window is available,
            // causing an exception
            m_waitWindowOpen.WaitOne(30000);


        }

        public static void CloseWindow()
        {
            // Read once: the window thread clears s_window when the window closes.
            TraceListenerWindow window = s_window;
            if (window != null)
            {
                // Shutting down the window's dispatcher ends Dispatcher.Run in OnWindowThread, so
                // the window thread finishes.
                window.Dispatcher.InvokeShutdown();
                s_window = null;
            }
        }

        /// <summary>
        /// Show the window
        /// </summary>
        public static void ActivateWindow()
        {
            TraceListenerWindow window = s_window;
            if (window!=null)
            window.Dispatcher.Invoke(new BoolDelegate(window.Activate),new object[]{});
        }

        /// <summary>
        /// Hide the window
        /// </summary>
        public static void HideWindow()
        {
            if (s_blockhide)
                return;
            TraceListenerWindow window = s_window;
            // The Rect argument is not used when hiding; Show only positions the window when it
            // becomes visible.
            if (window != null)
                window.Dispatcher.Invoke(new VisibilityDelegate(Show), new object[] { null, System.Windows.Visibility.Hidden });
        }

        /// <summary>
        /// Show the window
        /// </summary>
        public static void ShowWindow(Rect parent)
        {
            s_blockhide = false;
            TraceListenerWindow window = s_window;
            if (window != null)
                window.Dispatcher.Invoke(new VisibilityDelegate(Show), new object[] { parent, System.Windows.Visibility.Visible });
        }

        public static void SetTitle(string text)
        {
            TraceListenerWindow window = s_window;
            if (window != null)
                window.Dispatcher.Invoke(new StringDelegate(SetProductName), new object[] { text });
        }

        private static void SetProductName(string text)
        {
            if (null == s_window)
                return;
            s_window.textProduct.Text = text;
        }

        /// <summary>
        /// Runs on the window thread. Showing centres the window horizontally over parent and
        /// places it 10 units below the parent's top edge. For example, parent Left 100, Width 800
        /// and window Width 400 give Left 100 + 400 - 200 = 300. Any exception while positioning is
        /// ignored. Hiding clears the listener's contents.
        /// </summary>
        private static void Show(Rect parent,Visibility windowVisibility)
        {
            if (s_window != null)
            {
                s_window.Visibility = windowVisibility;
                if (windowVisibility == Visibility.Visible)
                {
                    s_window.Activate();
                    try
                    {
                        s_window.Left = parent.Left + (parent.Width/2.0) - (s_window.Width / 2.0);
                        s_window.Top =  parent.Top  + 10.0;
                    }
                    catch
                    {
                    }

                }
                else
                    s_window.listenerControl.Clear();
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        private static void OnWindowThread()
        {
            // Assigning through the TraceWindow property raises OnCreated on this thread before
            // the window is shown.
            TraceWindow = new TraceListenerWindow();
            TraceWindow.Closed +=new EventHandler(TraceWindow_Closed);
            TraceWindow.Show();

            // signal that the window is open
            m_waitWindowOpen.Set();

            // Windows threaded models require that all GUI functions run under the same thread
            // this thread is the one that pumps all the messages form the UI.
            Dispatcher.Run();

        }

        /// <summary>
        /// Subscribers to OnClosed still receive the closing window as sender; after s_window is
        /// cleared the static methods do nothing.
        /// </summary>
        static void TraceWindow_Closed(object sender, EventArgs e)
        {
            if (null != OnClosed)
                OnClosed(s_window, new EventArgs());
            s_window = null;
        }


        public static event EventHandler OnClosed;

        public static event EventHandler OnCreated;

        public static TraceListenerWindow TraceWindow
        {
            get { return s_window; }
            private set 
            { 
                s_window = value;
                if (null != value)
                    if (null != OnCreated)
                        OnCreated(s_window, new EventArgs());
            }
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {

        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            versionTextBlock.Text = "v" + v.Major.ToString() +
                                    "." + v.Minor.ToString() +
                                    "." + v.Build.ToString();

            logoImage.Source = new BitmapImage(new Uri("/RCEdit;component/Resources/Images/logo_fenvarex.png", UriKind.RelativeOrAbsolute));

        }

        private void mainGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A left-button press anywhere on the window starts a drag, letting the user move it.
        /// </summary>
        private void window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Only hides the window; it stays alive on its thread and can be shown again with
        /// ShowWindow.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
