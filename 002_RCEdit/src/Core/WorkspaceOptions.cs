/*
 * Holds application-wide settings in one shared instance. It loads config values once from the
 * setup directory, reads and writes user preferences in the settings store, and tracks the skin
 * attached to the project. Skins load on demand from a folder or a ".skin" archive and are cached
 * by name, so switching back to a skin reuses the loaded object. For change detection,
 * ResetParametersStatus snapshots the visible device parameters of a target (ETS or SD card),
 * clears that target's warning and starts a background worker that wakes every two seconds.
 * CheckParameterStatus compares current values against those snapshots and raises WarnUserChanged
 * for each target that differs.
 */
using System;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using RCEdit.Properties;
using System.Collections.Generic;
using Butler.Library.CustomLocalization;
using System.IO;
using log4net;
using Butler.Project;
using System.ComponentModel;
using RCEdit.Persistence;
using Butler.Project.eib;
using System.Windows.Threading;
using System.Configuration;

namespace RCEdit.Core
{
    /// <summary>
    /// Property change notifications are raised only for ShowWarnings and Language; the other
    /// properties change silently.
    /// </summary>
    public class WorkspaceOptions : INotifyPropertyChanged
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WorkspaceOptions));
        private CultureInfo mCulture;

        private static string _basePath;
        /// <summary>
        /// Null until the first LoadAppSettings call. The static getters below (RCMemory,
        /// DevelopmentMode, UseSkinArchive and the others) read it without a null check, so
        /// LoadAppSettings has to run first.
        /// </summary>
        private static AppConfig mConfig = null;
        private bool mShowWarnings = false;
        private string mLanguage = null;
        /// <summary>
        /// Cache of loaded skins, keyed by the name CheckSkinName returns. An entry is added only
        /// after its Load succeeded, and nothing here removes one.
        /// </summary>
        private Dictionary<string, Skin> mLoadedSkins = new Dictionary<string, Skin>();
        /// <summary>
        /// One snapshot per target, keyed by parameter key. ResetParametersStatus builds it and
        /// CheckParameterStatus reads it.
        /// </summary>
        private Dictionary<ParameterTargetType, Dictionary<string, ETSParameter>> ParametersStatus = new Dictionary<ParameterTargetType, Dictionary<string, ETSParameter>>();

        /// <summary>
        /// Created when the type is first used, so the constructor's event subscription and worker
        /// setup happen once.
        /// </summary>
        private static WorkspaceOptions mSettings = new WorkspaceOptions();
        
        public static event WarnUserEventHandler WarnUserChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set to true by CheckParameterStatus(bool); nothing in this class resets it.
        /// </summary>
        public static bool ProjectParamWarning = false;

        private WorkspaceOptions()
        {
            Persistence.ProjectLoad.ProjectLoaded += new ProjectEventHandler(ProjectLoad_ProjectLoaded);
            // Defaults to plugin mode; the standalone editor window switches it to false.
            IsPlugin = true;
            // The worker is static but assigned here; because only the singleton is ever
            // constructed, this happens once.
            statusChecker = new BackgroundWorker();
            statusChecker.DoWork += new DoWorkEventHandler(statusChecker_DoWork);
            statusChecker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(statusChecker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs after each two-second sleep. When checking is enabled, it reads the ETS and SD
        /// modified flags of the active project and raises a warning for each flagged target.
        /// </summary>
        private void statusChecker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Returning without restarting the worker ends the polling loop. Setting
            // MofificationCheckEnabled to true starts it again.
            if(!MofificationCheckEnabled)
                return;

            bool etsModification = Project.ActiveProject.Modifiers.ETSModified;
            bool sdModification = Project.ActiveProject.Modifiers.SDModified;

            if (etsModification)
            {
                if (null != WarnUserChanged)
                {
                    WarnUserChanged.Invoke(sender, new WarnUserEventArgs(ParameterTargetType.ets, true));
                }
            }

            if (sdModification)
            {
                if (null != WarnUserChanged)
                {
                    WarnUserChanged.Invoke(sender, new WarnUserEventArgs(ParameterTargetType.sdcard, true));
                }
            }

            // The worker restarts while at least one target is unmodified. Example: ETS modified
            // and SD not gives an ETS warning and another cycle, which repeats that warning; both
            // modified gives both warnings and the loop ends.
            if (!sdModification || !etsModification)
            {
                statusChecker.RunWorkerAsync();
            }
        }

        private void statusChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sleep is only the polling interval; the check itself happens in the completed
            // handler.
            System.Threading.Thread.Sleep(2000);
        }

        public static WorkspaceOptions Instance
        {
            get
            {
                return mSettings;
            }
        }

        public static string BasePath
        {
            get { return _basePath; }
            set { _basePath = value; }
        }

        /// <summary>
        /// Assigned once by LoadAppSettings and null before that. The skin temp directories are
        /// built from it.
        /// </summary>
        public static string OutputPath { get; private set; }

        public bool IsPlugin { get; set; }

        public bool ShowWarnings
        {
            get { return mShowWarnings; }
            set { mShowWarnings = value; NotifyPropertyChanged("ShowWarnings"); }
        }
        public int WeatherDisplayModeID { get; set; }
        public string WeatherDisplayInfo { get; set; }

        /// <summary>
        /// The first read falls back to DefaultLanguage and stores the result, so later
        /// input-language changes don't affect it. Assigning null makes the next read compute it
        /// again.
        /// </summary>
        public string Language
        {
            get
            {
                if (null == mLanguage) {
                    mLanguage = DefaultLanguage;
                }
                return mLanguage;
            }
            set { mLanguage = value; NotifyPropertyChanged("Language"); }
        }

        /// <summary>
        /// Walks up from the culture of the current keyboard input language until the parent is the
        /// invariant culture, which yields the neutral language tag. Example: de-CH goes to de,
        /// whose parent is invariant, so the result is "de"; an input culture that is already
        /// neutral is returned unchanged.
        /// </summary>
        public string DefaultLanguage
        {
           get
           {
               CultureInfo cult = System.Windows.Forms.InputLanguage.CurrentInputLanguage.Culture;
               while(cult.Parent.LCID != CultureInfo.InvariantCulture.LCID)
               {
                   cult = cult.Parent;
               }

               return cult.IetfLanguageTag;
           }
        }

        /// <summary>
        /// Builds a Language at index 0 from DefaultLanguage and hooks it to the active project's
        /// BeforePropertyChanged handler, so Project.ActiveProject must already be set.
        /// </summary>
        public Language GetDefaultLanguage()
        {
            Language langDef = new Language(DefaultLanguage, true);
            langDef.Index = 0;
            langDef.BeforePropertyChanged += new Language.BeforePropertyChangedEventHandler(Project.ActiveProject.Language_BeforePropertyChanged);
            return langDef;
        }

        /// <summary>
        /// Takes the current thread's UI culture on the first read unless a culture was assigned
        /// earlier.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                if(null == mCulture)
                {
                    mCulture = Thread.CurrentThread.CurrentUICulture;
                }
                return mCulture;
            }
            set
            {
                mCulture = value;
            }
        }

        public Skin ActiveSkin { get; private set; }

        private bool mModificationCheckEnabled=false;
        public static BackgroundWorker statusChecker;
        /// <summary>
        /// RunWorkerAsync is called only when the worker is idle, because the BackgroundWorker
        /// throws if it is already busy. Setting false does not interrupt a sleep in progress; the
        /// completed handler sees the flag and stops the loop.
        /// </summary>
        public bool MofificationCheckEnabled
        {
            get
            {
                return mModificationCheckEnabled;
            }
            set
            {
                mModificationCheckEnabled = value;
                if (mModificationCheckEnabled && !statusChecker.IsBusy) statusChecker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Always targets Project.ActiveProject.
        /// </summary>
        public void AttachSkin(string newSkinName)
        {
            AttachSkin(Project.ActiveProject, newSkinName);
        }
        
        /// <summary>
        /// Resolves the name through the library and records it on the project. It then reuses the
        /// current skin if the names match, takes a cached one if present, and otherwise builds and
        /// loads a new skin from the folder or archive.
        /// </summary>
        public void AttachSkin(Project project, string newSkinName)
        {
            if (null == project)
            {
                throw new ArgumentNullException("Project is null!");    
            }
            // Cleared first; if loading fails below, the project gets the earlier active skin
            // back (see the catch).
            project.ActiveSkin = null;

            // An unresolved name throws here, after the project's skin was cleared above, so the
            // project is left without a skin.
            string skinName = Library.Instance.CheckSkinName(newSkinName);
            if (string.IsNullOrEmpty(skinName))
            {
                throw new ArgumentNullException("Skin name not available!");
            }
            if (!skinName.Equals(project.ActiveSkinName))
            {
                project.ActiveSkinName = skinName;
            }

            // The current skin is kept only when its name matches; any other name leads to a cache
            // lookup or a load.
            Skin activeSkin = ActiveSkin;
            if (null != activeSkin)
            {
                if (!skinName.Equals(activeSkin.Name))
                {
                    activeSkin = null;
                }
            }

            if (null == activeSkin)
            {
                bool useArchive = UseSkinArchive;
                // TryGetValue leaves activeSkin null on a miss, and the branch below then creates
                // the skin.
                bool skinKnown = mLoadedSkins.TryGetValue(skinName, out activeSkin);
                try
                {
                    if (!skinKnown)
                    {
                        if (!useArchive)
                        {
                            string skinPath = Utils.ConcatenatePath(Library.Instance.SkinsPath, skinName);
                            activeSkin = new Skin(skinName, skinPath);
                            // "Skins/Elektro"
                        }
                        else
                        {
                            // The extraction folder is the skin name under the Temp\Skins
                            // directory of OutputPath.
                            string skinArchivePath = Utils.ConcatenatePath(Library.Instance.SkinsPath, skinName + ".skin");
                            // Skins/Elektro.skin
                            string skinTempParentFolder = Utils.ConcatenatePath(
                                GetSkinWorkingBaseDir(),
                                skinName
                            );
                            activeSkin = new Skin(skinName, skinArchivePath, skinTempParentFolder);
                        }

                        // Load runs before the cache insert, so a skin that fails to load is never
                        // cached.
                        activeSkin.Load();
                        
                        mLoadedSkins.Add(activeSkin.Name, activeSkin);
                    }

                    // ActiveSkin is replaced before AttachSymbols, so if that call throws, the
                    // catch picks up the new skin rather than the previous one.
                    ActiveSkin = activeSkin;
                    Library.Instance.AttachSymbols(activeSkin);
                }

                catch (Exception e)
                {
                    // Falls back to whatever ActiveSkin holds and reports the error, including the
                    // inner exception's message, in a dialog; the exception is not rethrown.
                    activeSkin = ActiveSkin;
                    string text = string.Format(Properties.Resources.Error_Skin_Load, skinName) + "\n\n" + e.Message;
                    if(null != e.InnerException)
                    {
                        text = text + "\n" + e.InnerException.Message;
                    }
                    System.Windows.Forms.MessageBox.Show(text, Properties.Resources.Skin_Load, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }

            // If loading failed and no skin was active before, the project keeps a null skin.
            if (null != activeSkin)
            {
                project.ActiveSkin = activeSkin;
            }
        }

        /// <summary>
        /// Filled from saved settings by Load. Save writes the project's active skin name rather
        /// than this property.
        /// </summary>
        public string SkinName { get; set; }

        /// <summary>
        /// The working directory for extracted skin archives.
        /// </summary>
        public string GetSkinWorkingBaseDir()
        {
            return Path.Combine(OutputPath, @"Temp\Skins\");
        }

        public string GetSkinTempExtractDir()
        {
            return Path.Combine(OutputPath, @"Temp\Extract\");
        }

        public static float RCMemory
        {
            get { return mConfig.RCMemory; }
        }

        public static bool DevelopmentMode
        {
            get { return mConfig.DevelopmentMode; }
        }

        public static bool ETSDevelopmentMode
        {
            get { return mConfig.ETSDevelopmentMode; }
        }

        public static bool UseSkinArchive
        {
            get { return mConfig.UseSkinArchive; }
        }

        /// <summary>
        /// A leading |ApplicationData| placeholder is replaced with the roaming application data
        /// folder; any other path, or null, is returned as configured.
        /// </summary>
        public static string UnpackedSkinsFolder
        {
            get
            {
                string path = mConfig.UnpackedSkinsFolder;
                if (null != path && path.StartsWith("|ApplicationData|"))
                {
                    string workFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    path = path.Replace("|ApplicationData|", workFolder);
                    return path;
                }
                else return path;
            }
        }

        public static string GetGUILanguage()
        {
            return mConfig.GUILanguage;
        }

        /// <summary>
        /// Reads the "LibraryFile" app setting, using "Library.xml" when it is missing or empty.
        /// </summary>
        public static string GetLibraryFile()
        {
            string libFile = ConfigurationSettings.AppSettings["LibraryFile"];
            if (string.IsNullOrEmpty(libFile))
            {
                libFile = "Library.xml";
            }
            return libFile;
        }


        /// <summary>
        /// Only the first call has any effect, and later calls are ignored whatever directory they
        /// pass. The order is: load the config, compute the output path, configure logging with it,
        /// then create the directory.
        /// </summary>
        public void LoadAppSettings(string setupBaseDirectory)
        {
            if (null == mConfig)
            {
                mConfig = new AppConfig();
                mConfig.Load(setupBaseDirectory);

                string outputDirPath = setupBaseDirectory;
                try
                {
                    // If computing the path throws, the setup directory is used as the output
                    // path.
                    outputDirPath = ComputeOutputDirectoryPath(setupBaseDirectory);
                }
                catch { }

                OutputPath = outputDirPath;
                Core.Utils.ConfigureLogSettings(setupBaseDirectory, setupBaseDirectory, outputDirPath);
                log.DebugFormat("AppSettings: RootOutputDir={0}, path={1}", 
                                    mConfig.RootOutputDirectory, outputDirPath);

                try
                {
                    if (!Directory.Exists(OutputPath))
                    {
                        Directory.CreateDirectory(OutputPath);
                    }
                }
                catch (Exception e)
                {
                    log.Error("AppSettings: unable to create output directory; error=" + e.Message);
                    // mConfig is already set at this point, so a failure here is not retried by a
                    // later call.
                    throw e;
                }
            }
        }

        /// <summary>
        /// Copies saved user settings into the singleton; Save writes them back.
        /// </summary>
        public void Load()
        {
            WorkspaceOptions.Instance.ShowWarnings = Settings.Default.ShowWarnings;
            WorkspaceOptions.Instance.SkinName = Settings.Default.SkinName;
            WorkspaceOptions.Instance.WeatherDisplayModeID = Settings.Default.WeatherDisplayModeID;
            WorkspaceOptions.Instance.WeatherDisplayInfo = Settings.Default.WeatherDisplayInfos;
        }

        public void Save()
        {
            Properties.Settings.Default.ShowWarnings = WorkspaceOptions.Instance.ShowWarnings;
            // The project's skin name is saved, not SkinName.
            Properties.Settings.Default.SkinName = Project.ActiveProject.ActiveSkinName;
            WeatherDisplayMode wm = Library.Instance.WeatherSettings.CurrentDisplayMode;
            if(null!=wm) 
            {
                Properties.Settings.Default.WeatherDisplayModeID = wm.ID;
            }
            else Properties.Settings.Default.WeatherDisplayModeID = -1;

            // Joins the IDs with a trailing comma: IDs 3 and 7 give "3,7,", and no displayed info
            // gives an empty string.
            StringBuilder sb = new StringBuilder("");
            foreach (WeatherInfo wi in Library.Instance.WeatherSettings.GetDisplayedInfo())
            {
                sb.Append(wi.ID + ",");
            }
            Properties.Settings.Default.WeatherDisplayInfos = sb.ToString();
            Properties.Settings.Default.Save();
        }

        protected void NotifyPropertyChanged(string info)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Deletes the directory recursively; any error is only printed to debug output, for
        /// example when the directory does not exist.
        /// </summary>
        public static void CleanupTemDir(string tempDir)
        {
            try
            {
                Directory.Delete(tempDir,true);
            }catch (Exception ex)
            {
                System.Diagnostics.Debug.Print("Delete temp dir: "+ex.Message);
            }
        }

        /// <summary>
        /// Picks the output root in order: a placeholder path, a rooted path, a path relative to
        /// workingDir, or workingDir itself when none is configured. Example: "Output" with
        /// workingDir "C:\App" gives "C:\App\Output", while "D:\Out" is returned unchanged.
        /// </summary>
        private string ComputeOutputDirectoryPath(string workingDir)
        {
            if (null == mConfig)
            {
                return null;
            }
            else if (String.IsNullOrEmpty(mConfig.RootOutputDirectory)) 
            {
                return workingDir;
            }
            else
            {
                string rootOutDir = mConfig.RootOutputDirectory;
                if (rootOutDir.StartsWith("|ApplicationData|"))
                {
                    string workFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    rootOutDir = rootOutDir.Replace("|ApplicationData|", workFolder);
                    return rootOutDir;
                }
                else if (Path.IsPathRooted(rootOutDir)) 
                {
                    return rootOutDir;
                }
                else if (null != workingDir)
                {
                    return Path.Combine(workingDir, rootOutDir);
                }
                return rootOutDir;
            }
        }

        /// <summary>
        /// These hold the last state passed through OnUserWarnChanged. The polling worker raises
        /// WarnUserChanged directly and does not update them.
        /// </summary>
        public static bool EtsWarning = false;
        public static bool SDCardWarning = false;

        /// <summary>
        /// With no subscriber to WarnUserChanged, nothing happens: the flags stay unchanged. Target
        /// types other than ets and sdcard still raise the event but set no flag.
        /// </summary>
        public static void OnUserWarnChanged(object sender, ParameterTargetType warnType, bool isActive,bool isChannel)
        {

            if (null != WarnUserChanged)
            {
                switch (warnType)
                {
                    case ParameterTargetType.ets:
                        {
                            EtsWarning = isActive;
                            break;
                        }
                    case ParameterTargetType.sdcard:
                        {
                            SDCardWarning = isActive;
                            break;
                        }
                }
                WarnUserChanged.Invoke(sender, new WarnUserEventArgs(warnType, isActive, isChannel));
            }
        }

        internal void ResetParametersStatus()
        {
            ResetParametersStatus(ParameterTargetType.sdcard);
            ResetParametersStatus(ParameterTargetType.ets);
        }

        /// <summary>
        /// Replaces the target's snapshot with one built from visible parameters whose Target text
        /// contains the enum name. It then clears that target's warning and enables polling. A
        /// duplicate key makes the dictionary Add throw.
        /// </summary>
        internal void ResetParametersStatus(ParameterTargetType targetType)
        {
             Dictionary<string,ETSParameter> paramsStatus = new Dictionary<string,ETSParameter>();
             if (ParametersStatus.ContainsKey(targetType))
             {
                 ParametersStatus.Remove(targetType);
             }
             ParametersStatus.Add(targetType, paramsStatus);
             ETSParameter newParam;
             foreach (KeyValuePair<string, DeviceParameter> parameter in Library.Instance.ETSDevice.GetVisibleParameters())
             {
                 if (parameter.Value.Target.Contains(targetType.ToString()))
                 {
                     if (parameter.Value.Parameter.ParamType.BaseType == ParameterBaseType.Channel)
                     {
                         // Channel parameters are stored as clones of the project's filled
                         // parameter, so later edits to the project don't change the snapshot.
                         newParam = (ETSParameter)Project.ActiveProject.GetEtsParameter(parameter.Value).Clone();
                     }
                     else
                     {
                         newParam = new ETSParameter(parameter.Key, parameter.Value.Name, parameter.Value.Value,false);
                     }
                     paramsStatus.Add(newParam.Key, newParam);
                 }
             }
            
             OnUserWarnChanged(this, targetType, false,false);
             MofificationCheckEnabled = true;
        }

        /// <summary>
        /// First checks that every requested target has a snapshot. It then walks all device
        /// parameters, hidden ones included, and raises at most one warning per target per call,
        /// returning once every target has been flagged. Warnings are only raised here, never
        /// cleared.
        /// </summary>
        public void CheckParameterStatus(List<ParameterTargetType> parameterTyes, bool isChannel)
        {
            List<ParameterTargetType> tmpParams = new List<ParameterTargetType>();
            if (null == ParametersStatus)
            {
                throw new Exception("Parameters Status list is not initialized");
            }
            ParameterTargetType targetType;
            foreach(ParameterTargetType paramType in parameterTyes)
            {
                targetType = paramType;
                // A target with no snapshot yet gets the not-initialized error too.
                if (!ParametersStatus.ContainsKey(targetType) || null == ParametersStatus[targetType])
                {
                    throw new Exception("Parameter status for " + targetType.ToString() + " is not initialized");
                }
                tmpParams.Add(targetType);
            }

            ETSParameter etsParam,etsfilledParam;
            foreach (var device in Library.Instance.ETSDevice.DeviceParameters)
            {
                foreach(ParameterTargetType param in parameterTyes)
                {
                    targetType = param;

                    // A target is tested only while it is still pending, and only for parameters
                    // whose Target text contains its name.
                    if (tmpParams.Contains(targetType) && device.Value.Target.Contains(targetType.ToString()))
                    {
                        if (!ParametersStatus[targetType].ContainsKey(device.Key))
                        {
                            // A hidden parameter missing from the snapshot is ignored, while a
                            // visible one is a new parameter and counts as a change.
                            if (!device.Value.Visible)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // A snapshot entry whose parameter is now hidden skips the comparison
                            // and counts as a change.
                            if(device.Value.Visible)
                            {
                                etsParam = ParametersStatus[targetType][device.Key];
                                // Both values null means no change; a null current value with a
                                // non-null snapshot value counts as a change.
                                if (null == device.Value.Value)
                                {
                                    if (null == etsParam.Value)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (device.Value.Parameter.ParamType.BaseType == ParameterBaseType.Channel)
                                    {
                                        etsfilledParam = Project.ActiveProject.GetEtsParameter(device.Value);
                                        if (etsParam.Equals(etsfilledParam))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (device.Value.Value.Equals(etsParam.Value))
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                        // Reached for every difference found above; the target is then dropped so
                        // it is not reported twice.
                        OnUserWarnChanged(this, targetType, true,isChannel);
                        tmpParams.Remove(targetType);
                        if (tmpParams.Count == 0)
                        {
                            return;
                        }
                    }
                }
            }
        }

        public void CheckParameterStatus()
        {
            CheckParameterStatus(false);
        }

        /// <summary>
        /// Checks all target types, but leaves out ets in standalone mode unless ETS development
        /// mode is on. ETSDevelopmentMode reads mConfig only when IsPlugin is false.
        /// </summary>
        public void CheckParameterStatus(bool isChannel)
        {
            ProjectParamWarning = true;
            List<ParameterTargetType> targetsToCheck = new List<ParameterTargetType>();
            foreach (ParameterTargetType paramTarget in Enum.GetValues(typeof(ParameterTargetType)))
            {
                if (!IsPlugin && !ETSDevelopmentMode && paramTarget.Equals(ParameterTargetType.ets)) continue;
                targetsToCheck.Add(paramTarget);
            }

            CheckParameterStatus(targetsToCheck,isChannel);
        }

        private void ProjectLoad_ProjectLoaded(object sender, Persistence.ProjectEventArgs e)
        {

        }
    }
}
