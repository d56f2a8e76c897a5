/*
 * Tests reading device descriptions and the helpers used around them. RCEditDeviceAdapter loads
 * LibraryParameters.xml in a chosen language, links parent values to dependent parameters and
 * objects, and rejects or skips malformed input. The tests also cover the reader that filters
 * xml:lang elements and FormatterBinder on a BinaryFormatter round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using Butler.Project.eib;
using Ets.Plugin.Helper;
using Ets.Plugin.Helper.ETS;
using Xunit;

namespace RCEdit.Tests.Helper
{
    public class RCEditDeviceAdapterTests
    {
        /// <summary>
        /// Reads the description file next to the test assembly, so each call returns its own
        /// adapter for the asked language.
        /// </summary>
        static RCEditDeviceAdapter Load(string lang)
        {
            RCEditDeviceAdapter device = new RCEditDeviceAdapter();
            device.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LibraryParameters.xml"), lang);
            return device;
        }

        [Fact]
        public void LoadsTheDescriptionInTheAskedLanguage()
        {
            RCEditDeviceAdapter en = Load("en");
            RCEditDeviceAdapter de = Load("de");

            DeviceParameter type = en.DeviceParameters.Values.Single(p => p.Name == "Channel_1_Type");
            Assert.Equal("Channel 1 type", type.Description);
            // Parameter keys are the same in both languages, so the "en" key finds the German
            // description.
            Assert.Equal("Kanal 1 Typ", de.DeviceParameters[type.Key].Description);
            Assert.Equal("Alarm", type.Parameter.ParamType.EnumValues[7].DisplayedValue);
            Assert.Equal("Jalousie", de.DeviceParameters[type.Key].Parameter.ParamType.EnumValues[3].DisplayedValue);
            Assert.Equal(6, en.DeviceCommunicationObjects.Count);
            // The object's key "13" and its Number, a short, match.
            Assert.Equal((short)13, en.DeviceCommunicationObjects["13"].Number);
        }

        [Fact]
        public void ParentValuesAndDependentObjectsAreRead()
        {
            RCEditDeviceAdapter device = Load("en");
            DeviceParameter type = device.DeviceParameters["111"];
            DeviceParameter alarmType = device.DeviceParameters.Values.Single(p => p.Name == "AlarmType_1");
            DeviceCommunicationObject alarm = device.DeviceCommunicationObjects["13"];

            // Both the child parameter and object "13" carry the parent value "7", and "111" lists
            // the object among its dependents.
            Assert.Equal("7", alarmType.Parameter.ParentParameterValue);
            Assert.Contains(alarm, type.Parameter.DependentCommunicationObjects);
            Assert.Equal("7", alarm.ParentParameterValue);

            // A parent named only by the child's parentparameter attribute hides it too.
            string xml = "<Device xmlns=\"http://rcedit/LibraryParameters.xsd\" key=\"d\"><CommunicationObjects/><Parameters>" +
                "<Parameter key=\"1\" name=\"type\" highaccess=\"Read\" lowaccess=\"Read\" defaultvalue=\"0\" displayorder=\"1\"><Human/><Type basetype=\"NUMBER_UNSIGNED\"/></Parameter>" +
                "<Parameter key=\"2\" name=\"text\" highaccess=\"Read\" lowaccess=\"Read\" displayorder=\"2\" parentparameter=\"1\" parentparametervalue=\"7\"><Human/><Type basetype=\"Text\"/></Parameter>" +
                "</Parameters></Device>";
            device = new RCEditDeviceAdapter();
            // Parameter "1" defaults to 0, not the 7 that "2" needs, so "2" is hidden, even though
            // only the child names its parent.
            device.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)), "en");
            Assert.False(device.DeviceParameters["2"].Visible);
        }

        [Fact]
        public void OtherRootImportsNothing()
        {
            RCEditDeviceAdapter device = new RCEditDeviceAdapter();
            // A root other than Device is skipped without an exception, leaving no parameters.
            device.Load(XmlReader.Create(new StringReader("<Other xmlns=\"http://rcedit/LibraryParameters.xsd\"/>")));
            Assert.Empty(device.DeviceParameters);
        }

        [Fact]
        public void ParameterWithoutHumanFails()
        {
            string xml = "<Device xmlns=\"http://rcedit/LibraryParameters.xsd\" key=\"d\"><CommunicationObjects/><Parameters>" +
                "<Parameter key=\"1\" name=\"p\" target=\"ets\" highaccess=\"Read\" lowaccess=\"Read\" displayorder=\"1\"><Type basetype=\"Text\"/></Parameter>" +
                "</Parameters></Device>";
            RCEditDeviceAdapter device = new RCEditDeviceAdapter();
            // The parameter has no Human element. Load then throws a plain Exception (exact type)
            // with this message.
            Exception ex = Assert.Throws<Exception>(() => device.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)), "en"));
            Assert.Equal("Library read error", ex.Message);
        }
    }

    public class XmlLangFilterNodeReaderTests
    {
        [Fact]
        public void DropsElementsOfOtherLanguages()
        {
            string xml = "<r><t xml:lang=\"en\" v=\"a\">A<w/></t><t xml:lang=\"de\" v=\"b\">B</t><u/></r>";
            List<string> seen = new List<string>();
            // Elements whose xml:lang differs from "de" are dropped together with their content,
            // here the "en" t, its text and its w child. The u element has no xml:lang and stays.
            using (XmlReader reader = XmlLangFilterNodeReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xml)), "de"))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element) seen.Add(reader.Name + reader.GetAttribute("v"));
                    if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.EndElement) seen.Add(reader.Value + "/" + reader.Name);
                }
            }
            // Text nodes have an empty Name, giving "B/". End elements have an empty Value, giving
            // "/t". The empty u element has no end node.
            Assert.Equal(new[] { "r", "tb", "B/", "/t", "u", "/r" }, seen);
        }
    }

    public class FormatterBinderTests
    {
        [Fact]
        public void ResolvesTheSerializedTypeName()
        {
            CommunicationObject saved = new CommunicationObject("5") { Name = "Light", WriteEnabled = true };
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            // The object is serialized with the default binder. The FormatterBinder is set only
            // before deserializing, so it alone has to resolve the stored type name.
            formatter.Serialize(stream, saved);
            stream.Position = 0;
            formatter.Binder = new FormatterBinder();

            CommunicationObject loaded = (CommunicationObject)formatter.Deserialize(stream);

            // Both the name and WriteEnabled survive the round trip.
            Assert.Equal("Light", loaded.Name);
            Assert.True(loaded.WriteEnabled);
        }
    }
}
