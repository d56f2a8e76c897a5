using System.ComponentModel;
using System.Windows;

using EIBA.Interop.EtecDOM;
using Ets.Plugin.Helper;

using RCEdit.Core;
using RCEdit.Splash;

namespace RCEdit
{
    /// <summary>
    /// The start that ETS3 calls to edit one device. No WPF Application object is created:
    /// the editor only uses pack URIs that name the RCEdit assembly, and those resolve without
    /// one. An Application created here would shut down the dispatcher of the host's thread
    /// when its last window closes.
    /// </summary>
    public static class EtsPlugin
    {
        /// <summary>
        /// Shows the editor for the device in a modal window. The device is changed only when the
        /// user agrees to write the changes on closing.
        /// </summary>
        /// <param name="device">the device ETS3 hands to the plug-in</param>
        /// <param name="libraryPath">folder with the program's files (log4net-config.xml, AppConfig.xml, Input/, Skins/)</param>
        /// <returns>true when the changes were committed to the device</returns>
        public static bool Edit(IDevice device, string libraryPath)
        {
            // The trace sources add the "RCEdit.Splash" listener from Debug.Listeners when their
            // types initialise, so it has to exist before any of them is used.
            LocalTraceListener listener = LocalTraceListener.Listener;

            Ets3DeviceAdapter adapter = new Ets3DeviceAdapter(device);
            bool committed = false;
            try
            {
                // Set before the editor loads: UserControl_Loaded reads the project from the
                // device's user data.
                RoomControllerEditor.ModifyDevice = adapter;

                RoomControllerEditor editor = new RoomControllerEditor();
                editor.LibraryPath = libraryPath;

                Window window = new Window();
                window.Title = adapter.Title;
                window.Content = editor;
                // Commit runs while the editor is still loaded, because its Unloaded handler
                // clears the communication objects that BeforeCommit writes.
                window.Closing += delegate(object sender, CancelEventArgs e)
                {
                    // An imported project has still to be written to the device (ETSModified), and
                    // chosen group addresses are made by the commit.
                    if (!editor.ProjectModified && !Project.ActiveProject.Modifiers.ETSModified
                        && null == adapter.CreateGroupAddresses
                        && !WorkspaceOptions.EtsWarning && !WorkspaceOptions.SDCardWarning)
                        return;

                    switch (MessageBox.Show(window, Properties.Resources.Question_CommitChanges,
                        Properties.Resources.Title_CommitChanges, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                    {
                        case MessageBoxResult.Yes:
                            adapter.Commit();
                            committed = true;
                            break;
                        case MessageBoxResult.Cancel:
                            e.Cancel = true;
                            break;
                    }
                };
                window.ShowDialog();
            }
            finally
            {
                RoomControllerEditor.ModifyDevice = null;
                adapter.Dispose();
            }
            return committed;
        }
    }
}
