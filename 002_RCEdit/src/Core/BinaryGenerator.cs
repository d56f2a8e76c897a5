/*
 * Builds the XML input files for the icon converter from the active project, renders a button
 * bitmap for every layer item, then has the IconConverter turn everything into binaries and, in
 * output mode, copies the result to removable cards. The private Generate sets the mode, recreates
 * the text and picture mapping handlers, registers the default and alarm special pictures, assigns
 * layer IDs and writes MenuStructure.xml. That menu pass is what renders the bitmaps and fills the
 * per-item picture ID map, which the later files read. Outside preview it goes on to alarms,
 * communication objects, languages, picture and text mappings, global data, timing, scenes and
 * finally the binaries. Display settings, mapping handlers and counters live in instance fields
 * shared by all these steps, so the steps depend on the order Generate calls them in.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using Butler.Library.CustomLocalization;
using System.Xml;
using log4net;
using System.Drawing;
using System.IO;
using Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler;
using System.Windows.Forms;
using IconConverter;
using Path = System.IO.Path;
using System.Drawing.Imaging;
using System.Windows.Resources;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Linq;
using RCEdit.Persistence;
using RCEdit.Controls;
using Drawing2D = System.Drawing.Drawing2D;
using Butler.Project.eib;
using Ets.Plugin.Helper;

#endregion


namespace RCEdit.Core
{
    /// <summary>
    /// Ausgabe der XML-Dateien für den IconConverter
    /// </summary>
    public class BinaryGenerator
    {
        /// <summary>
        /// Written as the Value of a scene time switch entry when the interval's scene is missing,
        /// has no key or is not consistent, so the time point is still emitted (see
        /// GenerateTimingDayProfile).
        /// </summary>
        public const int UnusedSceneID = 254;
        /// <summary>
        /// Written in place of a layer ID when that layer does not exist, e.g. every view ID in
        /// Alarm.xml when there are no alarm channels, or a missing heating layer in
        /// GlobalData.xml.
        /// </summary>
        public const int UnusedByteValue = 255;
        /// <summary>
        /// Means "no picture" or "no text" for IDs. GenerateMenuStructure presets every picture
        /// type to it, so types never assigned are written as 65535. In DrawText and
        /// DrawProgressIndicator an offset with this value means "center on this axis" instead of a
        /// fixed position.
        /// </summary>
        public const int UnusedUINT16 = 65535;
        /// <summary>
        /// Unbenutzter Parameter
        /// </summary>
        public const int UnusedParameterValue = 65535;
        /// <summary>
        /// ungenutzte Comobjektnummer
        /// </summary>
        public const int UnusedComObjId = 255;

        /// <summary>
        /// Marker file in a card's root. Drives that carry it are used without asking, and drives
        /// picked in the DriveSelector dialog get it created so that the next run finds them.
        /// </summary>
        private const string File_ProgrammingCardInfo = "RC-Programming-card.info";
        /// <summary>
        /// Function key whose items are rendered picture-only with Default and Selected sharing one
        /// picture, and which always get control type 1 in the menu structure.
        /// </summary>
        private const string FuctionKey_DisplayPictureOnly = "DisplayPictureOnly";

        private static readonly ILog log = LogManager.GetLogger(typeof(BinaryGenerator));

        //**************** Fields ****************//
        #region Fields

        private ObservableCollection<Layer> _Layers;
        /// <summary>
        /// Mode of the current run. The private Generate sets it first, and CreateBinaries and
        /// CopyFileToSDcard read it to decide on packing rcconfig.bin and on copying to cards.
        /// </summary>
        private GenerationMode _workingMode = GenerationMode.Output;
        /// <summary>
        /// Display settings for the layer being processed. GenerateAlarmSpecialIcons and
        /// GenerateMenuStructure set it from the layer's display size; CreateButton,
        /// GetItemSettings, WriteMenuItemText and the progress drawing read it, so rendering an
        /// item before it is set throws or dereferences null.
        /// </summary>
        private SkinDisplaySetting _displaySettings = null;
        /// <summary>
        /// Collects every localized text that goes into Texts.xml; the index it returns is what
        /// TextID attributes and alarm text attributes refer to. InitMappingHandlers replaces it on
        /// each run.
        /// </summary>
        private MappingItemHandler _TextMappingHandler = null;
        /// <summary>
        /// Collects the path of every rendered or default bitmap; its indices are the picture IDs
        /// used in MenuStructure.xml, Alarm.xml and PictureMapping.xml. Default symbols are added
        /// first so their IDs match DefaultSymbols.xml.
        /// </summary>
        private MappingItemHandler _PictureMappingHandler = null;
        /// <summary>
        /// Per layer item and picture type, the picture ID and whether it is language dependent.
        /// Rendering fills it; GenerateMenuStructure, WriteAlarmSymbol and GetPictureFileName read
        /// it back.
        /// </summary>
        private MappingPictureIDs _LayerItemsPictureIDs = null;
        /// <summary>
        /// Layer items whose function has a control list. For these, GenerateMenuStructure writes
        /// the list's first icon ID and count instead of the IDs in _LayerItemsPictureIDs.
        /// </summary>
        private Dictionary<LayerItem, ControlList> _LayerItemsWithControlLists = null;
        /// <summary>
        /// True in preview mode. It skips every file but MenuStructure.xml plus bitmaps, forces
        /// text into bitmaps and turns multi-language off in InitMappingHandlers.
        /// </summary>
        private bool _Preview = false;
        /// <summary>
        /// Running number that keeps preview bitmap names unique in the output folder. It is never
        /// reset, so it keeps counting across runs of the same instance.
        /// </summary>
        private int _PreviewIndex = 0;
        /// <summary>
        /// Value written as FunctionParam of each AlarmAcknowledge item. Reset once per Generate,
        /// so numbering runs 0, 1, 2, ... over all layers of a run.
        /// </summary>
        private int _AlarmAcknowledgeItemCounter = 0;
        /// <summary>
        /// Value written as FunctionParam of each ForcibleControlDetail item. Reset per Generate
        /// and again at the start of every layer in GenerateMenuStructure, so each layer's
        /// numbering starts at 0.
        /// </summary>
        private int _ForcibleControlDetailCounter = 0;

        /// <summary>
        /// Button variant to render. Its name is passed to the skin background to find the button
        /// image, and every value but Default is appended to the bitmap file name.
        /// </summary>
        private enum IconType
        {
            Default = 0,
            Selected = 1,
            ClickedLong = 2,
        }

        private enum TimingCategory
        {
            HeaterTimeSwitch = 0,
            SzeneTimeSwitch = 1,
            ChannelTimeSwitch = 2,
        }

        #endregion

        //**************** Properties ****************//
        #region Properties

        // The main directory where BCU biaries should be picked (IconConverter etc)
        private static string _setupBasePath;

        /// <summary>
        /// Ausgabepfad angeben, wird desn Unterordner "Output" für die Ausgabe genutzt 
        /// </summary>
        private string _OutputPath;

        /// <summary>
        /// Ausgabepfad angeben, wird desn Unterordner "Output" für die Ausgabe genutzt 
        /// </summary>
        public string OutputPath
        {
            get { return _OutputPath; }
            private set { _OutputPath = value; }
        }

        /// <summary>
        /// Angeben wo die benötigten Dateiem liegen 
        /// </summary>
        public static string SetupBasePath
        {
            // Falls back to the application start-up folder when unset and always ends the path
            // with a separator, because callers append sub-paths such as Input\Bin directly. The
            // adjusted value is stored back into the static field.
            get
            {
                if (string.IsNullOrEmpty(_setupBasePath))
                {
                    _setupBasePath = Application.StartupPath;
                }
                string separator = Path.DirectorySeparatorChar.ToString();
                if (!_setupBasePath.EndsWith(separator))
                {
                    _setupBasePath += separator;
                }
                return _setupBasePath;
            }
            // Stores the value as given; the getter adds the trailing separator on the next read.
            set { _setupBasePath = value; }
        }

        
        /// <summary>
        /// Static, so one value is shared by every instance; the private Generate falls back to the
        /// start-up folder when it is null or empty.
        /// </summary>
        private static String _outputBasePath;
        /// <summary>
        /// The main directory where the final files are generated
        /// </summary>
        public static String OutputBasePath
        {
            get { return _outputBasePath; }
            set { _outputBasePath = value; }
        }

        public BinaryGenerator()
        {

        }

        /// <summary>
        /// Writes the static setup path, so the value applies to every instance, not only this one.
        /// </summary>
        public BinaryGenerator(string basePath)
        {
            _setupBasePath = basePath;
        }


        /// <summary>
        /// Description for ActiveSkin.
        /// </summary>
        private Skin ActiveSkin
        {
            // Read from the active project on every access, so a skin change between steps is seen
            // at once; Generate throws if it is null.
            get { return Project.ActiveProject.ActiveSkin; }
        }

        // ================================
        public string GetPictureFileName(LayerItem li, int selectCounter)
        {
            // Returns the picture file of a layer item for a click or selection counter. With a
            // control list the counter cycles through the list: with 3 items a counter of 4 picks
            // item 1, and the first file name of that item is returned.
            ControlList ctrlList = null;
            if (_LayerItemsWithControlLists.TryGetValue(li, out ctrlList))
            {
                int cntrlItemIdx = selectCounter % ctrlList.Items.Count;
                return ctrlList.Items[cntrlItemIdx].FileNames.First().Value;
            }
            else
            {
                bool isLanguageDependent;
                // Odd counters pick the Selected picture and even ones Default. Only valid after a
                // generation has filled the mappings.
                MappingPictureIDs.PictureType ptype = selectCounter % 2 == 1 ? MappingPictureIDs.PictureType.Selected : MappingPictureIDs.PictureType.Default;
                // For a counter of 5 the Selected ID is looked up. Language-dependent IDs are
                // resolved in the active language, the others from the language-independent list.
                int index = _LayerItemsPictureIDs.GetId(li, ptype, out isLanguageDependent);

                if (!isLanguageDependent) return _PictureMappingHandler.GetValue(index);
                else return _PictureMappingHandler.GetValue(index, Project.ActiveProject.ActiveLanguage);
            }
        }

        /// <summary>
        /// Die Daten wurden erfolgreich auf den RC SD-Card kopiert
        /// </summary>
        private bool _IsDataCopiedToSDcard = false;
        /// <summary>
        /// Die Daten wurden erfolgreich auf den RC SD-Card kopiert
        /// </summary>
        public bool IsDataCopiedToSDcard
        {
            get { return _IsDataCopiedToSDcard; }
            private set { _IsDataCopiedToSDcard = value; }
        }

        /// <summary>
        /// Die neue Firmware wurde erfolgreich auf den RC SD-Card kopiert
        /// </summary>
        private bool _IsFirmwareCopiedToSDcard;
        /// <summary>
        /// Die neue Firmware wurde erfolgreich auf den RC SD-Card kopiert
        /// </summary>
        public bool IsFirmwareCopiedToSDcard
        {
            get { return _IsFirmwareCopiedToSDcard; }
            private set { _IsFirmwareCopiedToSDcard = value; }
        }

        #endregion

        //**************** Methods ****************//
        #region Methods

        public void Generate()
        {
            // Full output run; the same as Generate(GenerationMode.Output).
            Generate(GenerationMode.Output);
        }


        /// <summary>
        /// Counters are reset before the layer pass so FunctionParam numbering starts at 0 on each
        /// run. Dynamic layers are synchronized first, except for memory calculation, which uses
        /// the layers as they are.
        /// </summary>
        public void Generate(GenerationMode mode)
        {
            _AlarmAcknowledgeItemCounter = 0;
            _ForcibleControlDetailCounter = 0;
            if (GenerationMode.MemoryCalculate != mode)
            {
                ControlLayerHandler.SynchronizeDynamicLayersForOutput();
            }

            Generate(Project.ActiveProject.Layers, mode);
        }

        /// <summary>
        /// Generates for a single layer; a null layer returns without doing anything. Layer IDs are
        /// then assigned within this one-layer list plus the alarm and message layers.
        /// </summary>
        public void Generate(Layer source, GenerationMode mode)
        {
            if (null == source)
            {
                return;
            }
            var lst = new ObservableCollection<Layer>();
            lst.Add(source);
            Generate(lst, mode);

        }

        /// <summary>
        /// The steps must keep this order: mapping handlers first, then the default bitmaps so
        /// their IDs come first, then the alarm special icons, then the layer IDs. The menu and
        /// alarm files write those IDs, and the menu pass fills the picture mapping that later
        /// files and the converter read.
        /// </summary>
        private void Generate(ObservableCollection<Layer> lst, GenerationMode mode)
        {
            _workingMode = mode;

            // Cleared up front so that a run that fails before copying never reports a copy from
            // an earlier run.
            IsDataCopiedToSDcard = false;
            IsFirmwareCopiedToSDcard = false;
            // The mapping handlers read the preview flag, so it is set first.
            _Preview = GenerationMode.Preview.Equals(_workingMode);
            InitMappingHandlers();
            _Layers = lst;

            // Without a skin no bitmap can be drawn, so the run stops here, before the output
            // folder is deleted.
            if (null == ActiveSkin)
            {
                throw new Exception("No skin is available!");
            }
            // An empty base path falls back to the start-up folder, and a separator is added if
            // missing. E.g. a base of X:\Gen becomes X:\Gen\Output\ in output mode and
            // X:\Gen\PreviewOutput\ in preview.
            string outputPath = OutputBasePath;
            string dirSep = Path.DirectorySeparatorChar.ToString();

            if (string.IsNullOrEmpty(outputPath))
            {
                outputPath = Application.StartupPath;
            }

            if (!outputPath.EndsWith(dirSep))
            {
                outputPath += dirSep;
            }

            // Each mode writes to its own sub-folder, so a preview or memory calculation never
            // deletes the files of the last output run.
            switch (_workingMode)
            {
                case GenerationMode.Preview:
                    OutputPath = outputPath + "PreviewOutput\\";
                    break;
                case GenerationMode.MemoryCalculate:
                  OutputPath = outputPath + "MemoryOutput\\";
                  break;

                case GenerationMode.Output:
                default:
                    OutputPath = outputPath + "Output\\";
                    break;
            }

            // CheckDirectory deletes the whole folder before recreating it, so every file of the
            // previous run in this mode is gone.
            CheckDirectory(OutputPath);
            // The input binaries are only used by the converter, which preview never runs.
            if (!_Preview)
            {
                CopyInputFiles();
            }
            LoadDefaultBitmaps();
            GenerateAlarmSpecialIcons();
            // Layer IDs must exist before the menu structure, change-layer parameters and alarm
            // view IDs are written.
            ComputeLayerIDs();

            // This pass also renders all bitmaps and fills the picture mapping, so it has to come
            // before PictureMapping.xml and the binaries.
            CreateMenuStructure(OutputPath + "MenuStructure.xml");

            if (!_Preview)
            {
                Project.ActiveProject.ValidateChannelValues();

                CreateAlarms(OutputPath + "Alarm.xml");
                CreateComObjects(OutputPath + "CommunicationObjects.xml");

                // UsedLanguages.xml is only written for multi-language output, although the
                // converter is always given its path.
                if (_TextMappingHandler.IsMultiLanguage)
                {
                    CreateUsedLanguages(OutputPath + "UsedLanguages.xml");
                }
                CreatePictureMapping(OutputPath + "PictureMapping.xml");
                CreateTextMapping(OutputPath + "Texts.xml");
                CreateGlobalData(OutputPath + "GlobalData.xml");
                CreateTiming(OutputPath + "Timing.xml");
                CreateSzenarios(OutputPath + "Szenarios.xml");
                // The binaries come last because the converter reads the XML files and bitmaps
                // written above.
                CreateBinaries();
            }
        }


        /// <summary>
        /// Copies every file with extension .bin from the setup folder's Input\Bin into Output\Bin,
        /// overwriting existing files. The extension check is case sensitive, so a file ending in
        /// .BIN is not copied.
        /// </summary>
        private void CopyInputFiles()
        {
            if (!Directory.Exists(OutputPath + @"Bin\"))
            {
                Directory.CreateDirectory(OutputPath + @"Bin\");
                System.Threading.Thread.Sleep(10);
            }
            
            string[] _files = Directory.GetFiles(SetupBasePath + @"Input\Bin");

            foreach (var f in _files)
            {
                FileInfo fi = new FileInfo(f);
                if (fi.Extension.Equals(".bin"))
                {
                    File.Copy(f, OutputPath + @"Bin\" + fi.Name, true);
                }

            }
        }

        /// <summary>
        /// Numbers layers from 1 in a fixed priority: top layers, then alarm layers, then message
        /// layers, then all remaining layers in list order. E.g. two top layers, one alarm layer,
        /// no message layer and three others get 1-2, 3 and 4-6. Alarm and message layers get IDs
        /// even when they are not in _Layers.
        /// </summary>
        private void ComputeLayerIDs()
        {
            // Records the layers already numbered so the last loop skips them; an alarm layer that
            // is also in _Layers keeps its alarm-block ID.
            var alreadyDone = new ObservableCollection<Layer>();
            int id = 1;
            //layer ids for top layers
            foreach (Layer l in _Layers)
            {
                if (l.Type == LayerType.TopLayer)
                {
                    l.LayerID = id++;
                    alreadyDone.Add(l);
                }
            }
            // layer ids for alarm layers
            var alarmLayers = ControlLayerHandler.GetAlarmLayers();
            if (null != alarmLayers)
            {
                foreach (Layer l in alarmLayers)
                {
                    l.LayerID = id++;
                    alreadyDone.Add(l);
                }
            }
            // layer ids for message
            var messageLayers = ControlLayerHandler.GetMessageLayers();
            if (null != messageLayers)
            {
                foreach (Layer l in messageLayers)
                {
                    l.LayerID = id++;
                    alreadyDone.Add(l);
                }
            }

            //sequential numbers for all other layers

            foreach (Layer l in _Layers)
            {
                if (!alreadyDone.Contains(l))
                {
                    l.LayerID = id++;
                }
            }
        }

        /// <summary>
        /// Preview always renders text into the bitmap; otherwise the library setting decides. When
        /// false, texts are sent as TextIDs and drawn by the device, and InitMappingHandlers keeps
        /// pictures language-independent.
        /// </summary>
        private bool IsButtonTextInBitmap
        {
            get
            {
                if (_Preview) return true;

                return Persistence.Library.Instance.RenderTextInBitmap;
            }
        }


        /// <summary>
        /// Empties a folder by deleting it with all content and creating it again; a null or empty
        /// path is ignored.
        /// </summary>
        private static void CheckDirectory(string dir)
        {
            if (!string.IsNullOrEmpty(dir))
            {
                // wenn Ausgabeverzeichnis vorhanden löschen und neu anlegen
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                if (!Directory.Exists(dir))
                {
                    System.Threading.Thread.Sleep(5);
                    Directory.CreateDirectory(dir);
                    System.Threading.Thread.Sleep(5);

                }
            }
        }

        /// <summary>
        /// Writes Timing.xml as indented UTF-8. The finally block closes the writer even when
        /// generation throws, so the file handle is released but the file may be partial.
        /// </summary>
        private void CreateTiming(string file)
        {
            XmlTextWriter xmlw = null;
            try
            {
                xmlw = new XmlTextWriter(file, Encoding.UTF8);
                xmlw.Formatting = Formatting.Indented;
                GenerateTiming(xmlw);
            }
            finally
            {
                if (null != xmlw)
                {
                    xmlw.Close();
                }
            }
        }

        /// <summary>
        /// Writes the WeekProfiles root with the heating, scene and channel profiles in that order.
        /// Errors are logged and rethrown, so Generate stops.
        /// </summary>
        private void GenerateTiming(XmlTextWriter xmlw)
        {
            try
            {
                xmlw.WriteStartElement("WeekProfiles");
                GenerateTimingWeekProfiles(xmlw, SchedulerDataCategory.Heating);
                GenerateTimingWeekProfiles(xmlw, SchedulerDataCategory.Scene);
                GenerateTimingWeekProfiles(xmlw, SchedulerDataCategory.Channel);
                xmlw.WriteEndElement();
            }
            catch (Exception ex)
            {
                log.Error("GenerateTiming: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Heating and scene always get exactly one WeekProfile each, even with no scenarios.
        /// Channel gets one WeekProfile per channel referenced by its scenarios and nothing at all
        /// when there are none.
        /// </summary>
        private void GenerateTimingWeekProfiles(XmlTextWriter xmlw, SchedulerDataCategory category)
        {
            ObservableCollection<SchedulerScenario> schemas = Project.ActiveProject.SchedulerData.GetScenarios(category);

            switch (category)
            {
                case SchedulerDataCategory.Heating:
                case SchedulerDataCategory.Scene:
                    xmlw.WriteStartElement("WeekProfile");
                    WriteTimingTypeAttribute(xmlw, category);
                    if (null != schemas && schemas.Count > 0)
                    {
                        PopulateTimingWeekProfile(xmlw, category, schemas);
                    }
                    xmlw.WriteEndElement();
                    break;

                case SchedulerDataCategory.Channel:
                    if (null == schemas || schemas.Count <= 0)
                        return;

                    // For each channel, first lists the write communication objects of the
                    // channel's scene functions, then the day profiles of that channel's
                    // scenarios.
                    foreach (var pair in ArrangeChannelScemas(schemas))
                    {
                        xmlw.WriteStartElement("WeekProfile");
                        WriteTimingTypeAttribute(xmlw, category);

                        ObservableCollection<Function> functions = pair.Key.GetFunctions();
                        foreach (Function f in functions)
                        {
                            foreach (var bcuComObj in f.BCUComObjects)
                            {
                                // Only objects flagged for scene use with the type WriteComObj are
                                // listed; all others are ignored.
                                if (bcuComObj.UsedInScene && "WriteComObj".Equals(bcuComObj.ComObjectType))
                                {
                                    short lengthInBytes;
                                    int typeInt;
                                    // Length and type fall back to 1 and 5 when the object number
                                    // is not among the visible device objects.
                                    GetComObjData(bcuComObj.Number, out lengthInBytes, out typeInt);

                                    xmlw.WriteStartElement("ComObject");
                                    xmlw.WriteAttributeString("ID", bcuComObj.Number.ToString());
                                    xmlw.WriteAttributeString("Length", lengthInBytes.ToString());
                                    // The type comes from the function's value format.
                                    // ConvertFunctionValueType already throws when no type can be
                                    // found, so the null check only covers a null mapped value.
                                    var type = ConvertFunctionValueType(f, pair.Key);
                                    if (null == type)
                                    {
                                        throw new Exception("Generate Timing.xml: unknown data type for generator for scene=" + pair.Key + " function type=" + f.TypeKey + "!");
                                    }
                                    xmlw.WriteAttributeString("Type", type);
                                    xmlw.WriteEndElement();
                                }
                            }
                        }
                        PopulateTimingWeekProfile(xmlw, category, pair.Value);
                        xmlw.WriteEndElement();
                    }
                    break;
            }
        }

        /// <summary>
        /// Iterates days in enum order, skipping Default, and for each day writes the intervals of
        /// every scenario, so DayProfile elements are grouped by day, not by scenario. Two
        /// scenarios both active on Monday give two Monday DayProfiles in a row.
        /// </summary>
        private void PopulateTimingWeekProfile(XmlTextWriter xmlw, SchedulerDataCategory category, ObservableCollection<SchedulerScenario> schemas)
        {
            foreach (Day day in Enum.GetValues(typeof(Day)))
            {
                if (day ==Day.Default) continue;

                foreach (SchedulerScenario ss in schemas)
                {
                    GenerateTimingDayProfile(xmlw, category, ss, day);
                }
            }
        }

        private void GenerateTimingDayProfile(XmlTextWriter xmlw, SchedulerDataCategory category, SchedulerScenario ss, Day day)
        {
            // Each Day name other than Default must also be a DayOfWeek name, otherwise Enum.Parse
            // throws and the generation stops.
            bool isDayActivated = ss.Period.GetDayStatus((DayOfWeek)Enum.Parse(typeof(DayOfWeek), day.ToString()));
            // Days on which the scenario is not active get no DayProfile element at all.
            if (false == isDayActivated)
            {
                return;
            }
            xmlw.WriteStartElement("DayProfile");
            xmlw.WriteAttributeString("Day", day.ToString());

            foreach (SchedulerInterval sit in ss.Intervals)
            {
                // Intervals flagged to ignore their value are left out entirely.
                if (sit.IgnoreValue)
                {
                    continue;
                }
                Scene scene = null;
                ChannelValue value = null;
                // Scene entries start with UnusedSceneID so that an invalid or inconsistent scene
                // still yields a time point, with value 254.
                string sceneOrFunctionKey = UnusedSceneID.ToString();
                switch (category)
                {
                    case SchedulerDataCategory.Heating:
                        break;
                        
                    case SchedulerDataCategory.Scene:
                        scene = sit.Value as Scene;
                        if (null != scene && null != scene.Key)
                        {
                            if (scene.IsConsistent())
                            {
                                sceneOrFunctionKey = scene.Key;
                            }
                        }
                        break;

                    // Channel intervals without a ChannelValue are skipped before the element is
                    // started, so no empty entry is written.
                    case SchedulerDataCategory.Channel:
                        value = sit.Value as ChannelValue;
                        if (null == value)
                        {
                            continue;
                        }
                        break;
                }

                xmlw.WriteStartElement("TimeSwitchPointEntry");
                // Hours are written without padding and minutes with two digits, e.g. 7:05 or
                // 18:30.
                xmlw.WriteAttributeString("Time", sit.Start.Hours.ToString() + ":" + sit.Start.Minutes.ToString("00"));

                // Heating gets written differently
                switch (category)
                {
                    case SchedulerDataCategory.Heating:
                        // The temperature value is truncated to an int and looked up as a
                        // HeaterModes member by number, then written by name; e.g. 2.7 becomes 2
                        // and the member with value 2 is written. A value that is not a
                        // Temperature leaves t null, and the resulting exception is rethrown with
                        // a heating-mode message.
                        try
                        {
                            var t = sit.Value as Temperature;
                            int tempInt = (int)(t.Value);
                            object mode = Enum.Parse(typeof(HeaterModes), tempInt.ToString());
                            string modeString = Enum.GetName(typeof(HeaterModes), mode);
                            xmlw.WriteAttributeString("Value", modeString);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Error trying to parse heating modes! Exception: " + ex.Message);
                        }
                        xmlw.WriteEndElement();
                        break;
                    case SchedulerDataCategory.Scene:
                        xmlw.WriteAttributeString("Value", sceneOrFunctionKey);
                        xmlw.WriteEndElement();
                        break;

                    // For channels, one should output intervals for all active functions.
                    case SchedulerDataCategory.Channel:
                        // One ComValue per function value in use, converted like scene data:
                        // booleans as their raw value, percentages scaled to 0-255, other numbers
                        // through Utils.ConvertNumberValue.
                        foreach (var cfv in value.FunctionValuesInUse)
                        {
                            xmlw.WriteStartElement("ComValue");

                            var crt = Persistence.Library.Instance.GetFunction(cfv.FunctionKey);
                            string convValue = ConvertFunctionValue(cfv, crt, false);
                            xmlw.WriteAttributeString("Value", convValue);

                            xmlw.WriteEndElement();
                        }
                        xmlw.WriteEndElement();
                        break;
                }
            }

            xmlw.WriteEndElement();
        }

        /// <summary>
        /// Groups scenarios by the channel they reference, keeping the scenario order within each
        /// group. Scenarios whose reference is not a Channel are dropped.
        /// </summary>
        private Dictionary<Channel, ObservableCollection<SchedulerScenario>> ArrangeChannelScemas(ObservableCollection<SchedulerScenario> schemas)
        {
            var assoc = new Dictionary<Channel, ObservableCollection<SchedulerScenario>>();

            foreach (SchedulerScenario s in schemas)
            {
                var chann = s.Reference as Channel;

                if (null == chann)
                {
                    continue;
                }

                if (assoc.ContainsKey(chann))
                {
                    assoc[chann].Add(s);
                }
                else
                {
                    assoc.Add(chann, new ObservableCollection<SchedulerScenario>());
                    assoc[chann].Add(s);
                }
            }
            return assoc;
        }

        /// <summary>
        /// Maps the category to a TimeSwitchModes name by its numeric value, so the two enums must
        /// line up: category value 1 is written as the name of the TimeSwitchModes member numbered
        /// 1. Any failure, including the inner throw, is rethrown with the same message and the
        /// cause attached.
        /// </summary>
        private void WriteTimingTypeAttribute(XmlTextWriter xmlw, SchedulerDataCategory category)
        {
            try
            {
                string enumNumber = ((int)category).ToString();
                object typeObj = Enum.Parse(typeof(TimeSwitchModes), enumNumber);
                string typeString = Enum.GetName(typeof(TimeSwitchModes), typeObj);
                if (!string.IsNullOrEmpty(typeString))
                {
                    xmlw.WriteAttributeString("Type", typeString);
                }
                else
                {
                    throw new Exception("Error in parsing enumeration: type=" + category);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in parsing enumeration: type=" + category, ex);
            }
        }

        /// <summary>
        /// Writes Alarm.xml; the writer is closed in finally even when GenerateAlarms throws.
        /// </summary>
        private void CreateAlarms(string file)
        {
            XmlTextWriter xmlw = null;
            try
            {
                xmlw = new XmlTextWriter(file, Encoding.UTF8);
                xmlw.Formatting = Formatting.Indented;
                GenerateAlarms(xmlw);
            }
            finally
            {
                if (null != xmlw)
                {
                    xmlw.Close();
                }
            }
        }

        /// <summary>
        /// Writes CommunicationObjects.xml; the writer is closed in finally even when
        /// GenerateComObjects throws.
        /// </summary>
        private void CreateComObjects(string file)
        {
            XmlTextWriter xmlw = null;
            try
            {
                xmlw = new XmlTextWriter(file, Encoding.UTF8);
                xmlw.Formatting = Formatting.Indented;
                GenerateComObjects(xmlw);
            }
            finally
            {
                if (null != xmlw)
                {
                    xmlw.Close();
                }
            }
        }

        /// <summary>
        /// For each channel definition, takes its first OnOff function and collects the number of
        /// that function's first communication object of the given type, so each definition adds at
        /// most one number. Numbers are kept as strings for the Contains check in
        /// GenerateComObjects. An empty or null type returns an empty list.
        /// </summary>
        private List<string> GetComObjectsByType(string comObjType)
        {
            var result = new List<string>();

            if (string.IsNullOrEmpty(comObjType)) return result;

            ObservableCollection<ChannelDefinition> defs = Persistence.Library.Instance.Channels;
            if (null != defs)
            {
                foreach (var cd in defs)
                {
                    if (null != cd.Functions)
                    {
                        var trigger = cd.Functions.Where(func => FunctionIDs.OnOff.Equals(func.FunctionType.ID));
                        if (trigger.Count() > 0)
                        {
                            var first = trigger.First();
                            if (null != first.BCUComObjects)
                            {
                                foreach (var comObj in first.BCUComObjects)
                                {
                                    if (comObjType.Equals(comObj.ComObjectType))
                                    {
                                        result.Add(comObj.Number.ToString());
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one CommunicationObject for each index 0 to 234 in order, so the n-th element
        /// describes object number n. Indices without a visible device object still get an entry
        /// with the fallback length 1 and type 5, keeping the positions aligned.
        /// </summary>
        private void GenerateComObjects(XmlTextWriter xmlw)
        {
            try
            {
                var onSwitchComIds = GetComObjectsByType("ReadSwitch");

                xmlw.WriteStartElement("CommunicationObjects");
                xmlw.WriteAttributeString("EmulateAll", false.ToString());

                var device = Persistence.Library.Instance.ETSDevice;
                if (null != device && null != device.DeviceCommunicationObjects)
                {
                    for (int i = 0; i < 235; i++)
                    {
                        xmlw.WriteStartElement("CommunicationObject");
                        xmlw.WriteAttributeString("IsEmulated", false.ToString());
                        short length;
                        int deviceCommunicationObjectType;
                        DeviceCommunicationObject comObj = GetComObjData(i, out length, out deviceCommunicationObjectType);
                        if (null != comObj)
                        {
                            if (onSwitchComIds.Contains(comObj.Number.ToString()))
                            {
                                // Flags objects that are the ReadSwitch object of some channel
                                // definition's OnOff function; other objects get no such
                                // attribute.
                                xmlw.WriteAttributeString("IsSwitchReadComObj", true.ToString());
                            }
                        }
                        xmlw.WriteAttributeString("Length", length.ToString());
                        xmlw.WriteAttributeString("Type", deviceCommunicationObjectType.ToString());

                        xmlw.WriteEndElement();
                    }
                    xmlw.WriteEndElement();
                }
            }
            catch (Exception ex)
            {
                log.Error("GenerateComObjects: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Finds the visible device object with the given number and returns it with its byte
        /// length and default data type. Without a match, or on any exception such as a missing
        /// device, it returns null with length 1 and type 5, so callers always get usable out
        /// values.
        /// </summary>
        private DeviceCommunicationObject GetComObjData(int number, out short lenght, out int defaultDataType)
        {
            DeviceCommunicationObject comObj = null;

            lenght = 1;
            defaultDataType = 5;

            try
            {
                var rcetsdev = Persistence.Library.Instance.ETSDevice;
                var cobjs = from vco in rcetsdev.VisibleDeviceCommunicationObjects where vco.Number == number select vco;
                if (cobjs.Count() > 0)
                {
                    comObj = cobjs.First();
                    // An unknown length code throws inside ConvertETSTypeCodeToLengthInByte and is
                    // swallowed below; the object is then still returned, with length 1 and type
                    // 5.
                    lenght = ConvertETSTypeCodeToLengthInByte(comObj.DataLength);
                    defaultDataType = (int)comObj.DefaultDataType;
                }
            }
            catch
            {
            }
            return comObj;
        }

        /// <summary>
        /// Stellt die globalen Symbole für Alarm und Meldungen sicher
        /// </summary>
        private void GenerateAlarmSpecialIcons()
        {
            //reinit IDs
            Persistence.Library.Instance.AlarmSettings.InitIDs();

            //The alarm detail layer is a global layer (no function added)
            //The detail layer has always the template key "AlarmDetail"
            var alarmLayerDef = Persistence.Library.Instance.GetTemplateLayer("AlarmDetail");
            //The external ack. icon is an item with reference "Symbol" on the layer item
            if (null != alarmLayerDef)
            {
                LayerItem layerItem = alarmLayerDef.GetItem("Symbol");
                if (null != layerItem)
                {
                    var path = Persistence.Library.Instance.AlarmSettings.ExternalAckIconPath;
                    if (string.IsNullOrEmpty(path))
                    {
                        throw new Exception("Symbol path for alarm external acknowledge is missing!");
                    }
                    var symbol = Project.ActiveProject.ActiveSkin.FindSymbol(path);

                    if (null == symbol)
                    {
                        throw new Exception("Alarm external acknowledge symbol is missing (path=" + path + ")!");
                    }

                    // The detail layer's display size selects the settings CreateButton reads;
                    // _displaySettings stays set to them until the menu pass replaces it per
                    // layer.
                    _displaySettings = ActiveSkin.GetDisplaySettings(alarmLayerDef.DisplaySize);
                    // Renders the configured symbol at the item's size with the default button;
                    // the returned resource holds one file per language only when the item needs
                    // text rendered per language.
                    LocalizedResource texts = CreateButton(layerItem, IconType.Default, null, symbol, null, false, null);
                    // The picture ID is stored in the alarm settings and written later as
                    // ExternalAckIconID in Alarm.xml.
                    var id = AddPictureToMapping(layerItem, texts, MappingPictureIDs.PictureType.Default, new MappingPictureIDs.PictureType[0]);

                    Persistence.Library.Instance.AlarmSettings.ExternalAckIconID = id;
                }
            }

            // The message detail layer gets the same treatment, giving the icon for undefined
            // messages.
            alarmLayerDef = Persistence.Library.Instance.GetTemplateLayer("MessageDetail");
            if (null != alarmLayerDef)
            {
                LayerItem layerItem = alarmLayerDef.GetItem("Symbol");
                if (null != layerItem)
                {
                    var path = Persistence.Library.Instance.AlarmSettings.UndefinedMessageIconPath;
                    if (string.IsNullOrEmpty(path))
                    {
                        throw new Exception("Symbol path for undefined message is missing!");
                    }
                    var symbol = Project.ActiveProject.ActiveSkin.FindSymbol(path);
                    if (null == symbol)
                    {
                        throw new Exception("Undefined message symbol is missing (path=" + path + ")!");
                    }

                    _displaySettings = ActiveSkin.GetDisplaySettings(alarmLayerDef.DisplaySize);
                    LocalizedResource texts = CreateButton(layerItem, IconType.Default, null, symbol, null, false, null);
                    var id = AddPictureToMapping(layerItem, texts, MappingPictureIDs.PictureType.Default, new MappingPictureIDs.PictureType[0]);

                    Persistence.Library.Instance.AlarmSettings.UndefinedMessageIconID = id;
                }
            }

        }

        /// <summary>
        /// Reads a project parameter by name and parses it as an int; a missing, empty or
        /// non-numeric value gives 0.
        /// </summary>
        private int GetETSParamNumValue(string name, bool useRealValue)
        {
            string param;
            try
            {
                param = Project.ActiveProject.GetEtsParamValueByName(name, true);
                return int.Parse(param);
            }
            catch { }
            
           
            return 0;
        }

        /// <summary>
        /// Writes the global alarm settings as attributes of the Alarms root, then one Alarm
        /// element per alarm channel. The special icon IDs must already be set, which
        /// GenerateAlarmSpecialIcons does earlier in Generate.
        /// </summary>
        private void GenerateAlarms(XmlTextWriter xmlw)
        {
            try
            {
                xmlw.WriteStartElement("Alarms");

                int value = GetETSParamNumValue("AutomAbschaltenAlarm", true);
                xmlw.WriteAttributeString("AlarmTonStop", value.ToString());

                value = GetETSParamNumValue("AlarmRepeatAfter", true);
                xmlw.WriteAttributeString("AlarmRepeatAck", value.ToString());

                value = GetETSParamNumValue("WiederholenAlarm", true);
                xmlw.WriteAttributeString("AlarmRepeatAfterAutoStop", value.ToString());

                xmlw.WriteAttributeString("ExternalAckIconID", Persistence.Library.Instance.AlarmSettings.ExternalAckIconID.ToString());

                xmlw.WriteAttributeString("UndefinedMessageIconID", Persistence.Library.Instance.AlarmSettings.UndefinedMessageIconID.ToString());

                var locRes = Persistence.Library.Instance.AlarmSettings.CovertUndefinedMessage();
                // The undefined-message text is added to the text mapping so its index is valid in
                // Texts.xml.
                int msgTextId = AddTextToTextMappingList(locRes);
                xmlw.WriteAttributeString("UndefinedMessageTextID", msgTextId.ToString());

                var alarms = Project.ActiveProject.GetAlarmChannels();

                // Without alarm channels every view ID is 255 and no Alarm elements follow.
                if (null == alarms || alarms.Count == 0)
                {
                    xmlw.WriteAttributeString("FirstAlarmViewID", UnusedByteValue.ToString());
                    xmlw.WriteAttributeString("FirstMessageViewID", UnusedByteValue.ToString());
                    xmlw.WriteAttributeString("NoActiveAlarmID", UnusedByteValue.ToString());
                    xmlw.WriteAttributeString("NoActiveMessageID", UnusedByteValue.ToString());
                    xmlw.WriteEndElement(); //closing Alarms
                    return;
                }

                var alarmLayers = ControlLayerHandler.GetAlarmLayers();

                int alarmViewID = UnusedByteValue;
                int noActiveAlarmID = UnusedByteValue;
                // Needs at least two alarm layers: the first is the view for no active alarm and
                // the second the detail view. With fewer, both IDs stay 255.
                if (null != alarmLayers && alarmLayers.Count() > 1 && null != alarmLayers.First() && null != alarmLayers.ElementAt(1))
                {
                    noActiveAlarmID = alarmLayers.First().LayerID;
                    alarmViewID = alarmLayers.ElementAt(1).LayerID; //the second layer is the detail
                }

                xmlw.WriteAttributeString("NoActiveAlarmID", noActiveAlarmID.ToString());
                xmlw.WriteAttributeString("FirstAlarmViewID", alarmViewID.ToString());


                // Message layers follow the same two-layer rule and reuse the two local variables.
                var messageLayers = ControlLayerHandler.GetMessageLayers();

                alarmViewID = UnusedByteValue;
                noActiveAlarmID = UnusedByteValue;
                if (null != messageLayers && messageLayers.Count() > 1 && null != messageLayers.First() && null != messageLayers.ElementAt(1))
                {
                    noActiveAlarmID = messageLayers.First().LayerID;
                    alarmViewID = messageLayers.ElementAt(1).LayerID; //the second layer is the detail
                }

                xmlw.WriteAttributeString("NoActiveMessageID", noActiveAlarmID.ToString());
                xmlw.WriteAttributeString("FirstMessageViewID", alarmViewID.ToString());

                // Alarm IDs run on across both calls: channels from GetAlarmChannels(true) come
                // first in their given order, then the rest sorted by key. E.g. 2 and 3 channels
                // get IDs 0-1 and 2-4.
                int count = 0;
                // write the alarm attributes
                WriteAlarmProperties(xmlw, Project.ActiveProject.GetAlarmChannels(true), ref count);
                var orderedAlarms = Project.ActiveProject.GetAlarmChannels(false).OrderBy(channs => channs.Key);
                WriteAlarmProperties(xmlw, orderedAlarms.ToList(), ref count);

                xmlw.WriteEndElement(); //closing Alarms
            }
            catch (Exception ex)
            {
                log.Error("GenerateAlarms: " + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// startIndex is advanced for every channel written, so a second call continues the
        /// numbering. A null or empty list writes nothing.
        /// </summary>
        private void WriteAlarmProperties(XmlTextWriter xmlw, List<Channel> alarmChannels, ref int startIndex)
        {
            if (null == alarmChannels || alarmChannels.Count == 0) return;

            AlarmOutputHandler aoh = new AlarmOutputHandler();

            foreach (Channel chann in alarmChannels)
            {
                // The output element gives the detail layer whose ID becomes LayerRef and whose
                // Symbol item the alarm symbols are rendered onto.
                var outElement = AlarmOutputHandler.GetOutputElement(chann);

                bool isAlarm = AlarmOutputHandler.IsAlarmFunction(chann);

                xmlw.WriteStartElement("Alarm");
                xmlw.WriteAttributeString("ID", startIndex.ToString());
                ++startIndex;

                xmlw.WriteAttributeString("ChannelID", chann.Definition.Number.ToString());
                xmlw.WriteAttributeString("LayerRef", outElement.DetailLayer.LayerID.ToString());

                foreach (AlarmAttributeSetup attr in aoh.Attributes)
                {
                    // Each configured attribute reads the channel parameter of the same name. Text
                    // attributes write a text-mapping index instead of the value; the two
                    // symbol-only types are skipped here because WriteAlarmSymbol writes the
                    // symbols below.
                    string val = chann.GetDevParameterValue(attr.Name);

                    var attrValue = attr.ConvertValue(val);

                    switch (attr.Type)
                    {
                        case AlarmParamType.Text:
                            LocalizedResource texts = chann.GetDevParameterLocalizedValue(attr.Name);
                            // A missing localized text still gets a mapping index, for an empty
                            // resource, so the attribute is always present.
                            if (null == texts)
                                texts = new LocalizedResource();
                            int id = AddTextToTextMappingList(texts);

                            xmlw.WriteAttributeString(attr.Name, id.ToString());
                            break;

                        case AlarmParamType.SymbolOnlyForMessage:
                            break;

                        case AlarmParamType.SymbolOnlyForAlarm:
                            break;

                        case AlarmParamType.Time:
                        case AlarmParamType.Numerical:
                        default:
                            xmlw.WriteAttributeString(attr.Name, attrValue);
                            break;
                    }
                }

                // AlarmSymbol is rendered only for alarm functions and the two value symbols only
                // for the others; the unrendered ones are still written, as 65535.
                WriteAlarmSymbol(xmlw, AlarmParamName.AlarmSymbol.ToString(), isAlarm, chann, outElement, aoh);
                WriteAlarmSymbol(xmlw, AlarmParamName.AlarmSymbolValue0.ToString(), !isAlarm, chann, outElement, aoh);
                WriteAlarmSymbol(xmlw, AlarmParamName.AlarmSymbolValue1.ToString(), !isAlarm, chann, outElement, aoh);

                xmlw.WriteEndElement();
            }
        }
        
        
        /// <summary>
        /// Renders the named symbol onto the detail layer's Symbol item and writes the resulting
        /// picture ID. If the condition is false or the layer has no Symbol item, the attribute is
        /// still written with 65535.
        /// </summary>
        private void WriteAlarmSymbol(XmlTextWriter xmlw, string symbolParam, bool condition, Channel c, AlarmOutputElement elem, AlarmOutputHandler handler)
        {
            AlarmAttributeSetup attr = handler.GetAttribute(symbolParam);
            string symbolName = attr.ConvertValue(c.GetDevParameterValue(symbolParam));

            int symbolId = UnusedUINT16;
            bool isLanguageDependent = false;
            
            if (condition)
            {
                LayerItem li = elem.DetailLayer.GetItem("Symbol");
                if (null != li)
                {
                    Symbol symbol = Project.ActiveProject.ActiveSkin.FindAlarmSymbol(symbolName);
                    LocalizedResource texts = CreateButton(li, IconType.Default, null, symbol, null, false, null);
                    AddPictureToMapping(li, texts, MappingPictureIDs.PictureType.Default, new MappingPictureIDs.PictureType[0]);
                    // Read back at once because all three symbol calls use the same layer item, so
                    // each AddPictureToMapping overwrites that item's Default entry.
                    symbolId = _LayerItemsPictureIDs.GetId(li, MappingPictureIDs.PictureType.Default, out isLanguageDependent);
                }
            }
            xmlw.WriteAttributeString(symbolParam, symbolId.ToString());
        }

        /// <summary>
        /// Writes heating layer IDs, fixed LED colour and gamma values and the skin's progress
        /// colours to GlobalData.xml; errors are logged and rethrown and the writer is closed in
        /// finally.
        /// </summary>
        private void CreateGlobalData(string file)
        {
            XmlTextWriter xmlw = null;
            try
            {
                xmlw = new XmlTextWriter(file, Encoding.UTF8);
                xmlw.Formatting = Formatting.Indented;

                xmlw.WriteStartElement("GlobalData");

                // The Heating element is opened by the first template key that has a layer; keys
                // before it are left out and later missing ones are written as 255. E.g. with only
                // HeatingOperations present, HeatingLayerID is absent, HeatingOperationsLayerID is
                // its ID and PermanentBuildingProtectionLayerID is 255.
                bool started = false;

                string[] globalLayers = { "Heating", "HeatingOperations", "PermanentBuildingProtection" };

                foreach (var tkey in globalLayers)
                {
                    Layer l = Project.ActiveProject.GetLayerByTemplateKey(tkey);
                    int id = UnusedByteValue;

                    if (null != l)
                    {
                        id = l.LayerID;

                        if (!started)
                        {
                            xmlw.WriteStartElement("Heating");
                            started = true;
                        }
                    }
                    if (started)
                    {
                        xmlw.WriteAttributeString(tkey + "LayerID", id.ToString());
                    }
                }
                if (started)
                {
                    xmlw.WriteEndElement();
                }

                xmlw.WriteStartElement("LedColor");
                xmlw.WriteAttributeString("Red", "0");
                xmlw.WriteAttributeString("Green", "0");
                xmlw.WriteAttributeString("Blue", "0");
                xmlw.WriteAttributeString("StandbyRed", "0");
                xmlw.WriteAttributeString("StandbyBlue", "0");
                xmlw.WriteAttributeString("StandbyGreen", "0");
                xmlw.WriteEndElement();

                xmlw.WriteStartElement("ProgressBar");
                // The progress colours are taken from the skin as hex strings, the same colours
                // DrawProgressIndicator uses for previews.
                xmlw.WriteAttributeString("ActiveForeColor", ActiveSkin.HexProgressActiveForeColor);
                xmlw.WriteAttributeString("InactiveForeColor", ActiveSkin.HexProgressInactiveForeColor);
                xmlw.WriteAttributeString("BackColor", ActiveSkin.HexProgressBackColor);
                xmlw.WriteEndElement();

                xmlw.WriteStartElement("Gamma");
                xmlw.WriteAttributeString("GAMMA_TOP_BOTTOM_CONTROL_R", "3F8F");
                xmlw.WriteAttributeString("GAMMA_TOP_BOTTOM_CONTROL_G", "3F8F");
                xmlw.WriteAttributeString("GAMMA_TOP_BOTTOM_CONTROL_B", "3F8F");
                xmlw.WriteAttributeString("GAMMA_CONTROL_R_12", "FFFF");
                xmlw.WriteAttributeString("GAMMA_CONTROL_R_34", "FFFF");
                xmlw.WriteAttributeString("GAMMA_CONTROL_G_12", "FFFF");
                xmlw.WriteAttributeString("GAMMA_CONTROL_G_34", "FFFF");
                xmlw.WriteAttributeString("GAMMA_CONTROL_B_12", "FFFF");
                xmlw.WriteAttributeString("GAMMA_CONTROL_B_34", "FFFF");
                xmlw.WriteEndElement();

                xmlw.WriteEndElement();

            }
            catch (Exception ex)
            {
                log.Error("CreateGlobalData: ", ex);
                throw;
            }
            finally
            {
                if (null != xmlw)
                {
                    xmlw.Close();
                }
            }
        }

        private void CreateSzenarios(string file)
        {
            XmlTextWriter xmlw = null;
            try
            {
                xmlw = new XmlTextWriter(file, Encoding.UTF8);
                xmlw.Formatting = Formatting.Indented;
                GenerateSzenarios(xmlw);
            }
            catch (Exception ex)
            {
                log.Error("CreateSzenarios: ", ex);
                throw;
            }
            finally
            {
                if (null != xmlw)
                {
                    xmlw.Close();
                }
            }
        }

        /// <summary>
        /// Writes one Szenario per consistent scene that has used channels, each with one
        /// SzenarioEntry per function value that is set. The scene key is the ID, the same key
        /// timing entries use as Value.
        /// </summary>
        private void GenerateSzenarios(XmlTextWriter xmlw)
        {
            xmlw.WriteStartElement("Szenarios");
            xmlw.WriteComment("Defined Szenarios");

            ObservableCollection<Scene> scenes = Project.ActiveProject.GetScenesWithUsedChannels();
            foreach (Scene scene in scenes)
            {
                if (null == scene) continue;
                if(false == scene.IsConsistent()) continue;

                xmlw.WriteStartElement("Szenario");
                xmlw.WriteAttributeString("ID", scene.Key);

                // A scene without a channel list still gets an empty Szenario element.
                if (null == scene.Channels)
                {
                    xmlw.WriteEndElement();
                    continue;
                }

                foreach (ChannelValue chanVal in scene.Channels)
                {
                    // Channel values not marked as used are skipped.
                    if (!chanVal.IsUsed) continue;

                    
                    // An unknown channel key aborts the whole generation instead of skipping the
                    // entry.
                    Channel channel = Project.ActiveProject.GetChannel(chanVal.ChannelKey);
                    if (null == channel)
                    {
                        throw new Exception("Invalid channel '" + chanVal.ChannelKey + "'!");
                    }

                    // Only functions the channel marks for scene use count, and each needs a
                    // stored value with the same key and a non-null value. Entries follow the
                    // channel's function order, not the order of the stored values.
                    IEnumerable<Function> functionsOfChannel = channel.GetFunctionsUsedInScene();
                    foreach (Function fc in functionsOfChannel)
                    {
                        Function setValueFunction = null;
                        foreach (var functionValue in chanVal.FunctionValues)
                        {
                            if (null == functionValue.Val)
                            {
                                continue;
                            }

                            if (! functionValue.FunctionKey .Equals(fc.Key))
                                continue;

                            setValueFunction = fc;

                            xmlw.WriteStartElement("SzenarioEntry");

                            var comObj = setValueFunction.GetBCUComObject("WriteComObj");
                            // A missing write or read object is written as 255 and only logged, so
                            // the entry stays complete.
                            if (null != comObj)
                            {
                                xmlw.WriteAttributeString("WriteComID", comObj.Number.ToString());
                            }
                            else
                            {
                                xmlw.WriteAttributeString("WriteComID", UnusedComObjId.ToString());
                                string s = string.Format("BCU type=WriteComObj not available for channel={2} function={0} scene={1}",setValueFunction.Key, scene.Key, channel.Key);
                                log.Error("GenerateSzenarios: " + s);
                            }


                            comObj = setValueFunction.GetBCUComObject("ReadComObj");
                            if (null != comObj)
                            {
                                xmlw.WriteAttributeString("ReadComID", comObj.Number.ToString());
                            }
                            else
                            {
                                xmlw.WriteAttributeString("ReadComID", UnusedComObjId.ToString());
                                string s = string.Format("BCU type=ReadComObj not available for channel={2} function={0} scene={1}", setValueFunction.Key, scene.Key, channel.Key);
                                log.Error("GenerateSzenarios: " + s);
                            }

                            // Data uses the same conversion as channel time switch values;
                            // TypeForGenerator throws when no type can be derived for the
                            // function.
                            var convValue = ConvertFunctionValue(functionValue, setValueFunction, false);
                            xmlw.WriteAttributeString("Data", convValue);
                            var convType = ConvertFunctionValueType(setValueFunction, channel);
                            xmlw.WriteAttributeString("TypeForGenerator", convType);

                            xmlw.WriteEndElement();
                        }
                    }
                }
                xmlw.WriteEndElement();
            }
            xmlw.WriteEndElement();//Szenarios

        }

        /// <summary>
        /// Writes one MenuItemCollection per layer. The root is opened before the try, and closing
        /// the root and the writer in finally means the file is finished and released even when a
        /// layer fails; the exception then continues to the caller.
        /// </summary>
        private void CreateMenuStructure(string file)
        {
            XmlTextWriter xmlw = new XmlTextWriter(file, Encoding.UTF8);
            xmlw.Formatting = Formatting.Indented;

            xmlw.WriteStartElement("MenuStructure");

            try
            {
                // Sorting by ID puts top layers first, then alarm, message and remaining layers,
                // the order ComputeLayerIDs gave them.
                var ordered = new ObservableCollection<Layer>(from l in _Layers orderby l.LayerID select l);

                foreach (Layer cobj in ordered)
                {
                    GenerateMenuStructure(cobj, xmlw);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                xmlw.WriteEndElement();
                xmlw.Close();
            }
        }

        /// <summary>
        /// Lists the language-independent pictures first, then each language's pictures under a
        /// comment. Each ID is the item index plus the base offset the handler reports for that
        /// group, the same offset UsedLanguages.xml writes as BitmapBaseOffset.
        /// </summary>
        private void CreatePictureMapping(string fileName)
        {
            XmlTextWriter xmlw = null;
            try
            {
                xmlw = new XmlTextWriter(fileName, Encoding.UTF8);
                xmlw.Formatting = Formatting.Indented;
                xmlw.WriteStartElement("Pictures");

                xmlw.WriteComment("Language Independent");
                var list = _PictureMappingHandler.GetMappingNoLanguage();
                int baseOffset = Convert.ToInt32(_PictureMappingHandler.GetBaseOffset(""));
                WritePictureMappingFromList(xmlw, list, baseOffset);
                foreach (string lang in _PictureMappingHandler.Languages)
                {
                    xmlw.WriteComment(lang);

                    list = _PictureMappingHandler.GetMappingForLanguage(lang);
                    baseOffset = Convert.ToInt32(_PictureMappingHandler.GetBaseOffset(lang));
                    WritePictureMappingFromList(xmlw, list, baseOffset);
                }
                xmlw.WriteEndElement();
            }
            catch (Exception ex)
            {
                log.Error("CreatePictureMapping: " + ex.Message);
                throw;
            }
            finally
            {
                if (null != xmlw)
                {
                    xmlw.Close();
                }
            }
        }

        /// <summary>
        /// Writes entries in ascending index order. Absolute paths are made relative to the output
        /// folder, and paths starting with '.' are taken as already relative. E.g. index 3 with
        /// offset 100 is written as id 103.
        /// </summary>
        private void WritePictureMappingFromList(XmlTextWriter xmlw, SortedDictionary<int, MappingItem> list, int baseOffset)
        {
            foreach (var item in list.Values)
            {
                string relPath;
                if (!item.Info.StartsWith("."))
                {
                    relPath = Utils.RelativePathTo(OutputPath, item.Info);
                }
                else
                {
                    relPath = item.Info; //if we find a dot then there is already a relative path
                }
               
                xmlw.WriteStartElement("Picture");
                xmlw.WriteAttributeString("name", relPath);
                xmlw.WriteAttributeString("id", (item.ID + baseOffset).ToString());
                xmlw.WriteEndElement();
            }
        }



        /// <summary>
        /// Writes the texts language by language in index order. No id attribute is written, so an
        /// entry is identified only by its position in its language block.
        /// </summary>
        private void CreateTextMapping(string file)
        {
            XmlTextWriter xmlw = null;
            try
            {
                xmlw = new XmlTextWriter(file, Encoding.UTF8);
                xmlw.Formatting = Formatting.Indented;

                xmlw.WriteStartElement("Texts");

                foreach (string lang in _TextMappingHandler.Languages)
                {
                    xmlw.WriteComment(lang);
                    var list = _TextMappingHandler.GetMappingForLanguage(lang);
                    foreach (var item in list.Values)
                    {
                        xmlw.WriteStartElement("Text");
                        xmlw.WriteAttributeString("value", item.Info);
                        xmlw.WriteEndElement();
                    }
                }

                xmlw.WriteEndElement();
            }
            catch (Exception ex)
            {
                log.Error("CreateTextMapping: " + ex.Message);
                throw;
            }
            finally
            {
                if (null != xmlw)
                {
                    xmlw.Close();
                }
            }
        }

        /// <summary>
        /// Lists each mapped language with its project index and the bitmap and text base offsets
        /// for it. A mapped language missing from the project throws.
        /// </summary>
        private void CreateUsedLanguages(string file)
        {

            XmlTextWriter xmlw = null;
            try
            {
                xmlw = new XmlTextWriter(file, Encoding.UTF8);
                xmlw.Formatting = Formatting.Indented;

                xmlw.WriteStartElement("UsedLanguages");

                foreach (string lang in _TextMappingHandler.Languages)
                {
                    Language l = Project.ActiveProject.GetLanguage(lang);
                    // Every mapped language must exist in the project. The exception is logged
                    // below and ends the generation.
                    if (null == l)
                    {
                        throw new Exception("Project does not have a language with id=" + lang + "!");
                    }
                    xmlw.WriteStartElement("Language");
                    xmlw.WriteAttributeString("Name", lang);
                    xmlw.WriteAttributeString("ID", l.Index.ToString());
                    xmlw.WriteAttributeString("BitmapBaseOffset", _PictureMappingHandler.GetBaseOffset(lang));
                    xmlw.WriteAttributeString("TextBaseOffset", _TextMappingHandler.GetBaseOffset(lang));
                    xmlw.WriteEndElement();
                }

                xmlw.WriteEndElement();
            }
            catch (Exception ex)
            {
                log.Error("CreateUsedLanguages: " + ex.Message);
                throw;
            }
            finally
            {
                if (null != xmlw)
                {
                    xmlw.Close();
                }
            }
        }



        /// <summary>
        /// Runs the converter on the XML files and bitmaps in the output folder in a fixed order:
        /// pictures are processed before the icon binary, communication objects before their
        /// binary. Any converter error is wrapped, and in development mode the stack trace is added
        /// to the message.
        /// </summary>
        private void CreateBinaries()
        {
            try
            {
                IconConverter.IconConverter iconConverter = new IconConverter.IconConverter();
                iconConverter.Version = IconConverter.Version.RasareB;

                // Almost every converter input and output points at the output folder itself; the
                // binaries go to Bin and the menu, scene and language files are named explicitly.
                RoomControllerPath pathes = new RoomControllerPath(
                    OutputPath + "Bin\\",
                    OutputPath + "MenuStructure.xml",
                    OutputPath,
                    OutputPath,
                    OutputPath,
                    OutputPath,
                    OutputPath + "Szenarios.xml",
                    OutputPath,
                    OutputPath,
                    OutputPath,
                    OutputPath,
                    OutputPath + "UsedLanguages.xml");

                // Ensures the converter's output folder exists; CreateDirectory does nothing for a
                // folder that already exists.
                Directory.CreateDirectory(pathes.Output);

                iconConverter.ProcessPictures(pathes);
                iconConverter.WriteIconBinary(pathes);

                iconConverter.ProcessCommunicationObjectsBinary(pathes);
                iconConverter.WriteMenuBinary(pathes);
                iconConverter.WriteTextBinary(pathes);
                iconConverter.WriteCommunicationObjectsBinary(pathes);
                iconConverter.WriteSzenarios(pathes);
                iconConverter.WriteGlobalData(pathes);
                iconConverter.WriteTimingBinary(pathes);
                iconConverter.WriteAlarmsBinary(pathes);

                // Only a full output run packs the files of the output folder into rcconfig.bin,
                // encoded with the project's config encoder.
                if (GenerationMode.Output.Equals(_workingMode))
                {
                    iconConverter.BinFilePacker.AddFromDir(pathes.Output);
                    iconConverter.BinFilePacker.PackToFile(Path.Combine(pathes.Output, "rcconfig.bin"), Project.ActiveProject.ConfigEncoder );
                }
            }
            catch(Exception ex)
            {
                if (WorkspaceOptions.DevelopmentMode)
                {
                    throw new Exception("IconConverter exception\n" + ex.StackTrace + "\n", ex);
                }
                else
                {
                    throw new Exception("IconConverter exception", ex);
                }
            }

            // do not copy to simulation
            if (!GenerationMode.Output.Equals(_workingMode))
                return;

            // Kopieren auf SD-Card
            try
            {
                // A failed copy does not fail the run; it only leaves IsDataCopiedToSDcard false
                // for the caller to check.
                CopyFileToSDcard();
                IsDataCopiedToSDcard = true;
            }
            catch (Exception)
            {
                IsDataCopiedToSDcard = false;
            }
        }


        /// <summary>
        /// The skin's base path with a trailing separator, so file names from DefaultSymbols.xml
        /// can be appended directly.
        /// </summary>
        private string GetSkinDirectory()
        {
            string skinImagesPath = ActiveSkin.BasePath;
            if (!skinImagesPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                skinImagesPath = skinImagesPath + Path.DirectorySeparatorChar;
            }
            return skinImagesPath;
        }


        /// <summary>
        /// Copies the generated files to each removable drive that carries the marker file. With no
        /// marked drive but some removable ones, the user picks drives in a dialog. It throws when
        /// nothing was copied, e.g. with no removable drive, a cancelled dialog or every file on
        /// the skip list.
        /// </summary>
        private void CopyFileToSDcard()
        {
            if (!GenerationMode.Output.Equals(_workingMode))
                return;
            
            bool totalCopied = false;
            try
            {
                List<DriveInfo> foundCards = new List<DriveInfo>();
                List<DriveInfo> confirmedCards = new List<DriveInfo>();
                foreach (DriveInfo di in DriveInfo.GetDrives())
                {
                    if (DriveType.Removable == di.DriveType)
                    {
                        foundCards.Add(di);

                        if (File.Exists(di.RootDirectory + File_ProgrammingCardInfo))
                        {
                            confirmedCards.Add(di);
                        }
                    }
                }

                // The dialog only appears when no removable drive carries the marker; marked
                // drives are used without asking.
                if (0 == confirmedCards.Count)
                {
                    if (foundCards.Count > 0)
                    {
                        DriveSelector ds = new DriveSelector();
                        ds.DataContext = foundCards;
                        // If the dialog is not confirmed the list stays empty, nothing is copied
                        // and the method throws.
                        bool? res = ds.ShowDialog();
                        if (true == res)
                        {
                            confirmedCards = ds.Drives;

                            foreach (var card in confirmedCards)
                            {
                                FileInfo fi = new FileInfo(card.RootDirectory + File_ProgrammingCardInfo);
                                // Creates the empty marker file so the drive is found without the
                                // dialog next time.
                                fi.Create().Close();
                            }
                        }
                    }
                }

                foreach (var card in confirmedCards)
                {
                    try
                    {
                        // Deletes any old rc.bin on the card first; a failed delete, e.g. when the
                        // file is absent, is ignored.
                        File.Delete(card.RootDirectory + "rc.bin");
                    }
                    catch { }

                    List<FileInfo> dataFiles = new List<FileInfo>();
                    // With packing on, only rcconfig.bin is copied; otherwise every file in Bin
                    // except the packed one.
                    if (Persistence.Library.Instance.ProjectOutputOptions.PackBinFiles)
                    {
                        dataFiles.Add(new FileInfo(OutputPath + @"\Bin\rcconfig.bin"));
                    }
                    else
                    {
                        // send all files except for the packed one
                        string[] dataStrings = Directory.GetFiles(OutputPath + @"\Bin");
                        foreach (string s in dataStrings)
                        {
                            if (s.Contains("rcconfig.bin"))
                                continue;
                            dataFiles.Add(new FileInfo(s));
                        }
                    }
                    foreach (FileInfo fi in dataFiles)
                    {
                        // Names on the skip list are never copied; if all are skipped, totalCopied
                        // stays false and the method throws.
                        if (Persistence.Library.Instance.ProjectOutputOptions.SkipInputBinFiles.Contains(fi.Name))
                            continue;
                        File.Copy(fi.FullName, card.RootDirectory + fi.Name, true);
                          totalCopied =true;
                    }
                    

                    // Copy also the firmware
                    if (null != Persistence.Library.Instance.DefaultFirmware && 
                        false == Persistence.Library.Instance.ProjectOutputOptions.SkipInputBinFiles.Contains("rc.bin"))
                    {
                          // The firmware is unpacked onto the card root unless rc.bin is on the
                          // skip list. This runs per card and sets the firmware flag even if no
                          // data file was copied.
                          FirmwarePacker fp = new FirmwarePacker();
                          fp.UnpackToDir(Persistence.Library.Instance.DefaultFirmware.Content, card.RootDirectory.FullName);
                          IsFirmwareCopiedToSDcard = true;
                    }
                }
                if (!totalCopied) throw new Exception ("Nothing copied to SD-Card");
            }
            catch (Exception ex)
            {
                // Every failure, including the nothing-copied case, reaches the caller wrapped as
                // a copy error.
                throw new Exception("Error while copy.", ex);
            }
        }


        /// <summary>
        /// Scales a percentage string to 0-255 by truncation: "50" gives 127 (127.5 cut) and "100"
        /// gives 255. Null or unparsable input gives 0. Values above 100 are not clamped, so "120"
        /// gives 306.
        /// </summary>
        private int To255(string value)
        {
            if (null != value)
            {
                try
                {
                    double n = Convert.ToDouble(value);
                    return (int)((n / 100d) * 255d);
                }
                catch
                {
                }
            }
            return 0;
        }

        /// <summary>
        /// Picks the converter data type. A fixed TypeForGenerator in the value format wins;
        /// otherwise the channel parameter named by DependencyType is read and its value looked up
        /// in DependencyTypeValues. Every path that finds no entry throws.
        /// </summary>
        private string ConvertFunctionValueType(Function fc, Channel channel)
        {
            FunctionValueFormat fvf = Persistence.Library.Instance.GetFunctionValueFormat(fc.TypeKey);

            if (null == fvf)
            {
                throw new Exception("Data type for generator is not specified for function type=" + fc.TypeKey + "!");
            }
            if (!string.IsNullOrEmpty(fvf.TypeForGenerator))
            {
                return fvf.TypeForGenerator;
            }

            // otherwise take the value from a device parameter
            if (null != channel)
            {
                if (!string.IsNullOrEmpty(fvf.DependencyType))
                {
                    var depValue = channel.GetDevParameter(fvf.DependencyType);
                    if (null != depValue)
                    {
                        if (null != fvf.DependencyTypeValues)
                        {
                            string val = depValue.Value;
                            string genType;
                            if (fvf.DependencyTypeValues.TryGetValue(val, out genType))
                            {
                                return genType;
                            }

                            // otherwise scream error
                            throw new Exception("DependencyType=" + fvf.DependencyType + "\nThere is no <DependencyTypeValue> definition for value=" + val + "!");
                        }
                    }
                }
            }

            // if nothing else is specified, scream error
            throw new Exception("Data type for generator is not specified for function type=" + fc.TypeKey + "!");
        }

        /// <summary>
        /// Converts a stored function value to the string the converter expects, by the value
        /// format's conversion type (Number when there is no format). Boolean gives the raw value,
        /// or "0" for null, or "True"/"False" when returnBoolName is set, "1" being true. Percent
        /// is scaled by To255, e.g. "50" gives "127". Anything else goes through
        /// Utils.ConvertNumberValue, and null stays null.
        /// </summary>
        private string ConvertFunctionValue(ChannelFunctionValue val, Function fc, bool returnBoolName)
        {

            FunctionValueConversionType type = FunctionValueConversionType.Number;

            FunctionValueFormat fvf = Persistence.Library.Instance.GetFunctionValueFormat(fc.TypeKey);

            if (null != fvf)
            {
                type = fvf.ConversionType;
            }

            string result = "";

            switch (type)
            {

                case FunctionValueConversionType.Boolean:
                    if (returnBoolName)
                    {
                        bool b = ("1".Equals(val.Val) ? true : false);
                        result = b.ToString();
                        break;
                    }
                    result = val.Val == null ? "0" : val.Val.ToString();
                    break;

                case FunctionValueConversionType.Percent:
                    result = To255(val.Val).ToString();
                    break;

                default:
                    result = val.Val;
                    if (null != result)
                    {
                        result = Utils.ConvertNumberValue(result);
                    }
                    break;

            }
            return result;
        }


        /// <summary>
        /// berechnet Speicherbedarf über alle Binärdateien im Output-Verzeichnis
        /// </summary>
        /// <returns></returns>
        public float GetUsedOutputMemory()
        {
            // Sums the sizes of the Bin files of the last run in whole KiB per file, skipping
            // rcconfig.bin and names on the ignore list. Integer division drops each remainder:
            // files of 1500 and 900 bytes add 1 + 0 = 1. OutputPath is only set by Generate, so a
            // run must come first.
            float result=0;

            var files = new List<string>();
            files.AddRange(Directory.GetFiles(OutputPath + @"\Bin"));
            foreach (var f in files)
            {
                FileInfo fi = new FileInfo(f);

                if (Persistence.Library.Instance.ProjectOutputOptions.IgnoreOnMemoryCalc.Contains(fi.Name))
                    continue;

                if ("rcconfig.bin".Equals(fi.Name))
                    continue;
                result += fi.Length / 1024;
            }
            return result;
        }

        /// <summary>
        /// Writes TextID, the optional XT/YT text position and FontID for a menu item. A text index
        /// is taken only for static and dynamic text controls, or for items without control type
        /// when text is not rendered into bitmaps. Dynamic text always gets a position, even
        /// without a text index.
        /// </summary>
        private void WriteMenuItemText(XmlTextWriter xmlw, LayerItem layerItem)
        {
            if (null == layerItem) return;

            bool isFunctionName = false;
            if (false == layerItem.Ignore && layerItem.IsTextRequired)
            {
                if (null != layerItem.ControlType)
                {
                    if (ControlType.StaticText.Equals(layerItem.ControlType.ID))
                    {
                        isFunctionName = true;
                    }
                    else if (ControlType.DynamicText.Equals(layerItem.ControlType.ID))
                    {
                        isFunctionName = true;
                    }
                }
                else
                {
                    // If not written in bitmap yet.
                    if (!IsButtonTextInBitmap)
                    {
                        isFunctionName = true;
                    }
                }
            }

            SkinItemSetting settings = GetItemSettings(layerItem);
            if (null != settings && null != settings.Font)
            {
                if (null == settings)
                {
                    throw new Exception("No skin item settings found!");
                }
            }

            bool isDynamicTemp = (layerItem.ControlType != null && ControlType.DynamicText.Equals(layerItem.ControlType.ID));

            bool writtenAttribute = false;

            int textIndex = UnusedUINT16;

            if (isFunctionName)
            {
                textIndex = AddTextToTextMappingList(layerItem.Texts);
                writtenAttribute = true;
            }
            else
            {
                if (isDynamicTemp)
                {
                    writtenAttribute = true;
                }
            }

            // TextID is always written; it is 65535 when the device has no text to draw.
            xmlw.WriteAttributeString("TextID", textIndex.ToString());

            if (writtenAttribute)
            {
                int posX = UnusedUINT16;
                
                //if the text is centered it should remain centered
                if (false == SkinTextAlign.Center.Equals(settings.TextAlign))
                {
                    // Otherwise the absolute X is the item X plus its text offset, e.g. 40 + 6 =
                    // 46; centered text keeps 65535 in XT.
                    posX = layerItem.X + layerItem.XText;
                }

                xmlw.WriteAttributeString("XT", posX.ToString());
                // Y is always absolute, e.g. item Y 100 plus YText 12 gives 112.
                int posY = layerItem.Y + layerItem.YText;
                xmlw.WriteAttributeString("YT", posY.ToString());
            }

            int fontId = settings.Font.FontID;
            // A progress setup for the item's function replaces the skin font, except for ignored
            // items and dynamic text.
            if (false == layerItem.Ignore && false == isDynamicTemp)
            {
                SkinProgress progressInfo = _displaySettings.GetProgressInfo(layerItem.Function, layerItem.Type);
                if (null != progressInfo)
                {
                    fontId = progressInfo.Font.FontID;
                }
            }
            xmlw.WriteAttributeString("FontID", fontId.ToString());
        }
        
        /// <summary>
        /// True when the item's function asks to be simulated; ignored items and items without a
        /// function count as not simulated. Simulated items are written with FunctionID 0 and
        /// control type 1.
        /// </summary>
        private bool SimulateFunction(LayerItem layerItem)
        {
             Function func = layerItem.Ignore ? null : layerItem.Function;
             return null != func ? func.ControlGetSetting(ControlTypeFunctionSetting.SimulateFunction) : false;
        }

        /// <summary>
        /// Definiert, welche Zuordnung und Parameter einer Funktion im Flash gespeichert wird
        /// Wenn der Eintrag bei Funktionen weggelassen wird, wird nichts im Flash abgelegt
        /// </summary>
        private void WriteMenuItemFunctionData(XmlTextWriter xmlw, LayerItem layerItem)
        {
            // A null item writes nothing. A simulated, ignored or function-less item is written
            // with FunctionID 0, both object numbers 255 and FunctionParam 0, and nothing else.
            if (null == layerItem) return;

            int functionID = 0;
            Function crtfunction = null;
            bool isSimulated = SimulateFunction(layerItem);
            
            if (false == isSimulated)
            {
                crtfunction = layerItem.Ignore ? null : layerItem.Function;
                if (null != crtfunction)
                {
                    functionID = (int)crtfunction.FunctionType.ID;
                }
            }

            xmlw.WriteAttributeString("FunctionID", functionID.ToString());

            if (null == crtfunction || null == crtfunction.FunctionType)
            {
                xmlw.WriteAttributeString("WriteComObj", UnusedComObjId.ToString());
                xmlw.WriteAttributeString("ReadComObj", UnusedComObjId.ToString());
                xmlw.WriteAttributeString("FunctionParam", "0");
                return;
            }

            // Records every attribute name written, so the fallback WriteComObj, ReadComObj and
            // FunctionParam attributes are only added when nothing wrote them yet.
            List<string> priorityAttr = new List<string>();

            if (null != crtfunction.BCUComObjects)
            {
                foreach (var comObj in crtfunction.BCUComObjects)
                {
                    int num = comObj.Number;
                    // Each communication object becomes an attribute named after its object type,
                    // e.g. WriteComObj="12".
                    xmlw.WriteAttributeString(comObj.ComObjectType, num.ToString());
                    priorityAttr.Add(comObj.ComObjectType);
                }
            }

            if (false == priorityAttr.Contains("WriteComObj"))
            {
                xmlw.WriteAttributeString("WriteComObj", UnusedComObjId.ToString());
            }
            
            if (false == priorityAttr.Contains("ReadComObj"))
            {
                xmlw.WriteAttributeString("ReadComObj", UnusedComObjId.ToString());
            }

            if (null != crtfunction.FunctionType)
            {
                switch (crtfunction.FunctionType.ID)
                {

                    // ChangeLayer targets the home layer's ID when its Target parameter is "Home",
                    // else the item's target layer; an item with neither aborts generation.
                    case FunctionIDs.ChangeLayer:
                        priorityAttr.Add("FunctionParam");
                        Parameter para = crtfunction.GetParameter("Target");
                        if (null != para && para.Value.Equals("Home"))
                        {
                            xmlw.WriteAttributeString("FunctionParam", Project.ActiveProject.GetHomeLayer().LayerID.ToString());
                        }
                        else
                        {
                            if (null != layerItem.TargetLayer)
                            {
                                xmlw.WriteAttributeString("FunctionParam", layerItem.TargetLayer.LayerID.ToString());
                            }
                            else
                            {
                                throw new Exception("Target layer not defined (item=" + layerItem.Key + ")!");
                            }
                        }
                        break;

                    // Numbering continues over all layers of a run, unlike the forcible control
                    // counter below.
                    case FunctionIDs.AlarmAcknowledge:
                        priorityAttr.Add("FunctionParam");
                        xmlw.WriteAttributeString("FunctionParam", _AlarmAcknowledgeItemCounter.ToString());
                        _AlarmAcknowledgeItemCounter++;
                        break;

                    case FunctionIDs.AlarmEmbed:
                        break;

                    // GenerateMenuStructure resets this counter at the start of each layer.
                    case FunctionIDs.ForcibleControlDetail:
                        priorityAttr.Add("FunctionParam");
                        xmlw.WriteAttributeString("FunctionParam", _ForcibleControlDetailCounter.ToString());
                        _ForcibleControlDetailCounter++;
                        break;

                    case FunctionIDs.MessageEblemd:
                        break;

                }
            }
            
            if (null != crtfunction.Parameters)
            {
                // Function parameters are written under their own names, after FunctionParam and
                // the object numbers.
                foreach (Parameter p in crtfunction.Parameters)
                {
                    xmlw.WriteAttributeString(p.Name, p.Value);
                    priorityAttr.Add(p.Name);
                }
            }


            string channelId = "";
            Channel referenceChannel = null;
            if (null != layerItem.FunctionDataReference)
            {
                referenceChannel = layerItem.FunctionDataReference as Channel;
                if (null != referenceChannel)
                {
                    channelId = referenceChannel.Definition.Number.ToString();
                }
            }

            string name = crtfunction.TypeKey;
            List<OutputParameter> list;
            
                            
            // Output parameters configured for the function type. Fixed ones write their value;
            // computed ones read the referenced channel's parameter and write
            // Description|MaxLength|value|type number, e.g. "Label|20|42|1", plus the bare value
            // under SecondName when set. Computed ones are skipped without a referenced channel.
            if (RCEdit.Persistence.Library.Instance.OutputParameters.TryGetValue(name, out list))
            {
                //compute the corect value of the output paramters

                if (null != list)
                {
                    foreach (var op in list)
                    {
                        string tmp = UnusedComObjId.ToString();
                        string tmp2 = UnusedComObjId.ToString();
                        if (!op.ComputeValue)
                        {
                            tmp = op.Value;
                            tmp2 = op.Value;
                        }
                        else
                        {
                            if (null == referenceChannel)
                            {
                                continue;

                            }

                            ParameterBaseType type;
                            var tmp3 = referenceChannel.GetDevParameterValue(op.Source, UnusedComObjId.ToString(), true, out type);

                            tmp = op.Description + "|" + op.MaxLength + "|" + tmp3 + "|" + ((int)type);
                            tmp2 = tmp3;
                        }

                        xmlw.WriteAttributeString(op.Name, tmp);
                        priorityAttr.Add(op.Name);

                        if (op.IsSecondName)
                        {
                            xmlw.WriteAttributeString(op.SecondName, tmp2);
                            priorityAttr.Add(op.SecondName);
                        }
                    }
                }
            }

            // ChannelID is always present, empty when no channel is referenced.
            if (string.IsNullOrEmpty(channelId))
            {
                channelId = "";
            }
            xmlw.WriteAttributeString("ChannelID", channelId);

            if (! priorityAttr.Contains("FunctionParam"))
            {
                xmlw.WriteAttributeString("FunctionParam", "0");
            }

            // Progress attributes come from the current layer's display settings; items without a
            // progress setup get none.
            if (null == _displaySettings)
            {
                throw new Exception("No skin available.");
            }
            SkinProgress progressData = _displaySettings.GetProgress(crtfunction, layerItem.Type);
            if (null != progressData)
            {
                xmlw.WriteAttributeString("ProgressX", progressData.XOffset.ToString());
                xmlw.WriteAttributeString("ProgressY", progressData.YOffset.ToString());
                xmlw.WriteAttributeString("ProgressWidth", progressData.ProgressWidth.ToString());
                xmlw.WriteAttributeString("ProgressHeight", progressData.ProgressHeight.ToString());
            }
        }

        private void ComputesTextPosition(LayerItem layerItem)
        {
            // Offsets are reset first so items skipped below keep 0, which WriteMenuItemText and
            // DrawTextToButton then use.
            layerItem.XText = 0;
            layerItem.YText = 0;

            //it is not supposed to compute the text position for layers for preview-out
            if (_Preview && false == layerItem.IsValidForPreview()) return;

            if (layerItem.Ignore || layerItem.ControlType == null || layerItem.Function == null) return;

            // Items with a control type and function take the skin's text offsets. A negative Y
            // offset counts from the bottom: item height 60 with offset -14 gives 46.
            SkinItemSetting settings = GetItemSettings(layerItem);

            int xTextPos = settings.TextXOffset;

            int yTextPos = 0;
            if (settings.TextYOffset < 0)
            {
                yTextPos = layerItem.Height + settings.TextYOffset;
            }
            else
            {
                yTextPos = settings.TextYOffset;
            }

            layerItem.XText = xTextPos;
            layerItem.YText = yTextPos;
        }

        /// <summary>
        /// Renders the bitmaps of every item of the layer and writes one MenuItem each; in preview
        /// mode only the rendering runs. Count is the number of child items and is written in
        /// preview too.
        /// </summary>
        private void GenerateMenuStructure(Layer layer, XmlTextWriter xmlw)
        {
            xmlw.WriteComment(layer.Name);

            xmlw.WriteStartElement("MenuItemCollection");

            xmlw.WriteAttributeString("Count", layer.Childs.Count.ToString());
            xmlw.WriteAttributeString("LayerID", layer.LayerID.ToString());
            xmlw.WriteAttributeString("ClearScreen", layer.ClearScreen ? "1" : "0");

            // Every item of this layer is drawn with the settings for the layer's display size.
            _displaySettings = ActiveSkin.GetDisplaySettings(layer.DisplaySize);

            _ForcibleControlDetailCounter = 0;
            foreach (LayerItem layerItem in layer.Childs)
            {
                ComputesTextPosition(layerItem);

                // Every picture type is reset to 65535 before rendering, so types that
                // CreateBitmap leaves unset are written as no picture.
                foreach (var t_in in Enum.GetValues(typeof(MappingPictureIDs.PictureType)))
                {
                    MappingPictureIDs.PictureType ptype = (MappingPictureIDs.PictureType)t_in;
                    _LayerItemsPictureIDs.Set(layerItem, ptype, UnusedUINT16, false);
                }

                CreateBitmap(layerItem);
                // Preview stops after rendering; no MenuItem elements are written.
                if (_Preview) continue;
                
                xmlw.WriteStartElement("MenuItem");

                ControlList ctrlList = null;

                bool hasControlList = _LayerItemsWithControlLists.TryGetValue(layerItem, out ctrlList);

                // IDs are read in enum order, so pictureId[0] belongs to the first PictureType
                // value; the attribute loop below reads them in the same order.
                Int32 numberOfBitmaps = Enum.GetValues(typeof(MappingPictureIDs.PictureType)).Length;
                bool[] languageDependant = new bool[numberOfBitmaps];
                int[] pictureId = new int[numberOfBitmaps];

                int idx = 0;
                foreach (var t_in in Enum.GetValues(typeof(MappingPictureIDs.PictureType)))
                {
                    MappingPictureIDs.PictureType ptype = (MappingPictureIDs.PictureType)t_in;
                    pictureId[idx] = _LayerItemsPictureIDs.GetId(layerItem, ptype, out languageDependant[idx]);
                    idx++;
                }

                //logic: if any item is dependent for language then all other should be the same
                for (int pid = 0; pid < languageDependant.Count()-1; pid++)
                {
                    //take the first that is not the same and diplicate all icons that are not the same
                    if (languageDependant[pid] != languageDependant[pid + 1])
                    {
                        //set all to true, but duplicate
                        for (int n = 0; n < languageDependant.Count(); n++)
                        {
                            //duplicate all icons that are not lang dependent
                            if (false == languageDependant[n])
                            {
                                // A language-independent picture is turned into per-language
                                // copies by DuplicateIcons, registered under the first picture
                                // type, so all pictures of the item share the language offset.
                                // E.g. Default dependent and Selected not: Selected gets copies
                                // and both become dependent.
                                pictureId[n] = DuplicateIcons(pictureId[n], ((MappingPictureIDs.PictureType)Enum.GetValues(typeof(MappingPictureIDs.PictureType)).GetValue(0)), layerItem);
                            }
                            languageDependant[n] = true;
                        }
                        //end it
                        break;
                    }
                }

                // With a control list, Count holds the number of list icons and IconID the first
                // list icon; the list's IDs are consecutive, which AddPictureToMapping checks.
                if (hasControlList)
                {
                    xmlw.WriteAttributeString("Count", ctrlList.Items.Count.ToString());
                }
                int i = 0;
                foreach (var t_in in Enum.GetValues(typeof(MappingPictureIDs.PictureType)))
                {
                    MappingPictureIDs.PictureType ptype = (MappingPictureIDs.PictureType)t_in;
                    string strpictureId = pictureId[i].ToString();
                    i++;

                    string picDest = null;

                    switch (ptype)
                    {
                        case MappingPictureIDs.PictureType.Default:
                            picDest = "IconID";
                            if (hasControlList)
                            {
                                strpictureId = ctrlList.Items[0].IconID.ToString();
                            }
                            break;

                        case MappingPictureIDs.PictureType.Selected:
                            picDest = "IconClickedID";
                            break;

                        case MappingPictureIDs.PictureType.ClickedLong:
                            picDest = "IconClickedLongID";
                            break;

                        case MappingPictureIDs.PictureType.Disabled:
                            picDest = "IconDisabledID";
                            break;
                    }

                    if (null != picDest)
                    {
                        xmlw.WriteAttributeString(picDest, strpictureId);
                    }
                }

                // The attribute holds True or False for whether the item's pictures are language
                // dependent, taken from the first list entry or the first picture type.
                if (hasControlList)
                {
                    xmlw.WriteAttributeString("BitmapBaseOffset", ctrlList.Items[0].IsLanguageDependent.ToString());
                }
                else
                {
                    xmlw.WriteAttributeString("BitmapBaseOffset", languageDependant[0].ToString());
                }

                xmlw.WriteAttributeString("X", layerItem.X.ToString());
                xmlw.WriteAttributeString("Y", layerItem.Y.ToString());

                xmlw.WriteAttributeString("Width", layerItem.Width.ToString());
                xmlw.WriteAttributeString("Height", layerItem.Height.ToString());

                // --- Skin ---
                WriteMenuItemText(xmlw, layerItem);
                
                // --- angekrezte Funktionen ---
                int controlType = 1;
                // Control type stays 1 for ignored or simulated items and for DisplayPictureOnly;
                // otherwise the item's control type ID is written. An item without control type
                // aborts generation unless it is empty.
                bool simulatedFunction = SimulateFunction(layerItem);
                if (false == layerItem.Ignore && false == simulatedFunction)
                {
                    if (null != layerItem.ControlType)
                    {
                        // --- Besonderheit beim Zuordnen der ControlID und FunktionsID ---
                        //
                        // Die Funktion "Funktionen anzeigen" soll über die ControlID eine DynamicText auf die RC aufrufen.
                        // Damit die Funktion aufgerufen wird (ControlAusführung), muss die ControlID auf 1 gesetzt werden.
                        //


                        if (null != layerItem.Function && FuctionKey_DisplayPictureOnly.Equals(layerItem.Function.Key))
                        {
                            controlType = 1;
                        }
                        else
                        {
                            controlType = (int)layerItem.ControlType.ID;
                        }
                    }
                    else
                    {
                        if (!layerItem.IsEmpty)
                        {
                            string fname = (layerItem.Function != null) ? layerItem.Function.TypeKey : layerItem.FunctionKey;
                            string msg = string.Format("ControlType not defined (layer='{0}' item='{1}' function='{2}'!", layer.Name, layerItem.Key, fname);
                            log.Error("GenerateMenuStructure: " + msg);
                            throw new Exception(msg);
                        }
                    }
                }

                
                xmlw.WriteAttributeString("ControlType", controlType.ToString());
                
                xmlw.WriteAttributeString("ControlStatus", "0");

                // --- Funktonen ---
                WriteMenuItemFunctionData(xmlw, layerItem);

                xmlw.WriteAttributeString("ValueUpdate", "0");

                // Admin-only items get level 2, all others 1.
                int accessLevel = (layerItem.AdminOnly) ? 2 : 1;
                xmlw.WriteAttributeString("AccessLevel", accessLevel.ToString());

                xmlw.WriteEndElement();
            }
            xmlw.WriteEndElement();
        }

        /// <summary>
        /// Turns a language-independent picture into one copy per active language, saved with the
        /// language prefix in the same folder, and returns the new shared ID. If copies already
        /// exist, every language must map to the same existing index, which is returned instead.
        /// 65535 is passed through; any other unknown index throws.
        /// </summary>
        private int DuplicateIcons(int index, MappingPictureIDs.PictureType type, LayerItem li)
        {
            if (!_PictureMappingHandler.GetMappingNoLanguage().ContainsKey(index))
            {
                if (UnusedUINT16 != index)
                {
                    throw new Exception("Icon not found for index: " + index);
                }
                return index;
            }
            string iconPath = _PictureMappingHandler.GetMappingNoLanguage()[index].Info;

            //open the icon
            Bitmap bmp = new Bitmap(iconPath);
            FileInfo fi = new FileInfo(iconPath);

            LocalizedResource litem = new LocalizedResource();

            //foreach language create a new picture
            int langIconIndex = -1;
            bool isLanguageDependent = false;
            foreach (var lang in Project.ActiveProject.Languages)
            {
                if (false == lang.IsActive)
                {
                    continue;
                }
                //example nameofIcon.bmp -> de_nameofIcon.bmp
                string newName = Utils.ConcatenatePath(fi.DirectoryName, lang.Id + "_" + fi.Name);
                // -1 means this language's copy is not in the mapping yet, so it must be created.
                int oldIndex = _PictureMappingHandler.GetIndex(lang.Id, newName);

                //if not found then clone it
                if (-1 == oldIndex)
                {
                    //we cannot renew the icons if they are already defined for another language.
                    if (-1 != langIconIndex)
                    {
                        throw new Exception("Duplicate multilang icons: previous found index=" + langIconIndex + ".\nConflict icon without index: lang=" + lang.Id + " path=" + newName + "!");
                    }

                    isLanguageDependent = true;
                    bmp.Save(newName);
                    litem.Add(new LocalizedItem(lang, newName));
                }
                else
                {
                    //if not cloned then check if all other are not cloned
                    if (isLanguageDependent)
                    {
                        throw new Exception("Duplicate multilang icons: new icon requested for another language!\nConflict icon: lang=" + lang.Id + " index=" + oldIndex + " path=" + newName + "!");
                    }

                    // file is already available and we have to use the same id for all others 
                    if (-1 == langIconIndex)
                    {
                        langIconIndex = oldIndex;
                    }
                    else if (oldIndex != langIconIndex)
                    {
                        throw new Exception("Duplicate multilang icons: previous found index=" + langIconIndex + ".\nConflict icon: lang=" + lang.Id + " index=" + oldIndex + " path=" + newName + "!");
                    }
                }
            }

            //cleaning
            bmp.Dispose();

            //add new lang dependednt icons
            if (isLanguageDependent)
            {
                // The new copies are added as one localized resource, so one ID covers every
                // language.
                langIconIndex = AddPictureToMapping(li, litem, type);
            }

            return langIconIndex;
        }

        /// <summary>
        /// Decides which pictures an item needs and renders them: an empty background for ignored,
        /// incomplete or preview-invalid items, picture-only for DisplayPictureOnly, text handling
        /// for static and dynamic text, one icon per entry for control lists, or a Default button
        /// plus optional Selected and ClickedLong buttons.
        /// </summary>
        private void CreateBitmap(LayerItem layerItem)
        {
            // get custom settings
            // desided on the function type

            List<ControlTypeFunctionSetting> customSettings = null;
            Function crt = layerItem.Function;
            if (layerItem.Function != null)
            {
                customSettings = new List<ControlTypeFunctionSetting>();
                // Only these three settings are passed on as custom settings to the background and
                // button drawing.
                var fnSettings = new[]
                                 {
                                     ControlTypeFunctionSetting.PictureOnly,
                                     ControlTypeFunctionSetting.UseBackColor,
                                     ControlTypeFunctionSetting.StatusIndicator
                                 };
                foreach (var fnSetting in fnSettings)
                {
                    if (crt.ControlGetSetting(fnSetting))
                    {
                        customSettings.Add(fnSetting);
                    }
                }
            }
            
            //it make no sense to compute the bitmaps for preview-out.
            if (_Preview && false == layerItem.IsValidForPreview())
            {
                CreateAndAssignEmptyPicture(layerItem, customSettings, false);
                return;
            }

            // --- Description ---
            if (layerItem.Ignore)
            {
                CreateAndAssignEmptyPicture(layerItem, customSettings, false);
                return;
            }

            if (layerItem.ControlType == null || layerItem.Function == null)
            {
                CreateAndAssignEmptyPicture(layerItem, customSettings, false);
                return;
            }

            if  (FuctionKey_DisplayPictureOnly.Equals(layerItem.Function.Key))
            {
                List<ControlTypeFunctionSetting> tmpSettings = new List<ControlTypeFunctionSetting>();
                tmpSettings.Add(ControlTypeFunctionSetting.PictureOnly);

                // Drawn picture-only with the item's symbol; Default and Selected share the one
                // picture.
                var texts = CreateButton(layerItem, IconType.Default, null, layerItem.Symbol, tmpSettings, false, null);
                AddPictureToMapping(layerItem, texts, MappingPictureIDs.PictureType.Default, MappingPictureIDs.PictureType.Selected);
            }
            else
            {
                // an empty picture is requested for the output
                if (!_Preview && crt.ControlGetSetting(ControlTypeFunctionSetting.GenerateEmptyPicture))
                {
                    CreateAndAssignEmptyPicture(layerItem, customSettings, true);
                    return;
                }

                switch (layerItem.ControlType.ID)
                {
                    case ControlType.StaticText:
                        CreateButtonForStaticText(layerItem);
                        return;
                    case ControlType.DynamicText:
                        CreateButtonForDynamicText(layerItem);
                        return;
                }

                List<ControlTypeFunctionSetting> markSettings = new List<ControlTypeFunctionSetting>();
                // Mark settings choose overlay marks drawn on the button; each also adds "m" and
                // its number to the file name.
                var markFunctions = new[] { ControlTypeFunctionSetting.RotateSign,
                ControlTypeFunctionSetting.RotateSignSolid,ControlTypeFunctionSetting.RotateSignSolidWithBorder };

                foreach (var markFunc in markFunctions)
                {
                    if (crt.ControlGetSetting(markFunc))
                    {
                        markSettings.Add(markFunc);
                    }
                }

                bool reversed = false;
                // Each control list entry gets its own default button with its own symbol and
                // text; they are mapped in list order so their IDs come out consecutive.
                if (null != crt.ControlList)
                {
                    var ctrlList = ControlLayerHandler.ProcessControlList(crt.ControlList);
                    if (null != ctrlList)
                    {
                        foreach (ControlListItem cli in ctrlList.Items)
                        {
                            cli.FileNames = CreateButton(layerItem, IconType.Default, markSettings, cli.Symbol, customSettings, reversed, cli.Text);
                        }
                        AddPictureToMapping(layerItem, ctrlList);
                    }
                }
                else
                {
                    var fileNameDefault = CreateButton(layerItem, IconType.Default, markSettings, customSettings, reversed);
                    AddPictureToMapping(layerItem, fileNameDefault, MappingPictureIDs.PictureType.Default);

                    // create a filename with empty icon if selected or disabled icons are requested
                    bool emptyPictureForSelected = crt.ControlGetSetting(ControlTypeFunctionSetting.GenerateEmptyPictureForSelected);
                    bool emptyPictureForDisabled = crt.ControlGetSetting(ControlTypeFunctionSetting.GenerateEmptyPictureForDisabled);
                    if (emptyPictureForSelected || emptyPictureForDisabled)
                    {
                        // In preview an empty Selected picture is replaced by the Default one and
                        // the method ends, so no Disabled or ClickedLong picture is made.
                        if (_Preview && emptyPictureForSelected)
                        {
                            _LayerItemsPictureIDs.SetLike(layerItem, MappingPictureIDs.PictureType.Default, MappingPictureIDs.PictureType.Selected);
                            return;
                        }

                        // only one empty picture is enough addPictureToMapping is able to handle multiple assignments
                        string pictureName = "Empty" + layerItem.Type.ToString();
                        // One empty background is rendered and used for Disabled and/or Selected.
                        string fileName = CreateBackgroundImage(layerItem, pictureName, null, customSettings, false, false);
                        if (emptyPictureForDisabled)
                        {
                            AddPictureToMapping(layerItem, fileName, MappingPictureIDs.PictureType.Disabled);
                        }

                        if (emptyPictureForSelected)
                        {
                            AddPictureToMapping(layerItem, fileName, MappingPictureIDs.PictureType.Selected);
                            // An empty Selected picture ends the method, so no selected or
                            // long-click button is rendered.
                            return;
                        }
                    }


                    bool hasSelectedPicture = false;
                    IconType iconType = IconType.Default;
                    // Selectable renders the Selected button variant; a status indicator renders
                    // the button with the indicator active. Either gives a separate Selected
                    // picture, otherwise Selected reuses Default.
                    if (crt.ControlGetSetting(ControlTypeFunctionSetting.Selectable))
                    {
                        hasSelectedPicture = true;
                        iconType = IconType.Selected;
                    }
                    if (crt.ControlGetSetting(ControlTypeFunctionSetting.StatusIndicator))
                    {
                        hasSelectedPicture = true;
                        reversed = true;
                    }
                    if (hasSelectedPicture)
                    {
                        var fileNameSelected = CreateButton(layerItem, iconType, markSettings, customSettings, reversed);
                        AddPictureToMapping(layerItem, fileNameSelected, MappingPictureIDs.PictureType.Selected);
                    }
                    else
                    {
                        _LayerItemsPictureIDs.SetLike(layerItem, MappingPictureIDs.PictureType.Default, MappingPictureIDs.PictureType.Selected);
                    }

                    if (crt.ControlGetSetting(ControlTypeFunctionSetting.ClickedLong))
                    {
                        // The long-click button is always drawn with the status indicator active.
                        var longClicked = CreateButton(layerItem, IconType.ClickedLong, markSettings, customSettings, true);
                        AddPictureToMapping(layerItem, longClicked, MappingPictureIDs.PictureType.ClickedLong);
                    }
                }
            }
        }



        /// <summary>
        /// Preview draws the item text into the picture; output gets an empty custom background and
        /// the text is sent to the device separately.
        /// </summary>
        private void CreateButtonForStaticText(LayerItem layerItem)
        {
            if (_Preview)
            {
                CreateAndAssignPreviewForText(layerItem, null);
            }
                //for the normal skin the text should be disabled in the output
            else
            {
                CreateAndAssignEmptyPicture(layerItem, null, true);
            }
        }

        private void CreateButtonForDynamicText(LayerItem layerItem)
        {
            //if the ignore flag is turned on, because the function is not supported then there is nothing to render
            if (null == layerItem.Function)
            {
                CreateAndAssignEmptyPicture(layerItem, null, false);
                return;
            }

            // use preview images instead of FunctionKey when there is a SkinImage item
            if (_Preview)
            {
                // from the skin try the function Key, if nothing available try the function Type Key.
                SkinImage previewImg = ActiveSkin.FindPreviewImage("Function", layerItem.Function.Key);
                if (null == previewImg)
                {
                    previewImg = ActiveSkin.FindPreviewImage("FunctionType", layerItem.Function.TypeKey);
                }

                //when an image is found then we return in any case
                if (null != previewImg)
                {
                    CreateAndAssignPictureForPreviewImage(layerItem, previewImg);
                    return;
                }

                // Without a preview image the library's preview text is drawn, falling back to the
                // item's own text.
                var previewText = Persistence.Library.Instance.GetDynamicTextForPreview(layerItem.Function);
                CreateAndAssignPreviewForText(layerItem, previewText);
            }
            else if (layerItem.Function.ControlGetSetting(ControlTypeFunctionSetting.GenerateEmptyPicture))
            {
                // Outside preview, a dynamic text item only gets a picture when its function asks
                // for an empty one; otherwise its picture IDs stay 65535.
                CreateAndAssignEmptyPicture(layerItem, null, true);
            }

        }

        /// <summary>
        /// Text fallback order: preview text, item text, then for dynamic text the function's name
        /// format; null becomes empty. The same file serves Default and Selected.
        /// </summary>
        private void CreateAndAssignPreviewForText(LayerItem layerItem, string previewText)
        {
            string text = previewText;
            if (string.IsNullOrEmpty(text))
            {
                text = layerItem.Text;
                if (string.IsNullOrEmpty(text))
                {
                    if (null != layerItem.Function && ControlType.DynamicText.Equals(layerItem.ControlType.ID))
                    {
                        //if disabling then take the functionName localized string
                        text = layerItem.Function.NameFormat;
                    }
                }
            }

            if (null == text)
            {
                text = "";
            }
            string fileNameSel = CreateBackgroundImage(layerItem, text, text, null, true, true);
            AddPictureToMapping(layerItem, fileNameSel, MappingPictureIDs.PictureType.Default, MappingPictureIDs.PictureType.Selected);
        }

        /// <summary>
        /// Draws the preview image on the skin background; if that fails or gives nothing, an empty
        /// custom background is assigned instead.
        /// </summary>
        private string CreateAndAssignPictureForPreviewImage(LayerItem layerItem, SkinImage previewImg)
        {
            if (null == layerItem || null == previewImg)
            {
                return null;
            }

            string fileNameDef = null;
            var skinBackground = ActiveSkin.GetSkinBackgroundImage(layerItem.Type);
            fileNameDef = CreateButtonForPreviewImage(layerItem, skinBackground, previewImg);
            if (null != fileNameDef)
            {
                AddPictureToMapping(layerItem, fileNameDef, MappingPictureIDs.PictureType.Default, MappingPictureIDs.PictureType.Selected);
                return fileNameDef;
            }

            fileNameDef = CreateAndAssignEmptyPicture(layerItem, null, true);
            return fileNameDef;
        }

        /// <summary>
        /// Returns null outside preview, without an image, and on any drawing error, which is only
        /// logged so the caller falls back to an empty picture. A missing skin background throws.
        /// </summary>
        private string CreateButtonForPreviewImage(LayerItem layerItem, SkinBackgroundImage skinBack, SkinImage previewImg)
        {

            if (null == skinBack)
            {
                throw new Exception("No skin background found!");
            }

            if (null == previewImg || !_Preview)
            {
                return null;
            }

            //if there is a picture then open it and show it centered in the page
            try
            {
                Bitmap bmpImg = null;

                //this bitmap is has a 24bit depth and no transparency,
                //there is no really point in loosing time with calculations here
                if (previewImg.NoProcess)
                {
                    bmpImg = new Bitmap(previewImg.FileName);
                }
                else
                {
                    bmpImg = new Bitmap(layerItem.Width, layerItem.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                }
                var g = Graphics.FromImage(bmpImg);

                try
                {

                    if (!previewImg.NoProcess)
                    {
                        Bitmap bmpFunction = new Bitmap(previewImg.Picture.UriSource.LocalPath);
                        
                        ActiveSkin.DrawBackground(g, bmpImg.Width, bmpImg.Height, layerItem.X, layerItem.Y, skinBack, false);
                        
                        // Smaller images are centered: item width 80 and image width 48 give x 16
                        // with width 48. A wider image is squeezed to the item width.
                        int xpos = 0;
                        int width = layerItem.Width;
                        if (bmpFunction.Width < layerItem.Width)
                        {
                            xpos = (layerItem.Width - bmpFunction.Width) / 2;
                            width = bmpFunction.Width;
                        }

                        int ypos = 0;
                        // Without centering the height is the item height minus the number of skin
                        // lines; in both cases the image is moved down by the lines' top offset.
                        int height = layerItem.Height - skinBack.Lines.Count;
                        if (bmpFunction.Height < layerItem.Height)
                        {
                            ypos = (layerItem.Height - bmpFunction.Height) / 2;
                            height = bmpFunction.Height;
                        }

                        ypos += skinBack.LinesTopOffset;

                        g.DrawImage(bmpFunction, xpos, ypos, width, height);
                    }

                    DrawProgressIndicator(g, layerItem.Function, IconType.Default, layerItem.Width, layerItem.Type);

                    if (layerItem.IsTextRequired)
                    {
                        var s = GetItemSettings(layerItem);
                        DrawTextToButton(layerItem, layerItem.Text, g, s, skinBack, true);
                    }
                }
                finally
                {
                    if (null != g)
                        g.Dispose();
                }

                string fileName = "";
                // The counter makes each preview file name unique, even for the same image and
                // size.
                _PreviewIndex++;
                fileName += "preview_" + _PreviewIndex + "_" + previewImg.Type + "_" + previewImg.Key + "_" + layerItem.Width + "x" + layerItem.Height + ".bmp";
                fileName = ValidateFileName(fileName);
                fileName = OutputPath + fileName;
                bmpImg.Save(fileName, ImageFormat.Bmp);
                
                return fileName;
            }
            catch (Exception ex)
            {
                log.Error("CreateButtonFromPreviewImage: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Renders the skin background for the item type, named "Empty" plus the type, and uses it
        /// for both Default and Selected.
        /// </summary>
        private string CreateAndAssignEmptyPicture(LayerItem layerItem, List<ControlTypeFunctionSetting> settings, bool custom)
        {
            string pictureName = "Empty" + layerItem.Type.ToString();
            string fileName = CreateBackgroundImage(layerItem, pictureName, null, settings, false, custom);
            AddPictureToMapping(layerItem, fileName, MappingPictureIDs.PictureType.Default, MappingPictureIDs.PictureType.Selected);
            return fileName;
        }

        /// <summary>
        /// Recreates all mapping state for a run. Multi-language needs output mode plus the project
        /// option; otherwise only the active language is used. Pictures are only multi-language
        /// when text is rendered into bitmaps, since otherwise one bitmap fits every language.
        /// </summary>
        private void InitMappingHandlers()
        {
            _TextMappingHandler = new MappingItemHandler();
            bool isMultiLanguage = !_Preview && Persistence.Library.Instance.ProjectOutputOptions.MultiLanguage;
            List<string> langs;
            if (!isMultiLanguage)
            {
                langs = new List<string>();
                langs.Add(Project.ActiveProject.ActiveLanguage);
            }
            else
            {
                langs = Project.ActiveProject.GetActiveLanguageIDs();
                
            }
            _TextMappingHandler.IsMultiLanguage = isMultiLanguage;
            _TextMappingHandler.Languages = langs;

            
            _LayerItemsWithControlLists = new Dictionary<LayerItem, ControlList>();
            _LayerItemsPictureIDs = new MappingPictureIDs();

            _PictureMappingHandler = new MappingItemHandler();
            _PictureMappingHandler.IsMultiLanguage = isMultiLanguage;
            if (!IsButtonTextInBitmap)
            {
                _PictureMappingHandler.IsMultiLanguage = false;
            }
            // Both handlers get the same language list, so the language order matches in Texts.xml
            // and PictureMapping.xml.
            _PictureMappingHandler.Languages.AddRange(langs);
        }

        private int AddTextToTextMappingList(LocalizedResource texts)
        {
            return _TextMappingHandler.AddItemToMapping(texts);
        }

        /// <summary>
        /// Registers one file as language-independent and assigns its ID to the given type; each of
        /// otherTypes copies that entry, e.g. Default and Selected sharing one ID.
        /// </summary>
        private int AddPictureToMapping(LayerItem li, string fileName, MappingPictureIDs.PictureType type, params MappingPictureIDs.PictureType[] otherTypes)
        {
            int id = _PictureMappingHandler.AddItemToMapping(fileName);
            _LayerItemsPictureIDs.Set(li, type, id, false);
            for (int i = 0; i < otherTypes.Length; i++)
            {
                _LayerItemsPictureIDs.SetLike(li, type, otherTypes[i]);
            }
            return id;
        }

        /// <summary>
        /// Registers a localized set of files; the handler reports whether the entry is language
        /// dependent, and that flag is stored with the ID.
        /// </summary>
        private int AddPictureToMapping(LayerItem li, LocalizedResource fileNames, MappingPictureIDs.PictureType type, params MappingPictureIDs.PictureType[] otherTypes)
        {
            bool isLanguageDependent;
            int id = _PictureMappingHandler.AddItemToMapping(fileNames, true, out isLanguageDependent);
            _LayerItemsPictureIDs.Set(li, type, id, isLanguageDependent);
            for (int i = 0; i < otherTypes.Length; i++)
            {
                _LayerItemsPictureIDs.SetLike(li, type, otherTypes[i]);
            }
            return id;
        }

        /// <summary>
        /// Maps the list's icons in order and requires consecutive IDs, e.g. 17, 18, 19, since the
        /// menu item only stores the first ID and a count; a gap throws. The list is then
        /// remembered for the item, and adding the same item twice throws in Dictionary.Add.
        /// </summary>
        private void AddPictureToMapping(LayerItem li, ControlList ctrlList)
        {
            if (null != ctrlList && null != ctrlList.Items)
            {
                for (int i = 0; i < ctrlList.Items.Count; i++)
                {
                    ControlListItem cli = ctrlList.Items[i];
                    bool isLanguageDependent = false;
                    cli.IconID = _PictureMappingHandler.AddItemToMapping(cli.FileNames, true, out isLanguageDependent);
                    cli.IsLanguageDependent = isLanguageDependent;
                    
                    if (0 < i)
                    {
                        if (cli.IconID != ctrlList.Items[i-1].IconID + 1)
                        {
                            string s = "ControlList=" + ctrlList.Reference + ": \n item " + (i-1) + "#: IconId=" + ctrlList.Items[i-1].IconID + "\n item " + i + "#: IconId=" + ctrlList.Items[i].IconID;
                            log.Error("AddPictureToMapping: Bitmap IDs for picture list is not in sequence!\n" + s);
                            throw new Exception("Bitmap IDs for picture list is not in sequence!\n" + s);
                        }
                    }
                }
                _LayerItemsWithControlLists.Add(li, ctrlList);
            }
        }


        /// <summary>
        /// Adds the default symbols listed in the embedded DefaultSymbols.xml to the picture
        /// mapping, resolved against the skin folder. Each entry's id must equal the ID the handler
        /// assigns, so the entries must appear in the order the handler numbers them; any mismatch
        /// stops generation.
        /// </summary>
        private void LoadDefaultBitmaps()
        {
            StreamResourceInfo info = System.Windows.Application.GetResourceStream(new Uri("RCEdit;component/DefaultSymbols.xml", UriKind.RelativeOrAbsolute));

            if (null != info)
            {
                var stream = info.Stream;

                var doc = new System.Xml.XmlDocument();
                // No resolver is set, so external references in the resource are not fetched while
                // loading.
                doc.XmlResolver = null;
                doc.Load(stream);

                var skinImagesPath = GetSkinDirectory();
                foreach (var node in doc.FirstChild.ChildNodes)
                {
                    int id = int.Parse(((System.Xml.XmlNode)node).Attributes["id"].Value);
                    string key = System.IO.Path.GetFullPath(skinImagesPath + ((System.Xml.XmlNode)node).Attributes["name"].Value);

                    int idPic = _PictureMappingHandler.AddItemToMapping(key);
                    //testing that id's are in correct sequence
                    if (id != idPic)
                    {
                        string msg = "mapping ID=" + idPic + " file ID=" + id + " file=" + key;
                        throw new Exception("DefaultSymbols.xml: ID sequence is not consistent!\n" + msg);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the skin background for the item's type into a 24-bit bitmap, optionally with the
        /// skin's mark symbol, a preview progress indicator or text, and saves it as BMP. The name
        /// encodes the content and size, and on image skins the position too, since the background
        /// section drawn depends on it.
        /// </summary>
        private string CreateBackgroundImage(LayerItem layerItem, string filename, string text, List<ControlTypeFunctionSetting> settings, bool drawPreviewText, bool custom)
        {
            SkinBackgroundImage skinBack = ActiveSkin.GetSkinBackgroundImage(layerItem.Type);
            if (null == skinBack)
            {
                throw new Exception("No skin background found!");
            }

            bool useBackColor = settings != null && settings.Contains(ControlTypeFunctionSetting.UseBackColor);

            SkinItemSetting skinItemSetting = GetItemSettings(layerItem);

            string textId = "";

            int width = layerItem.Width;
            int height = layerItem.Height;

            Bitmap group = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            using (Graphics g = Graphics.FromImage(group))
            {
                ActiveSkin.DrawBackground(g, width, height, layerItem.X, layerItem.Y, skinBack, useBackColor);
                bool inProgress = false;
                //draw custom/user settings
                if (custom)
                {
                    if (null != skinItemSetting.Mark)
                    {
                        var c = skinItemSetting.Mark;
                        var path = c.SymbolPath;
                        if (!string.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            textId = "_Mark" + Path.GetFileNameWithoutExtension(path);

                            var mark = new Bitmap(path);
                            int yPos = c.YOffset;
                            // A negative Y offset counts from the bottom: height 60 with offset
                            // -10 gives 50.
                            if (yPos < 0)
                            {
                                yPos = (height + yPos);
                            }

                            g.DrawImage(mark, c.XOffset, yPos);
                            mark.Dispose();
                        }
                    }

                    //if there is a preview text defined
                    if (drawPreviewText && skinItemSetting.IsCustom)
                    {
                        var progressPreviewInfo = _displaySettings.GetProgressInfo(skinItemSetting.TargetType, skinItemSetting.TargetKey, layerItem.Type);

                        if (null != progressPreviewInfo)
                        {
                            DrawProgressIndicator(g, progressPreviewInfo, skinBack.TextColor, width);
                            inProgress = true;
                        }
                    }

                }

                // A progress preview replaces the text; otherwise text is drawn when it is
                // rendered into bitmaps or for preview.
                if (!inProgress)
                {
                    if (!string.IsNullOrEmpty(text) && (IsButtonTextInBitmap || drawPreviewText))
                    {
                        DrawTextToButton(layerItem, text, g, skinItemSetting, skinBack, drawPreviewText);
                    }
                }
            }
            string name = ValidateFileName(filename);
            // E.g. "EmptyButton" with mark file dot.png on an image skin at 10,20 and 80x60 gives
            // EmptyButton_Markdot_10.20_80x60.bmp in the output folder.
            string fullFilename = OutputPath + "\\" + name + textId;
            if (ActiveSkin.HasBackgroundImage && !useBackColor)
                fullFilename += "_" + layerItem.X + "." + layerItem.Y;
            fullFilename += "_" + width + "x" + height + ".bmp";
            group.Save(fullFilename, ImageFormat.Bmp);
            group.Dispose();

            return fullFilename;
        }

        /// <summary>
        /// Draws the text in the skin's text colour into the area from the item's text offset to
        /// its lower right corner. Outside preview nothing is drawn when text is not rendered into
        /// bitmaps or the item needs no text; returns whether it drew.
        /// </summary>
        private bool DrawTextToButton(LayerItem layerItem, string text, Graphics g, SkinItemSetting skinItemSetting, SkinBackgroundImage skinBack, bool drawPreviewText)
        {
            if (string.IsNullOrEmpty(text) || skinItemSetting == null || null == skinBack)
            {
                return false;
            }

            //text is not to be written in picture
            if (!drawPreviewText)
            {
                if (false == IsButtonTextInBitmap) return false;

                if (false == layerItem.IsTextRequired) return false;
            }

            int width = layerItem.Width;
            int height = layerItem.Height;

            StringFormat sf = new StringFormat();
            switch (skinItemSetting.TextAlign)
            {
                case SkinTextAlign.Center:
                    sf.Alignment = StringAlignment.Center;
                    break;
                case SkinTextAlign.Left:
                    sf.Alignment = StringAlignment.Near;
                    break;
                case SkinTextAlign.Right:
                    sf.Alignment = StringAlignment.Far;
                    break;
                default:
                    sf.Alignment = StringAlignment.Center;
                    break;
            }

            int xPos = layerItem.XText;
            int yPos = layerItem.YText;
            using (Brush brush = new SolidBrush(skinBack.TextColor))
            using (Font font = new Font(skinItemSetting.Font.FontFamily, skinItemSetting.Font.FontSize, skinItemSetting.Font.FontStyle))
                g.DrawString(text, font, brush, new Rectangle(xPos, yPos, width - xPos, height - yPos), sf);
            return true;
        }

        /// <summary>
        /// With a progress setup the text goes at its offsets and font; otherwise it is centered
        /// both ways within the button height plus the top frame.
        /// </summary>
        private void DrawAdditionalText(LayerItem layerItem, string additionalText, Graphics g, SkinItemSetting skinItemSetting, SkinBackgroundImage skinBack)
        {
            if (string.IsNullOrEmpty(additionalText) || skinItemSetting == null || null == skinBack)
            {
                return;
            }

            int width = layerItem.Width;
            int height = layerItem.Height;

            SkinFont font = null;
            int xPos = 0;
            int yPos = 0;

            System.Drawing.Color textColor = skinBack.TextColor;
            SkinProgress progressInfo = _displaySettings.GetProgressInfo(layerItem.Function, layerItem.Type);
                      
            if (null != progressInfo)
            {
                xPos = progressInfo.XOffset;
                yPos = progressInfo.YOffset;
                font = progressInfo.Font;
            }
            else
            {
                height = skinItemSetting.ButtonHeight + skinItemSetting.FrameTop;

                

                xPos = UnusedUINT16;
                yPos = UnusedUINT16;
                font = skinItemSetting.Font;
            }


            if (null == font)
            {
                font = skinItemSetting.Font;
            }

            DrawText(g, additionalText, textColor, font, xPos, yPos, width, height);
        }


        /// <summary>
        /// Erzeugung der Buttons für die Anzeige bzw. Bedienung der definierten Funktionen.
        /// </summary>
        /// <param name="layerItem">das Create-Feld der Item-Liste in RMC-GUI</param>
        /// <param name="iconType">notwendig für die Zuordnung der Grafiken (Default, Selected, Clicked Long)</param>
        /// <param name="settings"></param>
        /// <returns>den AdditionalTextName des Create-Feldes</returns>
        /// <remarks>
        /// Verfahrensweise zur Grafikzuordnung:
        /// 1. CreatButton wird in einem Rutsch für alle BmpID's aufgerufen
        /// 2. Der Vierer-Bitmap wird als Grafik mit dem im Skin definierten Linien- und Innenrand-Farben erstellt. 
        ///    Letztes bestimmt die Hintergrundfarbe des Symbols.
        /// 3. Symbol wird auf die vorbereitete Grafik gesetzt und je nach Funktion zusätzlich eine Kennzeichnung oder eine
        ///    andere Farbe (für Statusanzeige).
        /// </remarks>
        private LocalizedResource CreateButton(LayerItem layerItem, IconType iconType, List<ControlTypeFunctionSetting> marks, List<ControlTypeFunctionSetting> settings, bool activeStatusIndicator)
        {
            // Uses the item's own symbol and no additional text.
            return CreateButton(layerItem, iconType, marks, layerItem.Symbol, settings, activeStatusIndicator, null);
        }


        /// <summary>
        /// Erzeugung der Buttons für die Anzeige / Bedienung der definierten Funktionen aus einem anderen ausgewählten Symbol der
        /// Aktor-Liste
        /// </summary>
        /// <param name="layerItem">das Create-Feld der Item-Liste in RMC-GUI</param>
        /// <param name="iconType">notwendig für die Zuordnung der Grafiken (Default, Selected, Clicked Long)</param>
        /// <param name="symbol">das andere Symbol der Aktor-Liste</param>
        /// <param name="settings"></param>
        /// <returns>den AdditionalTextName des Create-Feldes</returns>
        /// <remarks>
        /// Verfahrensweise zur Grafikzuordnung:
        /// 1. CreatButton wird in einem Rutsch für alle BmpID's aufgerufen
        /// 2. Der Vierer-Bitmap wird als Grafik mit dem im Skin definierten Linien- und Innenrand-Farben erstellt. 
        ///    Letztes bestimmt die Hintergrundfarbe des Symbols.
        /// 3. Symbol wird auf die vorbereitete Grafik gesetzt und je nach Funktion zusätzlich eine Kennzeichnung oder eine
        ///    andere Farbe (für Statusanzeige).
        /// </remarks>
        private LocalizedResource CreateButton(LayerItem layerItem, IconType iconType, List<ControlTypeFunctionSetting> marks, Symbol symbol, List<ControlTypeFunctionSetting> settings, bool activeStatusIndicator, string additionalText)
        {
            // Builds one shared base bitmap (background, button image, symbol, lines, indicators,
            // marks, extra text), then one copy per language with that language's text, each saved
            // as BMP. The saved names are stored back into the returned resource.
            if (null == layerItem) return null;

            if (null == _displaySettings)
            {
                throw new Exception("No skin available!");
            }

            var type = layerItem.Type;
            var style = layerItem.Style;

            var seting = GetItemSettings(layerItem);
            var background = ActiveSkin.GetSkinBackgroundImage(type);

            if (null == background)
            {
                throw new Exception("No skin background defined for type: " + type.ToString() + "!");
            }
            if (null == seting)
            {
                throw new Exception("No skin setting defined for style=" + style + " type=" + type.ToString() + "!");
            }

            int width = layerItem.Width;
            int height = layerItem.Height;

            //if picture only
            bool pictureOnly = settings != null && settings.Contains(ControlTypeFunctionSetting.PictureOnly);
            bool bckColor = settings != null && settings.Contains(ControlTypeFunctionSetting.UseBackColor);
            bool noBck = settings != null && settings.Contains(ControlTypeFunctionSetting.TransparentBackground);

            string textId = "";
            bool isActive = settings != null && settings.Contains(ControlTypeFunctionSetting.StatusIndicator);
            Bitmap group = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            string symbolName = "";

            using (Graphics g = Graphics.FromImage(group))
            {
                if (false == noBck)
                {
                    ActiveSkin.DrawBackground(g, group.Width, group.Height, layerItem.X, layerItem.Y, background, bckColor);
                }

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;


                //relative from the background inside
                int buttonHeight = seting.ButtonHeight;
                int buttonWidth = seting.ButtonWidth;

                //centered
                int buttonXOff = (group.Width - buttonWidth) / 2;
                int buttonYOff = seting.FrameTop;

                if (!pictureOnly)
                {

                    //draw the button, default.bmp, checkbox.bmp, button.bmp

                    string filename = background.GetIconPath(iconType.ToString(), layerItem.ControlType.Style.ToString());
                    // A missing or unreadable button image is logged and the rest of the button is
                    // drawn without it.
                    if (!string.IsNullOrEmpty(filename))
                    {
                        try
                        {
                            Bitmap statusbutton = new Bitmap(filename);
                            g.DrawImage(statusbutton, buttonXOff, buttonYOff, buttonWidth, buttonHeight);
                            statusbutton.Dispose();
                        }
                        catch (System.Exception ex)
                        {
                            log.ErrorFormat("CreateButton: icon path={0} error={1}", filename, ex.Message);
                        }
                    }
                }
                else
                {
                    textId += "pictureOnly";
                }

                // Inversion comes from the skin background, with its own flag for picture-only
                // icons; the item's reverse flag flips it and adds "reverse" to the name.
                bool invert = background.InvertIcons;
                if (pictureOnly)
                {
                    invert = background.InvertPictureOnly;
                }

                if (layerItem.ReverseInvertFlag)
                {
                    invert = !invert;
                    textId += string.IsNullOrEmpty(textId) ? "" : "_";
                    textId += "reverse";
                }

                //draw the selected icon as bitmap

                if (null != symbol)
                {
                    symbolName = symbol.Name;
                    var path = ActiveSkin.SymbolsPath + symbol.FileName;
                    Bitmap icon = new Bitmap(path);

                    //symbol size from Skin Dispay Settings
                    bool useSymbolSize = icon.Width == seting.SymbolWidth && icon.Height == seting.SymbolHeight;

                    int mWidth = seting.SymbolWidth;
                    int mHeight = seting.SymbolHeight;
                    if (!useSymbolSize)
                    {
                        // E.g. configured 32x32 and a 40x20 icon: wider than high, so width 32 and
                        // height 32*20/40 = 16; a 20x40 icon gives width 16 and height 32.
                        mWidth = icon.Height > icon.Width ? (int)(seting.SymbolWidth * (((float)icon.Width) / ((float)icon.Height))) : seting.SymbolWidth;
                        mHeight = icon.Height > icon.Width ? seting.SymbolHeight : (int)(seting.SymbolWidth * (((float)icon.Height) / ((float)icon.Width)));
                    }

                    var transparency = ActiveSkin.Transparency;
                    //some symbol categories are not to be inverted
                    if (!Persistence.Library.Instance.DoNotInvert(symbol.Category))
                    {
                        // The symbol file stays locked until its bitmap is disposed.
                        Bitmap symbolFile = icon;
                        icon = (BitmapInvertAndTransparent(icon, invert, transparency));
                        symbolFile.Dispose();
                    }

                    // Centered in the bitmap horizontally and in the button vertically: bitmap 80
                    // and symbol 32 give x 24; frame top 4, button 48 and symbol 16 give y 4 + 16
                    // = 20.
                    int xPos = (group.Width - mWidth) / 2;
                    int yPos = seting.FrameTop + (buttonHeight - mHeight) / 2;
                    g.DrawImage(icon, xPos, yPos, mWidth, mHeight);
                    icon.Dispose();
                }

                //redraw the skin lines with the background if any
                background.DrawLines(g, group.Width, group.Height);

                //progress bar if any, can be a circle or a line
                if (isActive)
                {
                    // Status indicator functions get the indicator in the active colour for the
                    // active variant and in the background colour otherwise; a skin without
                    // indicator setup throws.
                    SkinProgress skinMark = _displaySettings.GetStatusIndicator(layerItem.Type);
                    if (null == skinMark)
                    {
                        throw new Exception("Status indicator setup not available in skin!");
                    }
                    var progressColor = activeStatusIndicator ? ActiveSkin.ProgressActiveForeColor : ActiveSkin.ProgressBackColor;

                    //draw progress bar
                    DrawProgressIndicator(g, skinMark, progressColor, width);
                }

                //if monitoring or control function then draw bar
                string funcKey = "";
                bool hasFuncControlList = false;
                var crt = layerItem.Function;
                if (null != crt)
                {
                    funcKey = crt.FunctionType.Key;
                    if (null != crt.ControlList)
                    {
                        hasFuncControlList = true;
                    }
                }

                // Preview draws the function's progress setup into the icon; functions with
                // control lists are left out.
                if (_Preview && !string.IsNullOrEmpty(funcKey) && !hasFuncControlList)
                {
                    DrawProgressIndicator(g, crt, iconType, width, layerItem.Type);
                }

                //draw mark setup for control type and button type
                if (null != marks)
                {
                    // Marks are placed relative to the button with the skin's mark setting for the
                    // function type, a negative Y counting from the button's bottom. Without such
                    // a setting no mark is drawn or named.
                    SkinMarkSettings setting = background.GetMark(funcKey);

                    if (null != setting)
                    {
                        //there are some parameters here like x and y off set
                        foreach (var m in marks)
                        {
                            textId += string.IsNullOrEmpty(textId) ? "" : "_";
                            textId += "m" + ((int)m);
                            var iconPath = background.GetIconPath(m.ToString(), layerItem.ControlType.Style.ToString());
                            if (!string.IsNullOrEmpty(iconPath) && File.Exists(iconPath))
                            {
                                var markFile = new Bitmap(iconPath);
                                var mark = BitmapInvertAndTransparent(markFile, true, ActiveSkin.Transparency);
                                markFile.Dispose();

                                int yPos = setting.YOffset;
                                if (yPos < 0)
                                {
                                    yPos = (buttonHeight + yPos);
                                }

                                g.DrawImage(mark, buttonXOff + setting.XOffset, buttonYOff + yPos);
                                mark.Dispose();
                            }
                        }
                    }
                }

                //draw additional text
                if (!string.IsNullOrEmpty(additionalText))
                {
                    // The additional text is part of the file name too, so control list entries
                    // with different texts give different files.
                    textId += string.IsNullOrEmpty(textId) ? "" : "_";
                    textId += additionalText;
                    DrawAdditionalText(layerItem, additionalText, g, seting, background);
                }
            }

            Bitmap selectedButton = null;


            // One slot per language when text must be rendered per language, otherwise a single
            // slot; GenerateMultiLangBitmap decides.
            bool isMultiLang;
            LocalizedResource fileNames;

            //generate all names
            isMultiLang = GenerateMultiLangBitmap(layerItem, out fileNames);

            if (null == fileNames)
            {
                throw new Exception("File mapping exception!");
            }

            // Each copy starts from the shared base bitmap; only the text drawn on it differs.
            foreach (var fileName in fileNames)
            {
                selectedButton = new Bitmap(group.Width, group.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                string text = "";
                using (Graphics g = Graphics.FromImage(selectedButton))
                {
                    g.DrawImage(group, 0, 0);

                    if (isMultiLang)
                    {
                        text = layerItem.Texts.GetString(fileName.LanguageKey);
                    }
                    else
                    {
                        text = layerItem.Text;
                    }

                    //the layerItem.NoText flag takes precedence over all tests for text
                    if (layerItem.NoText)
                    {
                        text = "";
                    }
                    DrawTextToButton(layerItem, text, g, seting, background, false);
                }

                // Name parts in order: preview counter, language, text when text rendering is on,
                // backColor marker, symbol ID or name without extension, collected tags, position
                // on image skins, size, icon type and indicator state. E.g. symbol lamp.png, no
                // text, 80x60 on a line skin, Selected: lamp_80x60_Selected.bmp.
                string filename = "";
                if (_Preview)
                {
                    _PreviewIndex++;
                    filename += "preview_" + _PreviewIndex + "_";
                }
                if (isMultiLang)
                {
                    filename += fileName.LanguageKey + "_";
                }
                bool written = false;
                if (RCEdit.Persistence.Library.Instance.RenderTextInBitmap && !string.IsNullOrEmpty(text))
                {
                    filename += text + "_";
                    written = true;
                }
                if (bckColor)
                {
                    bool islineskin = !ActiveSkin.HasBackgroundImage || background.UseBackColor;
                    if (!islineskin)
                    {
                        bckColor = false;
                        filename += "backColor_";
                    }
                }

                if (null != symbol)
                {
                    if (written)
                    {
                        filename += symbol.ID;
                    }
                    else
                    {
                        filename += symbol.Name.Substring(0, symbol.Name.LastIndexOf('.'));
                    }
                }
                filename += string.IsNullOrEmpty(textId) ? "" : ("_" + textId);
                if (ActiveSkin.HasBackgroundImage && !background.UseBackColor)
                {
                    filename += "_" + layerItem.X + "." + layerItem.Y;
                }
                filename += "_" + width + "x" + height;
                if (!IconType.Default.Equals(iconType)) filename += "_" + iconType.ToString();
                if (isActive)
                {
                    if (activeStatusIndicator) filename += "_ON"; else filename += "_OFF";
                }
                filename += ".bmp";

                // Characters not allowed in file names are replaced by their character codes
                // before the output folder is put in front.
                filename = ValidateFileName(filename);
                filename = OutputPath + filename;

                selectedButton.Save(filename, ImageFormat.Bmp);
                selectedButton.Dispose();

                fileName.Value = filename;
            }
            group.Dispose();
            return fileNames;
        }



        /// <summary>
        /// Chooses the colour for the function's progress setup by render type: circles use the
        /// background colour for Default and the active colour otherwise; bars and sliders use the
        /// active colour; info text uses the text colour, white for target humidity. No setup draws
        /// nothing; an unknown type throws.
        /// </summary>
        private void DrawProgressIndicator(Graphics g, Function crtFunction, IconType iconType, int width, ItemType type)
        {
            SkinProgress progress = _displaySettings.GetProgress(crtFunction, type);
            if (null == progress) return;


            System.Drawing.Color progressColor;
            switch (progress.RenderType)
            {
                    
                case "Circle":
                    if (IconType.Default.Equals(iconType))
                    {
                        progressColor = ActiveSkin.ProgressBackColor;
                    }
                    else
                    {
                        progressColor = ActiveSkin.ProgressActiveForeColor;

                    }
                    DrawProgressIndicator(g, progress, progressColor, width);
                    break;
                case "Bar":
                case "Slider":
                    DrawProgressIndicator(g, progress, ActiveSkin.ProgressActiveForeColor, width);
                    break;

                case "Info":
                    progressColor = ActiveSkin.TextColor;
                    if (null != crtFunction && FunctionIDs.TargetHumidity.Equals(crtFunction.FunctionType.ID))
                    {
                        progressColor = System.Drawing.Color.White;
                    }
                    DrawProgressIndicator(g, progress, progressColor, width);
                    break;

                default:
                    throw new Exception("Invalid render type=" + progress.RenderType + "!");
            }
        }

        /// <summary>
        /// Settings specific to the item's function win over the generic ones for its type and
        /// style.
        /// </summary>
        private SkinItemSetting GetItemSettings(LayerItem layerItem)
        {
            SkinItemSetting s = null;
            if (null != layerItem.Function)
            {
                s = _displaySettings.GetCustomSettings(layerItem.Type, layerItem.Function);
                if (null != s) return s;
            }
            s = _displaySettings.GetSettings(layerItem.Type, layerItem.Style);
            return s;
        }

        /// <summary>
        /// Draws the indicator shape; an X offset of 65535 centers it, e.g. width 80 and progress
        /// width 20 give 30.
        /// </summary>
        private void DrawProgressIndicator(Graphics g, SkinProgress progress, System.Drawing.Color color, int width)
        {
            if (null == progress) return;

            int xOff = progress.XOffset;
            if (UnusedUINT16 == xOff)
            {
                xOff = width / 2 - progress.ProgressWidth / 2;
            }

            switch (progress.RenderType)
            {
                case "Circle":
                    {
                        // The offsets mark the circle's center, so its box starts one radius left
                        // and up; a progress width of 6 gives a 12-pixel circle.
                        int circleSize = 2 * progress.ProgressWidth;
                        xOff -= progress.ProgressWidth;
                        int yOff = progress.YOffset - progress.ProgressWidth;
                        Brush brushCircle = new SolidBrush(color);
                        g.FillEllipse(brushCircle, xOff, yOff, circleSize, circleSize);
                        break;
                    }
                case "Bar":
                    {
                        Brush brushBack = new SolidBrush(ActiveSkin.ProgressBackColor);
                        Brush brushFront = new SolidBrush(color);

                        int wid = progress.ProgressWidth;
                        int hei = progress.ProgressHeight;

                        // Wider than high means horizontal; the thickness a is the smaller side
                        // and sizes the rounded ends.
                        bool isHorizontal = wid > hei;
                        int a = isHorizontal ? hei : wid;

                        int progressHeight = progress.YOffset;
                        if (isHorizontal)
                        {
                            //top circle
                            g.FillEllipse(brushFront, xOff, progressHeight, a, a);

                            //xStart for bars.
                            int xStart = xOff + (a / 2);
                            // Horizontal: a filled third after the left cap, the rest empty. E.g.
                            // width 100, height 10, xOff 0: cap at 0, filled 5-35, empty 35-95,
                            // knob at 30, right cap at 90.
                            wid -= a;

                            //big
                            int xW = wid / 3;
                            //filled bar
                            g.FillRectangle(brushFront, xStart, progressHeight, xW, hei);
                            xStart += xW;
                            wid -= xW;
                            //empty bar
                            g.FillRectangle(brushBack, xStart, progressHeight, wid, hei);

                            xStart = xOff + xW;

                            //left circle
                            g.FillEllipse(brushFront, xStart, progressHeight, a, a);
                            //right circle
                            xStart = xOff + progress.ProgressWidth - a;
                            g.FillEllipse(brushBack, xStart, progressHeight, a, a);
                        }
                        else
                        {
                            //empty circle
                            g.FillEllipse(brushBack, xOff, progressHeight, a, a);

                            // Vertical: empty bar with the lower third filled. E.g. height 100,
                            // width 10, Y 0: empty cap at 0, body 5-95, filled 65-95, lower cap at
                            // 90, knob at 60.
                            progressHeight += a / 2;
                            hei -= a;

                            //empty bar
                            g.FillRectangle(brushBack, xOff, progressHeight, wid, hei);
                            //filled bar
                            int xH = hei / 3;
                            int progressOff = progressHeight + hei - xH;
                            g.FillRectangle(brushFront, xOff, progressOff, wid, xH);


                            progressHeight = progress.YOffset + progress.ProgressHeight - a;

                            //lower circle
                            g.FillEllipse(brushFront, xOff, progressHeight, a, a);


                            progressHeight = progressOff - a / 2;

                            //upper circle
                            g.FillEllipse(brushFront, xOff, progressHeight, a, a);
                        }
                        break;
                    }

                case "Slider":
                    {
                        Brush brush = new SolidBrush(color);
                        const int width1 = 5;
                        int yOff = progress.YOffset + progress.ProgressHeight / 2;
                        g.FillRectangle(brush, xOff, yOff, progress.ProgressWidth, width1);
                        break;
                    }

                case "Info":
                    {
                        // The preview text at the setup's own offsets in a 24-pixel-high box; an
                        // offset of 65535 makes DrawText center it on that axis.
                        string text = progress.PreviewInfo;
                        DrawText(g, text, color, progress.Font, progress.XOffset, progress.YOffset, width, 24);
                        break;
                    }
                default:
                        throw new Exception("Invalid render type=" + progress.RenderType + "!");
                
            }
        }

        /// <summary>
        /// An offset of 65535 centers that axis within the box; otherwise the text is left-aligned.
        /// Without a font Arial 14 is used.
        /// </summary>
        private void DrawText(Graphics g, string text, System.Drawing.Color color, SkinFont font, int xTextPos, int yTextPos, int width, int height)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            Brush brush = new SolidBrush(color);
            StringFormat sf = new StringFormat();
            int xPos = xTextPos;
            if (UnusedUINT16 == xPos)
            {
                xPos = 0;
                sf.Alignment = StringAlignment.Center;
            }
            else
            {
                sf.Alignment = StringAlignment.Near;
            }

            int yPos = yTextPos;
            if (UnusedUINT16 == yPos)
            {           
                yPos = 0;
                sf.LineAlignment = StringAlignment.Center;
            }

            Font f = null;
            if (null != font)
            {
                f = new Font(font.FontFamily, font.FontSize, font.FontStyle);
            }
            else
            {
                f = new Font(new FontFamily("Arial"), 14, FontStyle.Regular);
            }
            g.DrawString(text, f, brush, new Rectangle(xPos, yPos, width, height), sf);
        }


        /// <summary>
        /// Gives one empty file slot per language when the item's text must be rendered into the
        /// picture in several languages and returns true; otherwise a single slot not tied to a
        /// language and false. CreateButton fills in the file names.
        /// </summary>
        private bool GenerateMultiLangBitmap(LayerItem li, out LocalizedResource outputFiles)
        {
            outputFiles = new LocalizedResource();
            if (li.NoText || false == _PictureMappingHandler.IsMultiLanguage 
                || false == li.IsTextRequired)
            {
                outputFiles.Add(new LocalizedItem(new Language("", true), ""));
                return false;
            }

            foreach (string langId in _PictureMappingHandler.Languages)
            {
                //text is dependent on the language
                outputFiles.Add(new LocalizedItem(new Language(langId, true), ""));
            }

            return true;

        }


        /// <summary>
        /// setzt die Transparenz aller Pixel des Icon-Bitmaps
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="transparency"></param>
        private void SetBitmapTransparent(Bitmap icon, double transparency)
        {
            // Scales each pixel's alpha by 1 - transparency, e.g. alpha 255 with 0.2 gives 204; it
            // works pixel by pixel, so the cost grows with the icon's area.
            for (int i = 0; i < icon.Width; i++)
            {
                for (int j = 0; j < icon.Height; j++)
                {
                    System.Drawing.Color actPixel = icon.GetPixel(i, j);
                    System.Drawing.Color setPixel = System.Drawing.Color.FromArgb((int)(actPixel.A * (1 - transparency)), actPixel);
                    icon.SetPixel(i, j, setPixel);
                }
            }
        }


        /// <summary>
        /// Method for inverting colors of GDI bitmap  
        /// </summary>
        /// <param name="originalImg">Original image</param>
        /// <param name="invert">true for inversion</param>
        private static Bitmap BitmapInvertAndTransparent(Bitmap originalImg, bool invert, double trancparency)
        {
            // Returns a new 32-bit ARGB bitmap and leaves the original as it is; the caller
            // disposes both. With invert each colour channel becomes 1 - c from the -1 scale plus
            // the 1 in the offset row, e.g. red 0.2 becomes 0.8. Alpha is scaled by 1 -
            // transparency.
            var newBitmap = new Bitmap(originalImg.Width, originalImg.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var val = invert ? -1.0f : 1.0f;

            System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix(new[]{
                new [] { val, 0.0f, 0.0f,                       0.0f,               0.0f},
                new [] { 0.0f, val, 0.0f,                       0.0f,               0.0f},
                new [] { 0.0f, 0.0f, val,             0.0f,                         0.0f},
                new [] { 0.0f, 0.0f, 0.0f,  (float)(1 - trancparency),                0.0f},
                new [] { 1.0f, 1.0f, 1.0f,             0.0f,                          1.0f}
            });
            using (var ia = new System.Drawing.Imaging.ImageAttributes())
            {
                ia.SetColorMatrix(cm);
                using (var g = Graphics.FromImage(newBitmap))
                {
                    g.DrawImage(originalImg, new Rectangle(0, 0, originalImg.Width, originalImg.Height),
                        0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel, ia);
                }
            }
            return newBitmap;
        }


        /// <summary>
        /// Replaces each character that Windows does not allow in file names by its decimal
        /// character code, e.g. "a/b:c" becomes "a47b58c".
        /// </summary>
        private string ValidateFileName(string name)
        {
            string result = name;
            result = result.Replace("\\", ((int)'\\').ToString());
            result = result.Replace("/", ((int)'/').ToString());
            result = result.Replace("|", ((int)'|').ToString());
            result = result.Replace(":", ((int)':').ToString());
            result = result.Replace("*", ((int)'*').ToString());
            result = result.Replace("?", ((int)'?').ToString());
            result = result.Replace("<", ((int)'<').ToString());
            result = result.Replace(">", ((int)'>').ToString());
            result = result.Replace("\"", ((int)'"').ToString());
            return result;
        }

        /// <summary>
        /// Maps the device's length code to a byte count exactly as listed: codes 0, 1, 3 and 7
        /// give 1, 8 gives 2, 9 gives 3, 10 and 12 give 4, 14 and 15 give 14. Any other code
        /// throws, which GetComObjData swallows.
        /// </summary>
        private static short ConvertETSTypeCodeToLengthInByte(short etsLength)
        {
            short byteLength;

            switch(etsLength)
            {
                case 0:
                    byteLength = 1;
                    break;

                case 1:
                    byteLength = 1;
                    break;

                case 3:
                    byteLength = 1;
                    break;

                case 7:
                    byteLength = 1;
                    break;

                case 8:
                    byteLength = 2;
                    break;

                case 9:
                    byteLength = 3;
                    break;

                case 10:
                    byteLength = 4;
                    break;

                case 12:
                    byteLength = 4;
                    break;

                case 14:
                case 15:
                    byteLength = 14;
                    break;

                default:
                    throw new Exception("ETSTypeCode unknown!");
            }
            return byteLength;
        }

        #endregion
    }
}
