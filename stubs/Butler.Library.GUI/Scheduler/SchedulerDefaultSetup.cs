// Stand-in for the scheduler default setup used by RCEdit: heating modes and colours, kept in the XML file SetupFile.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler
{
    public class SchedulerDefaultSetup
    {
        private static readonly SchedulerDefaultSetup instance = new SchedulerDefaultSetup();
        private static string setupFile;
        private static bool loading;
        private ObservableCollection<ColorSetup> alternateColors;

        private SchedulerDefaultSetup()
        {
            HeatingModes = new ObservableCollection<HeatingMode>();
            HeatingModes.CollectionChanged += Changed;
            Colors = new ObservableCollection<ColorSetup>();
            Colors.CollectionChanged += Changed;
            AlternateColors = new ObservableCollection<ColorSetup>();
        }

        public static SchedulerDefaultSetup Instance
        {
            get { return instance; }
        }

        // Setting the path loads the file when it exists; later changes of the collections are saved to it.
        public static string SetupFile
        {
            get { return setupFile; }
            set { setupFile = value; if (File.Exists(value)) Load(); }
        }

        public static bool DisplayHeatingModes { get; private set; } = true;

        public ObservableCollection<HeatingMode> HeatingModes { get; private set; }
        public ObservableCollection<ColorSetup> Colors { get; private set; }

        public ObservableCollection<ColorSetup> AlternateColors
        {
            get { return alternateColors; }
            set
            {
                if (alternateColors != null) alternateColors.CollectionChanged -= Changed;
                alternateColors = value;
                if (value != null) value.CollectionChanged += Changed;
                Save();
            }
        }

        // A template with every weekday active and one interval at 0:00 in the first heating mode.
        public static SchedulerScenario CreateTemperatureTemplateScenario(string category)
        {
            SchedulerScenario s = SchedulerScenario.Create(category, new ScenarioName { Name = category });
            if (instance.HeatingModes.Count > 0)
            {
                s.Intervals.Add(new SchedulerInterval { Start = TimeSpan.Zero, Value = new Temperature(instance.HeatingModes[0].Value) });
            }
            return s;
        }

        private void Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            Save();
        }

        private static void Load()
        {
            XElement root = XDocument.Load(setupFile).Root;
            loading = true;
            try
            {
                DisplayHeatingModes = (bool?)root.Attribute("DisplayHeatingModes") ?? true;
                instance.HeatingModes.Clear();
                foreach (XElement e in root.Elements("HeatingMode"))
                {
                    instance.HeatingModes.Add(new HeatingMode((string)e.Attribute("Name"), (float)e.Attribute("Value")));
                }
                LoadColors(instance.Colors, root, "Color");
                if (instance.alternateColors != null)
                {
                    LoadColors(instance.alternateColors, root, "AlternateColor");
                }
            }
            finally
            {
                loading = false;
            }
        }

        private static void LoadColors(ObservableCollection<ColorSetup> colors, XElement root, string name)
        {
            colors.Clear();
            foreach (XElement e in root.Elements(name))
            {
                colors.Add(new ColorSetup((string)e.Attribute("Color"), (float)e.Attribute("Value")));
            }
        }

        private static void Save()
        {
            if (loading || string.IsNullOrEmpty(setupFile))
            {
                return;
            }
            XElement root = new XElement("SchedulerSetup", new XAttribute("DisplayHeatingModes", DisplayHeatingModes),
                instance.HeatingModes.Select(m => new XElement("HeatingMode", new XAttribute("Name", m.Name ?? ""), Number(m.Value))),
                instance.Colors.Select(c => ColorElement("Color", c)));
            if (instance.alternateColors != null)
            {
                root.Add(instance.alternateColors.Select(c => ColorElement("AlternateColor", c)));
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(setupFile));
            Directory.CreateDirectory(dir);
            root.Save(setupFile);
        }

        private static XElement ColorElement(string name, ColorSetup c)
        {
            return new XElement(name, new XAttribute("Color", c.Color ?? ""), Number(c.Value));
        }

        private static XAttribute Number(float value)
        {
            return new XAttribute("Value", value.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
