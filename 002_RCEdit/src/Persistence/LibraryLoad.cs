/*
 * Builds the shared library model from the embedded Library.xml resource, skins on disk, an
 * embedded device parameter resource and firmware files. Load is the entry point. It clears the
 * library instance, fills in skins and the device adapter, then walks the XML in a fixed order.
 * That order matters because later steps look up what earlier ones stored: function types come
 * before functions, and functions come before control types, layer templates and control layers.
 * Each private loader reads one node list into a collection on the library instance and localizes
 * names through the language key set at construction. Most loaders wrap failures in an exception
 * naming their section, and Load wraps that again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using System.Xml;
using log4net;
using IconConverter;
using Ets.Plugin.Helper;
using RCEdit.Core;
using RCEdit.Properties;
using ControlType = RCEdit.Core.ControlType;

namespace RCEdit.Persistence
{
    /// <summary>
    /// Its only state is the language key. Every loaded value is written into the library instance,
    /// so each Load call repopulates it from scratch.
    /// </summary>
    public class LibraryLoad
    {
        /// <summary>
        /// Logger shared by all instances. Loaders write parse failures here before rethrowing.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(LibraryLoad));

        /// <summary>
        /// Trace source whose start, stop and verbose events report load progress. Event ID 14
        /// brackets the library load and ID 30 brackets the device load.
        /// </summary>
        private static TraceSource SplashTrace = new TraceSource("RCEdit.Splash", SourceLevels.All);

        /// <summary>
        /// Attaches the debug listener named "RCEdit.Splash" to the trace source, checking first so
        /// the same listener is not added twice.
        /// </summary>
        static LibraryLoad()
        {
            if (!LibraryLoad.SplashTrace.Listeners.Contains(Debug.Listeners["RCEdit.Splash"]))
                LibraryLoad.SplashTrace.Listeners.Add(Debug.Listeners["RCEdit.Splash"]);
        }

        /// <summary>
        /// The language is fixed when the loader is built, so a later culture change in the
        /// workspace options only affects a new loader. For example, a culture of de-DE gives the
        /// key "de".
        /// </summary>
        public LibraryLoad()
            :base()
        {
            this.LanguageKey = WorkspaceOptions.Instance.Culture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Two-letter ISO language code. It selects localized names here and is passed on to the
        /// device adapter.
        /// </summary>
        private string LanguageKey { get; set; }

        /// <summary>
        /// the function loads the defaults for the switch program.
        /// </summary>
        /// <param name="path">path to the library directory.</param>
        public void Load(string path)
        {
            // Start event. The finally block emits the matching stop event with the same ID,
            // whether loading succeeds or fails.
            LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Start, 14, Resources.TraceLoadLibrary, new object[] { path });
            try
            {          
                // The instance is reset first so entries from an earlier load do not mix with the
                // new ones. IsLoaded is cleared so callers can tell the library is incomplete
                // until the last step.
                Library.ClearInstance();
                Library.Instance.IsLoaded = false;
                // load skins information
                string skinsPath = Utils.ConcatenatePath(path, "\\Skins");
                // Skins are read first and throw when none are found, so a broken skin setup
                // aborts the load before any XML is parsed.
                this.LoadSkins(skinsPath);

                // The device adapter is loaded before Library.xml. Its own parsing uses only the
                // language key, not any of the sections read below.
                this.LoadETSDEvice();

                // load hard library
                StreamResourceInfo sri = Application.GetResourceStream(
                    new Uri("RCEdit;component/Library.xml", UriKind.RelativeOrAbsolute));
                // When the resource stream is not available, no XML section is read and IsLoaded
                // stays false without an exception.
                if (null != sri)
                {
                    XmlDocument xmldoc = new XmlDocument();

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 16, Resources.TraceXMLLoad, new object[] { path });

                    // The whole document is parsed into memory once, and every section below
                    // queries this same document by XPath.
                    xmldoc.Load(sri.Stream);

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 17, Resources.TraceLoadVersion, new object[] { path });
                    // The version must be read before the parameter types, because
                    // LoadParameterTypes picks its value path by comparing the version with "1.3".
                    LoadVersion(xmldoc.SelectSingleNode("/Doc/Fileinfo/Version"));

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 18, "Load Types", new object[] { path });
                    // Parameter types need no other section, but they depend on the version stored
                    // just before.
                    LoadParameterTypes(xmldoc.SelectNodes("/Doc/Library/ParameterTypes/ParameterType"));

                    // Function types are created before any function, since LoadFunctions resolves
                    // each function's type through GetFunctionType on this list.
                    LoadFunctionTypes(xmldoc.SelectNodes("/Doc/Library/FunctionTypes/FunctionType"));

                    // Top-level functions are stored in Library.Instance.Functions. LoadFunctions
                    // also passes each one to AddToAllFunction.
                    LoadFunctions(
                        xmldoc.SelectNodes("/Doc/Library/Functions/Function"),
                        Library.Instance.Functions);

                    // Function value formats are stored independently of functions and channels.
                    // Their position in the sequence is not needed by any other step here.
                    LoadFunctionValues(xmldoc.SelectNodes("/Doc/Library/FunctionValues/FunctionType"));

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 19, "Load Channels", new object[] { path });
                    // Channel functions go through the same LoadFunctions path, but into each
                    // channel's own collection.
                    LoadChannels(xmldoc.SelectNodes("/Doc/Library/Functions/Channel"));

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 20, "Load Functions", new object[] { path });
                    // Scene functions are kept in a separate collection and are also handed to
                    // AddToAllFunction like the others.
                    LoadFunctions(
                        xmldoc.SelectNodes("/Doc/Library/Functions/Scene/Function"),
                        Library.Instance.SceneGenericFunctions);

                    // Control types need the function types and all functions already present,
                    // because they attach settings to matched function types and link functions by
                    // key.
                    LoadControlTypes(xmldoc.SelectNodes("/Doc/Library/Controls/ControlTypes/ControlType"));

                    // Output options and the per-function output parameter mappings both live
                    // under /Doc/Library/Output.
                    LoadOutputOptions(xmldoc.SelectSingleNode("/Doc/Library/Output"));

                    // Each mapping is keyed by its FunctionType node's Key attribute. The key is
                    // stored as text and is not checked against the loaded function types.
                    LoadOutputParameters(xmldoc.SelectNodes("/Doc/Library/Output/OutputParametersMapping/FunctionType"));

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 21, "Load Firmware", new object[] { path });
                    // Firmware problems are only logged inside LoadDefaultFirmware, so this step
                    // never aborts the load.
                    this.LoadDefaultFirmware();

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 22, Resources.TraceLoadLayout);
                    // Layout settings cover render items, fonts, symbol categories and alarm
                    // mapping. Layer templates come next because their items attach functions by
                    // key, and those functions must already be loaded.
                    this.LoadLayoutSettings(xmldoc);
                    // Items in a template that name an unknown function stop the load here.
                    LoadLayerTemplates(xmldoc.SelectNodes("/Doc/Library/LayerTemplates/LayerTemplate"));
                    // Control layers reference layer templates by name and functions by key, so
                    // they must come after both.
                    LoadControlLayers(xmldoc.SelectNodes("/Doc/Library/ControlLayers/ControlLayer"));

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 23, Resources.TraceLoadWeather);
                    // Display modes come first, then display info, which also applies the
                    // selection stored in the workspace options.
                    LoadWeatherDisplayMode(xmldoc.SelectNodes("/Doc/Library/WeatherSetup/DisplayModes/DisplayMode"));
                    LoadWeatherDisplayInfo(xmldoc.SelectNodes("/Doc/Library/WeatherSetup/DisplayInfo/WeatherInfo"));

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 24, Resources.TraceLoadHeating, new object[] { path });
                    // The heating mode dependency and the mode list are separate nodes, and either
                    // may be absent.
                    LoadHeatingModesDependency(xmldoc.SelectSingleNode("/Doc/Library/HeatingModes/Dependency"));
                    LoadHeatingModes(xmldoc.SelectNodes("/Doc/Library/HeatingModes/HeatingMode"));

                    // Optional step. It only sets the ETS parameter name when the node exists.
                    LoadGUIDVersioning(xmldoc.SelectSingleNode("/Doc/Library/GUIDVersioning"));

                    LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Verbose, 25, Resources.TraceLoadDependencyPreview);
                    // Feature dependencies and preview texts both become Dependency objects, but
                    // they map attributes to fields differently, as described in their loaders.
                    LoadFeatureDependencies(xmldoc.SelectNodes("/Doc/Library/DeviceFeatures/FeatureDependency"));
                    // Preview entries are read from the Layout section, even though they are
                    // loaded after the layout settings.
                    LoadPreviewSettings(xmldoc.SelectNodes("/Doc/Library/Layout/PreviewDynamicText/Preview"));

                    // find smallest button width
                    Library.Instance.FindSmallestButtonWidth();

                    // Set only after every section has loaded. Any exception above leaves it
                    // false.
                    Library.Instance.IsLoaded = true;
                }

            }
            catch (Exception ex)
            {
                // Every failure ends up here, including ones a loader already wrapped, and is
                // wrapped once more. The original cause is found by following the inner
                // exceptions.
                LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Error, 27, Resources.TraceErrorLoadLibrary, new object[] { ex.Message });
                log.Error("Load: " + ex.Message);
                // The message is generic; the section-specific message is on the inner exception.
                throw new Exception("Error while loading base library!", ex);
            }
            finally
            {
                // Stop event paired with the start event at the top of Load.
                LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Stop, 14, Resources.TraceLoadLibrary, new object[] { path });
            }
        }

        /// <summary>
        /// Loads the ETS plugin.
        /// </summary>
        public void LoadETSDEvice()
        {
            // Start event. The matching stop event below is emitted only on normal return, since
            // this method has no finally block.
            LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Start, 30, Resources.TraceLoadETSDevice);
            // load the device parameters
            StreamResourceInfo etsplug = Application.GetResourceStream(new Uri("RCEdit;component/LibraryParameters.xml", UriKind.RelativeOrAbsolute));
            // Without the LibraryParameters.xml resource stream, Library.Instance.ETSDevice is
            // left as it was.
            if (null != etsplug)
            {
                // A new adapter replaces any previous one. It is loaded with the current language
                // key before CacheParameterValues is called on it.
                Library.Instance.ETSDevice = new RCEditDeviceAdapter();
                Library.Instance.ETSDevice.Load(etsplug.Stream, this.LanguageKey);
                Library.Instance.ETSDevice.CacheParameterValues();
            }
            LibraryLoad.SplashTrace.TraceEvent(TraceEventType.Stop, 30, Resources.TraceLoadETSDevice);
        }

        /// <summary>
        /// Picks the first file in the firmware folder whose header can be read and that
        /// Firmware.IsCompatible accepts, and stores it as the default firmware. Directory.GetFiles
        /// does not guarantee an order, so with several compatible files the choice is not defined
        /// by name. All exceptions, including a missing folder, are logged and swallowed, and
        /// DefaultFirmware is then left unchanged.
        /// </summary>
        private void LoadDefaultFirmware()
        {
            try
            {
                string folder = BinaryGenerator.SetupBasePath + "Input\\Firmware";
                // SetupBasePath is concatenated as plain text, so it needs its own trailing
                // separator for this to form a valid folder path.
                string[] files = Directory.GetFiles(folder);
                // An empty folder is only logged, and the loop below then does nothing.
                if (files.Length == 0)
                {
                    log.Error("LoadDefaultFirmware: no firmware files in directory '" + folder + "'");
                }
                FirmwarePacker firmwarePacker = new FirmwarePacker();
                FirmwareHeader firmwareHeader;
                foreach (string f in files)
                {
                    // Files whose header cannot be read are skipped without a log entry.
                    if (firmwarePacker.TryReadHeader(f, out firmwareHeader))
                    {
                        if (Firmware.IsCompatible(firmwareHeader))
                        {
                            // Only the first compatible file is used; the break stops the scan.
                            Library.Instance.DefaultFirmware = new Firmware(f);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadDefaultFirmware: exception caught", ex);
            }
        }

        /// <summary>
        /// Loads the common framebuffer Editor settings.
        /// </summary>
        /// <param name="xmldoc"></param>
        private void LoadLayoutSettings(XmlDocument xmldoc)
        {
            // If the RenderSettings node is missing, ParseBoolValue swallows the resulting
            // exception and TextInBitmap falls back to true.
            XmlNode node = xmldoc.SelectSingleNode("/Doc/Library/Layout/RenderSettings");
            Library.Instance.RenderTextInBitmap = this.ParseBoolValue(node, "TextInBitmap", true);

            // Render items, fonts and symbol categories each fill their own collection and do not
            // depend on each other.
            this.LoadRenderItemsSettings(xmldoc.SelectNodes("/Doc/Library/Layout/RenderItems/Item"));
            // LoadFontMapping throws when no font entries exist, which aborts the whole library
            // load.
            this.LoadFontMapping(xmldoc.SelectNodes("/Doc/Library/Layout/FontMapping/Font"));
            this.LoadSymbolCategories(xmldoc.SelectNodes("/Doc/Library/Layout/SymbolCategories/Category"));

            this.LoadAlarmSymbolMapping(xmldoc.SelectNodes("/Doc/Library/Layout/AlarmSymbolMapping/AlarmSymbols"));
            // The AlarmSymbolMapping node is expected to exist. The string helpers below tolerate
            // a null node, but the SelectNodes call on it does not.
            node = xmldoc.SelectSingleNode("/Doc/Library/Layout/AlarmSymbolMapping");
            Library.Instance.AlarmSettings.ExternalAckIconPath = this.ParseStringValue(node, "ExternalAckIcon", null);
            Library.Instance.AlarmSettings.UndefinedMessageIconPath = this.ParseStringValue(node, "UndefinedMessageIcon", null);
            // Texts are kept per language exactly as read. With no Language children the map is
            // empty, because no default name is passed.
            Library.Instance.AlarmSettings.UndefinedMessageTexts = this.ReadLocalizedNames(node.SelectNodes("UndefinedMessageText/Language"), null);
        }

        /// <summary>
        /// Loads the layer templates.
        /// </summary>
        /// <param name="nodes">The layer template nodes.</param>
        private void LoadLayerTemplates(XmlNodeList nodes)
        {
            // Holds the key of the template currently being read, so the error message can name
            // it.
            string layerTemplateKey = "";
            try
            {
                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        Layer layerTemplate = new Layer();
                        // Name is required. A template without it fails before its key is known,
                        // so the error message shows the previous template's key.
                        layerTemplate.Name = node.Attributes["Name"].Value;
                        // Key falls back to Name, and the template also uses that key as its
                        // LayerTemplate value.
                        layerTemplate.Key = this.ParseStringValue(node, "Key", layerTemplate.Name);
                        layerTemplateKey = layerTemplate.Key;
                        layerTemplate.LayerTemplate = layerTemplate.Key;
                        layerTemplate.Width = int.Parse(node.Attributes["Width"].Value);
                        layerTemplate.Height = int.Parse(node.Attributes["Height"].Value);
                        // ClearScreen must be an integer and only 1 counts as true. A value such
                        // as "true" fails int.Parse and aborts the load.
                        layerTemplate.ClearScreen = int.Parse(node.Attributes["ClearScreen"].Value) == 1;
                        if (null != node.Attributes["DisplaySize"])
                        {
                            // Parsed with the invariant culture, so "3.5" reads the same under any
                            // UI culture.
                            layerTemplate.DisplaySize = float.Parse(node.Attributes["DisplaySize"].Value, CultureInfo.InvariantCulture);
                        }
                        // Templates are visible by default. WithDependency="1" switches the type
                        // and makes the default hidden: without VisibleToUser the template is then
                        // hidden, and VisibleToUser="1" makes it visible again.
                        int defVisibilityValue = 1;
                        if (null != node.Attributes["WithDependency"])
                        {
                            if ("1".Equals(node.Attributes["WithDependency"].Value))
                            {
                                layerTemplate.Type = LayerType.WithDependency;
                                defVisibilityValue = 0;
                            }
                        }
                        // Only the integer 1 means visible. An unparsable value is logged by
                        // ParseIntValue and replaced by the default chosen above.
                        layerTemplate.VisibleToUser = 1 == this.ParseIntValue(node, "VisibleToUser", defVisibilityValue);
                        
                        // Each LayerItem child becomes one item. X, Y, Width, Height,
                        // EditByCustomer and ItemType are required, and a missing one fails the
                        // whole template.
                        XmlNodeList itemNodes = node.SelectNodes("LayerItem");
                        foreach (XmlNode itemNode in itemNodes)
                        {
                            LayerItem it = new LayerItem();
                            // Key is optional. Items without it keep whatever default LayerItem
                            // gives them.
                            if (null != itemNode.Attributes["Key"])
                            {
                                it.Key = itemNode.Attributes["Key"].Value;
                            }
                            it.X = int.Parse(itemNode.Attributes["X"].Value);
                            it.Y = int.Parse(itemNode.Attributes["Y"].Value);
                            it.Width = int.Parse(itemNode.Attributes["Width"].Value);
                            it.Height = int.Parse(itemNode.Attributes["Height"].Value);
                            // EditByCustomer uses 1 for true, while NoText and ReverseInvertFlag
                            // below go through ParseBoolValue and need "true" or "false".
                            it.EditByCustomer = int.Parse(itemNode.Attributes["EditByCustomer"].Value) == 1;
                            if (itemNode.Attributes["Text"] != null)
                                it.Text =
                                    itemNode.Attributes["Text"].Value;
                            // With no Human/Language entries, DefaultTexts is an empty map.
                            it.DefaultTexts = this.ReadLocalizedNames(itemNode.SelectNodes("Human/Language"), null);
                            // Enum.Parse here is case-sensitive, so the ItemType text must exactly
                            // match an ItemType member name, or be a number.
                            it.Type = (ItemType)Enum.Parse(typeof(ItemType), itemNode.Attributes["ItemType"].Value);
                            if (itemNode.Attributes.GetNamedItem("Function") != null)
                            {
                                // An unknown function key throws from AttachFunction, and the
                                // catch below reports it with the template key.
                                AttachFunction(it, itemNode.Attributes["Function"].Value);
                            }
                            if (itemNode.Attributes.GetNamedItem("SubFunctionType") != null)
                            {
                                it.SubFunctionType = itemNode.Attributes["SubFunctionType"].Value;
                            }

                            if (itemNode.Attributes.GetNamedItem("Symbol") != null)
                            {
                                it.SymbolFileName = itemNode.Attributes["Symbol"].Value;
                            }
                            it.NoText = this.ParseBoolValue(itemNode, "NoText", false);
                            it.ReverseInvertFlag = this.ParseBoolValue(itemNode, "ReverseInvertFlag", false);
                            // The item's optional Dependency child becomes its text dependency.
                            // Without a Type attribute on that child, the dependency type stays
                            // null.
                            it.TextDependency = this.LoadDependency(itemNode, null);
                            // Items keep document order within their template.
                            layerTemplate.Childs.Add(it);
                        }
                        // A template is added only after all its items parsed, so a failing
                        // template is never stored half-built.
                        Library.Instance.LayerTemplates.Add(layerTemplate);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, which aborts the rest of the library load.
                log.ErrorFormat("LoadLayerTemplates: key={0} error={1}", layerTemplateKey, ex.Message);
                throw new Exception("Error while reading layer template (key=" + layerTemplateKey + ")!", ex);
            }
        }

        /// <summary>
        /// Loads the control layers.
        /// </summary>
        /// <param name="nodes">The control layer nodes.</param>
        private void LoadControlLayers(XmlNodeList nodes)
        {
            try
            {
                if (nodes != null)
                {
                    foreach (XmlNode controlLayerNode in nodes)
                    {
                        ControlLayer controlLayer = new ControlLayer();
                        // Key, Header and Function attributes are required. A missing one throws a
                        // NullReferenceException, which the catch below wraps.
                        controlLayer.Key = controlLayerNode.Attributes["Key"].Value;
                        controlLayer.Header = controlLayerNode.Attributes["Header"].Value;

                        XmlNodeList langNodes = controlLayerNode.SelectNodes("Human/Language");
                        // The Header attribute serves as the fallback when no name exists for the
                        // current language.
                        controlLayer.Header = this.ReadLocalizedName(langNodes, controlLayer.Header);

                        controlLayer.Dynamic = this.ParseBoolValue(controlLayerNode, "Dynamic", false);

                        //add symbol assigned to control layer
                        if (null != controlLayerNode.Attributes["Symbol"])
                        {
                            controlLayer.SymbolFileName = controlLayerNode.Attributes["Symbol"].Value;
                        }

                        XmlNodeList layerNodes = controlLayerNode.SelectNodes("Layer");
                        foreach (XmlNode layerNode in layerNodes)
                        {
                            // Each Layer child names a layer template by its Template attribute
                            // and may carry its own dependency, which is null when absent.
                            string template = layerNode.Attributes["Template"].Value;
                            Dependency dependency = this.LoadDependency(layerNode, null);
                            controlLayer.Templates.Add(template, dependency);
                        }

                        // assign the function of the control layer
                        string sFunctionKey = controlLayerNode.Attributes["Function"].Value;
                        // An empty Function attribute means the control layer has no function. A
                        // non-empty key must resolve, otherwise loading stops.
                        if (!string.IsNullOrEmpty(sFunctionKey))
                        {
                            controlLayer.Function = Library.Instance.GetFunction(sFunctionKey);
                            if (null == controlLayer.Function)
                            {
                                log.ErrorFormat("LoadControlLayers: unknown function key={0} used by control layer={1}",
                                    sFunctionKey, controlLayer.Key);
                                throw new Exception("Unknown function '" + sFunctionKey + "' used by control layer '" +
                                    controlLayer.Key + "'.");
                            }
                        }

                        // This is the control layer's own Dependency child, separate from those of
                        // its Layer children.
                        controlLayer.Dependency = this.LoadDependency(controlLayerNode, null);

                        // Control layers are stored in document order after all their parts have
                        // parsed.
                        Library.Instance.ControlLayers.Add(controlLayer);
                    }
                }

            }
            catch (Exception ex)
            {
                // Unknown function keys reach this catch too and end up as the inner exception.
                log.Error("LoadControlLayers: " + ex.Message);
                throw new Exception("Error while reading control layers", ex);
            }
        }

        /// <summary>
        /// Creates one FunctionType per value of the FunctionIDs enum; the XML node list passed in
        /// is not read. GetFunctionType and GetFunctionTypes look these entries up later.
        /// </summary>
        private void LoadFunctionTypes(XmlNodeList functionTypesNodes)
        {
            try
            {
                foreach (FunctionIDs id in Enum.GetValues(typeof(FunctionIDs)))
                {
                    FunctionType f = new FunctionType();
                    f.ID = id;
                    Library.Instance.FunctionTypes.Add(f);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadFunctionTypes: " + ex.Message);
                throw new Exception("Error loading function types!", ex);
            }
        }

        /// <summary>
        /// Parameter items avaiable per function.
        /// </summary>
        /// <param name="parameterNode"></param>
        /// <param name="parameterCollection">parameterCollection</param>
        private void LoadParameter(XmlNode parameterNode, ObservableCollection<Parameter> parameterCollection)
        {
            try
            {
                // Name and Value are required attributes. A missing one is reported as a generic
                // parameter error, with the original exception attached as inner.
                Parameter parameter = new Parameter();
                parameter.Name = parameterNode.Attributes["Name"].Value;
                parameter.Value = parameterNode.Attributes["Value"].Value;
                // Parameters keep their document order within the function.
                parameterCollection.Add(parameter);
            }
            catch (Exception e)
            {
                throw new Exception("Error while loading a parameter.", e);
            }
        }

        /// <summary>
        /// Function items avaiable per function group.
        /// </summary>
        /// <param name="functionNodes">XmlNodeList of functions</param>
        /// <param name="observableCollection"></param>
        private void LoadFunctions(XmlNodeList functionNodes, ObservableCollection<Function> observableCollection)
        {
            try
            {
                if (functionNodes != null)
                {
                    foreach (XmlNode functionNode in functionNodes)
                    {
                        // Each Function node needs Type, Header and Key attributes.
                        // SubFunctionType is optional.
                        Function function = new Function();

                        function.TypeKey = functionNode.Attributes["Type"].Value;
                        function.Header = functionNode.Attributes["Header"].Value;
                        function.Key = functionNode.Attributes["Key"].Value;

                        if (functionNode.Attributes["SubFunctionType"] != null)
                        {
                            function.SubFunction = functionNode.Attributes["SubFunctionType"].Value;
                        }

                        // The localized name for the current language, falling back to Header, is
                        // stored as the function's NameFormat.
                        string name = this.ReadLocalizedName(functionNode.SelectNodes("Human/Language"), function.Header);
                        function.NameFormat = name;

                        //parse info if the function should displayed in menu
                        function.UsedInMenu = true;
                        // Only the literal "0" hides the function from the menu. A missing
                        // attribute or any other value keeps it visible.
                        if (functionNode.Attributes["UsedInMenu"] != null && "0".Equals(functionNode.Attributes["UsedInMenu"].Value))
                        {
                            function.UsedInMenu = false;
                        }


                        // Resolved against the function types created by LoadFunctionTypes, so
                        // that step must run before any call to this method.
                        function.FunctionType = Library.Instance.GetFunctionType(function.TypeKey);

                        // ParentParameterValue: the value of the parameter for which the function is defined,
                        // e.g. 'Timer' for the function 'A=Timer'
                        function.ChannelDependency.Type = "ChannelType";
                        // ChannelDependency always has type "ChannelType". Its value is set only
                        // when ParentParameterValue is present.
                        if (null != functionNode.Attributes["ParentParameterValue"])
                        {
                            function.ChannelDependency.Value = functionNode.Attributes["ParentParameterValue"].Value;
                        }

                        // A Dependency child without its own Type attribute gets the type
                        // "ParameterValue".
                        function.ParameterDependency = this.LoadDependency(functionNode, "ParameterValue");

                        // get symbol path
                        function.SymbolFileName = this.ParseStringValue(functionNode, "Symbol", null);

                        //get DeviceCommunicationObjects nodes 
                        XmlNodeList devComObjNodes = functionNode.SelectNodes("DeviceCommunicationObjects/DeviceCommunicationObject");
                        // Communication objects, parameters and control list values are filled
                        // into collections owned by the function.
                        LoadDeviceComObjects(devComObjNodes, function.DeviceComObjects);

                        //get BCUCommunicationObjects nodes 
                        XmlNodeList bcuComObjNodes = functionNode.SelectNodes("BCUCommunicationObjects/BCUCommunicationObject");
                        LoadBCUComObjects(bcuComObjNodes, function.BCUComObjects);

                        // Each Parameter child is appended to the function's parameters in
                        // document order.
                        XmlNodeList paramNodes = functionNode.SelectNodes("Parameter");
                        foreach (XmlNode parameterNode in paramNodes)
                        {
                            LoadParameter(parameterNode, function.Parameters);
                        }

                        XmlNode ctlListNode = functionNode.SelectSingleNode("ControlListValues");
                        // Skipped when there is no ControlListValues node.
                        this.LoadControlListValues(ctlListNode, function);

                        // The function goes into the target collection and is also passed to
                        // AddToAllFunction. This happens for top-level, channel and scene
                        // functions alike.
                        observableCollection.Add(function);
                        Library.Instance.AddToAllFunction(function);


                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadFunctions: " + ex.Message);
                // Errors from any nested loader, including parameters and communication objects,
                // are wrapped here once more.
                throw new Exception("Error reading functions!", ex);
            }
        }

        /// <summary>
        /// Builds a control list only when the function has a ControlListValues node, and sets its
        /// Reference to the function key. Each Value child becomes an item, with Symbol and Text
        /// both optional and null when missing.
        /// </summary>
        private void LoadControlListValues(XmlNode controlListVals, Function f)
        {
            if (null != f && null != controlListVals)
            {
                f.ControlList = new ControlList();
                f.ControlList.Reference = f.Key;
                f.ControlList.Dependency = this.ParseStringValue(controlListVals, "Dependency", null);
                foreach (XmlNode itemNode in controlListVals.SelectNodes("Value"))
                {
                    ControlListItem item = new ControlListItem();
                    item.SymbolPath = this.ParseStringValue(itemNode, "Symbol", null);
                    item.Text = this.ParseStringValue(itemNode, "Text", null);
                    f.ControlList.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Loads the function values.
        /// </summary>
        /// <param name="nodes">The function nodes.</param>
        private void LoadFunctionValues(XmlNodeList nodes)
        {
            // A null list means there are no formats; the method returns without touching the
            // library.
            if (null == nodes)
            {
                return;
            }
            try
            {
                foreach (XmlNode node in nodes)
                {
                    string key = node.Attributes["Key"].Value;
                    // Each format is identified by its Key. EditorType and the conversion type are
                    // optional, and the conversion type is read from the attribute spelled
                    // "CoversionType".
                    FunctionValueFormat format = new FunctionValueFormat(key);

                    if (null != node.Attributes["EditorType"])
                    {
                        format.EditorType = (FunctionValueEditorType)Enum.Parse(typeof(FunctionValueEditorType), node.Attributes["EditorType"].Value);
                    }
                    if (null != node.Attributes["CoversionType"])
                    {
                        format.ConversionType = (FunctionValueConversionType)Enum.Parse(typeof(FunctionValueConversionType), node.Attributes["CoversionType"].Value);
                    }
                    format.TypeForGenerator = this.ParseStringValue(node, "TypeForGenerator", null);

                    // List values are read only for the List editor type. FunctionValue children
                    // under other editor types are ignored.
                    if (FunctionValueEditorType.List.Equals(format.EditorType))
                    {
                        XmlNodeList listValueNodes = node.SelectNodes("FunctionValue");
                        foreach (XmlNode listValueNode in listValueNodes)
                        {
                            // Value is required and must be non-empty, which is checked before it
                            // is used as the list entry. Its display name falls back to the raw
                            // value when no text exists for the current language.
                            object keyOrValue = listValueNode.Attributes["Value"].Value;
                            if(string.IsNullOrEmpty((string)keyOrValue))
                            {
                                throw new Exception("Error reading function values!\n Value attribute missing for <FunctionValue> defined for '" + key + "'!");
                            }
                            XmlNodeList langNode = listValueNode.SelectNodes("Language");
                            string name = this.ReadLocalizedName(langNode, keyOrValue.ToString());
                            format.AddListValue(keyOrValue, name);
                        }
                    }
                    // Without a Max attribute the upper bound is int.MaxValue, and without Min the
                    // lower bound is 0. A Max of "x" is logged and also falls back to
                    // int.MaxValue.
                    format.Max = this.ParseIntValue(node, "Max", int.MaxValue);
                    format.Min = this.ParseIntValue(node, "Min", 0);
                    // ValueFormat defaults to an empty string, while the three dependency fields
                    // below default to null.
                    format.ValueFormat = this.ParseStringValue(node, "ValueFormat", "");
                    format.DependencyMin = this.ParseStringValue(node, "DependencyMin", null);
                    format.DependencyMax = this.ParseStringValue(node, "DependencyMax", null);
                    format.DependencyType = this.ParseStringValue(node, "DependencyType", null);

                    XmlNodeList depValues = node.SelectNodes("DependencyTypeValues/DependencyTypeValue");
                    // DependencyTypeValues is created only when at least one entry exists.
                    // Otherwise it keeps whatever value FunctionValueFormat gives it.
                    if (depValues.Count > 0)
                    {
                        format.DependencyTypeValues = new Dictionary<string, string>();
                        foreach (XmlNode depVal in depValues)
                        {
                            string dpVal = depVal.Attributes["Value"].Value;
                            // TypeForGenerator is required on every DependencyTypeValue.
                            string genVal = depVal.Attributes["TypeForGenerator"].Value;
                            // Dictionary.Add throws on a repeated Value, which aborts the whole
                            // section.
                            format.DependencyTypeValues.Add(dpVal, genVal);
                        }
                    }

                    Library.Instance.FunctionValues.Add(format);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadFunctionValues: " + ex.Message);
                throw new Exception("Error reading function values!", ex);
            }
        }

        /// <summary>
        /// Loads the function or parameter dependency.
        /// </summary>
        private Dependency LoadDependency(XmlNode node, string dependencyType)
        {
            // Only the first Dependency child of the node is used, and null is returned when the
            // node or that child is missing. The child's Type attribute takes priority over the
            // dependencyType argument, which serves only as the default.
            if (null != node)
            {
                XmlNode depNode = node.SelectSingleNode("Dependency");
                if (null != depNode)
                {
                    Dependency dependency = new Dependency();
                    if (null != depNode.Attributes["Type"])
                    {
                        dependency.Type = depNode.Attributes["Type"].Value;
                    }
                    else
                    {
                        dependency.Type = dependencyType;
                    }
                    // ParameterKey is required. Value is optional and stays at the Dependency
                    // default when absent.
                    dependency.ParameterKey = depNode.Attributes["ParameterKey"].Value;
                    if (null != depNode.Attributes["Value"])
                    {
                        dependency.Value = depNode.Attributes["Value"].Value;
                    }

                    return dependency;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the version of the library.
        /// </summary>
        /// <param name="node">The node.</param>
        private void LoadVersion(XmlNode node)
        {
            try
            {
                // Builds "Major.Minor" from two optional attributes: Major="1" with Minor="3"
                // gives "1.3", only Minor="3" gives ".3", and only Major="1" gives "1". A missing
                // Version node leaves the version unchanged, and any exception is swallowed.
                if (null != node)
                {
                    string v = "";
                    if (null != node.Attributes["Major"])
                    {
                        v = node.Attributes["Major"].Value;
                    }
                    if (null != node.Attributes["Minor"])
                    {
                        v += ".";
                        v += node.Attributes["Minor"].Value;
                    }
                    Library.Instance.Version = v;
                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Method to load parameter types
        /// </summary>
        /// <param name="parameterTypesNodes"></param>
        private void LoadParameterTypes(XmlNodeList parameterTypesNodes)
        {
            try
            {
                foreach (XmlNode parameterTypeNode in parameterTypesNodes)
                {
                    ParameterType parameterType = new ParameterType();
                    parameterType.Name = parameterTypeNode.Attributes["Name"].Value;
                    XmlNodeList parameterValuesNodes = null;
                    // The version must equal "1.3" exactly. That version keeps Value nodes
                    // directly under ParameterType, while any other version, including a missing
                    // one, reads them from an Enumeration child.
                    if("1.3".Equals(Library.Instance.Version))
                    {
                        parameterValuesNodes = parameterTypeNode.SelectNodes("Value");
                    }
                    else
                    {
                        parameterValuesNodes = parameterTypeNode.SelectNodes("Enumeration/Value");
                    }
                    foreach (XmlNode parameterValueNode in parameterValuesNodes)
                    {
                        LoadParameterValues(parameterValueNode, parameterType.Values);
                    }

                    // A type is added only after all its values parsed.
                    Library.Instance.ParameterTypes.Add(parameterType);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadParameterTypes: " + ex.Message);
                throw new Exception("Error while reading parameter types!", ex);
            }
        }

        /// <summary>
        /// Loads the parameter values which are then 
        /// displayed in the parameter editor and the preview
        /// </summary>
        /// <param name="valueNode">The value node.</param>
        /// <param name="observableCollection">The observable collection.</param>
        private void LoadParameterValues(XmlNode valueNode, ObservableCollection<ParameterValue> observableCollection)
        {
            try
            {
                ParameterValue parameterValue = new ParameterValue();
                // Key, Name and Value are required attributes.
                parameterValue.Key = valueNode.Attributes["Key"].Value;
                parameterValue.Name = valueNode.Attributes["Name"].Value;
                parameterValue.Value = valueNode.Attributes["Value"].Value;
                if (null != valueNode.Attributes["UsedInScene"])
                {
                    // UsedInScene is an integer flag where only 1 means true. Without the
                    // attribute, ParameterValue's own default applies.
                    parameterValue.UsedInScene = int.Parse(valueNode.Attributes["UsedInScene"].Value) == 1;
                }
                XmlNodeList langNodes = valueNode.SelectNodes("Language");
                // The localized name replaces the Name attribute, which stays in place only when
                // no text exists for the current language.
                parameterValue.Name = this.ReadLocalizedName(langNodes, parameterValue.Name);

                observableCollection.Add(parameterValue);
            }
            catch (Exception e)
            {
                log.Error("LoadParameterValues: " + e.Message);
                throw new Exception("Error while loading a parameter !", e);
            }
        }

        /// <summary>
        /// Returns the value of the first Language node whose xml:lang equals the language key
        /// exactly, otherwise the default. With key "de", nodes for "en" and "de" return the "de"
        /// value; a node tagged "de-DE" does not match, and an empty value also falls back to the
        /// default. Every node must carry xml:lang, or a NullReferenceException reaches the caller.
        /// </summary>
        private string ReadLocalizedName(XmlNodeList langNodes, string defaultName)
        {
            string name = null;
            if (null != langNodes)
            {
                foreach (XmlNode langNode in langNodes)
                {
                    if (langNode.Attributes["xml:lang"].Value.Equals(this.LanguageKey))
                    {
                        name = langNode.Attributes["value"].Value;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(name))
            {
                return defaultName;
            }
            return name;
        }

        /// <summary>
        /// Collects every Language node into a map from xml:lang to value, and a repeated language
        /// throws from Dictionary.Add. The default is added under the current language key only
        /// when no node was found and the default is non-empty, so a null default gives an empty
        /// map.
        /// </summary>
        private Dictionary<string, string> ReadLocalizedNames(XmlNodeList langNodes, string defaultName)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            if (null != langNodes)
            {
                foreach (XmlNode langNode in langNodes)
                {
                    map.Add(langNode.Attributes["xml:lang"].Value, langNode.Attributes["value"].Value);
                }
            }
            if (map.Count == 0 && !string.IsNullOrEmpty(defaultName))
            {
                map.Add(this.LanguageKey, defaultName);
            }
            return map;
        }

        /// <summary>
        /// Loads the channels.
        /// </summary>
        /// <param name="channelNodes">The channel nodes.</param>
        private void LoadChannels(XmlNodeList channelNodes)
        {
            try
            {
                if (channelNodes != null)
                {
                    foreach (XmlNode channelNode in channelNodes)
                    {
                        // Key, Number, ParameterType and ParameterKey are required, and Number and
                        // ParameterKey must be integers.
                        ChannelDefinition channel = new ChannelDefinition();
                        channel.Key = channelNode.Attributes["Key"].Value;
                        channel.Number = Int32.Parse(channelNode.Attributes["Number"].Value);
                        channel.ParameterType = channelNode.Attributes["ParameterType"].Value;
                        channel.ParameterKey = Int32.Parse(channelNode.Attributes["ParameterKey"].Value);

                        XmlNodeList functionNodes = channelNode.SelectNodes("Function");
                        // Channel functions pass through LoadFunctions, so their errors arrive
                        // here already wrapped as "Error reading functions!".
                        LoadFunctions(functionNodes, channel.Functions);

                        // Each channel is stored after its functions are in place.
                        Library.Instance.Channels.Add(channel);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("LoadChannels: " + ex.Message);
                throw new Exception("Error while reading channels!", ex);
            }
        }

        /// <summary>
        /// Device comunication objects, which is used to change values via the ETS.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="collection">The collection.</param>
        private void LoadDeviceComObjects(XmlNodeList nodes, ObservableCollection<DevCommunicationObject> collection)
        {
            try
            {
                string header, functionValue;
                foreach (XmlNode comObjectNode in nodes)
                {
                    header = null;
                    functionValue = null;

                    // Scans the Human child's nodes. A node counts when the first two characters
                    // of its xml:lang equal the first two of the language key, so "de-DE" matches
                    // key "de". There is no break, so a later matching node overwrites a Header or
                    // Function set by an earlier one. Substring throws for a tag shorter than two
                    // characters, and the outer catch wraps that.
                    XmlNode humanNode = comObjectNode.SelectSingleNode("Human");
                    if (humanNode != null)
                    {
                        foreach (XmlNode languageNode in humanNode.ChildNodes)
                        {
                            if (null != languageNode.Attributes["xml:lang"])
                            if (languageNode.Attributes["xml:lang"].Value.Substring(0,2) == this.LanguageKey.Substring(0,2))
                            {
                                if (null != languageNode.Attributes["Header"])
                                    header = languageNode.Attributes["Header"].Value;
                                if (null != languageNode.Attributes["Function"])
                                    functionValue = languageNode.Attributes["Function"].Value;
                            }
                        }
                    }
                        DevCommunicationObject devComObject = new DevCommunicationObject();
                        // ID is required and must be an integer.
                        devComObject.ID = Int32.Parse(comObjectNode.Attributes["ID"].Value);

                        // Use localization if present
                        devComObject.Header = header == null ? comObjectNode.Attributes["Header"].Value : header;
                        devComObject.Function = functionValue == null ? comObjectNode.Attributes["Function"].Value : functionValue;
                        if (null != comObjectNode.Attributes["UsedInScene"])
                        {
                            // Only 1 means used in scene; without the attribute the object's
                            // default applies.
                            devComObject.UsedInScene = int.Parse(comObjectNode.Attributes["UsedInScene"].Value) == 1;
                        }
                        collection.Add(devComObject);
                    
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadDeviceComObjects: " + ex.Message);
                throw new Exception("Error while loading device communication objects!", ex);
            }
        }

        /// <summary>
        /// Loads the BCU comunication objects.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="collection">The collection.</param>
        private void LoadBCUComObjects(XmlNodeList nodes, ObservableCollection<BCUCommunicationObject> collection)
        {
            try
            {
                foreach (XmlNode comObjectNode in nodes)
                {
                    BCUCommunicationObject bcuComObject = new BCUCommunicationObject();
                    // Number must be an integer and ComObjectType is required. UsedInScene uses 1
                    // for true.
                    bcuComObject.Number = Int32.Parse(comObjectNode.Attributes["Number"].Value);
                    bcuComObject.ComObjectType = comObjectNode.Attributes["ComObjectType"].Value;
                    if (null != comObjectNode.Attributes["UsedInScene"])
                    {
                        bcuComObject.UsedInScene = int.Parse(comObjectNode.Attributes["UsedInScene"].Value) == 1;
                    }
                    collection.Add(bcuComObject);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadBCUComObjects: " + ex.Message);
                throw new Exception("Error while loading BCU communication objects!", ex);
            }
        }

        /// <summary>
        /// Loads the choosen options.
        /// </summary>
        /// <param name="xmlNode"></param>
        private void LoadOutputOptions(XmlNode xmlNode)
        {
            try
            {
                // The OutputOptions child and both attributes are required. Boolean.Parse accepts
                // "true" or "false" in any case but not "1", and any failure aborts the load.
                XmlNode optionsNode = xmlNode.SelectSingleNode("OutputOptions");
                Library.Instance.ProjectOutputOptions.MultiLanguage = Boolean.Parse(optionsNode.Attributes["MultiLanguage"].Value);
                Library.Instance.ProjectOutputOptions.PackBinFiles = Boolean.Parse(optionsNode.Attributes["PackBinFiles"].Value);

                XmlNodeList skipInputFilesNodes = xmlNode.SelectNodes("SkipInputBinFiles/File");
                XmlNode fileNode;
                // File names are appended to the existing lists, and a File without Name aborts
                // the section.
                foreach(object o in skipInputFilesNodes)
                {
                    fileNode = (XmlNode)o;
                    Library.Instance.ProjectOutputOptions.SkipInputBinFiles.Add(fileNode.Attributes["Name"].Value);
                }

                // The same variable is reused for a second list, whose names are excluded from the
                // memory calculation.
                skipInputFilesNodes = xmlNode.SelectNodes("IgnoreFilesForMemoryCalc/File");
                foreach (object o in skipInputFilesNodes)
                {
                    fileNode = (XmlNode)o;
                    Library.Instance.ProjectOutputOptions.IgnoreOnMemoryCalc.Add(fileNode.Attributes["Name"].Value);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("LoadOutputOptions: {0}", e.Message);
                throw new Exception("Error while loading output options", e);
            }
        }

        /// <summary>
        /// Loads the options which are used as outputs. 
        /// </summary>
        /// <param name="nodes"></param>
		private void LoadOutputParameters(XmlNodeList nodes)
		{
		    string k;
		    foreach(XmlNode node in nodes)
		    {
                // Key is read before the try, so a missing Key throws an unwrapped exception here.
                // Load's own catch still wraps it.
                k = node.Attributes["Key"].Value;
			    try
			    {
                    List<OutputParameter> parameters = new List<OutputParameter>();

                    XmlNodeList paramNodes = node.SelectNodes("Parameter");
				    foreach(XmlNode paramNode in paramNodes)
				    {
                        string paramInternalName = paramNode.Attributes["Name"].Value;
					    OutputParameter paramDefinition = new OutputParameter(paramInternalName);

						// Each Parameter is either bound to a Source, with an optional Length
						// defaulting to 0 and Text defaulting to empty, or given a fixed Value. A
						// parameter with neither throws with the function key and parameter name,
						// and an empty Source counts as no source.
						string sSource = this.ParseStringValue(paramNode, "Source", null);
						if (string.IsNullOrEmpty(sSource))
						{
							if (null == paramNode.Attributes["Value"])
							{
								log.ErrorFormat("LoadOutputParameters: functionKey={0} param={1}: no source or value defined!", k, paramInternalName);
								throw new Exception("Error while loading output parameters: funtion=" + k + " param=" + paramInternalName + ": no source or value defined!");
							}
							paramDefinition.Value = paramNode.Attributes["Value"].Value;
						}
						else
						{
							paramDefinition.Source = sSource;
							paramDefinition.MaxLength = this.ParseIntValue(paramNode, "Length", 0);
							paramDefinition.Description = this.ParseStringValue(paramNode, "Text", "");
						}

						// SecondName is optional in both cases and defaults to an empty string.
						paramDefinition.SecondName = this.ParseStringValue(paramNode, "SecondName", "");

					    parameters.Add(paramDefinition);
				    }
                    // A mapping with no Parameter children is not stored at all.
                    if (parameters.Count > 0)
                    {
				        Library.Instance.OutputParameters.Add(k, parameters);
                    }
			    }
			    catch (Exception e)
			    {
                    log.ErrorFormat("LoadOutputParameters: key={0} error={1}", k, e.Message);
                    throw new Exception("Error while loading output parameters (key=" + k + ")!", e);
			    }
            }
		}

        /// <summary>
        /// Loads the types of available controls together with available functions for each control
        /// If a function is not assigned the control type is not allowed for the specified function
        /// </summary>
        private void LoadControlTypes(XmlNodeList nodes)
        {
            if (nodes == null) { return; }
            
            try
            {
                // Records which control type first allowed each function type key. A key allowed
                // by two control types then stops the load with both names in the message.
                Dictionary<string, string> usedFunctionTypes = new Dictionary<string, string>();
                foreach (XmlNode node in nodes)
                {
                    ControlType controlType = new ControlType();
                    controlType.Name = node.Attributes["Name"].Value;
                    // Enum.Parse also accepts numeric strings, so ID="99" parses even when no
                    // member has that value. The IsDefined check rejects that case.
                    controlType.ID = (IconConverter.ControlType)Enum.Parse(typeof(IconConverter.ControlType), node.Attributes["ID"].Value);
                    if (!Enum.IsDefined(typeof(IconConverter.ControlType), controlType.ID))
                    {
                        throw new Exception("Unknown ControlType ID=" + controlType.ID + "!");
                    }
                    // SymbolRequired and TextRequired default to true. The style defaults to
                    // Button when the attribute is missing or is not an ItemStyle member name.
                    controlType.SymbolRequired = this.ParseBoolValue(node,"SymbolRequired", true);
                    controlType.TextRequired = this.ParseBoolValue(node, "TextRequired", true);
                    controlType.Style = ParseStyleValue(node, "ItemStyle", ItemStyle.Button);

                    XmlNodeList funcNodes = node.SelectNodes("AllowedFunctionTypes/FunctionType");
                    foreach (object o in funcNodes)
                    {
                        XmlNode funcNode = (XmlNode)o;
                        string key = funcNode.Attributes["Key"].Value;
                        if (usedFunctionTypes.ContainsKey(key))
                        {
                            string msg = "FunctionType=" + key + " is allowed for more control types:" + usedFunctionTypes[key] + "," + controlType.Name + " !";
                            log.Error("LoadControlTypes: " + msg);
                            throw new Exception(msg);
                        }
                        usedFunctionTypes.Add(key, controlType.Name);
                        // One key can match several function types. Each match receives the
                        // settings and is added to the control type.
                        IEnumerable<FunctionType> matchedFunctions = Library.Instance.GetFunctionTypes(key);
                        foreach (FunctionType allowedFunction in matchedFunctions)
                        {
                            // For every ControlTypeFunctionSetting member, the attribute with that
                            // member's name is read with ParseBoolValue. A missing or non-boolean
                            // attribute gives false.
                            foreach (object set in Enum.GetValues(typeof(ControlTypeFunctionSetting)))
                            {
                                ControlTypeFunctionSetting settingId = (ControlTypeFunctionSetting)set;
                                bool value = this.ParseBoolValue(funcNode, "" + settingId, false);
                                allowedFunction.Settings.ControlAddSetting(settingId, value);
                            }
                            controlType.AllowedFunctionTypes.Add(allowedFunction);
                        }
                    }

                    // Individual functions can be linked too. A key with no loaded function is
                    // skipped silently, but a function already linked to a control type, by this
                    // or an earlier node, stops the load.
                    funcNodes = node.SelectNodes("AllowedFunctions/Function");
                    foreach (object o in funcNodes)
                    {
                        XmlNode funcNode = (XmlNode)o;
                        string funcKey = funcNode.Attributes["Key"].Value;
                        Function f = Library.Instance.GetFunction(funcKey);
                        if (null != f)
                        {
                            if (null != f.Settings && null != f.Settings.Control)
                            {
                                log.Error("Function '" + funcKey + "' already is linked to a control type!");
                                throw new Exception("Function '" + funcKey + "' already is linked to a control type!");
                            }
                            // Replaces the function's settings with new ones pointing to this
                            // control type, then fills each setting the same way as for function
                            // types.
                            f.Settings = new ControlTypeSettings();
                            f.Settings.Control = controlType;

                            foreach (object set in Enum.GetValues(typeof(ControlTypeFunctionSetting)))
                            {
                                ControlTypeFunctionSetting settingId = (ControlTypeFunctionSetting)set;
                                bool value = this.ParseBoolValue(funcNode, "" + settingId, false);
                                f.Settings.ControlAddSetting(settingId, value);
                            }
                        }
                    }
                    
                    // A control type is stored only after all its function links succeeded.
                    Library.Instance.ControlTypes.Add(controlType);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadControlTypes: " + ex.Message);
                throw new Exception("Error while reading control types!", ex);
            }
        }

        /// <summary>
        /// Each category takes a localized name with its Key as fallback. Visible defaults to true
        /// and DoNotInvert to false. A bad SortOrder is ignored and leaves the category's default
        /// order, but a missing Key propagates to the caller.
        /// </summary>
        private void LoadSymbolCategories(XmlNodeList nodes)
        {
            if (null == nodes) { return; }
            string key;
            string catValue;
            SymbolCategory category;
            foreach (XmlNode node in nodes)
            {
                key = node.Attributes["Key"].Value;
                catValue = this.ReadLocalizedName(node.SelectNodes("Language"), key);
                category = new SymbolCategory(key, catValue);
                category.Visible = this.ParseBoolValue(node, "Visible", true);
                category.DoNotInvert = this.ParseBoolValue(node, "DoNotInvert", false);
                try
                {
                    if (null != node.Attributes["SortOrder"])
                        category.SortOrder = int.Parse(node.Attributes["SortOrder"].Value);
                }
                catch{}
                Library.Instance.SymbolCategories.Add(category);
            }
        }

        /// <summary>
        /// Loads the font mapping.
        /// </summary>
        /// <param name="xmlNodeList">The XML node list.</param>
        private void LoadFontMapping(XmlNodeList xmlNodeList)
        {
            // An empty or missing list throws and aborts the load. Individual entries that fail
            // are skipped silently, so the mapping can hold fewer fonts than there are nodes.
            if (xmlNodeList == null || xmlNodeList.Count < 1)
                throw new Exception("No font mapping defined in the library!");

            foreach (XmlNode node in xmlNodeList)
            {
                try
                {
                    SkinFont skinFont = new SkinFont();

                    skinFont.Key = node.Attributes["Key"].Value;
                    skinFont.FontFamily = node.Attributes["FontFamily"].Value;
                    skinFont.FontSize = Int32.Parse(node.Attributes["FontSize"].Value);
                    // FontID is taken from the ID attribute and must be an integer.
                    skinFont.FontID = Int32.Parse(node.Attributes["ID"].Value);
                    // FontStyle is a flags enum, so Enum.Parse also accepts a combination such as
                    // "Bold, Italic".
                    skinFont.FontStyle = (System.Drawing.FontStyle)Enum.Parse(typeof(System.Drawing.FontStyle), node.Attributes["FontStyle"].Value);

                    Library.Instance.FontMapping.Add(skinFont);
                }
                catch { }
            }
        }

        /// <summary>
        /// Loads the alarm symbol mapping.
        /// </summary>
        /// <param name="xmlNodeList">The XML node list.</param>
        private void LoadAlarmSymbolMapping(XmlNodeList xmlNodeList)
        {
            // Every node needs Key and Path. The first failure aborts the section instead of
            // skipping the entry.
            string key, iconPath;
            foreach (XmlNode node in xmlNodeList)
            {
                try
                {
                    key = node.Attributes["Key"].Value;
                    iconPath = node.Attributes["Path"].Value;

                    Library.Instance.AlarmSymbolMapping.Add(key, iconPath);
                }
                catch (Exception ex)
                {
                    log.Error("LoadAlarmSymbolMapping: " + ex.Message);
                    throw new Exception("Error while loading alarm symbol mapping!", ex);
                }
            }
        }

        /// <summary>
        /// Loads the render items settings.
        /// </summary>
        /// <param name="xmlNodeList">The XML node list.</param>
        private void LoadRenderItemsSettings(XmlNodeList xmlNodeList)
        {
            string itemType;
            ItemType type;
            bool renderText;
            foreach (XmlNode node in xmlNodeList)
            {
                // ItemType is read outside the try, so a missing attribute gives an unwrapped
                // NullReferenceException.
                itemType = node.Attributes["ItemType"].Value;
                try
                {
                    // A name that is not an ItemType member is reported together with the text
                    // that failed.
                    type = (ItemType)Enum.Parse(typeof(ItemType), itemType);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("LoadRenderItemsSettings: type={0} err={1}", itemType, ex.Message);
                    throw new Exception("Error while loading render items settings (ItemType=" + itemType + ")!", ex);
                }
                // DisplayButtonText defaults to true when missing or not a boolean.
                renderText = this.ParseBoolValue(node, "DisplayButtonText", true);

                Library.Instance.RenderItems.Add(type, renderText);
            }
        }

        /// <summary>
        /// Loads the skins.
        /// </summary>
        /// <param name="path">The path.</param>
        private void LoadSkins(string path)
        {
            // load the skin path
            if (WorkspaceOptions.UseSkinArchive)
            {
                // With archives, the skins path is the folder passed in and each *.skin file is
                // one skin. The name is the file name up to its last dot, so "Blue.skin" gives
                // "Blue". Directory errors in this branch are not caught here.
                Library.Instance.SkinsPath = path;
                DirectoryInfo di = new DirectoryInfo(path);
                string skinName;
                foreach (FileInfo fileInfo in di.GetFiles("*.skin"))
                {
                    skinName = fileInfo.Name.Substring(0, fileInfo.Name.LastIndexOf('.'));
                    Library.Instance.SkinNames.Add(skinName);
                }
            }
            else
            {
                // loading unpacked skins
                string unpackedSkinFolder = WorkspaceOptions.UnpackedSkinsFolder;
                // Without archives, the skins come from the configured unpacked folder and the
                // path argument is not used. That folder setting must be non-empty.
                if (string.IsNullOrEmpty(unpackedSkinFolder))
                {
                    log.Error("LoadSkins: UseSkinArchive=false, but unpacked skins folder is missing!");
                    throw new Exception("Skins setup is wrong (UseSkinArchive=false, but unpacked skins folder is missing)!");
                }
                try
                {
                    Library.Instance.SkinsPath = unpackedSkinFolder;
                    DirectoryInfo di = new DirectoryInfo(unpackedSkinFolder);
                    string skinName;
                    foreach (DirectoryInfo directoryInfo in di.GetDirectories())
                    {
                        skinName = directoryInfo.Name;
                        // Each subfolder name is one skin name.
                        Library.Instance.SkinNames.Add(skinName);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("LoadSkins: UseSkinArchive=false, Error=" + ex.Message);
                    // Rethrown with only the message; the original exception is not attached.
                    throw new Exception("Skins setup error!\n" + ex.Message);
                }
            }

            // Both branches must find at least one skin, otherwise the load aborts.
            if (0 == Library.Instance.SkinNames.Count)
            {
                log.Error("LoadSkins: No skin available!");
                throw new Exception("No skin available!");
            }
        }

        /// <summary>
        /// Loads the weather display mode.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        private void LoadWeatherDisplayMode(XmlNodeList nodes)
        {
            if (nodes == null) { return; }
            
            try
            {
                foreach(XmlNode node in nodes)
                {
                    WeatherDisplayMode display = new WeatherDisplayMode();
                    display.Key = node.Attributes["Key"].Value;
                    // Key and ID are required, and ID must be an integer.
                    display.ID = int.Parse(node.Attributes["ID"].Value);
                    display.SymbolPath = this.ParseStringValue(node, "Symbol", null);
                    // MaxInfo defaults to 1, and the symbol height and width below default to 0.
                    display.MaxInfo = this.ParseIntValue(node, "MaxInfo", 1);

                    XmlNodeList langNodes = node.SelectNodes("Language");
                    display.Name = this.ReadLocalizedName(langNodes, display.Key);

                    display.SymbolHeight = this.ParseIntValue(node, "SymbolHeight", 0);
                    display.SymbolWidth = this.ParseIntValue(node, "SymbolWidth", 0);
                    

                    Library.Instance.WeatherSettings.DisplayModes.Add(display);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadWeatherDisplayMode: " + ex.Message);
                throw new Exception("Error while loading weather display mode!", ex);
            }

        }

        /// <summary>
        /// Loads the weather display info.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        private void LoadWeatherDisplayInfo(XmlNodeList nodes)
        {
            if (nodes == null) { return; }
            WeatherInfo weatherInfo;
            try
            {
                foreach(XmlNode node in nodes)
                {
                    weatherInfo = new WeatherInfo();
                    weatherInfo.Key = node.Attributes["Key"].Value;
                    weatherInfo.ID = Int32.Parse(node.Attributes["ID"].Value);
                    // PreviewInfo falls back to the key when absent.
                    weatherInfo.PreviewInfo = this.ParseStringValue(node, "PreviewInfo", weatherInfo.Key);

                    XmlNodeList langNodes = node.SelectNodes("Language");
                    weatherInfo.Name = this.ReadLocalizedName(langNodes, weatherInfo.Key);

                    Library.Instance.WeatherSettings.DisplayInfo.Add(weatherInfo);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadWeatherDisplayInfo: " + ex.Message);
                throw new Exception("Error while loading weather display info!", ex);
            }

            // after displayinfo is loaded
            // the display info selected in the workspace options is applied here
            string displaySetting = WorkspaceOptions.Instance.WeatherDisplayInfo;
            // The option holds comma-separated IDs, so "1,3" marks the infos with ID 1 and 3 as
            // used. Empty parts, as in "1,,3", are skipped. The text is compared with the ID's
            // string form, so " 3" with a space matches nothing. Infos are only set to used here,
            // never reset.
            string[] infoKeys = displaySetting.Split(',');
            foreach (string key in infoKeys)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    foreach (WeatherInfo info in Library.Instance.WeatherSettings.DisplayInfo)
                    {
                        if (key.Equals(info.ID.ToString()))
                        {
                            info.IsUsed = true;
                        }
                    }
                }
            }
        }

        private void LoadHeatingModesDependency(XmlNode depNode)
        {
            // Type, ParameterKey and TopParam are all required, with TopParam becoming the
            // dependency value. There is no local catch, so a missing attribute propagates
            // straight to Load.
            if (depNode != null)
            {
                Dependency dependency = new Dependency();
                dependency.Type = depNode.Attributes["Type"].Value;
                dependency.ParameterKey = depNode.Attributes["ParameterKey"].Value;
                dependency.Value = depNode.Attributes["TopParam"].Value;

                Library.Instance.HeatingModesDependency = dependency;
            }
        }

        private void LoadHeatingModes(XmlNodeList nodes)
        {
            if (nodes == null) { return; }
            try
            {
                foreach (XmlNode node in nodes)
                {
                    HeatingModeSetup setup = new HeatingModeSetup();
                    setup.Key = node.Attributes["Key"].Value;
                    // Value must be an integer; Key and Color are required text.
                    setup.Value = int.Parse(node.Attributes["Value"].Value);
                    setup.Color = node.Attributes["Color"].Value;
                    // The name is localized from Human/Language with Key as fallback, and each
                    // Dependencies/Dependency Value string is kept in document order.
                    setup.Name = ReadLocalizedName(node.SelectNodes("Human/Language"), setup.Key);
                    setup.Dependencies = new List<string>();

                    XmlNodeList depNodes = node.SelectNodes("Dependencies/Dependency");
                    foreach (XmlNode depNode in depNodes)
                    {
                        string depValue = depNode.Attributes["Value"].Value;
                        setup.Dependencies.Add(depValue);
                    }

                    Library.Instance.HeatingModes.Add(setup);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadHeatingModes: " + ex.Message);
                throw new Exception("Error while loading heating modes!", ex);
            }
        }

        /// <summary>
        /// Load GUID versioning (if available)
        /// </summary>
        /// <param name="node"></param>
        private void LoadGUIDVersioning(XmlNode node)
        {
            // An absent node leaves the versioning name unset. A present node must carry
            // ETSParameterName.
            if (node == null) { return; }
            try
            {
                Library.Instance.VersioningETSParamName = node.Attributes["ETSParameterName"].Value;
            }
            catch (Exception ex)
            {
                log.Error("LoadGUIDVersioning: " + ex.Message);
                throw new Exception("Error while loading the GUIDVersioning!", ex);
            }
        }

        private void LoadFeatureDependencies(XmlNodeList nodes)
        {
            if (nodes == null) { return; }
            try
            {
                Dependency dep;
                foreach (XmlNode node in nodes)
                {
                    dep = new Dependency();
                    // Type, Key and ETSParameter are required: Key becomes the dependency Value
                    // and ETSParameter becomes ParameterKey.
                    dep.Type = node.Attributes["Type"].Value;
                    dep.Value = node.Attributes["Key"].Value;
                    dep.ParameterKey = node.Attributes["ETSParameter"].Value;
                    Library.Instance.FeatureDependencies.Add(dep);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadFeatureDependencies: " + ex.Message);
                throw new Exception("Error while loading the active feature dependencies!", ex);
            }
        }

        private void LoadPreviewSettings(XmlNodeList nodes)
        {
            if (nodes == null) { return; }
            try
            {
                Dependency dep;
                foreach (XmlNode node in nodes)
                {
                    dep = new Dependency();
                    // Here Key becomes ParameterKey and Text becomes Value, the reverse of the
                    // feature dependency mapping for Key.
                    dep.Type = node.Attributes["Type"].Value;
                    dep.ParameterKey = node.Attributes["Key"].Value;
                    dep.Value = node.Attributes["Text"].Value;
                    Library.Instance.PreviewDynamicText.Add(dep);
                }
            }
            catch (Exception ex)
            {
                log.Error("LoadPreviewSettings: " + ex.Message);
                throw new Exception("Error while loading the preview settings!", ex);
            }
        }

        /// <summary>
        /// Attaches the function.
        /// </summary>
        /// <param name="li">The li.</param>
        /// <param name="functionKey">The function key.</param>
        private static void AttachFunction(LayerItem li, string functionKey)
        {
            // Unlike the AllowedFunctions link in LoadControlTypes, an unknown key here throws
            // instead of being skipped.
            Function f = Library.Instance.GetFunction(functionKey);
            if (null != f)
            {
                li.Function = f;
            }
            else
            {
                log.ErrorFormat("AttachFunction: function not found for key={0}", functionKey);
                throw new Exception("Function assignment not possible (key=" + functionKey + ")!");
            }
        }

        private bool ParseBoolValue(XmlNode node, string attribute, bool defaultValue)
        {
            try
            {
                // Boolean.Parse accepts "true" or "false" regardless of case and surrounding
                // whitespace. "1", any other value, a missing attribute or a null node all return
                // the default silently.
                if (null != node.Attributes[attribute])
                {
                    return Boolean.Parse(node.Attributes[attribute].Value);
                }
            }
            catch { }
            return defaultValue;
        }

        private string ParseStringValue(XmlNode node, string attribute, string defaultValue)
        {
            try
            {
                // Returns the raw attribute text, which may be empty. Only a missing attribute or
                // a null node gives the default.
                if (null != node.Attributes[attribute])
                {
                    return node.Attributes[attribute].Value;
                }
            }
            catch { }
            return defaultValue;
        }

        private int ParseIntValue(XmlNode node, string attribute, int defaultValue)
        {
            try
            {
                // Unparsable values and a null node are logged and give the default, while a
                // missing attribute gives it silently. int.Parse uses the current culture.
                if (null != node.Attributes[attribute])
                {
                    return int.Parse(node.Attributes[attribute].Value);
                }
            }
            catch (Exception ex)
            {
                log.Error("ParseIntValue: " + ex.Message);
            }
            return defaultValue;
        }

        private ItemStyle ParseStyleValue(XmlNode controlTypeNode, string attribute, ItemStyle defaultItemStyle)
        {
            try
            {
                // The value must be an ItemStyle member name or number. Parse failures and a null
                // node are swallowed and return the default.
                if (null != controlTypeNode.Attributes[attribute])
                {
                    return (ItemStyle)Enum.Parse(typeof(ItemStyle), controlTypeNode.Attributes[attribute].Value);
                }
            }
            catch(Exception)
            {
            }
            return defaultItemStyle;
        }
    }
}
