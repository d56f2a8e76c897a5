/*
 * Tests the editor's round trips and shared device state: a project saved to a file and read back,
 * a project committed to a device and read back from its user data, memory accounting over
 * generated bin files, and the sd-card parameter warning. Read is shared by both round-trip tests.
 * It lets a loader run until it stops with FileNotFoundException, takes the private _Project out
 * by reflection, and replays the setup steps on it. All classes sit in the "Editor" collection, so
 * xUnit runs them one after another. They change parameters on the shared
 * Library.Instance.ETSDevice and put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EIBA.Interop.EtecDOM;
using Ets.Plugin.Helper;
using Ets.Plugin.Helper.ETS;
using RCEdit.Core;
using RCEdit.Persistence;
using Xunit;

namespace RCEdit.Tests.Editor
{
    [Collection("Editor")]
    public class ProjectFileTests
    {
        // A ProjectLoad read as far as Mono allows: ProjectSetup, which follows the deserialisation,
        // names WPF's MessageBox, so Mono stops at its call. Its steps that name no WPF type then set
        // up the project the loader read.
        internal static Project Read(Action<ProjectLoad> read)
        {
            ProjectLoad loader = new ProjectLoad();
            // Record.Exception catches whatever the loader throws instead of failing the test. If
            // nothing is thrown it gives null, and the assertion below then fails, because null is
            // not a FileNotFoundException. Convert.ToString puts the full exception text into the
            // failure message.
            Exception stop = Record.Exception(() => read(loader));
            Assert.True(stop is FileNotFoundException, Convert.ToString(stop));
            // The loader has already set this private field when it stops. If the field is
            // renamed, GetField gives null and GetValue throws NullReferenceException.
            Project project = (Project)typeof(ProjectLoad).GetField("_Project", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loader);
            project.InitCheck();
            project.AssignLanguages();
            // SyncChannels and SyncLayers are private instance methods that take the project as
            // their only argument, so they are invoked by reflection. They run between the public
            // steps above and below, always in this fixed order.
            foreach (string step in new[] { "SyncChannels", "SyncLayers" })
            {
                typeof(ProjectLoad).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, new object[] { project });
            }
            project.WriteEtsParameters();
            project.SyncronyzeDependencyParameters();
            project.SyncConfigEncoder();
            return project;
        }

        [Fact]
        public void SavedProjectOpensAgain()
        {
            Project project = TestLibrary.NewProject();
            project.Languages.Add(TestLibrary.NewLanguage(project, "de", 1));
            project.SyncLayersText();
            project.Channels[0].Name = "Kitchen";
            project.Channels[0].Names.SetString("de", "Küche");
            project.Scenes.Add(new Scene("1") { Name = "Evening" });
            // A fresh GUID name keeps runs from reusing or overwriting each other's project files.
            string file = Path.Combine(TestLibrary.SetupDir, Guid.NewGuid().ToString("N") + ".rcprj");
            RCEditDeviceAdapter device = Library.Instance.ETSDevice;
            Project loaded;
            try
            {
                // Standalone, the configuration id is empty; the weather display is an enumeration.
                device.SetParameterValue("2", "");
                // The weather value is "1" only while saving. Setting it back to "0" and the
                // language to "en" afterwards means the later assertions can pass only if the
                // loader restores the values from the file, not from the live state.
                device.SetParameterValue("6", "1");
                project.ActiveLanguage = "de";
                new ProjectSave().Save(project, file);
                // Saving clears the project's Modified flag.
                Assert.False(project.Modifiers.Modified);
                device.SetParameterValue("6", "0");
                project.ActiveLanguage = "en";
                // Another program reading the file leaves it readable.
                using (File.OpenRead(file))
                {
                    loaded = Read(loader => loader.Load(file));
                }
                // ProjectSetup writes the saved parameter values back to the device.
                Assert.Equal("1", device.DeviceParameters["6"].Value);
            }
            finally
            {
                // Runs even when an assertion above fails, so the next test in the collection sees
                // "6" at "0" again.
                device.SetParameterValue("6", "0");
            }

            Assert.Equal("1", loaded.ETSParameters.Single(p => p.Name == "WeatherDisplay").Value);
            Assert.Equal(Library.Instance.ETSDevice.Key, loaded.DeviceKey);
            Assert.Equal(new[] { "en", "de" }, loaded.Languages.Select(l => l.Id));
            Assert.Equal("Kitchen", loaded.Channels[0].GetName("en"));
            Assert.Equal("Küche", loaded.Channels[0].GetName("de"));
            Assert.Equal(project.Channels.Count, loaded.Channels.Count);
            Assert.Equal("Evening", loaded.Scenes.Single().GetName("en"));
            // The Home layer from NewProject survives the trip. Its German title is the default
            // "Start" that SyncLayersText gave the new "de" language before saving.
            Assert.Equal("Home", loaded.Layers.Single().LayerTemplate);
            Assert.Equal("Start", loaded.Layers[0].GetItem("Title").Texts.GetString("de"));
        }
    }

    [Collection("Editor")]
    public class PluginCommitTests
    {
        [Fact]
        public void CommitWritesParametersObjectsAndUserData()
        {
            Project project = TestLibrary.NewProject();
            // Channel.SynchronizeETSParameters names RoomControllerEditor (WPF), so no channels.
            project.Channels.Clear();
            // The project names object "11" "Kitchen light" while the device below calls it
            // "Channel 1 Switching". The last assertion therefore shows that the commit wrote the
            // project's name over the device's.
            project.EtsDeviceCommunicationObjects.Add(new CommunicationObject("11") { Name = "Kitchen light" });
            DeviceClass device = Helper.EtsHost.NewDevice();
            // The device gets ConfigID as key "2", an empty text, and WeatherDisplay as key "6",
            // the number 0m. These are the values the commit must overwrite.
            DeviceParameterClass configId = device.AddParameter("2", "ConfigID", new UIParameterClass(EtecBaseType.Text, false), "");
            DeviceParameterClass weather = device.AddParameter("6", "WeatherDisplay", new UIParameterClass(EtecBaseType.Number, false), 0m);
            device.AddCommunicationObject("11", 11, "Channel 1 Switching");
            Ets3DeviceAdapter adapter = new Ets3DeviceAdapter(device);
            // What RoomControllerEditor.modifyDevice_BeforeCommit does.
            adapter.BeforeCommit += (s, e) =>
            {
                // Commit raises this event before it fails. In order, the handler writes the
                // communication objects, then the parameters to the adapter, then reads the
                // parameters back into project.ETSParameters, which the ConfigID assertion checks.
                project.WriteEtsCommunicationObjects(adapter);
                project.SynchronizeETSParameters(adapter);
                project.ReadEtsParameters();
            };
            // The library device's "1" for "6" is what SynchronizeETSParameters carries over: the
            // device parameter ends up at 1m.
            Library.Instance.ETSDevice.SetParameterValue("6", "1");
            try
            {
                // The stand-in is no COM object: ExportParameters fails at Marshal.ReleaseComObject.
                Assert.Throws<ArgumentException>(() => adapter.Commit());
            }
            finally
            {
                Library.Instance.ETSDevice.SetParameterValue("6", "0");
            }

            // The expected ConfigID string comes from the project's own encoder. It must arrive
            // both in device parameter "2" and in the project's read-back parameter list.
            string config = project.ConfigEncoder.ToETSParameterString();
            Assert.Equal(config, configId.Value);
            Assert.Equal(1m, weather.Value);
            Assert.Equal(config, project.ETSParameters.Single(p => p.Name == "ConfigID").Value);
            Assert.Equal("Kitchen light", adapter.GetCommunicationObject("11").Name);

            // What RoomControllerEditor.modifyDevice_AfterCommit does.
            project.EtsDeviceCommunicationObjects.Clear();
            // The project is written into the adapter's UserData, which belongs to the wrapped
            // device.
            new ProjectSave().SaveToDevice(project, adapter.UserData);
            // What EtsPlugin.Edit does once the window has closed; the device stays usable.
            adapter.Dispose();
            // A new adapter over the same device reads the user data back. This proves the data
            // lives in the device and not in the adapter disposed above.
            Project loaded = ProjectFileTests.Read(loader => loader.LoadProjectFromDevice(new Ets3DeviceAdapter(device).UserData));

            Assert.Equal("RC-1", loaded.DeviceKey);
            Assert.Equal("Home", loaded.Layers.Single().LayerTemplate);
        }
    }

    [Collection("Editor")]
    public class MemoryUseTests
    {
        [Fact]
        public void UsedMemoryCountsWholeKiBOfTheBinFiles()
        {
            TestLibrary.Load();
            BinaryGenerator generator = new BinaryGenerator();
            // Generate (which sets OutputPath for MemoryCalculate) names WPF in LoadDefaultBitmaps.
            string outputPath = Path.Combine(WorkspaceOptions.OutputPath, Guid.NewGuid().ToString("N"), "MemoryOutput") + "\\";
            // Generate cannot run here, so the property is set by reflection to a GUID folder
            // under the workspace output path.
            typeof(BinaryGenerator).GetProperty("OutputPath").SetValue(generator, outputPath);
            string bin = Directory.CreateDirectory(outputPath + @"\Bin").FullName;
            // Two of the files are 1800 bytes, which is not a whole KiB. This makes the result
            // depend on how partial KiB are counted.
            File.WriteAllBytes(Path.Combine(bin, "menu.bin"), new byte[1800]);
            File.WriteAllBytes(Path.Combine(bin, "texts.bin"), new byte[1800]);
            File.WriteAllBytes(Path.Combine(bin, "rcconfig.bin"), new byte[4096]);
            File.WriteAllBytes(Path.Combine(bin, "fonts.bin"), new byte[4096]);
            List<string> ignored = Library.Instance.ProjectOutputOptions.IgnoreOnMemoryCalc;
            // This list is shared library state. Adding fonts.bin keeps its 4096 bytes out of the
            // expected 2, and the finally block removes it again for later tests.
            ignored.Add("fonts.bin");
            try
            {
                Assert.Equal(2f, generator.GetUsedOutputMemory());
            }
            finally
            {
                ignored.Remove("fonts.bin");
            }
        }
    }

    [Collection("Editor")]
    public class ParameterStatusTests
    {
        [Fact]
        public void SdcardWarningFromAChangedParameterUntilTheCardIsWritten()
        {
            Project project = TestLibrary.NewProject();
            // What RoomControllerEditor does once a project is active.
            WorkspaceOptions.Instance.ResetParametersStatus();
            // Only parameters targeting the sd card are checked. The second argument is false
            // throughout.
            List<ParameterTargetType> sdcard = new List<ParameterTargetType> { ParameterTargetType.sdcard };
            List<WarnUserEventArgs> warnings = new List<WarnUserEventArgs>();
            // The snapshot also starts a poll that warns from its own thread (other sender).
            WarnUserEventHandler handler = (s, e) => { if (s == WorkspaceOptions.Instance) warnings.Add(e); };
            WorkspaceOptions.WarnUserChanged += handler;
            try
            {
                // Straight after the snapshot nothing has changed, so no warning may be raised.
                WorkspaceOptions.Instance.CheckParameterStatus(sdcard, false);
                Assert.Empty(warnings);

                // Precondition: parameter "3" is shown, so changing it below has to count as a
                // change.
                Assert.True(Library.Instance.ETSDevice.DeviceParameters["3"].Visible);
                // Changing "3" away from its snapshot value must raise exactly one active sd-card
                // warning.
                Library.Instance.ETSDevice.SetParameterValue("3", "5");
                WorkspaceOptions.Instance.CheckParameterStatus(sdcard, false);
                Assert.Equal(ParameterTargetType.sdcard, warnings.Single().WarnType);
                Assert.True(warnings.Single().IsActive);

                // What a written card does: a new sdcard snapshot clears the warning.
                WorkspaceOptions.Instance.ResetParametersStatus(ParameterTargetType.sdcard);
                // After the new sd-card snapshot, this check raises a second, inactive warning.
                // That is why two warnings are counted at the end.
                WorkspaceOptions.Instance.CheckParameterStatus(sdcard, false);
            }
            finally
            {
                // WarnUserChanged is static and outlives the test, so the handler is removed even
                // when an assertion fails.
                WorkspaceOptions.WarnUserChanged -= handler;
                Library.Instance.ETSDevice.SetParameterValue("3", "0");
            }

            Assert.Equal(2, warnings.Count);
            Assert.False(warnings[1].IsActive);
        }
    }
}
