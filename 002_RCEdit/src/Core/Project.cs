/*
 * Holds the editable state of one device project: languages, channels, scenes, layers with their
 * items, scheduler data, ETS parameters and communication objects. A static ActiveProject instance
 * is also kept, and several methods here read it instead of this instance. Collection-changed
 * handlers keep derived state in step: an ETS parameter index mirrors _ETSParameters, added
 * languages are de-duplicated and linked into channel and scene names, removed scenes are cleared
 * out of scheduler intervals and layer items, and layer position changes ripple down the list.
 * ReadEtsParameters pulls device parameters in, and WriteEtsParameters and
 * SynchronizeETSParameters push them back. AfterDeserialized and InitCheck restore members that
 * serialization does not store.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using Ets.Plugin.Helper.ETS;
using Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler;
using System.Diagnostics;
using System.ComponentModel;
using Butler.Library.CustomLocalization;
using Butler.Library.Processors.GUI;
using Butler.Project.eib;
using Ets.Plugin.Helper;
using IconConverter;
using RCEdit.Properties;


namespace RCEdit.Core
{
    /// <summary>
    /// Formatter deserialization does not run the constructor or field initializers, so every
    /// NonSerialized field starts as null or false after loading. AfterDeserialized rebuilds the
    /// ETS index, and InitCheck recreates the collections and helpers that are still null.
    /// </summary>
    [Serializable()]
    public class Project
    {
        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// The skin object is not stored. After loading it is null, and InitCheck only normalizes
        /// ActiveSkinName through the library; it does not create a Skin.
        /// </summary>
        [NonSerialized()]
        private Skin _ActiveSkin;
        /// <summary>
        /// This is not stored. While it is null, the ActiveLanguage getter falls back to the
        /// workspace language and caches it here.
        /// </summary>
        [NonSerialized()]
        private string _ActiveLanguage;

        public string DeviceKey
        {
            get;
            set;
        }

        public string DeviceName
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor attaches RemoveDuplicateLanguages to this collection. On a constructed
        /// project, each Add therefore drops later entries equal to an earlier one.
        /// </summary>
        public ObservableCollection<Language> Languages
        {
            get;
            private set;
        }

        public ObservableCollection<Channel> Channels
        {
            get;
            private set;
        }

        public ObservableCollection<Scene> Scenes
        {
            get;
            private set;
        }

        public ObservableCollection<Layer> Layers
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Scenario intervals here may hold a Scene, a Temperature or a ChannelValue as their
        /// Value. Scene cleanup, channel validation and heating-mode sync each look for their own
        /// kind.
        /// </summary>
        public SchedulerData SchedulerData
        {
            get;
            private set;
        }

        /// <summary>
        /// Not stored, so after loading this stays null until InitCheck, WriteEtsParameters or
        /// ReadEtsParameters assigns a collection.
        /// </summary>
        [NonSerialized()]
        private ObservableCollection<ETSParameter> _ETSParameters;
        /// <summary>
        /// Maps each parameter Key to its object in _ETSParameters, so GetEtsParameter can look a
        /// key up without a scan. _ETSParameters_CollectionChanged keeps it in step, but only for
        /// the collection that BuildETSParameterIndex last subscribed to.
        /// </summary>
        [NonSerialized()]
        private Dictionary<string, ETSParameter> _ETSParametersIndex = null;
        /// <summary>
        /// Returns the live collection. Adding to it also indexes the item through the change
        /// handler, which GetEtsParameter relies on.
        /// </summary>
        public ObservableCollection<ETSParameter> ETSParameters
        {
            get
            {
                return _ETSParameters;
            }
        }

        private Dictionary<string, ETSParameter> ETSParametersIndex
        {
            get
            {
                return _ETSParametersIndex;
            }
        }

        /// <summary>
        /// This list is stored with the project. ReadEtsParameters fills it with visible parameters
        /// and the versioning parameter, and WriteEtsParameters writes their values back to the
        /// device by Name.
        /// </summary>
        private ObservableCollection<ETSParameter> _ETSParameters2Save;

        /// <summary>
        /// ReadEtsCommunicationObjects fills this list only while it is empty.
        /// WriteEtsCommunicationObjects pushes its entries to a device in list order.
        /// </summary>
        public List<CommunicationObject> EtsDeviceCommunicationObjects
        {
            get;
            private set;
        }

        /// <summary>
        /// Not stored; InitCheck recreates it when it is null after loading.
        /// </summary>
        [NonSerialized()]
        private ProjectModifiers _ProjectModifiers;
        public ProjectModifiers Modifiers
        {
            get
            {
                return _ProjectModifiers;
            }
            set
            {
                _ProjectModifiers = value;
            }
        }

        [NonSerialized()]
        public const int MAX_ETS_COMOBJ_NAME_LENGTH = 50;
        [NonSerialized()]
        public const int MAX_SCENE_NR = 64;
        [NonSerialized()]
        public const string Heating_Category_Key = "Heating";

        /// <summary>
        /// C# runs static field initializers before the static constructor body, so SplashTrace
        /// already exists here. The Contains check keeps the shared "RCEdit.Splash" debug listener
        /// from being added twice.
        /// </summary>
        static Project()
        {
            TraceListener splashListener = Debug.Listeners["RCEdit.Splash"];
            if (null != splashListener && !SplashTrace.Listeners.Contains(splashListener))
                SplashTrace.Listeners.Add(splashListener);
        }

        /// <summary>
        /// Only the duplicate-language hook and the ETS index handler are attached here. The
        /// handlers for language linking, scene cleanup and layer positions come from
        /// ProjectEventSetup, which runs only when the project passes through ActiveProject.
        /// </summary>
        public Project()
        {
            Version = 1;
            Languages = new ObservableCollection<Language>();
            Languages.CollectionChanged += new NotifyCollectionChangedEventHandler(RemoveDuplicateLanguages);
            ActiveSkin = new Skin();
            Channels = new ObservableCollection<Channel>();
            Scenes = new ObservableCollection<Scene>();
            Layers = new ObservableCollection<Layer>();
            _ETSParameters = new ObservableCollection<ETSParameter>();
            BuildETSParameterIndex();
            _ETSParameters2Save = new ObservableCollection<ETSParameter>();
            EtsDeviceCommunicationObjects = new List<CommunicationObject>();
            Modifiers = new ProjectModifiers();
            SchedulerData = new SchedulerData();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so the keys in _ETSParameters must be unique.
        /// The handler is subscribed to whatever collection the field holds now, so this must run
        /// after each replacement of _ETSParameters, as the constructor, InitCheck,
        /// WriteEtsParameters and ReadEtsParameters do. While the field is null, as right after
        /// loading, the index is left empty and nothing is subscribed.
        /// </summary>
        private void BuildETSParameterIndex()
        {
            // Initialisiere ETSParameterIndex
            if (_ETSParametersIndex == null)
                _ETSParametersIndex = new Dictionary<string, ETSParameter>();

            _ETSParametersIndex.Clear();
            if (_ETSParameters != null)
            {
                // Erzeuge Index
                foreach (ETSParameter param in _ETSParameters)
                    _ETSParametersIndex.Add(param.Key, param);

                //registriere Modifier -Methode
                _ETSParameters.CollectionChanged += new NotifyCollectionChangedEventHandler(_ETSParameters_CollectionChanged);
            }

        }

        /// <summary>
        /// Modifier Methode zur Synchronisation der _ETSParameters und _ETSParametersIndex.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ETSParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add overwrites an existing key, so the newest item with a key wins. Remove drops
            // entries by key alone. Move changes no membership and is not handled.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newETSParam in e.NewItems)
                    {
                        ETSParameter p = (ETSParameter)newETSParam;
                        if (!_ETSParametersIndex.ContainsKey(p.Key))
                            _ETSParametersIndex.Add(p.Key, p);
                        else _ETSParametersIndex[p.Key] = p;
                    }

                    break;


                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldETSParam in e.OldItems)
                    {
                        ETSParameter p = (ETSParameter)oldETSParam;
                        _ETSParametersIndex.Remove(p.Key);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replacement items must carry keys that no other item still holds, because
                    // the Add call below throws on a key that is already indexed.
                    foreach (var oldETSParam in e.OldItems)
                    {
                        ETSParameter p = (ETSParameter)oldETSParam;
                        _ETSParametersIndex.Remove(p.Key);
                    }

                    foreach (var newETSParam in e.NewItems)
                    {
                        ETSParameter p = (ETSParameter)newETSParam;
                        _ETSParametersIndex.Add(p.Key, p);
                    }
                    break;
                // The index is rebuilt from the collection; after a Clear, which raises Reset with
                // the collection already empty, it is empty too.
                case NotifyCollectionChangedAction.Reset:                    
                    _ETSParametersIndex.Clear();
                    if (_ETSParameters != null)
                    {
                        foreach (var newParam in _ETSParameters)
                        {
                            ETSParameter p = newParam;
                            _ETSParametersIndex.Add(p.Key, p);
                        }

                    }
                    break;
            }

        }


        /// <summary>
        /// _Lock guards only reads and writes of this static reference, not the project's own
        /// members.
        /// </summary>
        private static Project _ActiveProject = null;
        private static System.Object _Lock = new System.Object();

        /// <summary>
        /// The getter creates a project on first use, fills defaults with InitCheck, then hooks the
        /// collection handlers. The setter hooks handlers on the assigned project but does not run
        /// InitCheck, so Languages, Channels, Scenes and Layers must already be non-null when a
        /// project is assigned.
        /// </summary>
        public static Project ActiveProject
        {
            get
            {
                lock (_Lock)
                {
                    if (_ActiveProject == null)
                    {
                        _ActiveProject = new Project();
                        // InitCheck may add the default language before
                        // Languages_CollectionChanged is hooked. That first Add therefore reaches
                        // RemoveDuplicateLanguages but not AssignLanguages.
                        _ActiveProject.InitCheck();
                        _ActiveProject.ProjectEventSetup();
                    }
                    return _ActiveProject;
                }
            }
            set
            {
                lock (_Lock)
                {
                    // Assigning null clears the instance. The next read of the getter then creates
                    // a fresh default project.
                    _ActiveProject = value;

                    if (value != null)
                    {
                        _ActiveProject.ProjectEventSetup();
                    }
                }
            }
        }

        private string _FileName;
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
            }
        }

        /// <summary>
        /// Keeps ActiveSkinName equal to the skin's name and reattaches the skin's symbols to
        /// Layers. Assigning null clears the name instead.
        /// </summary>
        public Skin ActiveSkin
        {
            get
            {
                return _ActiveSkin;
            }
            set
            {
                _ActiveSkin = value;

                if (value != null)
                {
                    ActiveSkinName = _ActiveSkin.Name;
                    AttachSymbols();
                }
                else
                {
                    ActiveSkinName = null;
                }
            }
        }

        public string ActiveSkinName
        {
            get;
            set;
        }

        public string ActiveLanguage
        {
            get
            {
                // A null cache means nothing has been set yet, or it was reset by assigning null;
                // in both cases the workspace language is used.
                if (null == _ActiveLanguage)
                {
                    _ActiveLanguage = WorkspaceOptions.Instance.Language;
                }
                return _ActiveLanguage;
            }
            set
            {
                _ActiveLanguage = value;
            }
        }



        [NonSerialized()]
        private IconConverter.ConfigEncoder mConfigEncoder;

        /// <summary>
        /// Built lazily from the assembly version by ConfigEncoderRefresh. SyncConfigEncoder can
        /// replace it with the value stored on the device.
        /// </summary>
        public IconConverter.ConfigEncoder ConfigEncoder
        {
            get
            {
                if (mConfigEncoder == null)
                {
                    ConfigEncoderRefresh();
                }
                return mConfigEncoder;
            }
        }

        /// <summary>
        /// SourceLevels.All lets Verbose events, such as the per-object entries of the ETS read and
        /// write methods, reach the listeners.
        /// </summary>
        private static TraceSource SplashTrace = new TraceSource("RCEdit.Splash", SourceLevels.All);

        /// <summary>
        /// The ETS flag is not stored and starts false after loading, while the SD card flag below
        /// is stored with the project.
        /// </summary>
        [NonSerialized()]
        private bool _ETSProgrammingRequired = false;
        public bool IndicatorETSProgrammingRequired
        {
            get
            {
                return _ETSProgrammingRequired;
            }
            set
            {
                _ETSProgrammingRequired = value;
            }
        }

        private bool _SDcardProgrammingRequired = false;
        public bool IndicatorSDcardProgrammingRequired
        {
            get
            {
                return _SDcardProgrammingRequired;
            }
            set
            {
                _SDcardProgrammingRequired = value;
            }
        }

        /// <summary>
        /// Only the ETS flag is raised; the SD card flag is left as it is.
        /// </summary>
        public void SyncIndicators()
        {
            IndicatorETSProgrammingRequired = true;
        }

        /// <summary>
        /// Makes a loaded or new project usable: every null collection or helper is created, and at
        /// least one language exists. It does not attach collection handlers; ActiveProject does
        /// that.
        /// </summary>
        public void InitCheck()
        {
            if (null == Languages)
            {
                Languages = new ObservableCollection<Language>();
            }
            // An empty language list gets the workspace default, so code that reads Languages
            // finds at least one entry afterwards.
            if (0 == Languages.Count)
            {
                Languages.Add(WorkspaceOptions.Instance.GetDefaultLanguage());
            }

            // No Skin is built here; only the stored name is passed through the library's check
            // and replaced with its result.
            if (null == ActiveSkin)
            {
                ActiveSkinName = Persistence.Library.Instance.CheckSkinName(ActiveSkinName);
            }

            if (null == Channels)
            {
                Channels = new ObservableCollection<Channel>();
            }

            if (null == Scenes)
            {
                Scenes = new ObservableCollection<Scene>();
            }

            if (null == Layers)
            {
                Layers = new ObservableCollection<Layer>();
            }
            // The index is rebuilt together with the new collection so that the change handler is
            // subscribed to it.
            if (null == _ETSParameters)
            {
                _ETSParameters = new ObservableCollection<ETSParameter>();
                BuildETSParameterIndex();
            }
            if (null == _ETSParameters2Save)
            {
                _ETSParameters2Save = new ObservableCollection<ETSParameter>();
            }
            if (null == SchedulerData)
            {
                SchedulerData = new SchedulerData();
            }
            if (null == Modifiers)
            {
                Modifiers = new ProjectModifiers();
            }
            if (null == EtsDeviceCommunicationObjects)
            {
                EtsDeviceCommunicationObjects = new List<CommunicationObject>();
            }
            // Runs on every call, after SchedulerData is known to be non-null.
            SchedulerData.InitForProcessing();
        }

        /// <summary>
        /// Löschen der Seiten und Zuweisungen
        /// </summary>
        /// <param name="layers">Die auszublendenden Seiten</param>
        public void DeleteLayers(IEnumerable<Layer> layers)
        {
            // Layers are copied into a separate collection before removal, because the argument
            // may be a lazy query over Layers, such as GetLayersByGroup. Removing from Layers
            // while enumerating that query would throw InvalidOperationException. A null argument
            // does nothing.
            if (null != layers)
            {
                ObservableCollection<Layer> sortedLayers = new ObservableCollection<Layer>();
                foreach (Layer layer in layers)
                {
                    sortedLayers.Add(layer);
                }
                foreach (Layer layer in sortedLayers)
                {
                    Layers.Remove(layer);
                }
            }            
        }

        public void SyncLayersText()
        {
            foreach (Layer l in Layers)
            {
                l.SyncText();
            }
        }

        /// <summary>
        /// Each call adds another subscription to each collection. The Layers handler only sees
        /// layers added after this point, so layers that already exist get no position handler from
        /// it.
        /// </summary>
        private void ProjectEventSetup()
        {
            Languages.CollectionChanged += new NotifyCollectionChangedEventHandler(Languages_CollectionChanged);
            Channels.CollectionChanged += new NotifyCollectionChangedEventHandler(Channels_CollectionChanged);
            Scenes.CollectionChanged += new NotifyCollectionChangedEventHandler(Scenes_CollectionChanged);
            Layers.CollectionChanged += new NotifyCollectionChangedEventHandler(Layers_CollectionChanged);
        }


        // Event-Handler aller Kollektionsänderungen

        private void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;

                case NotifyCollectionChangedAction.Remove:
                    break;

                case NotifyCollectionChangedAction.Replace:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }

        private void Scenes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;

                // Only Remove triggers cleanup. Clear raises Reset, which does nothing here, so
                // scheduler intervals and layer items keep their references to cleared scenes.
                case NotifyCollectionChangedAction.Remove:
                    foreach (Scene oldScene in e.OldItems)
                    {
                        DeleteSceneCleanUp(oldScene);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }


        /// <summary>
        /// Keeps the first occurrence under Language.Equals and removes every later equal entry.
        /// Example: after adding "de" to [de, en], the list is [de, en, de]. At languageIndex 0,
        /// the entry at searchIndex 2 matches and is removed, leaving [de, en].
        /// </summary>
        private void RemoveDuplicateLanguages(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                for (int languageIndex = 0; languageIndex < Languages.Count; languageIndex++)
                {
                    Language language = Languages[languageIndex];
                    for (int searchIndex = languageIndex + 1; searchIndex < Languages.Count; searchIndex++)
                    {
                        Language lang = Languages[searchIndex];
                        if (lang.Equals(language))
                        {
                            Languages.RemoveAt(searchIndex);
                            // RemoveAt shifts the next element into this slot, so the index steps
                            // back to check it too.
                            searchIndex--;
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Keeps channel and scene name sets in step with the language list: added languages are
        /// linked, removed ones unlinked. Replace, Move and Reset are not handled.
        /// </summary>
        private void Languages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Füge Sprache hinzu
                case NotifyCollectionChangedAction.Add:
                    foreach (var newLang in e.NewItems)
                    {
                        Language l = (Language)newLang;
                        AssignLanguages(l, true);
                    }
                    break;

                // Lösche Sprache
                case NotifyCollectionChangedAction.Remove:
                    foreach (var newLang in e.OldItems)
                    {
                        Language l = (Language)newLang;
                        AssignLanguages(l, false);
                    }
                    break;
            }
        }

        private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Only added layers get the position handler. A layer removed later keeps its
                // subscription.
                case NotifyCollectionChangedAction.Add:
                    foreach (Layer l in e.NewItems)
                    {
                        l.PropertyChanged += new PropertyChangedEventHandler(LayerItem_PropertyChanged);
                    }
                    break;
            }
        }

        /// <summary>
        /// Moving a layer renumbers the next layer of the same type, in position order, to its own
        /// list index. If that layer raises PropertyChanged again, the renumbering continues down
        /// the list. For example, with three layers of one type, changing the first sets the second
        /// to 1, which sets the third to 2.
        /// </summary>
        private void LayerItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Layer)
            {
                Layer modLayer = (Layer)sender;

                switch (e.PropertyName)
                {
                    case "LayerGuiPosition":
                        // Ordered as the section shows them; Layers keeps the order they were added in.
                        ObservableCollection<Layer> movedLayers = new ObservableCollection<Layer>(GetLayersByType(modLayer.Type).OrderBy(l => l.LayerGuiPosition));
                        // The list holds only layers of modLayer's type that are in Layers, so it
                        // is empty when none is present.
                        if (null == movedLayers || 0 == movedLayers.Count)
                        {
                            return;
                        }
                        // The order is taken after the new position is set, so modIndex is the
                        // moved layer's new rank. Ties keep the order in which layers were added,
                        // because OrderBy is stable. If modLayer is not in Layers, IndexOf gives
                        // -1, and the first layer of that type is set to position 0.
                        int modIndex = movedLayers.IndexOf(modLayer);
                        if (modIndex < movedLayers.Count - 1)
                        {
                            movedLayers[modIndex + 1].LayerGuiPosition = modIndex + 1;
                        }
                        break;
                }
            }
        }


        // Spezielle Funktionen

        /// <summary>
        /// Prüft, ob die Szene in Schaltflächen oder in verbundenen Seiten Verwendung findet.
        /// </summary>
        /// <param name="scene">Überprüfte Szene</param>
        /// <returns></returns>
        public bool IsSceneUsed(Scene scene)
        {
            // Checks two places. Scheduler intervals match when their Value is the same Scene
            // object. Layer items match when their function key equals the key of any of the
            // scene's functions. Returns false for null.
            if (scene == null)
            {
                return false;
            }

            if (SchedulerData != null && null != SchedulerData.Scenarios)
            {
                foreach (SchedulerScenario scenario in SchedulerData.Scenarios)
                {
                    foreach (SchedulerInterval interval in scenario.Intervals)
                    {
                        Scene schedScene = interval.Value as Scene;
                        if (schedScene != null && schedScene == scene)
                        {
                            return true;
                        }
                    }
                }
            }

            // Layers come from the static _ActiveProject field, not from this instance. The field
            // is read directly, so it is not created on demand here.
            foreach (Layer l in _ActiveProject.Layers)
            {
                foreach (LayerItem layer in l.Childs)
                {
                    if (null == layer.Function)
                    {
                        continue;
                    }
                    foreach (Function f in scene.Functions)
                    {
                        if (f.Key.Equals(layer.Function.Key))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Prüft, ob der Kanal durch Szenen oder Schaltflächen verwendet wird.
        /// </summary>
        /// <param name="channel">Überprüfter Kanal</param>
        /// <returns></returns>
        public bool IsChannelUsed(Channel channel)
        {
            // Checks three places in turn: a scene value for this channel that is marked IsUsed, a
            // scheduler scenario whose Reference is this channel, and a layer item bound to one of
            // the channel's functions. The first hit returns true; a null channel returns false.
            if (null == channel)
            {
                return false;
            }
            if (null != Scenes)
            {
                foreach (Scene scene in Scenes)
                {
                    if (null != scene.Channels)
                    {
                        // Scene values whose IsUsed is false do not count, even when their
                        // ChannelKey matches.
                        IEnumerable<ChannelValue> usedChannels = from chValue in scene.Channels
                                                                 where channel.Key.Equals(chValue.ChannelKey)
                                                                 && chValue.IsUsed == true
                                                                 select chValue;  //get used Channels

                        if (usedChannels.Count() > 0)
                            return true;
                    }
                }
            }

            if (SchedulerData != null && null != SchedulerData.Scenarios)
            {
                foreach (SchedulerScenario scenario in SchedulerData.Scenarios)
                {
                    Channel chInterval = scenario.Reference as Channel;
                    if (chInterval != null && chInterval == channel)
                    {
                        return true;
                    }
                }
            }

            foreach (Layer l in _ActiveProject.Layers)
            {
                foreach (LayerItem layer in l.Childs)
                {
                    if (null == layer.Function)
                    {
                        continue;
                    }
                    foreach (Function f in channel.GetFunctions())
                    {
                        if (f.Key.Equals(layer.Function.Key))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
       
        /// <summary>
        /// Löscht den  Verweis aus Seiten und Schedulerwerten auf die zu löschende Szene
        /// </summary>
        /// <param name="delScene">Szene deren Verwendungen gelöscht werden sollen</param>
        private void DeleteSceneCleanUp(Scene delScene)
        {
            // Intervals that point to the scene get a null Value. Layer items bound to one of the
            // scene's functions get a null Function. The Scene object and its functions are left
            // as they are.
            if (null == delScene)
            {
                return;
            }

            // 1. Scenarios
            if (SchedulerData != null && null != SchedulerData.Scenarios)
            {
                foreach (SchedulerScenario scenario in SchedulerData.Scenarios)
                {
                    foreach (SchedulerInterval interval in scenario.Intervals)
                    {
                        Scene scene = interval.Value as Scene;
                        if (scene != null && scene == delScene)
                        {
                            interval.Value = null;
                        }
                    }
                }
            }

            //2. Layers
            foreach (Layer l in _ActiveProject.Layers)
            {
                foreach (LayerItem layer in l.Childs)
                {
                    if (null == layer.Function)
                    {
                        continue;
                    }
                    foreach (Function f in delScene.Functions)
                    {
                        if (f.Key.Equals(layer.Function.Key))
                        {
                            layer.Function = null;
                            // The inner loop stops once the function is cleared, because the next
                            // comparison would read Key from the now-null layer.Function.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes Channels-Layers usings and deactivates channel in scenes without deleting channel parameters
        /// </summary>
        /// <param name="delCh">The deactivated channel</param>
        public void DeactivateChannelCleanUp(Channel delCh)
        {
            // Works in three passes. First, items on visible layers that are bound to this channel
            // lose their function, while a match on a hidden layer only records that layer's
            // GroupKey. Second, items on visible layers that link to a recorded group are cleared.
            // Third, scene values for the channel are turned off. Example: if the channel drives
            // an item on hidden group "G", the hidden item keeps its function, and every visible
            // button linked to "G" is cleared instead.
            if (null == delCh)
            {
                return;
            }

            List<string> hiddenLayers = new List<string>();
            foreach (Layer l in _ActiveProject.Layers)
            {
                Layer layer = l;
                foreach (LayerItem item in layer.Childs)
                {
                    LayerItem it = item;
                    if (null == it.Function)
                    {
                        continue;
                    }
                    bool exitLoop = false;
                    foreach (Function f in delCh.GetFunctions())
                    {
                        if (f.Key.Equals(it.Function.Key))
                        {
                            if (LayerType.HiddenLayer.Equals(layer.Type))
                            {
                                if (false == hiddenLayers.Contains(layer.GroupKey))
                                {
                                    hiddenLayers.Add(layer.GroupKey);
                                }
                                // One match is enough to record the hidden layer, so the rest of
                                // its items are skipped.
                                exitLoop = true;
                                break;
                            }
                            else
                            {
                                it.Function = null;
                                break;
                            }
                        }
                    }
                    if (exitLoop == true)
                    {
                        break;
                    }
                }
            }

            // Items are collected in a list first and cleared afterwards, so no Function is
            // changed while the group keys are being matched.
            if (hiddenLayers.Count() > 0)
            {
                List<LayerItem> dominantLayerItems = new List<LayerItem>();
                foreach (Layer l in _ActiveProject.Layers)
                {
                    Layer layer = l;
                    if (LayerType.HiddenLayer.Equals(layer.Type))
                    {
                        continue;
                    }
                    foreach (LayerItem items in layer.Childs)
                    {
                        LayerItem it = items;
                        foreach (string key in hiddenLayers)
                        {
                            if (key.Equals(it.LinkedLayerGroupKey))
                            {
                                dominantLayerItems.Add(it);
                                break;
                            }
                        }
                    }
                }
                foreach (LayerItem it in dominantLayerItems)
                {
                    it.Function = null;
                }
            }

            if (null != Scenes)
            {
                foreach (Scene scene in Scenes)
                {
                    if (null != scene.Channels)
                    {
                        // Unlike IsChannelUsed, values are taken here whether or not IsUsed is
                        // set, so every value for the channel ends up switched off and emptied.
                        IEnumerable<ChannelValue> usedChannels = from chValue in scene.Channels
                                                                 where delCh.Key.Equals(chValue.ChannelKey)
                                                                 select chValue;  //get used Channels
                        foreach (ChannelValue chValue in usedChannels)
                        {
                            chValue.IsUsed = false;
                            chValue.FunctionValues.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when heating modes are displayed. Each Temperature in a "Heating" scenario is
        /// passed through the library's CheckMode. When the result differs, the interval gets a new
        /// Temperature object rather than a change to the existing one.
        /// </summary>
        public void SyncHeatingModes()
        {
            if (!SchedulerDefaultSetup.DisplayHeatingModes)
                return;

            if (SchedulerData != null && null != SchedulerData.Scenarios)
            {
                foreach (SchedulerScenario scenario in SchedulerData.Scenarios)
                {
                    if (Heating_Category_Key.Equals(scenario.Category))
                    {
                        foreach (SchedulerInterval interval in scenario.Intervals)
                        {
                            if (interval.Value is Temperature)
                            {
                                float tempValue = ((Temperature)(interval.Value)).Value;
                                float newValue = Persistence.Library.Instance.CheckMode(tempValue);
                                // The exact float comparison means only a change made by CheckMode
                                // replaces the value.
                                if (tempValue != newValue)
                                {
                                    interval.Value = new Temperature(newValue);
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create instance for concurrent list of heating modes for scheduling
        /// </summary>
        public void SchedulerUpdateDisplayHeatingModes()
        {
            // Rebuilds the shared HeatingModes and Colors lists in parallel, one entry each per
            // active heating mode in the same order, so index i of both describes the same mode.
            // Nothing happens while HeatingModes is null.
            if (SchedulerDefaultSetup.DisplayHeatingModes)
            {
                if (null != SchedulerDefaultSetup.Instance.HeatingModes)
                {
                    SchedulerDefaultSetup.Instance.HeatingModes.Clear();
                    SchedulerDefaultSetup.Instance.Colors.Clear();
                    foreach (HeatingModeSetup mode in Persistence.Library.Instance.ActiveHeatingModes)
                    {
                        SchedulerDefaultSetup.Instance.HeatingModes.Add(new HeatingMode(mode.Name, (float)mode.Value));
                        SchedulerDefaultSetup.Instance.Colors.Add(new ColorSetup(mode.Color, (float)mode.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Function that reassigns the layer which is addressed when the functions "GotoHome", "GotoNext" and
        /// "GotoPrevious" are triggered.
        /// </summary>
        public void ReassignTargetLayer()
        {
            // Works on this project's Layers.
            ReassignTargetLayer(Layers);
        }

        /// <summary>
        /// Function that reassigns the layer which is addressed when the functions "GotoHome", "GotoNext" and
        /// "GotoPrevious" are triggered.
        /// </summary>
        /// <param name="layers">Layer Kollektion aus der die TargetLayer Referenzen gelöscht und neu gesetzt werden sollen</param>
        public static void ReassignTargetLayer(ObservableCollection<Layer> layers)
        {
            // Top layers are ranked by LayerGuiPosition, and the first one is home. The
            // Where/OrderBy query is deferred, so every Count and ElementAt call evaluates it
            // again over the current layers.
            if (layers == null || 0 == layers.Count)
                return;

            IOrderedEnumerable<Layer> topLayers = layers.Where(layer => layer.Type == LayerType.TopLayer).OrderBy(layer => layer.LayerGuiPosition);

            if (topLayers.Count() < 1)
                return;

            Layer home = topLayers.ElementAt(0);
            // The home layer is processed with a null home, so its own GotoHome buttons get a null
            // TargetLayer.
            ReassignTargetLayer(home, 0, topLayers, null);
            for (int i = 1; i < topLayers.Count(); i++)
            {
                Layer layer = topLayers.ElementAt(i);
                ReassignTargetLayer(layer, i, topLayers, home);

            }
        }

        /// <summary>
        /// Only menu items with a function are changed; i is the layer's rank among the top layers.
        /// Example with three top layers: rank 2 has no next layer, so its GotoNext buttons get no
        /// target and Ignore is set, and rank 0 gets no GotoPrevious target. GotoPrevious leaves
        /// Ignore as it is.
        /// </summary>
        private static void ReassignTargetLayer(Layer layer, int i, IOrderedEnumerable<Layer> topLayers, Layer home)
        {
            foreach (LayerItem item in layer.Childs)
            {
                if (item.IsMenuItem && item.Function != null)
                {
                    switch (item.Function.Key)
                    {
                        /* button can refer to next layer, test index is valid */
                        case "GotoNext":
                            int jNext = i + 1;
                            if (jNext < topLayers.Count())
                            {
                                item.TargetLayer = topLayers.ElementAt(jNext);
                                item.Ignore = false;
                            }
                            else
                            {
                                item.TargetLayer = null;
                                item.Ignore = true;
                            }
                            break;

                        /* button can refer to home layer, is set in any case */
                        case "GotoHome":
                            item.TargetLayer = home;
                            break;

                        /* button can refer to previous layer, test index is valid */
                        case "GotoPrevious":
                            int jPrev = i - 1;
                            if (0 > jPrev)
                            {
                                item.TargetLayer = null;
                                break;
                            }
                            else
                            {
                                item.TargetLayer = topLayers.ElementAt(jPrev);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list of the Ids of active languages, in list order. It returns an empty
        /// list rather than null when none are active.
        /// </summary>
        public List<string> GetActiveLanguageIDs()
        {
            if (Languages.Count > 0)
            {
                IEnumerable<string> languages = from lang in Languages
                                              where (true == lang.IsActive)
                                              select lang.Id;
                if (languages.Count() > 0)
                {
                    return languages.ToList();
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns the first language whose Id equals id, or null when id is null or nothing
        /// matches.
        /// </summary>
        public Language GetLanguage(string id)
        {
            if (null != id && Languages.Count > 0)
            {
                IEnumerable<Language> resultLanguages = from lang in Languages
                                              where id.Equals(lang.Id)
                                              select lang;
                if (resultLanguages.Count() > 0)
                {
                    return resultLanguages.First();
                }
            }
            return null;
        }

        /// <summary>
        /// This handler is public for outside subscription; nothing in this class attaches it. It
        /// handles only "Index".
        /// </summary>
        public void Language_BeforePropertyChanged(object sender, BeforePropertyChangedEventArgs e)
        {
            Language lang = sender as Language;
            if (null == lang)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "Index":
                    if (null == Languages)
                    {
                        return;
                    }
                    //Check if index is already used
                    foreach (Language l in Languages)
                    {
                        if (l == lang)
                        {
                            continue;
                        }
                        // A clash with any other language sets lang.Index back to e.OldValue. The
                        // cast requires OldValue to hold a boxed int.
                        if (l.Index == lang.Index)
                        {
                            lang.Index = (int)e.OldValue;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the first channel with this key. A null or empty key returns null without
        /// searching.
        /// </summary>
        public Channel GetChannel(String key)
        {
            if (!String.IsNullOrEmpty(key))
            {
                if (null != Channels)
                {
                    foreach (Channel ch in Channels)
                    {
                        if (ch.Key.Equals(key))
                        {
                            return ch;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new collection, in Channels order, of channels whose IsActive value is true.
        /// </summary>
        public ObservableCollection<Channel> GetActiveChannels()
        {
            ObservableCollection<Channel> resultChannels = new ObservableCollection<Channel>();
            if (null != Channels)
            {
                foreach (Channel channel in Channels)
                {
                    if (channel.IsActive.Value)
                    {
                        resultChannels.Add(channel);
                    }

                }
            }
            return resultChannels;
        }

        /// <summary>
        /// Returns a new collection in the order the layers were added, not by LayerGuiPosition.
        /// </summary>
        public ObservableCollection<Layer> GetLayersByType(LayerType t)
        {
            ObservableCollection<Layer> typeLayers = new ObservableCollection<Layer>();
            foreach (Layer l in Layers)
            {
                if (l.Type == t)
                {
                    typeLayers.Add(l);
                }
            }
            return typeLayers;
        }

        /// <summary>
        /// Returns the first layer with this key, or null when the key is null or not found.
        /// </summary>
        public Layer GetLayer(String key)
        {
            if (null == key)
            {
                return null;
            }

            IEnumerable<Layer> keyLayers = from layer in Layers
                                                                     where key.Equals(layer.Key)
                                                                     select layer;
            if (keyLayers.Count() > 0)
            {
                return keyLayers.First();
            }
            return null;
        }

        /// <summary>
        /// Returns a deferred query over Layers, which reflects later changes to Layers, and null
        /// for a null key. Enumerating it while Layers is being modified throws.
        /// </summary>
        public IEnumerable<Layer> GetLayersByGroup(String groupkey)
        {
          
            if (null == groupkey)
            {
                return null;
            }

            IEnumerable<Layer> groupLayers = from layer in Layers
                                                                     where groupkey.Equals(layer.GroupKey)
                                                                     select layer;
            return groupLayers;
        }

        /// <summary>
        /// The ignored item is left out, so a button can ask whether anything else links to the
        /// group it points to. groupkey must be non-null whenever any layer has items, since Equals
        /// is called on it.
        /// </summary>
        public bool OtherLayerItemsAreUsingGroup(String groupkey, LayerItem ignoreItem)
        {
            foreach (Layer layer in Layers)
            {
                IEnumerable<LayerItem> groupItems = from item in layer.Childs
                                                    where groupkey.Equals(item.LinkedLayerGroupKey)
                                                    && item != ignoreItem
                                                    select item;
                if (groupItems.Count() > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first layer whose LayerTemplate equals templateKey, or null.
        /// </summary>
        public Layer GetLayerByTemplateKey(String templateKey)
        {
            if (null == templateKey)
            {
                return null;
            }

            IEnumerable<Layer> templateLayers = from layer in Layers
                                               where templateKey.Equals(layer.LayerTemplate)
                                               select layer;
                if (templateLayers.Count() > 0)
                {
                    return templateLayers.First();
                }
            
            return null;
        }


        /// <summary>
        /// Returns a new collection of every non-hidden layer, in Layers order.
        /// </summary>
        public ObservableCollection<Layer> GetVisibleLayers()
        {
            ObservableCollection<Layer> resultLayers = new ObservableCollection<Layer>();
            foreach (Layer l in Layers)
            {
                if (l.Type != LayerType.HiddenLayer)
                {
                    resultLayers.Add(l);
                }
            }
            return resultLayers;
        }

        /// <summary>
        /// Picks the same layer that ReassignTargetLayer treats as home: the top layer with the
        /// lowest LayerGuiPosition. Ties go to the earlier-added layer.
        /// </summary>
        public Layer GetHomeLayer()
        {
            IEnumerable<Layer> topLayers = GetVisibleLayers().Where(layer => (LayerType.TopLayer).Equals(layer.Type)).OrderBy(layer => layer.LayerGuiPosition);
            if (topLayers.Count() > 0)
            {
                return topLayers.ElementAt(0);
            }

            return null;
        }
      
        /// <summary>
        /// Returns a list of all scenes used in the project ordered according to the scene id.
        /// </summary>
        /// <returns>The list of used scenes sorted by id.</returns>
        public SortedDictionary<int, Scene> GetUsedScenesInProject()
        {
            // Looks only at items bound to short or long scene functions. The item's first
            // parameter holds the scene key, which must match a Scene.Key before it counts. Each
            // scene is entered once, keyed by its key as an integer.
            SortedDictionary<int, Scene> result = new SortedDictionary<int, Scene>();

            foreach (Layer layer in Layers)
            {
                foreach (LayerItem item in layer.Childs)
                {
                    if (null != item.Function)
                    {
                        if (item.Function.FunctionType.ID != FunctionIDs.SceneShort
                            && item.Function.FunctionType.ID != FunctionIDs.SceneLong)
                        {
                            // item is no scene
                            continue;
                        }
                        if (item.Function.Parameters != null && item.Function.Parameters.Count > 0)
                        {
                            // Sceneparameter is Value at position 0
                            String sceneKey = item.Function.Parameters[0].Value;  // Key of scene from GUI
                            foreach (Scene scene in Scenes)
                            {
                                if (scene.Key.Equals(sceneKey))
                                {
                                    // Scene keys are converted with Convert.ToInt32, which throws
                                    // FormatException for a non-numeric key. The int key sorts
                                    // numerically: buttons for "12" and "3" yield the order 3, 12,
                                    // not the string order "12", "3".
                                    if (!result.ContainsKey(Convert.ToInt32(sceneKey)))
                                    {
                                        result.Add(Convert.ToInt32(sceneKey), scene);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a new collection of the scenes that report used channels, in Scenes order.
        /// </summary>
        public ObservableCollection<Scene> GetScenesWithUsedChannels()
        {
            ObservableCollection<Scene> resultScenes = new ObservableCollection<Scene>();
            foreach (Scene scene in Scenes)
            {
                if (scene.HasUsedChannels())
                {
                    resultScenes.Add(scene);
                }
            }
            return resultScenes;
        }

        /// <summary>
        /// Validates channel values in every scene, then any ChannelValue held directly by a
        /// scheduler interval.
        /// </summary>
        public void ValidateChannelValues()
        {
            foreach (Scene scene in Scenes)
            {
                scene.ValidateChannelValues();
            }

            if (SchedulerData != null && null != SchedulerData.Scenarios)
            {
                foreach (SchedulerScenario scenario in SchedulerData.Scenarios)
                {
                    foreach (SchedulerInterval interval in scenario.Intervals)
                    {
                        ChannelValue ch = interval.Value as ChannelValue;
                        if (null != ch)
                        {
                            ch.ValidateValues();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first channel that claims the function key, or null for a null or empty key
        /// or when Channels is null.
        /// </summary>
        public Channel GetFunctionDataReference(String functionKey)
        {
            if (String.IsNullOrEmpty(functionKey) || null == Channels)
            {
                return null;
            }

            foreach (Channel ch in Channels)
            {
                if (ch.IsFunctionForThisChannel(functionKey))
                {
                    return ch;
                }
            }
            return null;
        }

        /// <summary>
        /// Called from the ActiveSkin setter, so changing the skin rebinds the symbols on all
        /// current layers.
        /// </summary>
        private void AttachSymbols()
        {

            if (null != ActiveSkin)
            {
                ActiveSkin.AttachSymbols(Layers);
            }
        }

        /// <summary>
        /// Brings every channel and scene name set in line with the full language list, whereas the
        /// overload below links or unlinks one language.
        /// </summary>
        internal void AssignLanguages()
        {
            foreach (Channel ch in Channels)
            {
                ch.Names.SyncLanguage(Languages);
            }

            foreach (Scene sc in Scenes)
            {
                sc.Names.SyncLanguage(Languages);
            }
        }

        /// <summary>
        /// link true adds lang to every channel and scene name set; false removes it.
        /// Languages_CollectionChanged calls this for each added or removed language.
        /// </summary>
        internal void AssignLanguages(Language lang, Boolean link)
        {
            foreach (Channel ch in Channels)
            {
                if (link)
                {
                    ch.Names.LinkLanguage(lang);
                }
                else
                {
                    ch.Names.UnlinkLanguage(lang);
                }
            }

            foreach (Scene sc in Scenes)
            {
                if (link)
                {
                    sc.Names.LinkLanguage(lang);
                }
                else
                {
                    sc.Names.UnlinkLanguage(lang);
                }
            }
        }

        /// <summary>
        /// Clearing raises Reset, which empties the index through the change handler, so the loop
        /// below starts from an empty index. The collection is then rebuilt from the save list.
        /// </summary>
        internal void WriteEtsParameters()
        {
            if (null != _ETSParameters)
            {
                _ETSParameters.Clear();
            }
            else
            {
                _ETSParameters = new ObservableCollection<ETSParameter>();
                BuildETSParameterIndex();
            }

            foreach (ETSParameter param in _ETSParameters2Save)
            {
                // Write value 
                IEnumerable<DeviceParameter> etsParams = from dp in Persistence.Library.Instance.ETSDevice.DeviceParameters.Values
                                                          where dp.Name.Equals(param.Name)
                                                          select dp;
                // One saved name can match several device parameters. Each match gets the saved
                // value on the device and its own clone under the device key. Example: a saved "X"
                // matching device keys k1 and k2 sets both and adds two clones.
                foreach (DeviceParameter etsParam in etsParams)
                {
                    Persistence.Library.Instance.ETSDevice.SetParameterValue(etsParam.Key, param.Value);

                    // Save ETSParameter
                    ETSParameter newParam = (ETSParameter)param.Clone();
                    newParam.Key = etsParam.Key;

                    // The index check skips keys that an earlier saved parameter already added,
                    // because each Add updates the index through the handler.
                    if (!_ETSParametersIndex.ContainsKey(newParam.Key))
                        _ETSParameters.Add(newParam);
                }
            }

            // Synchronizes the devices cache with device values
            Persistence.Library.Instance.ETSDevice.CacheParameterValues();
        }


        internal void SyncronyzeDependencyParameters()
        {
            foreach (Channel ch in Channels)
            {
                ch.PreserveETSDependencyParameters();
            }
        }

        /// <summary>
        /// provides additional actions after deserialization 
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnDeserialized()]
        void AfterDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // _ETSParameters is not stored, so after loading this creates an empty index and
            // subscribes nothing. InitCheck or ReadEtsParameters later supplies the collection and
            // rebuilds the index.
            BuildETSParameterIndex();
        }

        internal void ReadEtsParameters()
        {
            // Start and Stop events share id 71 and the same count, so a trace listener can pair
            // them.
            int paramCount = Persistence.Library.Instance.ETSDevice.DeviceParameters.Count();
            SplashTrace.TraceEvent(TraceEventType.Start, 71, Properties.Resources.TraceReadParameters, paramCount);
            if (null != _ETSParameters2Save)
            {
                _ETSParameters2Save.Clear();
            }
            //Collect ETSParameters for Saving
            ObservableCollection<ETSParameter> newETSParameters = new ObservableCollection<ETSParameter>();
            ObservableCollection<ETSParameter> newETSParameters2Save = new ObservableCollection<ETSParameter>();
            foreach (KeyValuePair<String, DeviceParameter> indexParameter in Persistence.Library.Instance.ETSDevice.DeviceParameters)
            {
                // GetEtsParameter reuses the project's existing object for a known key, so
                // references to it survive the reload. An unknown key is created and added to the
                // old collection, which is replaced below.
                ETSParameter param = GetEtsParameter(indexParameter.Value);
                param.Value = indexParameter.Value.Value;
                newETSParameters.Add(param);
                // Visible parameters and the versioning parameter are saved. If
                // VersioningETSParamName is null, string.Equals returns false, so only visible
                // parameters are kept.
                if (indexParameter.Value.Visible  || indexParameter.Value.Name.Equals(Persistence.Library.Instance.VersioningETSParamName))
                {
                    newETSParameters2Save.Add(param);
                }
            }
            // Keys come from the device dictionary and are unique, so rebuilding the index cannot
            // hit a repeated key. The rebuild also subscribes the handler to the new collection.
            _ETSParameters = newETSParameters;
            BuildETSParameterIndex();
            _ETSParameters2Save = newETSParameters2Save;
            SplashTrace.TraceEvent(TraceEventType.Stop, 71, Properties.Resources.TraceReadParameters, paramCount);
        }
        
        /// <summary>
        /// Reads the device value directly, not the project copy. Returns null when the key is
        /// absent.
        /// </summary>
        public string GetEtsParameterValue(String key)
        {
            DeviceParameter devParam;
            if (Persistence.Library.Instance.ETSDevice.DeviceParameters.TryGetValue(key, out devParam))
            {
                return devParam.Value;
            }
            return null;
        }

        public string GetEtsParamValueByName(String name, bool useRealValue)
        {
            IEnumerable<DeviceParameter> devParams = from dp
                                                   in Persistence.Library.Instance.ETSDevice.DeviceParameters.Values
                                                     where dp.Name.Equals(name)
                                                     select dp;
            // With several matches the first is used, so only zero matches reach the exception at
            // the end.
            if (devParams.Count() >= 1 )
            {
                DeviceParameter devParam = devParams.First();
                if (useRealValue)
                {
                    if (!String.IsNullOrEmpty(devParam.Value))
                    {
                        int paramIndex;
                        try
                        {
                            paramIndex = Convert.ToInt32(devParam.Value);
                        }
                        catch 
                        {
                            throw new Exception("Invalid enumeration index for parameter " + name);
                        }
                        // The stored value is an index into the enumeration. Example: a value of
                        // "2" returns EnumValues[2].RealValue as a string. A value that is not a
                        // number throws the "Invalid enumeration index" exception.
                        return devParam.Parameter.ParamType.EnumValues[paramIndex].RealValue.ToString();
                    }
                    throw new Exception("Real value was not found for parameter " + name);
                }
                return devParam.Value;
            }
            throw new Exception("The number of parameters found for the name '"+ name + "' is invalid!");
        }

        /// <summary>
        /// Looks the key up in the index; the index must exist, so this needs
        /// BuildETSParameterIndex to have run. A miss creates a parameter and adds it to
        /// ETSParameters, which indexes it, so the next call with this key finds the same object.
        /// </summary>
        public ETSParameter GetEtsParameter(DeviceParameter devParam)
        {
            string key = devParam.Key;
            ETSParameter param = null;
            if (_ETSParametersIndex.ContainsKey(key))
                param = _ETSParametersIndex[key];

            if (param == null)
            {
                bool isList = false;
                // Enum and Byte base types are created as list parameters.
                if (ParameterBaseType.Enum.Equals(devParam.Parameter.ParamType.BaseType)
                    || ParameterBaseType.Byte.Equals(devParam.Parameter.ParamType.BaseType))
                {
                    isList = true;
                }
                param = new ETSParameter(devParam.Key, devParam.Name, devParam.Value, isList);
                ETSParameters.Add(param);
            }

            return param;
        }

        public void SetETSParameterValue(DeviceParameter devParam, string value)
        {
            // GetEtsParameter creates a missing entry, so the value is always stored on a project
            // parameter for this device key.
            ETSParameter param = GetEtsParameter(devParam);
            if (!(null == param))
            {
                param.Value = value;
            }
        }

        internal void ReadEtsCommunicationObjects(Ets.Plugin.Helper.Interface.IModifyDevice device)
        {
            if (device == null) return;

            SplashTrace.TraceEvent(TraceEventType.Start, 50, Properties.Resources.TraceReadETSObjects);

            // The list is filled only while it is empty, so repeated calls do not add duplicates.
            // To refresh it, clear it first.
            if (EtsDeviceCommunicationObjects.Count == 0)
            {
                device.ReadVisibleCommunicationObjects();
                foreach (DeviceCommunicationObject devCommObj in Persistence.Library.Instance.ETSDevice.DeviceCommunicationObjects.Values)
                {
                    SplashTrace.TraceEvent(TraceEventType.Verbose, 51, "{0}: {1} - {2}", devCommObj.Key, devCommObj.Name, devCommObj.Function);
                    EtsDeviceCommunicationObjects.Add(device.GetCommunicationObject(devCommObj.Key));
                }
            }

            SplashTrace.TraceEvent(TraceEventType.Stop, 50, Properties.Resources.TraceReadETSObjects);
        }

        /// <summary>
        /// Does nothing without a device or list. Each object is sent in list order, between Start
        /// and Stop events with id 40.
        /// </summary>
        internal void WriteEtsCommunicationObjects(Ets.Plugin.Helper.Interface.IModifyDevice device)
        {
            if (device == null) return;
            if (EtsDeviceCommunicationObjects == null) return;

            SplashTrace.TraceEvent(TraceEventType.Start, 40, Properties.Resources.TraceWriteETSObjects);
            foreach (CommunicationObject devCommObj in EtsDeviceCommunicationObjects)
            {
                SplashTrace.TraceEvent(TraceEventType.Verbose, 41, "{0} - {1}", devCommObj.Name, devCommObj.Function);
                device.SetCommunicationObject(devCommObj);
            }
            SplashTrace.TraceEvent(TraceEventType.Stop, 40, Properties.Resources.TraceWriteETSObjects);
        }

        /// <summary>
        /// Calls SetConfigID first, so the versioning parameter holds the current encoder string
        /// before it is pushed. Then it pushes to the device every parameter whose Target starts
        /// with "ets" in any case, and finally lets each channel sync its own ETS parameters.
        /// </summary>
        public void SynchronizeETSParameters(Ets.Plugin.Helper.Interface.IModifyDevice device)
        {
            SplashTrace.TraceEvent(TraceEventType.Start, 91, Properties.Resources.TraceSyncParameters);
            // Synchronisation zw. project.ETSParameters und Persistence.Library.Instance.ETSDevice.DeviceParameters

            SetConfigID();

            // Substring(0, 3) requires every Target to be non-null and at least three characters
            // long; otherwise the query throws while it is enumerated.
            IEnumerable<DeviceParameter> ActiveETSParameter = from deviceparameterset in Persistence.Library.Instance.ETSDevice.DeviceParameters.Values
                                                              where string.Compare(deviceparameterset.Target.Substring(0, 3), "ets", true) == 0
                                                              select deviceparameterset;

            SplashTrace.TraceEvent(TraceEventType.Verbose, 92, Properties.Resources.TraceSetParameters, ActiveETSParameter.Count());
            foreach (DeviceParameter parameter in ActiveETSParameter)
            {
                device.SetParameterValue(parameter.Key, parameter.Value);
            }  

            foreach (Channel ch in Channels)
            {
                SplashTrace.TraceEvent(TraceEventType.Verbose, 93, Properties.Resources.TraceSyncChannel, ch.ValueDisplay);
                ch.SynchronizeETSParameters();
            }

            SplashTrace.TraceEvent(TraceEventType.Stop, 91, Properties.Resources.TraceSyncParameters);
        }

        /// <summary>
        /// Reads and returns channels with active alarms
        /// Channels are provided in sorted order (low value means high priority)
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<Channel> GetAlarmChannels()
        {
            // Builds the list by insertion, keeping it sorted by priority as each active alarm
            // channel is placed. Channels with equal priority stay in Channels order.
            ObservableCollection<Channel> alarmChannels = new ObservableCollection<Channel>();
            foreach (Channel ch in Channels)
            {
                if (ch.IsActive.Value && ch.IsAlarmChannel)
                {
                    alarmChannels.Insert(GetAlarmPosition(ch, alarmChannels), ch);
                }
            }
            return alarmChannels;
        }

        /// <summary>
        /// Reads and returns channels with active lockout or alarms (according to isAlarm = true/false)
        /// Channels are provided in sorted order (low value means high priority)
        /// </summary>
        /// <returns></returns>
        public List<Channel> GetAlarmChannels(bool isAlarm)
        {
            // Splits the sorted list from GetAlarmChannels by whether each channel uses an alarm
            // function, keeping the priority order in both results.
            List< Channel> alarmChannels = new List<Channel>();
            foreach (Channel ch in GetAlarmChannels())
            {
                if (isAlarm)
                {
                    if (AlarmOutputHandler.IsAlarmFunction(ch))
                    {
                        alarmChannels.Add(ch);
                    }
                }
                else
                {
                    if (!AlarmOutputHandler.IsAlarmFunction(ch))
                    {
                        alarmChannels.Add(ch);

                    }
                }
            }
            return alarmChannels;
        }

        /// <summary>
        /// returns the position of the lockout in the sorted collection of all lockout/alarm functions (low value means high priority)
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="alarmList"> The list of current channels using alarm functions, assumed to be sorted by priority prior the operation is called</param>
        /// <returns></returns>
        private int GetAlarmPosition(Channel ch, ObservableCollection<Channel> alarmList)
        {
            // Scans from the end and returns the slot just after the last entry whose priority is
            // at most ch's. Example: with priorities [1, 3, 3], a 3 goes to 3 (the end) and a 2
            // goes to 1, giving [1, 2, 3, 3]. A 0 passes every entry and goes to 0. Exceptions
            // from GetAlarmPriority propagate to the caller.
            if (alarmList.Count == 0)
            {
                return alarmList.Count;
            }
            try
            {
                int pr = AlarmOutputHandler.GetAlarmPriority(ch);

                for (int it = alarmList.Count - 1; it >= 0; it--)
                {
                    try
                    {
                        if (AlarmOutputHandler.GetAlarmPriority(alarmList[it]) <= pr)
                        {
                            return it + 1;
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }

            }
            catch
            {
                throw;
            }
            return 0;

        }

        /// <summary>
        /// Replaces the encoder with one decoded from the device's versioning parameter. When the
        /// parameter name or the parameter is not found, the current encoder is kept.
        /// </summary>
        public void SyncConfigEncoder()
        {
            string configID = Persistence.Library.Instance.VersioningETSParamName;
            if (null != configID)
            {
               DeviceParameter param = Persistence.Library.Instance.ETSDevice.DeviceParameters.Values.Where(
                        dp => configID.Equals(dp.Name))
                        .FirstOrDefault();
                if (null != param)
                {
                    mConfigEncoder = new ConfigEncoder();
                    mConfigEncoder.FromETSParameterString(param.Value);
                }
            }
        }

        /// <summary>
        /// Encodes the device family, the library's current device type and the running assembly's
        /// version.
        /// </summary>
        public void ConfigEncoderRefresh()
        {
            System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Convert.ToByte and Convert.ToUInt16 throw OverflowException unless Major and Minor
            // are 0–255 and Revision is 0–65535.
            mConfigEncoder = new ConfigEncoder(DeviceFamily.DeviceFamily_RCE, Persistence.Library.Instance.CurrentDeviceType,
                            Convert.ToByte(v.Major), Convert.ToByte(v.Minor), Convert.ToUInt16(v.Revision));

        }

        public void SetConfigID()
        {
            string configID = Persistence.Library.Instance.VersioningETSParamName;
            if (null != configID)
            {
                IEnumerable<DeviceParameter> param = Persistence.Library.Instance.ETSDevice.DeviceParameters.Values.Where(
                            dp => configID.Equals(dp.Name));
                DeviceParameter itemPara = param.FirstOrDefault();
                if (null != itemPara)
                {
                    // The string comes from the static ActiveProject's encoder, not from this
                    // instance. Reading ActiveProject creates a project if none is set yet.
                    itemPara.Value = ActiveProject.ConfigEncoder.ToETSParameterString();
                }
            }
        }




    }
}
