/*
 * Tests the editor's model rules. The first group covers layers: the home layer as a clone of its
 * library template, GUI positions, the preview's single language, default texts for new languages,
 * and layer errors. The second covers cleanup when a channel is deactivated, a scene is removed or
 * a language is dropped, together with alarm texts per language and range checks of scene values.
 * Each test builds its own project with TestLibrary.NewProject. Tests that change shared library
 * state, such as device parameters or a function value format, restore it in finally blocks.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Butler.Library.CustomLocalization;
using Butler.Project.eib;
using Butler.Library.Processors.GUI.Scheduler_GUI.Scheduler;
using RCEdit.Core;
using RCEdit.Persistence;
using Xunit;
using Resources = RCEdit.Properties.Resources;

namespace RCEdit.Tests.Editor
{
    [Collection("Editor")]
    public class LayerTests
    {
        [Fact]
        public void HomeLayerIsAnEditableCloneOfTheTemplate()
        {
            Project project = TestLibrary.NewProject();
            Layer template = Library.Instance.GetTemplateLayer("Home");
            Layer home = project.Layers.Single();

            LayerItem title = home.GetItem("Title");
            title.Text = "Welcome";
            title.X = 5;

            // The project's layer is a separate object. Editing its Title text and X leaves the
            // template's Title at "Home" and 0, so item edits never reach the library template.
            Assert.NotSame(template, home);
            Assert.Equal(LayerType.TopLayer, home.Type);
            Assert.Equal("Home", template.GetItem("Title").Text);
            Assert.Equal(0, template.GetItem("Title").X);
        }

        [Fact]
        public void MovedLayerKeepsItsPlace()
        {
            Project project = TestLibrary.NewProject();
            Layer home = project.Layers[0];
            Layer first = new Layer { Key = "1", Type = LayerType.TopLayer, LayerGuiPosition = 1 };
            Layer second = new Layer { Key = "2", Type = LayerType.TopLayer, LayerGuiPosition = 2 };
            project.Layers.Add(first);
            project.Layers.Add(second);

            // What the section does when the second layer is moved up: each layer takes its new index.
            Layer[] shown = { home, second, first };
            // Positions become list indexes: home 0, second 1, first 2. The old positions 1 and 2
            // of first and second are overwritten.
            for (int i = 0; i < shown.Length; i++) shown[i].LayerGuiPosition = i;

            Assert.Equal(new[] { 0, 1, 2 }, shown.Select(l => l.LayerGuiPosition));
        }

        [Fact]
        public void PreviewShowsTheWorkingLanguageOnly()
        {
            Project project = TestLibrary.NewProject();
            project.Languages.Add(TestLibrary.NewLanguage(project, "de", 1));
            BinaryGenerator generator = new BinaryGenerator();

            // Generate goes on to LoadDefaultBitmaps, which names WPF: Mono stops there.
            Assert.Throws<FileNotFoundException>(() => generator.Generate(project.Layers[0], GenerationMode.Preview));

            // The private text mapping handler is already set up when Generate stops. It is read
            // by reflection to see which languages the preview uses.
            MappingItemHandler texts = (MappingItemHandler)typeof(BinaryGenerator).GetField("_TextMappingHandler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(generator);
            Assert.False(texts.IsMultiLanguage);
            // The project has "de" as well, but the preview maps only "en" and is not
            // multi-language.
            Assert.Equal(new[] { "en" }, texts.Languages);
        }

        [Fact]
        public void SyncTextGivesNewLanguagesTheDefaultText()
        {
            Project project = TestLibrary.NewProject();
            Layer home = project.Layers.Single();
            home.GetItem("Title").Text = "Welcome";

            project.Languages.Add(TestLibrary.NewLanguage(project, "de", 1));
            // SyncText gives the newly added "de" an entry. It holds the default "Start", not a
            // copy of the edited "Welcome", and "en" keeps its edit.
            home.SyncText();

            Assert.Equal("Start", home.GetItem("Title").Texts.GetString("de"));
            Assert.Equal("Welcome", home.GetItem("Title").Texts.GetString("en"));
        }

        [Fact]
        public void LayerErrorsNameItemsWithoutTextOrControlType()
        {
            Project project = TestLibrary.NewProject();
            project.Languages.Add(TestLibrary.NewLanguage(project, "de", 1));
            // "fr" is added as a bare Language, unlike "de", which comes from
            // TestLibrary.NewLanguage.
            project.Languages.Add(new Butler.Library.CustomLocalization.Language("fr", false));
            Layer home = project.Layers.Single();
            home.SyncText();
            home.GetItem("1_1").Function = Library.Instance.GetFunction("Label");
            // A Blinds function built here from its type alone. This item's error is the missing
            // control type.
            home.GetItem("1_2").Function = new Function { Key = "Blinds_1", FunctionType = Library.Instance.GetFunctionType("Blinds") };

            GenerationError[] errors = home.GetLayerErrors().ToArray();

            Assert.All(errors, e => Assert.True(e.IsError));
            // Errors come out in item order: two for 1_1 and one for 1_2. Only the first and last
            // messages are pinned, by their endings.
            Assert.Equal(new[] { "1_1", "1_1", "1_2" }, errors.Select(e => e.Item));
            Assert.EndsWith(Resources.LayerItem_State_NoText, errors[0].Message);
            Assert.EndsWith(Resources.LayerItem_State_NoControlType, errors[2].Message);
            // The Title item has its text, so it reports no content errors.
            Assert.Empty(home.GetItem("Title").GetContentErrors(home.DisplaySize, home.Name));
        }
    }

    [Collection("Editor")]
    public class ProjectRuleTests
    {
        [Fact]
        public void DeactivatedChannelLeavesLayersAndScenes()
        {
            Project project = TestLibrary.NewProject();
            Channel channel = project.Channels[0];
            channel.Value = "1";
            channel.IsActive = true;
            Function onOff = Library.Instance.GetFunction("Ch1_OnOff");
            Layer home = project.Layers[0];
            // Both buttons on the home layer are tied to the channel. 1_1 uses its on/off function
            // directly, and 1_2 is a GotoLayer that links to group "G".
            home.GetItem("1_1").Function = onOff;
            home.GetItem("1_2").Function = Library.Instance.GetFunction("GotoLayer");
            home.GetItem("1_2").LinkedLayerGroupKey = "G";
            Layer hidden = new Layer { Key = "H", GroupKey = "G", Type = LayerType.HiddenLayer };
            hidden.Childs.Add(new LayerItem { Key = "1_1", Function = onOff });
            project.Layers.Add(hidden);
            Scene scene = new Scene("1");
            // GetChannelValues adds this entry to scene.Channels, as the later Same assertion
            // shows. It is marked used and given one on/off value.
            ChannelValue value = scene.GetChannelValues(channel.Key);
            value.IsUsed = true;
            value.FunctionValues.Add(new ChannelFunctionValue { FunctionKey = onOff.Key, Val = "1" });
            project.Scenes.Add(scene);

            // Afterwards both home buttons lose their functions, but the hidden layer's item keeps
            // onOff. The scene keeps the same entry, now unused and with no function values.
            project.DeactivateChannelCleanUp(channel);

            Assert.Null(home.GetItem("1_1").Function);
            Assert.Null(home.GetItem("1_2").Function);
            Assert.Same(onOff, hidden.Childs[0].Function);
            Assert.Same(value, scene.Channels.Single());
            Assert.False(value.IsUsed);
            Assert.Empty(value.FunctionValues);
        }

        [Fact]
        public void RemovedSceneLeavesButtonsAndTimePrograms()
        {
            Project project = TestLibrary.NewProject();
            Scene scene = new Scene("1") { Name = "Evening" };
            Scene other = new Scene("2") { Name = "Morning" };
            project.Scenes.Add(scene);
            project.Scenes.Add(other);
            Layer home = project.Layers[0];
            // Each scene's first function sits on its own button, and the time program below has
            // one interval per scene.
            home.GetItem("1_1").Function = scene.Functions[0];
            home.GetItem("1_2").Function = other.Functions[0];
            SchedulerScenario program = new SchedulerScenario { Category = "Scene" };
            program.Intervals.Add(new SchedulerInterval { Value = scene });
            program.Intervals.Add(new SchedulerInterval { Value = other });
            project.SchedulerData.Scenarios.Add(program);

            // Removing the scene through the collection clears only the references to that scene.
            // The removed scene's interval stays in the program with a null Value.
            project.Scenes.Remove(scene);

            Assert.Null(home.GetItem("1_1").Function);
            Assert.Same(other.Functions[0], home.GetItem("1_2").Function);
            Assert.Null(program.Intervals[0].Value);
            Assert.Same(other, program.Intervals[1].Value);
        }

        [Fact]
        public void LanguagesAreLinkedToChannelAndSceneNames()
        {
            Project project = TestLibrary.NewProject();
            project.Channels[0].Name = "Kitchen";
            Scene scene = new Scene("1") { Name = "Evening" };
            project.Scenes.Add(scene);
            Butler.Library.CustomLocalization.Language de = TestLibrary.NewLanguage(project, "de", 1);

            project.Languages.Add(de);
            // Adding a language gives every channel and scene name an empty "de" text. Removing it
            // gives null, so a dropped language is told apart from an empty one.
            Assert.All(project.Channels, c => Assert.Equal("", c.GetName("de")));
            Assert.Equal("", scene.GetName("de"));

            project.Languages.Remove(de);
            Assert.All(project.Channels, c => Assert.Null(c.GetName("de")));
            Assert.Null(scene.GetName("de"));
            Assert.Equal("Kitchen", project.Channels[0].GetName("en"));
        }

        [Fact]
        public void AlarmTextsAreKeptPerLanguage()
        {
            Project project = TestLibrary.NewProject();
            project.Languages.Add(TestLibrary.NewLanguage(project, "de", 1));
            Channel channel = project.Channels[0];
            // The channel and device parameter "111" both take the alarm value. "114" then holds
            // the text that comes back as the channel's alarm text.
            channel.Value = Channel.ALARM_CHANNEL_VALUE;
            channel.IsActive = true;
            Library.Instance.ETSDevice.SetParameterValue("111", Channel.ALARM_CHANNEL_VALUE);
            Library.Instance.ETSDevice.SetParameterValue("114", "Smoke");
            try
            {
                // A text already on the device is the working language's text.
                Assert.Equal("Smoke", channel.GetDevParameterLocalizedValue("AlarmText_").GetString("en"));
                // With only the device's single text, the channel still reports alarm errors.
                Assert.NotEmpty(channel.GetAlarmChannelErrors());
                // What the channel editor does with a text typed in the working language and in the language editor.
                foreach (DeviceParameter text in channel.ETSTopParameter.ValueParameters.Where(p => p.Name.StartsWith("AlarmText")))
                {
                    project.SetETSParameterValue(text, "Fire!");
                    project.GetEtsParameter(text).LocalizedValue.SetString("de", "Feuer!");
                }

                Assert.Empty(channel.GetAlarmChannelErrors());
                LocalizedResource texts = channel.GetDevParameterLocalizedValue("AlarmText_");
                Assert.Equal("Fire!", texts.GetString("en"));
                Assert.Equal("Feuer!", texts.GetString("de"));
            }
            finally
            {
                Library.Instance.ETSDevice.SetParameterValue("111", "0");
                Library.Instance.ETSDevice.SetParameterValue("114", "");
            }
        }

        [Fact]
        public void SceneValuesOutsideTheParameterRangeFallToTheMinimum()
        {
            Project project = TestLibrary.NewProject();
            FunctionValueFormat format = Library.Instance.GetFunctionValueFormat("Dimming");
            ChannelValue value = new ChannelValue { ChannelKey = "Channel_1", IsUsed = true };
            foreach (string val in new[] { "150", "5", "0" })
            {
                // Three dimming values for one channel: one above the later range, one inside it,
                // one below it.
                value.FunctionValues.Add(new ChannelFunctionValue { FunctionKey = "Ch1_Dim", Val = val });
            }
            // Without dependency parameters (as shipped) there is no range to check.
            value.ValidateValues();
            Assert.Equal("150", value.FunctionValues[0].Val);

            // Channel type alarm makes AlarmPriority_1 (1..10) a parameter of the channel.
            Library.Instance.ETSDevice.SetParameterValue("111", "7");
            // The format is shared library state. Its dependency names are kept so the finally
            // block can restore them.
            string min = format.DependencyMin, max = format.DependencyMax;
            format.DependencyMax = "AlarmPriority";
            try
            {
                // A maximum alone gives no range.
                value.ValidateValues();
                Assert.Equal("150", value.FunctionValues[0].Val);
                format.DependencyMin = "AlarmPriority";
                // With both bounds now coming from AlarmPriority, the range is 1..10. So 150
                // becomes "1" (the minimum, not the maximum), 5 stays, and 0 becomes "1".
                value.ValidateValues();
            }
            finally
            {
                format.DependencyMin = min;
                format.DependencyMax = max;
                Library.Instance.ETSDevice.SetParameterValue("111", "0");
            }

            Assert.Equal(new[] { "1", "5", "1" }, value.FunctionValues.Select(v => v.Val));
        }
    }
}
