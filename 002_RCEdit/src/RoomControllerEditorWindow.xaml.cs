/*
 * Main window of the standalone editor. It sets up the trace window, switches the workspace
 * options out of plugin mode, asks before closing with unsaved changes, and restores and saves the
 * layout of the embedded editor control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Interop;

using Butler.Library.CustomLocalization; 
using Butler.Project.eib;


using log4net;

using RCEdit.Core;
using RCEdit.Properties;
using System.Windows.Shell;
using RCEdit.Persistence;
using RCEdit.Splash;
using System.Linq;
using System.Windows.Controls.Primitives;



namespace RCEdit
{
    /// <summary>
    /// Interaction logic for RoomControllerEditorWindow.xaml
    /// </summary>
    public partial class RoomControllerEditorWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RoomControllerEditorWindow));
        private static System.Diagnostics.TraceSource SplashTrace = new System.Diagnostics.TraceSource("RCEdit.Splash", SourceLevels.All);

        static RoomControllerEditorWindow()
        {
            // The shared listener is added unless the debug listeners already contain one named
            // "RCEdit.Splash".
            if (!SplashTrace.Listeners.Contains(Debug.Listeners["RCEdit.Splash"]))
                SplashTrace.Listeners.Add(LocalTraceListener.Listener);
        }

        public RoomControllerEditorWindow()
        {
            InitializeComponent();
            Title = "fenvarex ONE Manager";
            string copyright = "© 2010 fenvarex AG";

            TraceListenerWindow.Create();
            TraceListenerWindow.ActivateWindow();
            TraceListenerWindow.SetTitle(Title + "\t" + copyright);
            // Standalone mode affects which targets CheckParameterStatus checks. The editor loads
            // its library from the executable's directory.
            WorkspaceOptions.Instance.IsPlugin = false;
            rcEditor.LibraryPath = System.Windows.Forms.Application.StartupPath;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base handler runs first, so the prompt appears only if nothing has cancelled the
            // close yet; answering No keeps the window open.
            base.OnClosing(e);
            if( ! e.Cancel && rcEditor != null ) 
            {
                if (rcEditor.ProjectModified)
                {
                    e.Cancel = (MessageBox.Show(Properties.Resources.Question_DiscardChangesAndExit
                                                , Properties.Resources.Title_Exit
                                                , MessageBoxButton.YesNo, MessageBoxImage.Warning)
                                                    == MessageBoxResult.No);
                }
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any layout error is ignored and the window opens with its default layout; if loading
            // throws, LayoutSettingsAfterLoad is skipped.
            try {
                WindowLayout.LoadWindowLayout(rcEditor);
                rcEditor.LayoutSettingsAfterLoad();
            }
            catch (System.Exception)
            {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // The layout is saved after the window has closed; a failure is only logged.
                WindowLayout.SaveWindowLayout(rcEditor);
            }
            catch (System.Exception x)
            {
                log.Error("Window_Closed: error=" + x.Message);
            }
        }



    }
}
