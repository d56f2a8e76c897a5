/*
 * Starts the WPF application. Main builds App, and its constructor attaches the splash trace
 * listener, loads workspace settings from the executable's startup folder and creates the log4net
 * logger. When the application exits, the settings are saved. A failed settings load is shown in a
 * message box and startup goes on.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Threading;
using log4net;

using Butler.Library.CustomLocalization;

using Forms = System.Windows.Forms;

using RCEdit.Core;
using RCEdit.Persistence;
using RCEdit.Controls;
using RCEdit.Splash;

namespace RCEdit
{
    /// <summary>
    /// Interaction logic for App
    /// </summary>
    public partial class App : Application
    {
        #region Trace

        static TraceSource SplashTrace = new TraceSource("RCEdit.Splash", SourceLevels.All);

        #endregion

        public App()
        {
            // Debug.Listeners is looked up by name; the listener adds itself there under
            // "RCEdit.Splash" when first created, so this check keeps it from being added to the
            // source twice.
            if (!SplashTrace.Listeners.Contains(Debug.Listeners["RCEdit.Splash"]))
                SplashTrace.Listeners.Add(LocalTraceListener.Listener);
            
            //Read application settings
            try
            {
                WorkspaceOptions.Instance.LoadAppSettings(Forms.Application.StartupPath);
            }
            catch (Exception ex)
            {
                // The error is only reported, so the application still starts with whatever
                // settings the options object already holds.
                MessageBox.Show(ex.Message, RCEdit.Properties.Resources.Title_Settings_Load, MessageBoxButton.OK, MessageBoxImage.Stop);
            }         

            Log = log4net.LogManager.GetLogger(typeof(App));
            Log.Info("Application started...");
        }
                
        #region Overrides

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);  
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Settings are saved after the base exit handling has run.
            WorkspaceOptions.Instance.Save();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The logger
        /// </summary>
        private static ILog Log;

        #endregion

        #region Main(); Application Entry Point

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [STAThread()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            RCEdit.App app = new RCEdit.App();
            // App.xaml is applied before Run starts the dispatcher loop.
            app.InitializeComponent();
            app.Run();
        }

        #endregion
    }
}
