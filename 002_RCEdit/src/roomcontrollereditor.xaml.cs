/*
 * Implements the room controller editor as a WPF user control. On Loaded it reads settings and the
 * component library, then starts a project: a new one in standalone mode, or one read from the ETS
 * device's user data in plugin mode. It can open, save, export and generate output for the SD
 * card. Subscriptions made in Loaded are removed in Unloaded, and the assembly and type resolve
 * hooks probe LibraryPath for missing files. A static BackgroundWorker recomputes memory use:
 * requests made while it runs are counted and collapsed into one rerun, and the first run that
 * ends after a load clears the modified flags. Static BeforeCommit and AfterCommit handlers on the
 * ETS device write parameters, communication objects and the project back into the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using RCEdit.Core;
using RCEdit.Controls;
using Butler.Library.Processors.GUI.Scheduler_GUI;
using Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler;
using Butler.Library.CustomLocalization;
using Butler.Project.eib;
using System.Windows.Markup;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using log4net;
using System.Runtime.InteropServices;
using RCEdit.Persistence;
using System.ComponentModel.Design;
using Ets.Plugin.Helper.Interface;

namespace RCEdit
{
    public partial class RoomControllerEditor : UserControl, IComponentConnector
    {
        #region PrivateDeclarations

        /// <summary>
        /// Signature of OnControlLoaded, which UserControl_Loaded raises with no arguments once all
        /// loading steps have finished.
        /// </summary>
        public delegate void ControlLoaded();

        /// <summary>
        /// logger
        /// </summary>
        static ILog log;
        /// <summary>
        /// The application can launched from the RC Library, that file resides by default in the HttpLib folder, so we need
        /// to know where are the references files 
        /// </summary>
        private string _LibraryPath;
        /// <summary>
        /// Set after ParametersMapping has run once for this instance, so the symbol and type
        /// mappings are not added a second time when Loaded fires again after an Unloaded.
        /// </summary>
        private bool _IsLoadedFlag = false;

        /// <summary>
        /// Static and shared by all editors. ProjectLoad_ProjectLoaded sets it to true, and only
        /// memoryCalculator_RunWorkerCompleted clears it, when a run ends with no further requests
        /// queued.
        /// </summary>
        static bool IsFirstRunAfterLoad = true;

        /// <summary>
        /// Backing field for ModifyDevice. It stays null in standalone mode, and every
        /// device-related branch below checks for that.
        /// </summary>
        static IModifyDevice modifyDevice = null;
        #endregion

        #region InitializationMethods

        /// <summary>
        /// Runs before Loaded. It wires only process-level hooks and the memory worker, and leaves
        /// settings, library and project loading to UserControl_Loaded.
        /// </summary>
        public RoomControllerEditor()
        {
            // The Contains check keeps a second editor instance from adding the same splash
            // listener to the shared static TraceSource twice.
            if (!SplashTrace.Listeners.Contains(Debug.Listeners["RCEdit.Splash"]))
                SplashTrace.Listeners.Add(Debug.Listeners["RCEdit.Splash"]);
            SplashTrace.TraceEvent(TraceEventType.Start, 3, RCEdit.Properties.Resources.TraceCreateEditor);

            // Static flag reset for each new editor, so ctrlScheduler_Loaded configures the
            // scheduler templates again on this instance's control.
            isSchedulerControlsInitialized = false;

            InitializeComponent();

            // Registers this assembly and the one that defines TemperatureEditor with
            // EditorManager, so editors in both assemblies are known to it.
            EditorManager.RegisterAssembly(Assembly.GetExecutingAssembly());
            EditorManager.RegisterAssembly(Assembly.GetAssembly(typeof(TemperatureEditor)));

            // Both hooks stay attached while the editor is shown: UserControl_Unloaded removes them,
            // UserControl_Loaded adds them again.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolutionFailure);
            AppDomain.CurrentDomain.TypeResolve     += new ResolveEventHandler(OnAssemblyResolutionFailure);

            // Separate from UserControl_Unloaded. It only empties the active project's ETS
            // communication object list when the control leaves the tree.
            this.Unloaded += new RoutedEventHandler(RoomControllerEditor_Unloaded);

            // Assigns the static worker, so the most recently constructed editor is the one that
            // ComputeMemoryStatus drives. Cancellation is enabled, but nothing here requests it.
            memoryCalculator = new BackgroundWorker();
            memoryCalculator.WorkerSupportsCancellation = true;
            memoryCalculator.DoWork += new DoWorkEventHandler(MemoryCalculator_DoWork);
            memoryCalculator.RunWorkerCompleted += new RunWorkerCompletedEventHandler(memoryCalculator_RunWorkerCompleted);

            SplashTrace.TraceEvent(TraceEventType.Stop, 3, RCEdit.Properties.Resources.TraceCreateEditor);
        }

        /// <summary>
        /// Null-guarded because the project may not have read any ETS communication objects, for
        /// example in standalone mode.
        /// </summary>
        void RoomControllerEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            if (null != Project.ActiveProject.EtsDeviceCommunicationObjects)
            {
                Project.ActiveProject.EtsDeviceCommunicationObjects.Clear();
            }
        }

        /// <summary>
        /// Get & Set for library path This property is store because the editor can launch from
        /// the RCLibrary or from a third party application
        /// </summary>
        public string LibraryPath
        {
            get
            {
                return _LibraryPath;
            }
            set
            {
                // Also pushes the path to the binary generator and the workspace options. Loaded
                // uses it for settings, the library and assembly probing, so it has to be set
                // before the control loads.
                _LibraryPath = value;
                BinaryGenerator.SetupBasePath = LibraryPath;
                WorkspaceOptions.BasePath = LibraryPath;
            }
        }
        /// <summary>
        /// sets the ref to the device that we are modifying
        /// </summary>
        public static IModifyDevice ModifyDevice
        {
            get
            {
                return modifyDevice;
            }
            set
            {
                // Each assignment subscribes the static commit handlers to the new device. Both
                // handlers unsubscribe themselves after they run, so one assignment covers one
                // commit.
                modifyDevice = value;
                if (modifyDevice != null)
                {
                    modifyDevice.BeforeCommit += new EventHandler(modifyDevice_BeforeCommit);
                    modifyDevice.AfterCommit += new EventHandler(modifyDevice_AfterCommit);
                }
            }
        }

        /// <summary>
        /// Forwards the active project's modified flag, which load paths reset through
        /// ResetModifiedAll.
        /// </summary>
        public bool ProjectModified
        {
            get 
            { 
                return Project.ActiveProject.Modifiers.Modified; 
            }
        }

        /// <summary>
        /// Static, and does nothing without an active skin. The image URIs are pack URIs into the
        /// skin's own assembly, built from that assembly's simple name.
        /// </summary>
        public static void ParametersMapping(Butler.GUI.WPF.ParameterDialog.ParametersEditor paramEditorCtrl)
        {
            Skin skin = Project.ActiveProject.ActiveSkin;
            if (skin != null)
            {
                skin.AlarmSymbolMapping(paramEditorCtrl.SymbolMapping);

                paramEditorCtrl.DisplayTypeMapping = true;
                string skinName = Assembly.GetAssembly(skin.GetType()).GetName().Name;
                // For a skin assembly named Skin1, the sd card icon becomes
                // "/Skin1;component/Resources/Images/param_sd.png".
                string resourceSkin = "/" + skinName + ";component/Resources/Images/";
                paramEditorCtrl.TypeMapping.Add("ets/sdcard", resourceSkin + "param_ets_sd.png");
                paramEditorCtrl.TypeMapping.Add("sdcard", resourceSkin + "param_sd.png");
                paramEditorCtrl.TypeMapping.Add("ets", resourceSkin + "param_ets.png");

                // The ETS parameters are editable in the 'plugin' version or in ETS development mode only
                bool allowed = WorkspaceOptions.Instance.IsPlugin || WorkspaceOptions.ETSDevelopmentMode;
                // Outside plugin mode and ETS development mode, parameters whose target is ets or
                // ets/sdcard are shown read-only.
                if (!allowed)
                {
                    paramEditorCtrl.ReadOnlyTarget.Add("ets");
                    paramEditorCtrl.ReadOnlyTarget.Add("ets/sdcard");
                }
            }
        }

        #endregion

        #region UI managed

        /// <summary>
        /// Control loaded, this is the first operation for the main window and all the components
        /// are loaded here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SplashTrace.TraceEvent(TraceEventType.Start, 4, RCEdit.Properties.Resources.TraceLoadedEditor);
            // The resolve hooks come back after an Unloaded; removed first, so the constructor's
            // ones are not doubled.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(OnAssemblyResolutionFailure);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolutionFailure);
            AppDomain.CurrentDomain.TypeResolve     -= new ResolveEventHandler(OnAssemblyResolutionFailure);
            AppDomain.CurrentDomain.TypeResolve     += new ResolveEventHandler(OnAssemblyResolutionFailure);
            #region Settings

            // Settings & Tools
            try
            {
                // Settings load first, because OutputPath, IsPlugin and the skin options read
                // below depend on them. A failure is shown to the user, and loading continues.
                WorkspaceOptions.Instance.LoadAppSettings( LibraryPath );

                SchedulerDefaultSetup.SetupFile = Path.Combine( WorkspaceOptions.OutputPath, "SchedulerConfig.xml" );
            }
            catch( Exception ex )
            {
                System.Windows.MessageBox.Show( ex.Message, RCEdit.Properties.Resources.Title_Settings_Load, MessageBoxButton.OK, MessageBoxImage.Hand );
            }

            // The logger is created here, not in the constructor, so the log field stays null
            // until the first Loaded. The catch in btnGenerate_Click checks for that.
            log = log4net.LogManager.GetLogger( typeof( RoomControllerEditor ) );

            log.DebugFormat("Load: pluging mode={0}", WorkspaceOptions.Instance.IsPlugin);

            // The window layout is restored only in plugin mode, and any failure is ignored.
            if (WorkspaceOptions.Instance.IsPlugin)
            {
                try
                {
                    WindowLayout.LoadWindowLayout(this);
                    LayoutSettingsAfterLoad();
                }
                catch (Exception) { } //that's just a settings not big deal if it fails

            }

            BinaryGenerator.OutputBasePath = WorkspaceOptions.OutputPath;

            // Subscribed before Load(), so language changes made while the options load already
            // reach Workspace_PropertyChanged.
            WorkspaceOptions.Instance.PropertyChanged += new PropertyChangedEventHandler(Workspace_PropertyChanged);
            WorkspaceOptions.Instance.Load();

            chkWarnings.IsChecked = WorkspaceOptions.Instance.ShowWarnings;
            // Unloaded removes both this handler and the PropertyChanged one, so repeated Loaded
            // and Unloaded cycles do not stack handlers.
            WorkspaceOptions.WarnUserChanged += new WarnUserEventHandler(WorkspaceOptions_WarnUserChanged);
            #endregion

            #region Load

            // The library must be loaded before the project, because InitNewProject builds
            // channels and the Home layer from Library.Instance.
            LoadLibrary();
            // The progress bar maximum is the controller memory size, and UpdateMemoryStatus
            // computes its percentage against it.
            pbRCMemory.Maximum  = WorkspaceOptions.RCMemory;
            pbRCMemory.Value    = 0;

            #region Load Project
            try
            {
                // Subscribed before LoadProject so that any ProjectLoaded raised while loading
                // reaches ProjectLoad_ProjectLoaded.
                ProjectLoad.ProjectLoaded += new ProjectEventHandler(ProjectLoad_ProjectLoaded);
                LoadProject();
                WorkspaceOptions.Instance.AttachSkin(Project.ActiveProject.ActiveSkinName);
                InitLanguageListControl();
                // Whatever the load set up does not count as user edits. When a device is
                // attached, its saved-configuration state decides whether ETS programming is
                // flagged as required.
                Project.ActiveProject.Modifiers.ResetModifiedAll();
                if (ModifyDevice != null)
                    Project.ActiveProject.IndicatorETSProgrammingRequired = !ModifyDevice.ConfigurationSaved;
            }
            catch (Exception ex)
            {
                log.Error("UserControl_Loaded: error=" + ex.Message);
                System.Windows.MessageBox.Show(ex.Message, RCEdit.Properties.Resources.Title_Project_Load, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            #endregion

            #endregion
            
            #region Event
            // This is the Loaded half of a pair: UserControl_Unloaded removes the handler again.
            ctrlLanguages.LanguagesUpdated += new EventHandler(ctrlLanguages_LanguagesUpdated);
            #endregion

            #region ApplicationType
            btnGenerate.Visibility = Visibility.Visible;
            // Group address creation needs a device, which is only attached in plugin mode.
            menuAutoGroupAddresses.IsEnabled = WorkspaceOptions.Instance.IsPlugin;

            // In plugin mode the project lives in the device, so Save is hidden and Open and Save
            // As are relabelled as import and export.
            if (WorkspaceOptions.Instance.IsPlugin)
            {
                btnSave.Visibility = Visibility.Hidden;
                textOpen.Text = RCEdit.Properties.Resources.btnImport;
                textSaveAs.Text = RCEdit.Properties.Resources.btnExport;
            }
            #endregion

            #region Parameters Dialog
            // ParametersMapping adds entries to the editor's collections, so it runs only on this
            // instance's first Loaded.
            if (!_IsLoadedFlag)
            {
                ParametersMapping(ParamDialog.ParamEditorControl);
                _IsLoadedFlag = true;
            }
            #endregion

            // by default, show a first scene (otherwise the Scene tab is confusing to the user)
            if (Project.ActiveProject.Scenes.Count == 0)
                Project.ActiveProject.Scenes.Add(new Scene("0"));

            #region Scheduler Heating Modes setup
            if (SchedulerDefaultSetup.Instance.HeatingModes != null)
            {
                SchedulerDefaultSetup.Instance.HeatingModes.CollectionChanged += new NotifyCollectionChangedEventHandler(HeatingModes_CollectionChanged);
            }
            #endregion

            // Repeated here because adding the default scene above, and the later steps, can mark
            // the project modified again.
            Project.ActiveProject.Modifiers.ResetModifiedAll();

            if (ModifyDevice != null)
                Project.ActiveProject.IndicatorETSProgrammingRequired = !ModifyDevice.ConfigurationSaved;

            SplashTrace.TraceEvent(TraceEventType.Stop, 4, RCEdit.Properties.Resources.TraceLoadedEditor);

            // Raised after all loading, so subscribers can rely on the project and library being
            // ready.
            if(OnControlLoaded != null)
            {
                OnControlLoaded();
            }

            Splash.TraceListenerWindow.HideWindow();
            // On the first run after a load the wait cursor stays until
            // memoryCalculator_RunWorkerCompleted clears the first-run state and hides the
            // NoMouseImg overlay. Otherwise the overlay is hidden at once.
            if (IsFirstRunAfterLoad)
            {
                this.Cursor = Cursors.Wait;
                // A new project raises no ProjectLoaded, so its first memory run starts here.
                if (!memoryCalculator.IsBusy)
                    ComputeMemoryStatus();
            }
            else
            {
                // No memory run is pending for a load here, so the overlay that blocks mouse input
                // goes away right away.
                NoMouseImg.Visibility = Visibility.Hidden;
            }
        }

        #region NotifyLoaded
        /// <summary>
        /// event that inform when control is loaded
        /// </summary>
        public event ControlLoaded OnControlLoaded;

        #endregion

        /// <summary>
        /// Control unloaded, the editor is going to shut down what means that all the subsystems liderated
        /// by this control are going to shut down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Mirrors UserControl_Loaded: it saves options and layout, then removes every
            // subscription that Loaded made.
            SplashTrace.TraceEvent(TraceEventType.Start, 5, RCEdit.Properties.Resources.TraceUnloadEditor);

            try
            {
                // The options save and the temp directory cleanup share one try block, so a failed
                // save skips the cleanup. The error is only logged.
                WorkspaceOptions.Instance.Save();
                CleanupTemDirs();
            }
            catch (Exception ex)
            {
                log.Error("UserControl_Unloaded: error=" + ex.Message);
            }
            try
            {
                WindowLayout.SaveWindowLayout(this);
            }
            catch (Exception) { } //that's just a settings not big deal if it fails

            #region Events
            // Removing a new delegate works because delegate equality compares target and method,
            // so this removes the instance that Loaded added.
            WorkspaceOptions.Instance.PropertyChanged -= new PropertyChangedEventHandler(Workspace_PropertyChanged);
            WorkspaceOptions.WarnUserChanged -= new WarnUserEventHandler(WorkspaceOptions_WarnUserChanged);
            ProjectLoad.ProjectLoaded -= new ProjectEventHandler(ProjectLoad_ProjectLoaded);
            ctrlLanguages.LanguagesUpdated -= new EventHandler(ctrlLanguages_LanguagesUpdated);
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(OnAssemblyResolutionFailure);
            AppDomain.CurrentDomain.TypeResolve     -= new ResolveEventHandler(OnAssemblyResolutionFailure);
            #endregion

            #region Scheduler clean up
            // Checked for null again, because Loaded only subscribed when the collection existed.
            if (SchedulerDefaultSetup.Instance.HeatingModes != null)
            {
                SchedulerDefaultSetup.Instance.HeatingModes.CollectionChanged -= new NotifyCollectionChangedEventHandler(HeatingModes_CollectionChanged);
            }
            #endregion

            SplashTrace.TraceEvent(TraceEventType.Stop, 5, RCEdit.Properties.Resources.TraceUnloadEditor);
        }

        /// <summary>
        /// Shows or hides the warnings that ETS or SD card programming is needed, depending on
        /// which parameter target the options report as changed.
        /// </summary>
        private void WorkspaceOptions_WarnUserChanged(object sender, WarnUserEventArgs e)
        {
            switch (e.WarnType)
            {
                // Activating the warning always shows it. When a channel parameter changed, the
                // configuration encoder is refreshed as well.
                case ParameterTargetType.ets:
                    if (e.IsActive)
                    {
                        SaveToEtsWarn.Visibility = Visibility.Visible;
                        if (e.IsChannel)
                        {
                            Project.ActiveProject.ConfigEncoderRefresh();
                        }
                    }
                    else
                    {
                       // Deactivating does not always hide the warning: it stays visible while the
                       // project still needs ETS programming in plugin or development mode.
                       if (Project.ActiveProject.IndicatorETSProgrammingRequired
                           && (WorkspaceOptions.Instance.IsPlugin || WorkspaceOptions.DevelopmentMode))
                        {
                            SaveToEtsWarn.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            SaveToEtsWarn.Visibility = Visibility.Hidden;
                        }
                    }
                    break;
                // For the SD card, activation also sets the project flag, and the warning is
                // hidden only once that flag has been cleared, which a successful generate does.
                case ParameterTargetType.sdcard:
                    if (e.IsActive)
                    {
                        GenerateOutputWarn.Visibility = Visibility.Visible;
                        Project.ActiveProject.IndicatorSDcardProgrammingRequired = true;
                    }
                    else 
                    {
                        if (Project.ActiveProject.IndicatorSDcardProgrammingRequired)
                        {
                            GenerateOutputWarn.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            GenerateOutputWarn.Visibility = Visibility.Hidden;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Set Layout settings which need to set only once after project load
        /// </summary>
        public void LayoutSettingsAfterLoad()
        {
            layerCtrl.LayoutSettingsAfterLoad();
        }
        /// <summary>
        /// Open a project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Unsaved changes are only discarded after the user confirms. No closes the handler
            // before the file dialog opens.
            if (Project.ActiveProject.Modifiers.Modified)
            {
                if (MessageBox.Show(RCEdit.Properties.Resources.Question_DiscardChanges, 
                    RCEdit.Properties.Resources.Title_Project_Load, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }
            }
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "rcprj files (*.rcprj)|*.rcprj|All files (*.*)|*.*";
            fileDialog.FilterIndex = 1;
            fileDialog.RestoreDirectory = true;
            fileDialog.CheckFileExists = true;

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    Cursor = System.Windows.Input.Cursors.Wait;
                    // The project is swapped in through ProjectLoad_ProjectLoaded when ProjectLoad
                    // raises ProjectLoaded, not by this handler.
                    ProjectLoad app = new ProjectLoad();

                    app.Load(fileDialog.FileName);
                    // In plugin mode an imported project counts as modified, so the host sees that
                    // there is something to commit.
                    if (WorkspaceOptions.Instance.IsPlugin)
                        Project.ActiveProject.Modifiers.Modified = true;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, RCEdit.Properties.Resources.Title_Project_Load, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Resolve hook for both AssemblyResolve and TypeResolve. It probes LibraryPath for a file
        /// named after the requested name.
        /// </summary>
        private Assembly OnAssemblyResolutionFailure(object sender, ResolveEventArgs args)
        {
            string[] argName = args.Name.Split(',');            
            string assemblyFile = System.IO.Path.Combine(LibraryPath, argName[0]);
            // RCEdit itself is an executable, so it gets the .exe extension. Every other name gets
            // .dll.
            if (argName[0] == "RCEdit") assemblyFile += ".exe";
            else assemblyFile += ".dll";

            try
            {
                return Assembly.LoadFrom(assemblyFile);
            }
            catch
            {
                // Returning null lets the runtime go on with its normal resolution failure rather
                // than raising an error from inside the hook.
                return null;
            }
        }

        /// <summary>
        /// Save current project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A project with no file name falls through to Save As, which sets the name and calls
            // this method again. That recursion is one level deep.
            if (Project.ActiveProject.FileName != null)
            {
                try
                {
                    Cursor = System.Windows.Input.Cursors.Wait;
                    
                    // The flag is captured before saving because, in plugin mode, saving to a file
                    // must not clear the modified state that signals a pending device commit.
                    bool modified = Project.ActiveProject.Modifiers.Modified;

                    Persistence.ProjectSave app = new Persistence.ProjectSave();
                    app.Save(Project.ActiveProject, Project.ActiveProject.FileName);

                    // In case of plugin: when saving or generating we should keep the modified status
                    if (WorkspaceOptions.Instance.IsPlugin)
                    {
                        Project.ActiveProject.Modifiers.Modified = modified;
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, RCEdit.Properties.Resources.Title_Project_Save, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            else
            {
                btnSaveAs_Click(sender, e);
            }
        }
        /// <summary>
        /// Save a project with a different name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;

                System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
                // For a project with no file name, GetDirectoryName gets null and returns null, so
                // the dialog falls back to its default folder.
                fileDialog.InitialDirectory = Path.GetDirectoryName(Project.ActiveProject.FileName);
                fileDialog.Filter = "rcprj files (*.rcprj)|*.rcprj|All files (*.*)|*.*";
                fileDialog.FilterIndex = 1;
                fileDialog.RestoreDirectory = true;
                fileDialog.CheckFileExists = false;

                // Cancelling the dialog leaves the project name unchanged. The finally block still
                // restores the cursor.
                if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // The new name is stored before saving, so btnSave_Click takes its file-name
                // branch and writes straight to it.
                Project.ActiveProject.FileName = fileDialog.FileName;

                btnSave_Click(sender, e);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while save the project.", ex);
            }
            finally
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }


        /// <summary>
        /// Generate output
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The error tab from an earlier cancelled generate is hidden before validating
                // again.
                tabErrors.Visibility = Visibility.Hidden;
                Cursor = System.Windows.Input.Cursors.Wait;
                // Heating modes are synchronised first, so the validation and the binary both see
                // the current scheduler modes.
                Project.ActiveProject.SyncHeatingModes();
                Project.ActiveProject.SchedulerUpdateDisplayHeatingModes();

                // False means warnings are collected too, such as inconsistent scenes, so the user
                // can review them before generating.
                GenerationErrorHandler errorHandler = GetPreGenerationErrors(false);

                bool ContinueGeneration = true;
                if (errorHandler.Count > 0)
                {
                    ErrorWindow errorWindow = new ErrorWindow();
                    errorWindow.Errors = errorHandler;
                    // ShowDialog returns a nullable bool. A dialog closed without a result counts
                    // as cancel and stops generation.
                    ContinueGeneration = (errorWindow.ShowDialog() ?? false);
                    if (!ContinueGeneration)
                    {
                        // On cancel, the errors go to the error tab. Its icon and text depend on
                        // whether at least one entry is a real error or all are warnings.
                        mErrList.Errors = errorHandler;
                        if (errorHandler.IsError)
                        {
                            image.Source = new BitmapImage( new Uri("pack://application:,,,/RCEdit;component/Resources/Images/icon_error_64x64.png"));
                            msgBox.Text = RCEdit.Properties.Resources.Message_Errors_TabGenerate;
                        }
                        else
                        {
                            image.Source = new BitmapImage(new Uri("pack://application:,,,/RCEdit;component/Resources/Images/icon_warning_64x64.png"));
                            msgBox.Text = RCEdit.Properties.Resources.Message_Warnings_TabGenerate;
                        }
                        tabErrors.Visibility = Visibility.Visible;
                    }
                }

                // The same generator that builds the output also reports the memory it used, so
                // the memory bar is refreshed from it.
                if (ContinueGeneration)
                {
                    BinaryGenerator generator = new BinaryGenerator();
                    generator.Generate();

                    UpdateMemoryStatus(generator, false);
                    
                    // Only a successful copy to the SD card clears the SD card indicator, the SD
                    // modified flag and the sdcard parameter status. A failed copy is turned into
                    // an exception, which the catch below reports.
                    if (generator.IsDataCopiedToSDcard)
                    {
                        string msg = RCEdit.Properties.Resources.Message_Generate_Copy_OK;
                        if (!generator.IsFirmwareCopiedToSDcard)
                            msg += "\r\n\r\n" + RCEdit.Properties.Resources.Message_Generate_EmptyDefaultFirmware;
                        
                        //If SD card indicator is on the only thing to clear is this. This flag will clear just the SD card flag 
                        Project.ActiveProject.IndicatorSDcardProgrammingRequired = false;
                        Project.ActiveProject.Modifiers.SDModified = false;
                        WorkspaceOptions.Instance.ResetParametersStatus(ParameterTargetType.sdcard);
                        System.Windows.MessageBox.Show(msg, RCEdit.Properties.Resources.Title_Generate_OK, 
                            MessageBoxButton.OK, generator.IsDataCopiedToSDcard ? MessageBoxImage.Information : MessageBoxImage.Warning);

                    }
                    else
                        throw new Exception(RCEdit.Properties.Resources.Message_Generate_Copy_Fail);
                }
                else
                {
                    // With hasErrors set, UpdateMemoryStatus leaves the bar unchanged.
                    UpdateMemoryStatus(null, true);
                }
            }
            catch (Exception ex)
            {
                // The log is null until the first Loaded, so logging is skipped before then.
                if (null == log)
                    ;
                else
                    log.Error("Generate: " + ex.Message);

                string msg = ex.Message;
                // Only one level of inner exception is added to the message. The stack trace is
                // added in development mode only.
                if (ex.InnerException != null)
                {
                    msg += "\n" + ex.InnerException.Message;
                }
                if (WorkspaceOptions.DevelopmentMode)
                {
                    msg += "\n" + ex.StackTrace;
                }

                System.Windows.MessageBox.Show(msg, RCEdit.Properties.Resources.Title_Generate_Failure, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// Launch the Manage Firmware dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnManageFirmWare_Click(object sender, RoutedEventArgs e)
        {
            ManageFirmwareDialog f = new ManageFirmwareDialog();
            f.ShowDialog();
        }

        /// <summary>
        /// launch the about dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog d = new AboutDialog();
            d.ShowDialog();
        }

        /// <summary>
        /// show the autogroup address dialog when the user clicks in the corresponding menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuAutoGroupAddresses_Click(object sender, RoutedEventArgs e)
        {
            // The menu is enabled only in plugin mode, where ModifyDevice is assigned. The check
            // mark afterwards reflects whether the device now has a group address collection.
            GroupAddressWindow wnd = new GroupAddressWindow(ModifyDevice);
            wnd.ShowDialog();
            // set the checkbox state acording to the settings
            // the checkbox is checked as long as the device has an associated 
            // GroupAddress collection
            menuAutoGroupAddresses.IsChecked = ModifyDevice.CreateGroupAddresses != null ? true : false;

        }

        /// <summary>
        /// Runs when the device commits. It pushes communication objects and ETS parameters from
        /// the project into the device, then detaches itself.
        /// </summary>
        private static void modifyDevice_BeforeCommit(object sender, EventArgs e)
        {
            if (ModifyDevice == null) return;
            SplashTrace.TraceEvent(TraceEventType.Start, 40, RCEdit.Properties.Resources.TracePrepareSave);

            SplashTrace.TraceEvent(TraceEventType.Verbose, 41, RCEdit.Properties.Resources.TraceWriteComObjects);
            // The communication objects are written first, so the device can report below whether
            // their configuration changed.
            Project.ActiveProject.WriteEtsCommunicationObjects(ModifyDevice);
            // If the device reports a changed configuration and the user does not answer Yes, the
            // device's pending data is cleared before the parameters are synchronised.
            if (ModifyDevice.CommunicationObjectConfigurationChanged)
            {
                if (System.Windows.MessageBox.Show(RCEdit.Properties.Resources.Question_ApplyImportedDcoConfiguration,
                     RCEdit.Properties.Resources.Title_CommitChanges, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                modifyDevice.Clear();
            }
            }
            // After synchronising, the project reads the ETS parameters back, so its values match
            // what the device will store.
            Project.ActiveProject.SynchronizeETSParameters(modifyDevice);
            Project.ActiveProject.ReadEtsParameters();

            // The handler detaches after one commit. Assigning ModifyDevice again is what
            // subscribes it for the next commit.
            ModifyDevice.BeforeCommit -= new EventHandler(modifyDevice_BeforeCommit);
            SplashTrace.TraceEvent(TraceEventType.Stop, 40, RCEdit.Properties.Resources.TracePrepareSave);
        }

        /// <summary>
        /// Runs after the device commit. It stores the whole project in the device's user data,
        /// which LoadProject reads back in plugin mode.
        /// </summary>
        static void modifyDevice_AfterCommit(object sender, EventArgs e)
        {
            if (ModifyDevice == null) return;
            SplashTrace.TraceEvent(TraceEventType.Start, 38, RCEdit.Properties.Resources.TraceSaveToDevice);
            // The cached ETS communication objects are emptied before the project is saved into
            // the user data.
            if (null != Project.ActiveProject.EtsDeviceCommunicationObjects)
                Project.ActiveProject.EtsDeviceCommunicationObjects.Clear();
            ProjectSave app = new ProjectSave();
            app.SaveToDevice(Project.ActiveProject, ModifyDevice.UserData);
            // One-shot, like BeforeCommit: it is re-subscribed only by the ModifyDevice setter.
            ModifyDevice.AfterCommit -= new EventHandler(modifyDevice_AfterCommit);
            SplashTrace.TraceEvent(TraceEventType.Stop, 38, RCEdit.Properties.Resources.TraceSaveToDevice);

        }

        #endregion

        #region Methods

        /// <summary>
        /// Project has been loaded via Application model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProjectLoad_ProjectLoaded(object sender, ProjectEventArgs e)
        {
            // Replaces the active project, then rebuilds everything that depends on it: parameter
            // status, languages, the scheduler, dynamic layers and the memory figure.
            Project.ActiveProject = e.Project;
            // The parameter snapshot is taken against the loaded project.
            WorkspaceOptions.Instance.ResetParametersStatus();

            InitLanguageListControl();

            // If the scheduler tab was never loaded, ctrlScheduler_Loaded assigns the scenarios
            // later, so only a loaded control is refreshed here.
            if (tabScheduler.IsLoaded)
            {
                ctrlScheduler.Scenarios = Project.ActiveProject.SchedulerData.Scenarios;
                ctrlScheduler.RefreshScheduler(true);
            }

            ControlLayerHandler.SynchronizeDynamicLayersForOutput();

            // Re-arms first-run handling, so the memory run started next clears the modified flags
            // once it completes.
            IsFirstRunAfterLoad = true;
            ComputeMemoryStatus();
        }

        /// <summary>
        /// Builds an empty project: the default language, one channel per library channel
        /// definition, and a copy of the Home template as the top layer.
        /// </summary>
        private void InitNewProject()
        {
            Project.ActiveProject = null;

            // A project always needs at least one language, so the default is added when the list
            // is empty.
            if (0 == Project.ActiveProject.Languages.Count)
            {
                Project.ActiveProject.Languages.Add(WorkspaceOptions.Instance.GetDefaultLanguage());
            }

            // creates channels according to library
            foreach (ChannelDefinition channelDefinition in Library.Instance.Channels)
            {
                // Each channel takes the key of its library definition and keeps a reference to
                // that definition.
                Channel channel = new Channel();
                channel.Key = channelDefinition.Key;
                channel.Definition = channelDefinition;
                Project.ActiveProject.Channels.Add(channel);
            }

            // initializes home layer
            Layer template = Library.Instance.GetTemplateLayer( "Home" );
            // Without a Home template the project starts with no layers.
            if ( null != template )
            {
                Layer layer = (Layer)template.Clone();
                layer.Type = LayerType.TopLayer;
                // The Home layer is placed first and marked as the top layer before the target
                // layers are reassigned.
                layer.LayerGuiPosition = 0;
                Project.ActiveProject.Layers.Add( layer );
                Project.ActiveProject.ReassignTargetLayer();
            }

            Project.ActiveProject.SyncronyzeDependencyParameters();

            // A new project has never been written anywhere, so both ETS and SD card programming
            // are flagged as required.
            Project.ActiveProject.IndicatorETSProgrammingRequired = true;
            Project.ActiveProject.IndicatorSDcardProgrammingRequired = true;
            WorkspaceOptions.Instance.ResetParametersStatus();
        }


        /// <summary>
        /// Generic project load
        /// </summary>
        private void LoadProject()
        {
            SplashTrace.TraceEvent(TraceEventType.Start, 12, RCEdit.Properties.Resources.TraceLoadProject);
            // Standalone mode always starts empty. Plugin mode tries to restore the project from
            // the device's user data.
            if (!WorkspaceOptions.Instance.IsPlugin)
            {
                InitNewProject();
            }
            else
            {
                ProjectLoad projectLoad = new ProjectLoad();
                try
                {
                    // After a load from the device, every ETS parameter value is handed to the
                    // device as its initial value.
                    if (ModifyDevice != null && projectLoad.LoadProjectFromDevice(ModifyDevice.UserData))
                    {
                        Project.ActiveProject.ReadEtsParameters();
                        if (Project.ActiveProject.ETSParameters.Count() > 0)
                        {
                            foreach (ETSParameter par in Project.ActiveProject.ETSParameters)
                                ModifyDevice.SetInitialParameterValue(par.Key, par.Value);
                        }

                        // Inactive channels get their channel parameter set to "0" on the device.
                        foreach (Channel c in Project.ActiveProject.Channels)
                        {
                            if (!c.IsActive.Value)
                                ModifyDevice.SetInitialParameterValue(c.Definition.ParameterKey.ToString(), "0");
                        }
                    }
                    else
                    {
                        // A load that returns false gets a generic message, and the editor
                        // continues with a new project.
                        System.Windows.MessageBox.Show(RCEdit.Properties.Resources.Cannot_Load);
                        InitNewProject();
                    }
                }
                catch( Exception exOne )
                {
                    SplashTrace.TraceEvent( TraceEventType.Error, 74, RCEdit.Properties.Resources.TraceLoadProjectError, new object[] { exOne.Message } );
                    string msg = RCEdit.Properties.Resources.Cannot_Load + "\n\n" + exOne.Message;
                    // On an exception a new project is built. Only a SerializationException with
                    // empty user data stays silent, since that is a device with no stored project.
                    InitNewProject();
                    // A device that holds no project yet (empty user data) starts a new one without a message.
                    if (!(exOne is System.Runtime.Serialization.SerializationException) || ModifyDevice.UserData.Length > 0)
                        System.Windows.MessageBox.Show(msg);
                }
                // Runs on every plugin path, including the fallback to a new project, so the
                // communication objects always come from the device.
                Project.ActiveProject.ReadEtsCommunicationObjects(ModifyDevice);

            }
            // The parameter dialog gets the channel keys, or null when there are no channels,
            // through its Tag.
            ParamDialog.Tag = GetHiddenTopParametersDecriptions();
            ParamDialog.DataContext = Library.Instance.ETSDevice;
            SplashTrace.TraceEvent(TraceEventType.Stop, 12, RCEdit.Properties.Resources.TraceLoadProject);
        }

        private void LoadLibrary()
        {
            SplashTrace.TraceEvent(TraceEventType.Verbose, 10, "Load Library");

            try
            {
                // The full library is read only once per process. Later loads only reload the ETS
                // device definition.
                LibraryLoad libLoad = new LibraryLoad();
                //avoid load library if already loaded... when exit from library for new project the "Library.Instance.IsLoaded" = true
                if (!Library.Instance.IsLoaded)
                {
                    libLoad.Load(LibraryPath);
                }
                else
                {
                    libLoad.LoadETSDEvice();
                }
            }
            catch (Exception exp)
            {
                string excMsg = exp.Message;
                Exception innerException = exp.InnerException;
                // Messages from the whole inner-exception chain are joined, one per line, into a
                // single box.
                while (innerException != null)
                {
                    excMsg += "\n" + innerException.Message;
                    innerException = innerException.InnerException;
                }
                System.Windows.MessageBox.Show(excMsg, RCEdit.Properties.Resources.Title_Library_Load, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Collects the keys of all project channels. For an empty or null channel list it returns
        /// null, not an empty list.
        /// </summary>
        private List<string> GetHiddenTopParametersDecriptions()
        {
            List<string> keys = new List<string>();
            if (Project.ActiveProject.Channels != null && Project.ActiveProject.Channels.Count > 0)
            {
                foreach (Channel c in Project.ActiveProject.Channels)
                {
                    keys.Add(c.Key);
                }
                return keys;
            }
            else
                return null;
        }

        /// <summary>
        /// Sets up the templates used for new scheduler scenarios. A category that the scheduler
        /// control does not have yet is skipped.
        /// </summary>
        private void InitSchedulerSetup()
        {
            string strHeading = "Heating";
            SchedulerCategory schedulerCategory = ctrlScheduler.GetSchedulerCategory(strHeading);
            if (schedulerCategory != null) //the scheduler is already initialize the heating is already configurate
            {
                // The default interval temperature is 19.0, unless only used heating modes are
                // shown and at least one exists. In that case the first mode's value is used
                // instead.
                float firstHeatingMode = 19.0f;

                if (SchedulerDefaultSetup.DisplayHeatingModes) // only 'used' heating modes in channels
                {
                    if (SchedulerDefaultSetup.Instance.HeatingModes != null && SchedulerDefaultSetup.Instance.HeatingModes.Count() > 0)
                    {
                        firstHeatingMode = SchedulerDefaultSetup.Instance.HeatingModes[0].Value;
                    }
                }

                schedulerCategory.DefaultIntervalValue = new Temperature(firstHeatingMode);
                schedulerCategory.TemplateNewScenario = SchedulerDefaultSetup.CreateTemperatureTemplateScenario(strHeading);
            }

            // New scenes in the scheduler get a reference named "new schema".
            strHeading = "Scene";
            schedulerCategory = ctrlScheduler.GetSchedulerCategory(strHeading);
            if (schedulerCategory != null) //the scheduler is already initialize the scene is already configurate
            {
                SchedulerScenario newScenario = schedulerCategory.TemplateNewScenario;
                ScenarioName sName = new ScenarioName();
                sName.Name = "new schema";
                newScenario.Reference = sName;
            }
        }

        /// <summary>
        /// Rebuilds the heating template whenever the default heating modes change, so new
        /// scenarios use the current modes.
        /// </summary>
        void HeatingModes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // only to update the new scenario 
            string strHeading = "Heating";
            SchedulerCategory schedulerCategory = ctrlScheduler.GetSchedulerCategory(strHeading);
            if (schedulerCategory != null) //the scheduler is already initialize the heating is already configurate
            {
                schedulerCategory.TemplateNewScenario = SchedulerDefaultSetup.CreateTemperatureTemplateScenario(strHeading);
            }

        }

        /// <summary>
        /// Re-binds the language list to the project's active languages and keeps the previous
        /// selection where it can.
        /// </summary>
        private void InitLanguageListControl()
        {
            // The selection is read before ItemsSource is replaced, since replacing it can change
            // SelectedItem.
            Language selLang = lstLanguages.SelectedItem as Language;
            {
                // get active languages
                Project activePrj = Project.ActiveProject;
                
                // Default language should always be there!
                if( 0 == activePrj.Languages.Count )
                {
                    activePrj.Languages.Add( WorkspaceOptions.Instance.GetDefaultLanguage() );
                }

                ObservableCollection<Language> allLang = activePrj.Languages;
                // A deferred LINQ query, not a snapshot: it is evaluated again each time it is
                // enumerated.
                IEnumerable<Language> activeLang = allLang.Where(lang => lang.IsActive.Equals(true));

                lstLanguages.ItemsSource = activeLang;
                // With no active language nothing is selected, and the current selection is left
                // as it is.
                if (activeLang.Count() > 0)
                {
                    if (selLang != null)
                    {
                        // Languages are matched by Id, so a reloaded project with new Language
                        // objects keeps the same language selected.
                        IEnumerable<Language> selLang2 = activeLang.Where(lang => lang.Id.Equals(selLang.Id));
                        if (selLang2.Count() > 0)
                        {
                            lstLanguages.SelectedItem = selLang2.First();
                            return;
                        }
                    }
                    // Falls back to the first active language when the previous one is gone or
                    // nothing was selected.
                    lstLanguages.SelectedItem = activeLang.First();
                }
            }
        }

        /// <summary>
        /// one language has been added or removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ctrlLanguages_LanguagesUpdated(object sender, EventArgs e)
        {
            // Refreshing the list can change the selected language, and the layer texts are
            // re-synchronised to the updated language set.
            InitLanguageListControl();
            Project.ActiveProject.SyncLayersText();
        }

        /// <summary>
        /// Sets the workspace language. When the options raise PropertyChanged for it,
        /// Workspace_PropertyChanged updates the project and the scheduler.
        /// </summary>
        private void lstLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Language lang = e.AddedItems[0] as Language;
                if (lang != null)
                {
                    // active scheduler language
                    WorkspaceOptions.Instance.Language = lang.Id;
                    return;
                }
            }
            // An empty or non-Language selection resets the workspace to its default language.
            WorkspaceOptions.Instance.Language = WorkspaceOptions.Instance.DefaultLanguage;
        }

        private void chkWarnings_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            WorkspaceOptions.Instance.ShowWarnings = chk.IsChecked.Value;
        }

        /// <summary>
        /// Only Language changes are handled. They are copied to the project and refresh the
        /// scheduler, and every other property is ignored.
        /// </summary>
        private void Workspace_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            switch (e.PropertyName)
            {
                case "Language":
                    Project.ActiveProject.ActiveLanguage = WorkspaceOptions.Instance.Language;
                    ctrlScheduler.RefreshScheduler(false);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Runs each time the scheduler control loads. Scenarios are always rebound, but the two
        /// one-time setups depend on separate static flags.
        /// </summary>
        private void ctrlScheduler_Loaded(object sender, RoutedEventArgs e)
        {
            ctrlScheduler.Scenarios = Project.ActiveProject.SchedulerData.Scenarios;

            // Data setup runs once per process, because nothing in this class sets this flag back
            // to false.
            if (!isSchedulerDataInitialized)
            {
                if (null == SchedulerDefaultSetup.Instance.AlternateColors)
                {
                    SchedulerDefaultSetup.Instance.AlternateColors = new ObservableCollection<ColorSetup>();
                }
                // Two alternate colours are added only when none are configured, so a loaded setup
                // keeps its own.
                if (0 == SchedulerDefaultSetup.Instance.AlternateColors.Count)
                {
                    SchedulerDefaultSetup.Instance.AlternateColors.Add(new ColorSetup("#DFDFDF", 0.0f));
                    SchedulerDefaultSetup.Instance.AlternateColors.Add(new ColorSetup("#00CCCC", 0.0f));
                }

                // scheduler with incomplete heating data
                Project.ActiveProject.SchedulerUpdateDisplayHeatingModes();
                
                isSchedulerDataInitialized = true;
            }
            
            // Control setup runs once per editor instance, because the constructor resets this
            // flag.
            if (!isSchedulerControlsInitialized)
            {
                InitSchedulerSetup();

                isSchedulerControlsInitialized = true;
            }
        }

        private void tabScheduler_Selected(object sender, RoutedEventArgs e)
        {
            Project.ActiveProject.ValidateChannelValues();
        }

        /// <summary>
        /// The skin extraction folder is always cleaned. The skin working folder is kept in plugin
        /// mode.
        /// </summary>
        private void CleanupTemDirs()
        {
            // cleanup skins
            WorkspaceOptions.CleanupTemDir(WorkspaceOptions.Instance.GetSkinTempExtractDir());

            if (!WorkspaceOptions.Instance.IsPlugin)
            {
                WorkspaceOptions.CleanupTemDir(WorkspaceOptions.Instance.GetSkinWorkingBaseDir());
            }
        }

        /// <summary>
        /// Static, and guards the scheduler data setup in ctrlScheduler_Loaded.
        /// </summary>
        static bool isSchedulerDataInitialized = false;

        #region Output Memory indicator
        /// <summary>
        /// Written on the worker thread by MemoryCalculator_DoWork and read on the UI thread in the
        /// completion handler.
        /// </summary>
        static bool isMemoryError = false;

        /// <summary>
        /// Runs on the worker thread. It checks for blocking errors first and generates only in
        /// memory-calculation mode, keeping the generator for the completion handler.
        /// </summary>
        private void MemoryCalculator_DoWork(object sender, DoWorkEventArgs e)
        {
            isMemoryError = false;
            memoryGenerator = new BinaryGenerator();
            // True means only real errors count. Any error skips generation and marks the run as
            // failed.
            GenerationErrorHandler PreErrorHandler = GetPreGenerationErrors(true);
            if (PreErrorHandler.Count == 0)
            {
                try
                {
                    memoryGenerator.Generate(GenerationMode.MemoryCalculate);
                    isMemoryError = false;
                }
                catch (Exception ex)
                {
                    // A generation exception is not rethrown. It only sets the flag, so the memory
                    // bar keeps its previous value.
                    isMemoryError = true;
                } 
            }
            else
            {
                isMemoryError = true;
            }
        }

        /// <summary>
        /// Counts memory requests that arrived while the worker was busy. Any count above zero
        /// triggers exactly one rerun.
        /// </summary>
        public static int memoryCalculatorCalls;
        public static BackgroundWorker memoryCalculator;

        /// <summary>
        /// Starts a memory run or, if one is already running, queues a request. For example, three
        /// calls during a run leave the count at 3, and the completion handler turns that into a
        /// single rerun.
        /// </summary>
        public static void ComputeMemoryStatus()
        {
            if (memoryCalculator.IsBusy != true)
            {
                memoryCalculator.RunWorkerAsync();
            }
            else
            {
                memoryCalculatorCalls++;
            }
        }

        /// <summary>
        /// Updates the memory bar only when the run had no errors and produced a generator.
        /// Otherwise the old value stays.
        /// </summary>
        private void UpdateMemoryStatus(BinaryGenerator generator, bool hasErrors)
        {
            if (!hasErrors)
            {
                if (generator != null)
                {
                    float usedMemory = generator.GetUsedOutputMemory();
                    pbRCMemory.Value = usedMemory;
                    // The percentage is rounded to a whole number. For 512 used out of a maximum
                    // of 2048 the text reads "25 %".
                    progressText.Text = String.Format("{0:0}", (usedMemory / pbRCMemory.Maximum) * 100) + " %";
                    // Development mode also shows the raw used amount after the percentage.
                    if (WorkspaceOptions.DevelopmentMode)
                    {
                        progressText.Text += " / " + usedMemory + " kb";
                    }
                }
                else
                {
                    // items may have become invalid 
                    // can't correctly update memory status
                }
            }
        }

        /// <summary>
        /// Set by the worker and read by the completion handler. Each run replaces it.
        /// </summary>
        static BinaryGenerator memoryGenerator = null;

        /// <summary>
        /// Collects channel alarm errors, errors from layers that are not hidden, and scene
        /// consistency warnings. With onlyErrors set, warnings and scene checks are left out.
        /// </summary>
        private GenerationErrorHandler GetPreGenerationErrors(bool onlyErrors)
        { 
            GenerationErrorHandler errorHandler = new GenerationErrorHandler();
            foreach (Channel c in Project.ActiveProject.Channels)
            {
                // Memory runs keep only entries whose IsError is set. Generation keeps warnings
                // too.
                if (onlyErrors)
                {
                    foreach (object ecErr in c.GetAlarmChannelErrors())
                    {
                        GenerationError err = (GenerationError)ecErr;
                        if (err.IsError)
                        {
                            errorHandler.Add(err);
                        }
                    }
                }
                else
                {
                    errorHandler.AddRange(c.GetAlarmChannelErrors());
                }
            
            }

            foreach (Layer l in Project.ActiveProject.Layers)
            {
                // Hidden layers are never validated.
                if (l.Type != LayerType.HiddenLayer)
                {
                    if (onlyErrors)
                    {
                        foreach (object elErr in l.GetLayerErrors())
                        {
                            GenerationError err = (GenerationError)elErr;
                            if (err.IsError)
                            {
                                errorHandler.Add(err);
                            }
                        }
                    }
                    else
                    {
                        errorHandler.AddRange(l.GetLayerErrors());
                    }
                }
            }
            // Only scenes that use channels are checked. Inconsistency is a warning, so memory
            // runs skip it.
            foreach (Scene s in Project.ActiveProject.GetScenesWithUsedChannels())
            {
                // The scene number shown is key plus one, so key "0" appears with the localized
                // word for scene followed by 1.
                if (!onlyErrors)
                {
                    if (!s.IsConsistent())
                    {
                        // gets translated scene name from resource
                        GenerationError genError = new GenerationError(RCEdit.Properties.Resources.ResourceManager.GetString("Scene", RCEdit.Properties.Resources.Culture) + " " + (Convert.ToInt32(s.Key) + 1), "", false, RCEdit.Properties.Resources.ResourceManager.GetString("Warning_InconsistentScene", RCEdit.Properties.Resources.Culture));
                        errorHandler.Add(genError);
                    }
                }
            }
            return errorHandler;
        }

        /// <summary>
        /// Runs on the UI thread after each memory run. It updates the bar, starts a queued rerun,
        /// and ends first-run handling when nothing is left pending.
        /// </summary>
        private void memoryCalculator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Captures the first-run state before this run can clear it, so the finally block can
            // tell whether it just ended.
            bool firstRun = IsFirstRunAfterLoad;
            
            try
            {
                // A failure outside the generation (e.g. in the error check) counts as an error too.
                UpdateMemoryStatus(memoryGenerator, isMemoryError || null != e.Error);

                // A rerun keeps IsFirstRunAfterLoad set, so first-run handling ends only after the
                // last queued run.
                if (memoryCalculatorCalls > 0)
                {
                    if (IsFirstRunAfterLoad)
                    {
                        // indicators that need to reset on first-run-after-load 
                        Project.ActiveProject.Modifiers.ResetModifiedAll();
                    }
                    // The counter is reset before restarting, and later requests count again
                    // against the new run.
                    memoryCalculatorCalls = 0;
                    memoryCalculator.RunWorkerAsync();
                }
                else
                {
                    // Clearing the flag and the modified state here means edits made during
                    // loading never show as unsaved.
                    if (IsFirstRunAfterLoad)
                    {
                        IsFirstRunAfterLoad = false;
                        // indicators that need to reset on first-run-after-load 
                        Project.ActiveProject.Modifiers.ResetModifiedAll();
                    }
                }
            }
            finally
            {
                // The overlay and wait cursor from Loaded are removed only when this run ended the
                // first-run phase. With a device attached, ETSModified takes over the ETS
                // programming indicator.
                if (firstRun && ! IsFirstRunAfterLoad)
                {
                    NoMouseImg.Visibility = Visibility.Hidden;
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    if (ModifyDevice != null)
                    {
                        Project.ActiveProject.Modifiers.ETSModified = Project.ActiveProject.IndicatorETSProgrammingRequired;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Watches the library's top parameters and the dialog's data context, so the
        /// value-parameter handler follows whichever top parameter is being edited.
        /// </summary>
        private void tabParameters_Loaded(object sender, RoutedEventArgs e)
        {
            Library.Instance.ETSDevice.TopParameters.CollectionChanged += new NotifyCollectionChangedEventHandler(TopParameters_CollectionChanged);
            
            // for the parameters editor
            ParamDialog.DataContextChanged += new DependencyPropertyChangedEventHandler(ParamDialog_DataContextChanged);
            AddHandlerToSelectedTopParameter();
        }

        /// <summary>
        /// A new data context can mean a different top parameter, so the value-parameter
        /// subscription is moved to it.
        /// </summary>
        void ParamDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AddHandlerToSelectedTopParameter();
        }

        /// <summary>
        /// The top parameter whose ValueParameters handler is currently attached, kept so the
        /// handler can be removed when another one is selected.
        /// </summary>
        private TopParameter selectedTopParameter = null;

        // for the parameters editor
        private void AddHandlerToSelectedTopParameter()
        {
            // A null or non-TopParameter data context leaves the existing subscription and
            // selection unchanged.
            TopParameter tp = ParamDialog.ParamEditorControl.DataContext as TopParameter;
            if (null == tp)
                ; 
            else
            {
                // The handler is detached from the previous top parameter first, so only one value
                // collection reports changes at a time.
                if (null != selectedTopParameter && null != selectedTopParameter.ValueParameters)
                {
                    selectedTopParameter.ValueParameters.CollectionChanged -= new NotifyCollectionChangedEventHandler(ValueParameters_CollectionChanged);
                }
                if (null != tp.ValueParameters)
                {
                    tp.ValueParameters.CollectionChanged += new NotifyCollectionChangedEventHandler(ValueParameters_CollectionChanged);
                }
                selectedTopParameter = tp;
            }
        }
        
        /// <summary>
        /// Removes the two subscriptions made in tabParameters_Loaded.
        /// </summary>
        private void tabParameters_Unloaded(object sender, RoutedEventArgs e)
        {
            Library.Instance.ETSDevice.TopParameters.CollectionChanged -= new NotifyCollectionChangedEventHandler(TopParameters_CollectionChanged);
            ParamDialog.DataContextChanged -= new DependencyPropertyChangedEventHandler(ParamDialog_DataContextChanged);
        }

        /// <summary>
        /// The heating parameter value recorded when the Parameters tab was opened, compared again
        /// when the tab is left.
        /// </summary>
        private string keepParamHeatingModes;

        /// <summary>
        /// The value is recorded only when just the used heating modes are displayed, because only
        /// then does it affect the scheduler.
        /// </summary>
        private void tabParameters_Selected(object sender, RoutedEventArgs e)
        {
            if (SchedulerDefaultSetup.DisplayHeatingModes)
            {
                DeviceParameter p = Library.Instance.GetHeatingDeviceParameter();
                if (p != null)
                {
                    keepParamHeatingModes = p.Value;
                }
            }
        }

        private void tabParameters_Unselected(object sender, RoutedEventArgs e)
        {
            if (SchedulerDefaultSetup.DisplayHeatingModes)
            {
                DeviceParameter p = Library.Instance.GetHeatingDeviceParameter();
                if (p != null)
                {
                    // The scheduler heating modes are re-synchronised only when a recorded value
                    // exists and the current one differs from it.
                    if (!String.IsNullOrEmpty(keepParamHeatingModes) && !keepParamHeatingModes.Equals(p.Value))
                    {
                        Project.ActiveProject.SyncHeatingModes();
                        Project.ActiveProject.SchedulerUpdateDisplayHeatingModes();
                    }
                }
            }
        }

        /// <summary>
        /// A change to the top parameter collection can replace the edited item, so the
        /// value-parameter subscription is refreshed.
        /// </summary>
        void TopParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AddHandlerToSelectedTopParameter();
        }

        /// <summary>
        /// Any change to the selected top parameter's values has the options recheck parameter
        /// status, which can raise WarnUserChanged.
        /// </summary>
        void ValueParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // parameter changes of the selected top parameter in the parameters editor
            WorkspaceOptions.Instance.CheckParameterStatus();
        }

        /// <summary>
        /// Channel values are validated on entering the Scenes tab, as they are for the Scheduler
        /// tab.
        /// </summary>
        private void tabScenes_Selected(object sender, RoutedEventArgs e)
        {
            Project.ActiveProject.ValidateChannelValues();
        }
        /// <summary>
        /// Static. The constructor resets it, and ctrlScheduler_Loaded sets it once the templates
        /// are configured.
        /// </summary>
        private static bool isSchedulerControlsInitialized = false;

        /// <summary>
        /// The static initializer runs before any constructor, so the constructor can already
        /// attach the splash listener and trace through this source.
        /// </summary>
        private static System.Diagnostics.TraceSource SplashTrace = new System.Diagnostics.TraceSource("RCEdit.Splash", System.Diagnostics.SourceLevels.All);
        #endregion
    }
}
