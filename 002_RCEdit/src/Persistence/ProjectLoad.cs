/*
 * Reads a serialized Project from a file path or from a stream supplied by a device, and prepares
 * it for editing. Both loaders deserialize with a binary formatter whose binder is replaced and
 * store the result in the instance field _Project. They then hand over to ProjectSetup, which
 * refuses projects built for a different device, reconciles channels and layers with the shared
 * Library, and runs the skin, parameter and scheduler synchronisation. While setup runs, the
 * static IsProjectLoading flag is true. Afterwards every handler registered on the static
 * ProjectLoaded event is called with the loaded project, and its modification tracking is reset.
 */
using log4net;
using RCEdit.Core;
using Butler.Project.eib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RCEdit.Persistence
{
    public class ProjectLoad
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProjectLoad));

        /// <summary>
        /// Start and Stop events with id 5 (device load) and id 6 (setup) bracket the loading
        /// steps, so a listener attached under this name can follow progress.
        /// </summary>
        private static TraceSource SplashTrace = new TraceSource("RCEdit.Splash", SourceLevels.All);

        /// <summary>
        /// Invocation list behind the static ProjectLoaded event, so subscriptions are shared by
        /// every instance of this class.
        /// </summary>
        private static ProjectEventHandler ht;

        static ProjectLoad()
        {
            // The listener registered under the same name in Debug.Listeners is added only if the
            // trace source does not already hold it, so it is never attached twice.
            if (!SplashTrace.Listeners.Contains(Debug.Listeners["RCEdit.Splash"]))
            {
                SplashTrace.Listeners.Add(Debug.Listeners["RCEdit.Splash"]);
            }
        }

        /// <summary>
        /// Add delegates methods for load project event.
        /// </summary>
        public static event ProjectEventHandler ProjectLoaded
        {
            // Synchronized static accessors lock on the type, so concurrent subscribe and
            // unsubscribe calls cannot lose a handler while the delegate is recombined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ht += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ht -= value; }
        }

        /// <summary>
        /// Init load project notification. Execute delegates methode.
        /// </summary>
        /// <param name="e"></param>
        public static void OnProjectLoaded(ProjectEventArgs e)
        {
            // With no subscribers the call is skipped; because the event is static, handlers
            // always receive null as the sender.
            if (null != ht)
            {
                ht(null, e);
            }
        }

        /// <summary>
        /// Reset to null at the start of every load, so a failed deserialization never leaves the
        /// previously loaded project in place.
        /// </summary>
        private Project _Project = null;

        /// <summary>
        /// Public and static, so it is shared by all instances; it is true only between the start
        /// of ProjectSetup's try block and its finally.
        /// </summary>
        public static bool IsProjectLoading = false;

        /// <summary>
        /// Load from file to internal project model.
        /// </summary>
        /// <param name="filename"></param>
        public void Load(string filename) 
        {
            _Project = null;
            // FileMode.Open throws if the file does not exist, before any deserialization, and the
            // stream is already closed when ProjectSetup runs.
            using (System.IO.FileStream data = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read)) 
            {
                try 
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The binder is set before Deserialize, so type names stored in the data are
                    // resolved through it rather than by the default lookup.
                    f.Binder = new Ets.Plugin.Helper.FormatterBinder();
                    _Project = (Project)f.Deserialize(data);
                }
                catch (System.Runtime.Serialization.SerializationException e) 
                {
                    // Only serialization errors are logged here and rethrown with their original
                    // stack trace; other exceptions, such as I/O failures, propagate unlogged.
                    log.Error("Load: failed to deserialize! Exception:" + e.Message);
                    throw;
                }
            }
            // The file name is handed on so that ProjectSetup stores it as the project's FileName.
            ProjectSetup(filename);
        }

        /// <summary>
        /// Load from device to internal project model.
        /// </summary>
        /// <param name="userData"></param>
        /// <returns>false: load data from device was not successful</returns>
        public bool LoadProjectFromDevice(System.IO.Stream userData)
        {
            SplashTrace.TraceEvent(TraceEventType.Start, 5, Properties.Resources.TraceLoadProjectFromDevice);
            _Project = null;
            // A null stream means the device delivered no data; false is returned before any setup
            // runs or any event is raised.
            if (null == userData)
            {
                log.Debug("LoadProjectFromDevice: no user data!");
                return false;
            }
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            try 
            {
                f.Binder = new Ets.Plugin.Helper.FormatterBinder();
                _Project = (Project)f.Deserialize(userData);
            }
            catch (Exception e) 
            {
                // Unlike Load, every exception type is caught, logged and rethrown here.
                log.Error("LoadProjectFromDevice: failed to deserialize! Exception:" + e.Message);
                throw e;
            }
            finally {
                // Runs only when Deserialize assigned a project, because a throwing Deserialize
                // leaves _Project null; ProjectSetup calls InitCheck again after its device check.
                if(null != _Project) {
                    _Project.InitCheck();
                }
            }
            // Null is passed as the file name, so a project read from the device ends up with a
            // null FileName.
            ProjectSetup(null);
            SplashTrace.TraceEvent(TraceEventType.Stop, 5, Properties.Resources.TraceLoadProjectFromDevice);
            // False when ProjectSetup discarded the project because its device key did not match
            // the configured device.
            return null != _Project;
        }

        /// <param name="filename"></param>
        private void ProjectSetup(String filename) 
        {
            SplashTrace.TraceEvent(TraceEventType.Start, 6, Properties.Resources.TraceProjectSetup, filename);

            try
            {
                IsProjectLoading = true;
                if (null != _Project)
                {
                    // Version 1 is treated as current; any other version is only logged as a
                    // warning and loading continues unchanged.
                    if (1 == _Project.Version)
                    {
                        log.DebugFormat("ProjectSetup: load project version={0}", _Project.Version.ToString());
                    }
                    else
                    {
                        log.WarnFormat("ProjectSetup: load old project version={0}; current version={1}", _Project.Version.ToString(), 1);
                    }
                    // A project whose DeviceKey differs from the key of the Library's configured
                    // device is refused; the message shows both name and key pairs, with "unknown"
                    // for a project without a key.
                    if (!Library.Instance.ETSDevice.Key.Equals(_Project.DeviceKey))
                    {
                        log.WarnFormat("ProjectSetup: load canceled for device configuration=[{0}, {1}]; project=[{2}, {3}]", Library.Instance.ETSDevice.Name, Library.Instance.ETSDevice.Key, _Project.DeviceName, _Project.DeviceKey);
                        var pName = (null == _Project.DeviceKey) ? "unknown" : (_Project.DeviceName + ", " + _Project.DeviceKey);
                        var sMsg = String.Format(Properties.Resources.Message_Project_NotSameDevice, pName, (Library.Instance.ETSDevice.Name + ", " + Library.Instance.ETSDevice.Key));
                        MessageBox.Show(sMsg, Properties.Resources.Title_Project_Load, MessageBoxButton.OK, MessageBoxImage.Warning);

                        // Nothing was loaded: LoadProjectFromDevice reports this as false.
                        _Project = null;
                        // Returning from inside the try still runs the finally that clears
                        // IsProjectLoading, but skips OnProjectLoaded, so subscribers are never
                        // told about a refused project.
                        return;
                    }

                    _Project.FileName = filename;
                    _Project.InitCheck();
                    _Project.AssignLanguages();
                    // Channels and layers are reconciled before ReassignTargetLayer, so missing
                    // layer keys have been generated and item target layers resolved by key first.
                    SyncChannels(_Project);
                    SyncScenes(_Project);
                    SyncLayers(_Project);
                    _Project.ReassignTargetLayer();

                    // The skin is attached by the name stored in the project.
                    WorkspaceOptions.Instance.AttachSkin(_Project, _Project.ActiveSkinName);

                    _Project.WriteEtsParameters();

                    _Project.SyncronyzeDependencyParameters();

                    //scheduler 
                    _Project.SyncHeatingModes();
                    _Project.SchedulerUpdateDisplayHeatingModes();

                    _Project.SyncConfigEncoder();
                    _Project.SyncIndicators();
                }
            }
            catch (Exception e)
            {
                // Any setup failure, including a failed channel assignment, is logged and
                // rethrown; the finally still clears the flag, and no event is raised.
                log.Error("ProjectSetup: error=" + e.Message);
                throw e;
            }
            finally
            {
                IsProjectLoading = false;
            }
            // Handlers run only after IsProjectLoading has been set back to false.
            OnProjectLoaded(new ProjectEventArgs(_Project));
            // Modification tracking is cleared after all sync steps and event handlers have run,
            // so the freshly loaded project starts unmodified.
            _Project.Modifiers.ResetModifiedAll();
            SplashTrace.TraceEvent(TraceEventType.Stop, 6, Properties.Resources.TraceProjectSetup, filename);
        }

        /// <param name="project"></param>
        private void SyncLayers(Project project) 
        {
            if (null == project) 
            {
                return;
            }
            // The loop reads _Project, which is the same object as project at the only call site.
            foreach (Layer l in _Project.Layers)
            {
                if (string.IsNullOrEmpty(l.Key)) 
                {
                    // Layers saved without a key get a new GUID, so later key lookups can find
                    // them.
                    l.Key = Guid.NewGuid().ToString();
                }
                Layer template = null;
                string templateKey = l.LayerTemplate;
                if (!string.IsNullOrEmpty(templateKey)) 
                {
                    // Layers without a template key, or whose template is not found, keep their
                    // stored item geometry.
                    template = Library.Instance.GetTemplateLayer(templateKey);
                }
                bool isHiddenLayer = LayerType.HiddenLayer.Equals(l.Type); //only hidden layer, guide layer has no templates yet
                foreach (LayerItem li in l.Childs) 
                {
                    if (null != template) 
                    {
                        foreach (LayerItem tli in template.Childs) 
                        {
                            // Items are matched to template items by key; an item with an empty
                            // key never matches. Only the first match is applied, then the inner
                            // loop stops.
                            if (!string.IsNullOrEmpty(li.Key) && li.Key.Equals(tli.Key))
                            {
                                li.X = tli.X;
                                li.Y = tli.Y;
                                li.Width = tli.Width;
                                li.Height = tli.Height;
                                li.DefaultTexts = tli.DefaultTexts;
                                li.NoText = tli.NoText;

                                // Only hidden layers also take the template's symbol file and
                                // function.
                                if (isHiddenLayer) 
                                {
                                    li.SymbolFileName = tli.SymbolFileName;
                                    //function changed?
                                    if (string.IsNullOrEmpty(tli.FunctionKey) && string.IsNullOrEmpty(tli.SubFunctionType))
                                    {
                                        if (!string.IsNullOrEmpty(li.FunctionKey)) 
                                        {
                                            log.InfoFormat("SyncLayers: function reset item={0} layer={1} template={2}!", li.Key, l.Name, template.Key);
                                            li.Function = null;
                                        }
                                    }
                                    else
                                    {
                                         // A different template function key replaces the item's
                                         // function; a template item that has only a sub-function
                                         // type leaves the item's function unchanged.
                                         if (!string.IsNullOrEmpty(tli.FunctionKey))
                                         {
                                             if (!tli.FunctionKey.Equals(li.FunctionKey))
                                             {
                                                 log.InfoFormat("SyncLayers: update function old={3} new={4} item={0} layer={1} template={2}!", li.Key, l.Name, template.Key, li.FunctionKey, tli.FunctionKey);
                                                 li.Function = tli.Function;
                                             }
                                         }
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Every item with a function key, matched or not, has its Function fetched
                    // again from the Library; if it is not found, the existing Function stays and
                    // an error is logged. The data reference is looked up either way.
                    if (!string.IsNullOrEmpty(li.FunctionKey)) 
                    {
                        Function f = Library.Instance.GetFunction(li.FunctionKey);
                        if (null != f) 
                        {
                            li.Function = f;
                        }
                        else 
                        {
                            log.Error("SyncLayers: function not found: key=" + li.FunctionKey + "!");
                        }
                        li.FunctionDataReference = project.GetFunctionDataReference(li.FunctionKey);
                    }
                    if (!string.IsNullOrEmpty(li.TargetLayerKey)) 
                    {
                        // A target layer key that matches no layer in the project keeps the
                        // current TargetLayer and only logs an error.
                        Layer tl = project.GetLayer(li.TargetLayerKey);
                        if (null != tl)
                        {
                            li.TargetLayer= tl;
                        }
                        else 
                        {
                            log.Error("SyncLayers: target layer not found: key=" + li.TargetLayerKey + "!");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Perpare if not native created channels. Channels can removed from Library after save file!
        /// </summary>
        /// <param name="project"></param>
        private void SyncChannels(Project project)
        {
            //assign channel
            foreach (Channel channel in project.Channels)
            {
                // Each saved channel must match exactly one Library definition by key; zero or
                // several matches abort the whole load through ProjectSetup's catch.
                var def = Library.Instance.Channels.Where(ch => channel.Key.Equals(ch.Key));
                if (1 != def.Count())
                {
                    throw new Exception("Channel assignment not possible.");
                }
                channel.Definition = def.First();
            }
            //add not exists channels in project 
            foreach (ChannelDefinition def in Library.Instance.Channels)
            {
                // Library channels missing from the project are added with their definitions, so
                // after loading the project holds a channel for every Library definition.
                var chann = project.Channels.Where(ch => def.Key.Equals(ch.Key));
                if (chann.Count() < 1)
                {
                    Channel c = new Channel();
                    c.Key = def.Key;
                    c.Definition = def;
                    project.Channels.Add(c);
                }
            }
        }

        private void SyncScenes(Project project)
        {
            foreach (Scene s in project.Scenes)
            {
                if (null != s.Functions)
                { 
                }
            }
        }
    }
}
