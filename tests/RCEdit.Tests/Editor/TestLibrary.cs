/*
 * Builds one process-wide editor setup for all tests. It creates a fresh setup folder holding
 * copies of AppConfig.xml and the log4net config, fixes the workspace options to English and sets
 * the generator paths. It then loads the skins, the device parameters and the Library.xml sections
 * in a fixed order. A static flag makes every later Load call return at once, so all tests share
 * the same Library.Instance. NewProject builds a project on that library, and Run reaches the
 * private loaders through reflection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Butler.Library.CustomLocalization;
using Ets.Plugin.Helper;
using RCEdit.Core;
using RCEdit.Persistence;

namespace RCEdit.Tests.Editor
{
    // Starts the editor's non-WPF part as the program does: settings from a program folder laid out
    // like the build output, then the library. LibraryLoad.Load reads Library.xml and
    // LibraryParameters.xml as WPF resources, which Mono lacks, so the same loaders run here on the
    // shipped files.
    static class TestLibrary
    {
        public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string SetupDir = Path.Combine(BaseDir, "setup");
        static bool loaded;

        public static void Load()
        {
            if (loaded) return;
            // Set before any work, so if a step throws, later calls return at once and leave the
            // library only partly loaded.
            loaded = true;
            Helper.EtsHost.RegisterSplashListener();
            // Deleting first clears files left by an earlier run, such as skins unpacked under
            // setup/Temp.
            if (Directory.Exists(SetupDir)) Directory.Delete(SetupDir, true);
            Directory.CreateDirectory(SetupDir);
            // The trailing '<' ties the match to the end of an element's text, so only an element
            // whose whole text is |ApplicationData|\RCEdit becomes Output.
            File.WriteAllText(Path.Combine(SetupDir, "AppConfig.xml"), File.ReadAllText(Path.Combine(BaseDir, "AppConfig.xml"))
                .Replace("|ApplicationData|\\RCEdit<", "Output<"));
            File.Copy(Path.Combine(BaseDir, "log4net-config.xml"), Path.Combine(SetupDir, "log4net-config.xml"));
            WorkspaceOptions.Instance.Culture = new CultureInfo("en");
            WorkspaceOptions.Instance.Language = "en";
            WorkspaceOptions.Instance.WeatherDisplayInfo = "";
            WorkspaceOptions.Instance.LoadAppSettings(SetupDir);
            BinaryGenerator.SetupBasePath = SetupDir;
            BinaryGenerator.OutputBasePath = WorkspaceOptions.OutputPath;

            // Clears the shared library first so that the loaders below fill a fresh
            // Library.Instance.
            Library.ClearInstance();
            LibraryLoad loader = new LibraryLoad();
            Run(loader, "LoadSkins", Path.Combine(BaseDir, "Skins"));
            Library.Instance.ETSDevice = new RCEditDeviceAdapter();
            Library.Instance.ETSDevice.Load(Path.Combine(BaseDir, "LibraryParameters.xml"), "en");
            Library.Instance.ETSDevice.CacheParameterValues();

            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(BaseDir, "Library.xml"));
            // SelectSingleNode gives null and SelectNodes an empty list where Library.xml lacks
            // the path, and the loader receives that value.
            Run(loader, "LoadVersion", doc.SelectSingleNode("/Doc/Fileinfo/Version"));
            Run(loader, "LoadParameterTypes", doc.SelectNodes("/Doc/Library/ParameterTypes/ParameterType"));
            Run(loader, "LoadFunctionTypes", doc.SelectNodes("/Doc/Library/FunctionTypes/FunctionType"));
            // LoadFunctions runs twice: here into Functions, and later with the scene nodes into
            // SceneGenericFunctions.
            Run(loader, "LoadFunctions", doc.SelectNodes("/Doc/Library/Functions/Function"), Library.Instance.Functions);
            Run(loader, "LoadFunctionValues", doc.SelectNodes("/Doc/Library/FunctionValues/FunctionType"));
            Run(loader, "LoadChannels", doc.SelectNodes("/Doc/Library/Functions/Channel"));
            Run(loader, "LoadFunctions", doc.SelectNodes("/Doc/Library/Functions/Scene/Function"), Library.Instance.SceneGenericFunctions);
            Run(loader, "LoadControlTypes", doc.SelectNodes("/Doc/Library/Controls/ControlTypes/ControlType"));
            Run(loader, "LoadOutputOptions", doc.SelectSingleNode("/Doc/Library/Output"));
            Run(loader, "LoadOutputParameters", doc.SelectNodes("/Doc/Library/Output/OutputParametersMapping/FunctionType"));
            Run(loader, "LoadLayoutSettings", doc);
            Run(loader, "LoadLayerTemplates", doc.SelectNodes("/Doc/Library/LayerTemplates/LayerTemplate"));
            Run(loader, "LoadControlLayers", doc.SelectNodes("/Doc/Library/ControlLayers/ControlLayer"));
            Run(loader, "LoadWeatherDisplayMode", doc.SelectNodes("/Doc/Library/WeatherSetup/DisplayModes/DisplayMode"));
            Run(loader, "LoadWeatherDisplayInfo", doc.SelectNodes("/Doc/Library/WeatherSetup/DisplayInfo/WeatherInfo"));
            Run(loader, "LoadHeatingModesDependency", doc.SelectSingleNode("/Doc/Library/HeatingModes/Dependency"));
            Run(loader, "LoadHeatingModes", doc.SelectNodes("/Doc/Library/HeatingModes/HeatingMode"));
            Run(loader, "LoadGUIDVersioning", doc.SelectSingleNode("/Doc/Library/GUIDVersioning"));
            Run(loader, "LoadFeatureDependencies", doc.SelectNodes("/Doc/Library/DeviceFeatures/FeatureDependency"));
            Run(loader, "LoadPreviewSettings", doc.SelectNodes("/Doc/Library/Layout/PreviewDynamicText/Preview"));
            // Runs after all the skins and sections are loaded, and IsLoaded is set only at the
            // very end.
            Library.Instance.FindSmallestButtonWidth();
            Library.Instance.IsLoaded = true;
        }

        // What RoomControllerEditor.InitNewProject does. Under Mono the input language has no
        // culture, so GetDefaultLanguage gives an empty id; "en" is wired the same way instead.
        public static Project NewProject()
        {
            Load();
            // The next lines use ActiveProject without a null check, so reading it right after
            // setting it to null must give a new project.
            Project.ActiveProject = null;
            Project project = Project.ActiveProject;
            // Removes any languages the new project starts with, so English at index 0 is the only
            // one.
            project.Languages.Clear();
            project.Languages.Add(NewLanguage(project, "en", 0));
            foreach (ChannelDefinition definition in Library.Instance.Channels)
            {
                Channel channel = new Channel();
                channel.Key = definition.Key;
                channel.Definition = definition;
                project.Channels.Add(channel);
            }
            // Clones the template, so setting the type and the position changes the copy rather
            // than the library's Home layer.
            Layer layer = (Layer)Library.Instance.GetTemplateLayer("Home").Clone();
            layer.Type = LayerType.TopLayer;
            layer.LayerGuiPosition = 0;
            project.Layers.Add(layer);
            project.ReassignTargetLayer();
            project.SyncronyzeDependencyParameters();
            project.IndicatorETSProgrammingRequired = true;
            project.IndicatorSDcardProgrammingRequired = true;
            return project;
        }

        public static Language NewLanguage(Project project, string id, int index)
        {
            Language language = new Language(id, true);
            language.Index = index;
            // Hooks up the project's handler, so changes to this language are reported to the
            // project.
            language.BeforePropertyChanged += project.Language_BeforePropertyChanged;
            return language;
        }

        // Calls one of LibraryLoad's private loaders.
        static void Run(LibraryLoad loader, string name, params object[] args)
        {
            try
            {
                // GetMethod matches by name alone, so a private loader with overloads would throw
                // AmbiguousMatchException, and a name it cannot find gives null.
                typeof(LibraryLoad).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the loader's own exception rather than the reflection wrapper, so a
                // failing test reports the real error.
                throw e.InnerException;
            }
        }
    }
}
