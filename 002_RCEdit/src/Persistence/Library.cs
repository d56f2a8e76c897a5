/*
 * Holds the editor's shared library data in one process-wide instance: function types, functions,
 * control types, layer templates, control layers, parameter types, skins, fonts, symbol
 * categories, heating modes and feature switches, with lookup helpers over them. Callers reach
 * everything through Instance, and ClearInstance or setting IsLoaded to false empties the
 * collections. Several lookups compare a stored dependency with a live ETS parameter value, taken
 * either from ETSDevice or from Project.ActiveProject. Some lookups throw when a key matches zero
 * entries or more than one, while others return null or a default. Helpers written as LINQ queries
 * return deferred sequences, so their filters run only when the caller enumerates the result.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

using RCEdit.Core;

using Ets.Plugin.Helper;
using log4net;

namespace RCEdit.Persistence
{
    public class Library
    {
        /// <summary>
        /// Logger for this class; FindSmallestButtonWidth uses it to report the width it found.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Library));

        /// <summary>
        /// Backing flag for IsLoaded, marked NonSerialized. Clear also resets it to false directly,
        /// which avoids the setter and so avoids calling Clear again.
        /// </summary>
        [NonSerialized]
        private bool _IsLoaded;

        /// <summary>
        /// The constructor is private, so the static field below is the only way to get an
        /// instance. Every collection is created here, so the getters never return null on a fresh
        /// instance.
        /// </summary>
        private Library()
        {
            FunctionTypes = new ObservableCollection<FunctionType>();
            Functions = new ObservableCollection<Function>();
            SceneGenericFunctions = new ObservableCollection<Function>();
            FunctionValues = new ObservableCollection<FunctionValueFormat>();
            ControlTypes = new ObservableCollection<ControlType>();
            LayerTemplates = new ObservableCollection<Layer>();
            Channels = new ObservableCollection<ChannelDefinition>();
            ParameterTypes = new ObservableCollection<ParameterType>();
            ControlLayers = new ObservableCollection<ControlLayer>();
            ETSDevice = new RCEditDeviceAdapter();
            OutputParameters = new Dictionary<string, List<OutputParameter>>();
            SymbolCategories = new ObservableCollection<SymbolCategory>();
            SkinNames = new ObservableCollection<string>();
            FontMapping = new ObservableCollection<SkinFont>();
            AlarmSymbolMapping = new Dictionary<string, string>();
            AlarmSettings = new AlarmSettings();
            RenderItems = new Dictionary<ItemType, bool>();
            WeatherSettings = new WeatherSetup();
            HeatingModes = new ObservableCollection<HeatingModeSetup>();
            ProjectOutputOptions = new OutputOptions();
            FeatureDependencies = new List<Dependency>();
            PreviewDynamicText = new List<Dependency>();

            // Going through the setter with false also runs Clear. The collections were created
            // just above and are still empty, so this only leaves the flag false.
            IsLoaded = false;
        }

        /// <summary>
        /// Created eagerly when the class is first used, so Instance never returns null.
        /// </summary>
        private static Library _Instance = new Library();
        public static Library Instance
        {
            get { return Library._Instance; }
        }
        /// <summary>
        /// Empties the current instance before replacing it. Anyone who kept a reference to the old
        /// collections (for example a UI binding) sees them emptied rather than left holding stale
        /// data.
        /// </summary>
        public static void ClearInstance()
        {
            _Instance.Clear();
            _Instance = new Library();
        }

        /// <summary>
        /// Key-to-function index read by GetFunction. It is filled only through AddToAllFunction
        /// and is kept apart from the Functions collection.
        /// </summary>
        Dictionary<string, Function> _AllFunctions = new Dictionary<string, Function>();

        /// <summary>
        /// Empties every collection and dictionary in place, so existing references to them stay
        /// valid. ProjectOutputOptions is the exception: it is replaced by a new OutputOptions.
        /// Version, SkinsPath, ETSDevice, DefaultFirmware, HeatingModesDependency and the other
        /// scalar settings are left untouched.
        /// </summary>
        public void Clear()
        {
            _AllFunctions.Clear();
            FunctionTypes.Clear();
            Functions.Clear();
            SceneGenericFunctions.Clear();
            FunctionValues.Clear();
            ControlTypes.Clear();
            LayerTemplates.Clear();
            Channels.Clear();
            ParameterTypes.Clear();
            ControlLayers.Clear();
            OutputParameters.Clear();
            SymbolCategories.Clear();
            SkinNames.Clear();
            FontMapping.Clear();
            AlarmSymbolMapping.Clear();
            RenderItems.Clear();
            WeatherSettings.Clear();
            HeatingModes.Clear();
            ProjectOutputOptions = new OutputOptions();
            FeatureDependencies.Clear();
            PreviewDynamicText.Clear();

            _IsLoaded = false;
        }
        public bool IsLoaded
        {
            get { return _IsLoaded; }
            // Setting true only raises the flag. Setting false also wipes all library content
            // through Clear.
            set
            {
                _IsLoaded = value;
                if (value == false)
                {
                    Clear();
                }
            }
        }

        public string Version { get; set; }

        public ObservableCollection<Layer> LayerTemplates { get; private set; }
        public ObservableCollection<ControlLayer> ControlLayers { get; private set; }
        public ObservableCollection<FunctionType> FunctionTypes { get; private set; }
        public ObservableCollection<Function> Functions { get; private set; }
        public ObservableCollection<FunctionValueFormat> FunctionValues { get; private set; }
        public ObservableCollection<ControlType> ControlTypes { get; private set; }
        public ObservableCollection<string> SkinNames { get; private set; }
        public string SkinsPath { get; set; }
        public RCEditDeviceAdapter ETSDevice { get; set; }
        public ObservableCollection<ParameterType> ParameterTypes { get; private set; }
        public ObservableCollection<ChannelDefinition> Channels { get; private set; }
        public Dictionary<string, List<OutputParameter>> OutputParameters { get; private set; }

        public Dependency HeatingModesDependency { get; set; }
        public ObservableCollection<HeatingModeSetup> HeatingModes { get; private set; }
        /// <summary>
        /// When no heating device parameter can be resolved, this returns the HeatingModes
        /// collection itself, not a copy. Otherwise it builds a new collection with only the modes
        /// whose Dependencies list contains the parameter's current value. Modes with a null
        /// Dependencies list are always left out in that case.
        /// </summary>
        public ObservableCollection<HeatingModeSetup> ActiveHeatingModes
        {
            get
            {
                // May throw when the dependency names a parameter key that matches zero or several
                // value parameters; see GetHeatingDeviceParameter.
                Butler.Project.eib.DeviceParameter param = GetHeatingDeviceParameter();

                if (null == param)
                {
                    return HeatingModes;
                }

                ObservableCollection<HeatingModeSetup> heatingModes = new ObservableCollection<HeatingModeSetup>();

                foreach (HeatingModeSetup elem in HeatingModes)
                {
                    if (null == elem.Dependencies)
                    {
                        continue;
                    }

                    if (elem.Dependencies.Contains(param.Value))
                    {
                        heatingModes.Add(elem);
                    }
                }

                return heatingModes;
            }
        }
        /// <summary>
        /// Resolves HeatingModesDependency to a live ETS device parameter. Value names the top
        /// parameter and ParameterKey names the value parameter under it. Returns null when no
        /// dependency is set or the top parameter or its value list is missing. Throws when the key
        /// matches zero entries or more than one.
        /// </summary>
        public Butler.Project.eib.DeviceParameter GetHeatingDeviceParameter()
        {
            if (null == HeatingModesDependency)
            {
                return null;
            }

            string topParam = HeatingModesDependency.Value;
            string paramKey = HeatingModesDependency.ParameterKey;
            Butler.Project.eib.DeviceParameter devParm = null;

            Butler.Project.eib.TopParameter parameter = Instance.ETSDevice.GetParameter(topParam);

            if (null != parameter && null != parameter.ValueParameters)
            {
                IEnumerable<Butler.Project.eib.DeviceParameter> retList =
                        from p in parameter.ValueParameters
                        where p.Name.Equals(paramKey)
                        select p;

                // Count enumerates the whole query, so both a missing name and a duplicate name
                // end up in the throw below.
                if (retList.Count() == 1)
                {
                    devParm = retList.First();
                }
                else
                {
                    throw new Exception("Ets Parameter not found: " + paramKey + " TopParam=" + topParam);
                }

            }

            return devParm;
        }

        private bool CheckEtsParam(string topParam, string paramKey, string value)
        {
            Butler.Project.eib.TopParameter parameter = ETSDevice.GetParameter(topParam);

            if (null != parameter && null != parameter.ValueParameters)
            {
                IEnumerable<Butler.Project.eib.DeviceParameter> retList =
                        from p in parameter.ValueParameters
                        where p.Name.Equals(paramKey)
                        select p;

                Butler.Project.eib.DeviceParameter devparm = null;

                if (retList.Count() == 1)
                {
                    devparm = retList.First();
                }
                else
                {
                    throw new Exception("Ets Parameter not found:" + paramKey);
                }

                if (devparm.Value.Equals(value))
                {
                    return true;
                }
                else return false;

            }
            else
            {
                throw new Exception("Top Parameter not found:" + topParam);
            }
        }
        /// <summary>
        /// Maps a requested heating mode to one the active configuration supports. With no active
        /// modes the input is returned unchanged. An exact match returns that value. Otherwise the
        /// largest mode below the request is used, and if none is lower the request comes back
        /// unchanged. Example: active modes 1, 3 and 5 with request 4 are sorted to 5, 3, 1, and
        /// the first one under 4 is 3. A request of 0.5 finds nothing lower and returns 0.5.
        /// </summary>
        public float CheckMode(float modeId)
        {
            ObservableCollection<HeatingModeSetup> heatingModes = ActiveHeatingModes;

            if (heatingModes.Count() == 0)
            {
                return modeId;
            }

            // exact match available?
            HeatingModeSetup hms = heatingModes.FirstOrDefault(p => p.Value == modeId);

            if (null != hms)
            {
                return hms.Value;
            }

            ObservableCollection<HeatingModeSetup> sortedModes = new ObservableCollection<HeatingModeSetup>(from p in heatingModes orderby p.Value descending select p);

            // largest: < modeId
            hms = sortedModes.FirstOrDefault(p => p.Value < modeId);

            if (null == hms)
            {
                hms = sortedModes.FirstOrDefault(p => p.Value < modeId);
            }

            if (null != hms)
            {
                return hms.Value;
            }

            return modeId;
        }
        public List<Dependency> PreviewDynamicText { get; private set; }
        /// <summary>
        /// Returns the preview text from the first PreviewDynamicText entry, in list order, that
        /// names either this function's type key (Type "FunctionType") or this function's own key
        /// (Type "Function"). Returns null for a null function or when nothing matches.
        /// </summary>
        public string GetDynamicTextForPreview(Function f)
        {
            if (null != f && null != PreviewDynamicText)
            {
                IEnumerable<Dependency> dependencies = from elem in PreviewDynamicText
                                                       where ("FunctionType".Equals(elem.Type) && elem.ParameterKey.Equals(f.FunctionType.Key)) ||
                                                             ("Function".Equals(elem.Type) && elem.ParameterKey.Equals(f.Key))
                                                       select elem;
                
                if (dependencies.Count() > 0)
                {
                    Dependency dependency = dependencies.First();

                    return dependency.Value;
                }
            }

            return null;
        }

        public OutputOptions ProjectOutputOptions { get; private set; }
        /// <summary>
        /// Always reports the RC device type; no state is consulted.
        /// </summary>
        public IconConverter.DeviceType CurrentDeviceType
        {
            get
            {
                return IconConverter.DeviceType.RC;
            }
        }

        public Firmware DefaultFirmware { get; set; }
        public string VersioningETSParamName { get; set; }

        public bool RenderTextInBitmap { get; set; }
        public Dictionary<ItemType, bool> RenderItems { get; private set; }

        public ObservableCollection<SkinFont> FontMapping { get; private set; }

        public Dictionary<string, string> AlarmSymbolMapping { get; private set; }
        public AlarmSettings AlarmSettings { get; private set; }

        public ObservableCollection<SymbolCategory> SymbolCategories { get; set; }
        public WeatherSetup WeatherSettings { get; private set; }
        /// <summary>
        /// Requires exactly one parameter type with this name. Zero matches or duplicate names both
        /// throw, so callers never receive null from here.
        /// </summary>
        public ParameterType GetParameterType(string typeID)
        {
            IEnumerable<ParameterType> result = from parameterType in Instance.ParameterTypes
                            where parameterType.Name.Equals(typeID)
                            select parameterType;

            if (result.Count() == 1)
            {
                return result.First();
            }

            throw new Exception("ParameterType assignment not possible.");
        }
        /// <summary>
        /// A null value returns null without any lookup. An unknown parameter type name throws from
        /// GetParameterType and is not caught here. If the type is found, the first entry whose
        /// Value equals the string is returned, or null if none matches.
        /// </summary>
        public ParameterValue GetParameterValue(string parameterType, string value)
        {
            if (null == value)
            {
                return null;
            }

            ParameterType type = GetParameterType(parameterType);

            if (null != type && null != type.Values)
            {
                IEnumerable<ParameterValue> values = from parVal in type.Values
                                                      where value.Equals(parVal.Value)
                                                      select parVal;

                if (values.Count() > 0)
                {
                    return values.First();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first template whose Key matches, or null. Duplicate keys do not throw here,
        /// unlike GetControlLayer.
        /// </summary>
        public Layer GetTemplateLayer(string name)
        {
            IEnumerable<Layer> layers = from layer in LayerTemplates where layer.Key.Equals(name) select layer;

            if (layers.Count() > 0)
            {
                return layers.First();
            }

            return null;
        }
        /// <summary>
        /// Deferred query, so IsFeatureActive runs while the caller enumerates. That is where a bad
        /// feature parameter value shows its message box and throws, not inside this call.
        /// </summary>
        public IEnumerable<Layer> GetVisibleTemplates()
        {
            IEnumerable<Layer> vistemp = from layer in LayerTemplates 
                                         where layer.VisibleToUser && IsFeatureActive("ControlLayer", layer.Key)
                                         select layer;
            return vistemp;
        }

        /// <summary>
        /// Builds the control layers offered in menus. Layers without a dependency are always
        /// included. A dependent layer is included only if it is Dynamic, its key is Alarm or
        /// Message, its dependency type is ETSParameter, and at least one alarm channel of the
        /// active project has that device parameter set to the dependency's value. Dependent layers
        /// that fail any of these checks are left out.
        /// </summary>
        public ObservableCollection<ControlLayer> GetControlLayersForMenus()
        {
            ObservableCollection<ControlLayer> FunctionalControlLayers = new ObservableCollection<ControlLayer>();

            if (null != ControlLayers)
            {
                foreach (ControlLayer controlLayer in ControlLayers)
                {
                    if (!controlLayer.IsDependency())
                    {
                        FunctionalControlLayers.Add(controlLayer);
                    }
                    else if (controlLayer.Dynamic)
                    {
                        if (ControlLayerKey.Alarm.ToString().Equals(controlLayer.Key)
                            || ControlLayerKey.Message.ToString().Equals(controlLayer.Key))
                        {
                            if ("ETSParameter".Equals(controlLayer.Dependency.Type))
                            {
                                ObservableCollection<Channel> channels = Project.ActiveProject.GetAlarmChannels();

                                foreach (Channel channel in channels)
                                {
                                    if (controlLayer.Dependency.Value.Equals(channel.GetDevParameterValue(controlLayer.Dependency.ParameterKey)))
                                    {
                                        FunctionalControlLayers.Add(controlLayer);
                                        // One matching channel is enough; the break stops the
                                        // layer from being added once per matching channel.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return FunctionalControlLayers;
        }

        /// <summary>
        /// Returns every control layer with a dependency whose type, parameter key and value all
        /// equal the given strings, compared case-sensitively. The result is an empty list when
        /// nothing matches.
        /// </summary>
        public List<ControlLayer> GetControlLayers(string dependencyType, string key, string value, Channel channel)
        {
            List<ControlLayer> retList = new List<ControlLayer>();

            if (null != ControlLayers)
            {
                foreach (ControlLayer controlLayer in ControlLayers)
                {
                    if (controlLayer.IsDependency() && 
                        dependencyType.Equals(controlLayer.Dependency.Type) && 
                        key.Equals(controlLayer.Dependency.ParameterKey) && 
                        value.Equals(controlLayer.Dependency.Value))
                    {
                        retList.Add(controlLayer);
                    }
                }
            }

            return retList;
        }
        /// <summary>
        /// Needs exactly one layer with this key. Zero or several matches fall through to the
        /// exception, with the key in the message.
        /// </summary>
        public ControlLayer GetControlLayer(string key)
        {
            if (null != ControlLayers)
            {
                IEnumerable<ControlLayer> controlLayers = from element in ControlLayers
                                                          where element.Key.Equals(key)
                                                          select element;

                if (controlLayers.Count() == 1)
                {
                    return controlLayers.First();
                }
            }

            throw new Exception("Control layer not found (key=" + key + ")!");
        }

        /// <summary>
        /// A null ignore list is treated as empty. The result is a deferred query of the Dynamic
        /// layers whose key is not in the list, so later changes to the ignore list or to
        /// ControlLayers show up when it is enumerated.
        /// </summary>
        public IEnumerable<ControlLayer> GetDynamicControlLayers(List<string> ignoredKeys)
        {
            if (null != ControlLayers)
            {
                IEnumerable<ControlLayer> controlLayers;
                List<string> igKeys;

                if (null == ignoredKeys)
                {
                    igKeys = new List<string>();
                }
                else
                {
                    igKeys = ignoredKeys;
                }

                controlLayers = from element in ControlLayers
                                where !igKeys.Contains(element.Key) && element.Dynamic
                                select element;

                return controlLayers;
            }

            return null;
        }
        /// <summary>
        /// A control set in the function's own settings wins. Otherwise the first ControlType, in
        /// collection order, whose AllowedFunctionTypes contains the function's type is used.
        /// Returns null for a null function or when no control type allows that function type.
        /// </summary>
        public ControlType GetControlType(Function f)
        {
            if (null != f)
            {
                if (null != f.Settings && null != f.Settings.Control)
                {
                    return f.Settings.Control;
                }

                FunctionType ft = f.FunctionType;

                foreach (ControlType ct in ControlTypes)
                {
                    if (ct.AllowedFunctionTypes.Contains(ft))
                    {
                        return ct;
                    }
                }
            }

            return null;
        }

        public List<Dependency> FeatureDependencies { get; set; }
        /// <summary>
        /// Features are active by default: this returns true when the list is null or no dependency
        /// matches both type and key. The first matching dependency decides from the active
        /// project's ETS parameter: "1" means active, "0" means inactive. Any other value shows a
        /// message box with the parameter name and value and then throws the same text.
        /// </summary>
        public bool IsFeatureActive(string type, string key)
        {
            if (FeatureDependencies == null)
            {
                return true;
            }
            foreach (Dependency dependency in FeatureDependencies)
            {
                if (dependency.Type.Equals(type) && dependency.Value.Equals(key))
                {
                    string val = Project.ActiveProject.GetEtsParamValueByName(dependency.ParameterKey, false);
                    if ("1".Equals(val))
                    {
                        return true;
                    }
                    else if ("0".Equals(val))
                    {
                        return false;
                    }

                    System.Windows.MessageBox.Show(String.Format(Properties.Resources.FeaturesValueError, dependency.ParameterKey, val, "0", "1"), Properties.Resources.FeaturesValueError_Title);

                    throw new Exception(String.Format(Properties.Resources.FeaturesValueError, dependency.ParameterKey, val, "0", "1"));
                }
            }
            return true;
        }
        /// <summary>
        /// A null key returns null without touching the dictionary, since a dictionary lookup with
        /// a null key would throw.
        /// </summary>
        public Function GetFunction(string key)
        {
            if (null != key)
            {
                Function f = null;
                if (_AllFunctions.TryGetValue(key, out f))
                {
                    return f;
                }
            }

            return null;
        }
        /// <summary>
        /// Adds or replaces by key, so when two functions share a key the one added last is what
        /// GetFunction returns. A null function is ignored.
        /// </summary>
        public void AddToAllFunction(Function f)
        {
            if (null != f)
            {
                if (_AllFunctions.ContainsKey(f.Key))
                {
                    _AllFunctions[f.Key] = f;
                }
                else _AllFunctions.Add(f.Key, f);
            }
        }

        /// <summary>
        /// Deferred filter over Functions, keeping entries with UsedInMenu set.
        /// </summary>
        public IEnumerable<Function> GetFunctionsUsedInMenu()
        {
            if (null != Functions)
            {
                IEnumerable<Function> functions = from fct in Functions
                                                  where fct.UsedInMenu
                                                  select fct;

                return functions;
            }

            return null;
        }

        public ObservableCollection<Function> SceneGenericFunctions { get; private set; }

        /// <summary>
        /// Returns every function type with this key and throws only when there are none.
        /// GetFunctionType below also throws on duplicates.
        /// </summary>
        public IEnumerable<FunctionType> GetFunctionTypes(string type)
        {
            IEnumerable<FunctionType> retList = from functionType in FunctionTypes
                                                where functionType.Key.Equals(type)
                                                select functionType;

            if (retList.Count() == 0)
            {
                string msg = " Key=" + type;

                throw new Exception("FunctionType assignment not possible (" + msg + ")!");
            }

            return retList;
        }
        /// <summary>
        /// Exactly one function type must have this key. Both zero matches and duplicates throw
        /// with the key in the message.
        /// </summary>
        public FunctionType GetFunctionType(string type)
        {
            IEnumerable<FunctionType> retList = from functionType in FunctionTypes
                                                where functionType.Key.Equals(type)
                                                select functionType;

            if (retList.Count() == 1)
            {
                return retList.First();
            }

            string msg = " Key=" + type;

            throw new Exception("FunctionType assignment not possible (" + msg + ")!");
        }

        /// <summary>
        /// Null or empty keys return null at once. Otherwise the first format whose FunctionKey
        /// equals the key is returned, or null when there is none.
        /// </summary>
        public FunctionValueFormat GetFunctionValueFormat(string functionKey)
        {
            if (string.IsNullOrEmpty(functionKey))
            {
                return null;
            }

            IEnumerable<FunctionValueFormat> retList = from elem in FunctionValues
                                                       where elem.FunctionKey.Equals(functionKey)
                                                       select elem;

            if (retList.Count() > 0)
            {
                return retList.First();
            }

            return null;
        }

        public SymbolCategory GetSymbolCategory(string category)
        {
            if (null != SymbolCategories)
            {
                IEnumerable<SymbolCategory> retList = from elem in Instance.SymbolCategories
                                                      where elem.Key.Equals(category)
                                                      select elem;

                if (retList.Count() > 0)
                {
                    return retList.First();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the category's DoNotInvert flag, or false when no category with this key exists.
        /// </summary>
        public bool DoNotInvert(string category)
        {
            if (null != SymbolCategories)
            {
                IEnumerable<SymbolCategory> retList = from elem in Instance.SymbolCategories
                                                      where elem.Key.Equals(category)
                                                      select elem;

                if (retList.Count() > 0)
                {
                    SymbolCategory sc = retList.First();

                    return sc.DoNotInvert;
                }
            }

            return false;
        }
        /// <summary>
        /// Picks a skin name that really exists, in this order: the requested name, then the name
        /// saved in the workspace options, then the first entry in SkinNames. Example: with
        /// SkinNames ["A","B"], a request for "C" and a workspace skin of "B", the result is "B".
        /// An empty or null list throws.
        /// </summary>
        public string CheckSkinName(string name)
        {
            if (SkinNames == null || SkinNames.Count() < 1)
            {
                throw new Exception("No skin avaiable!");
            }

            if (SkinNames.Contains(name))
            {
                return name;
            }

            string skinName = WorkspaceOptions.Instance.SkinName;
            if (SkinNames.Contains(skinName))
            {
                return skinName;
            }

            // The loop returns on its first pass, so it simply yields the first skin name in
            // collection order.
            foreach (string str in SkinNames)
            {
                return str;
            }

            throw new Exception("No skin avaiable!");
        }

        /// <summary>
        /// Hands both the layer templates and the control layers to the skin so their symbols can
        /// be attached. A null skin throws instead of being skipped.
        /// </summary>
        public void AttachSymbols(Skin activeSkin)
        {
            if (null == activeSkin)
            {
                throw new Exception("Skin not avaiable to attach symbols!");
            }

            activeSkin.AttachSymbols(LayerTemplates);
            activeSkin.AttachSymbols(ControlLayers);
        }

        public int SmallestButtonWidth { get; private set; }
        /// <summary>
        /// Finds the smallest width among template items that need text. Items whose control type
        /// does not require text are skipped, while items with no control type are counted.
        /// Example: widths 80 and 60 on text-requiring items give 60. With no qualifying items the
        /// value stays at the 0 set below.
        /// </summary>
        public void FindSmallestButtonWidth()
        {
            int minWidth = int.MaxValue;

            // Reset first, so a previous result never survives a run that finds no qualifying
            // items.
            SmallestButtonWidth = 0;

            foreach (Layer l in LayerTemplates)
            {
                foreach (LayerItem item in l.Childs)
                {
                    if (null != item.ControlType && !item.ControlType.TextRequired) continue;

                    if (item.Width < minWidth)
                    {
                        minWidth = item.Width;
                    }
                }
            }

            if (minWidth != int.MaxValue)
            {
                SmallestButtonWidth = minWidth;
            }

            log.Info("FindSmallestButtonWidth: width=" + SmallestButtonWidth);
        }

        /// <summary>
        /// Returns the FontMapping entry whose key matches, and that shared entry is returned as
        /// is. Otherwise it falls back to the inherited font, or a new default SkinFont when no
        /// font is inherited. A null or empty key always takes the fallback.
        /// </summary>
        public SkinFont GetFont(string key, SkinFont inherit)
        {
            SkinFont sf = inherit;
            if (null == sf)
            {
                sf = new SkinFont();
            }

            if (string.IsNullOrEmpty(key))
            {
                return sf;
            }

            foreach (SkinFont f in FontMapping)
            {
                if (key.Equals(f.Key))
                {
                    return f;
                }
            }

            return sf;
        }

        /// <summary>
        /// The return value tells whether the item type has an entry in RenderItems. When it has
        /// none, display is set to false, the default value TryGetValue gives a bool.
        /// </summary>
        public bool DisplayButtonText(ItemType type, out bool display)
        {
            return RenderItems.TryGetValue(type, out display);
        }
    }
}
