/*
 * Tests for Ets3DeviceAdapter run over devices built by EtsHost.NewDevice, whose room "Kitchen"
 * and description "Panel" reappear in exported names. The tests cover reading communication
 * objects, change detection, lazy creation for unknown keys, saved state from timestamps, and
 * Commit with its events. Ets3HelperTests check the length-code table and the group address style,
 * which is read from FormatterParserClass.
 */
using System;
using System.Linq;
using System.Reflection;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecFwk;
using Ets.Plugin.Helper;
using Ets.Plugin.Helper.ETS;
using Xunit;

namespace RCEdit.Tests.Helper
{
    public class Ets3DeviceAdapterTests
    {
        [Fact]
        public void ReadObjectsAndDetectChangedConfiguration()
        {
            DeviceClass device = EtsHost.NewDevice();
            DeviceCommunicationObjectClass linked = device.AddCommunicationObject("1", 1, "Switch");
            // Address 1/2/3 is linked to object "1", so that object reads as configured; object
            // "2" stays unlinked.
            IGroupAddress address = device.Project.MainGroups.Add(1, "Main").MiddleGroups.Add(2, "Middle").GroupAddresses.Add(3, "Light");
            linked.Associations.Add(address);
            device.AddCommunicationObject("2", 2, "Status");

            Ets3DeviceAdapter adapter = new Ets3DeviceAdapter(device);
            adapter.ReadVisibleCommunicationObjects();

            Assert.True(adapter.GetCommunicationObject("1").ConfigurationValid);
            // Straight after reading, nothing counts as changed; toggling WriteEnabled afterwards
            // must flip the flag, so the adapter compares against what it read.
            Assert.False(adapter.CommunicationObjectConfigurationChanged);
            linked.WriteEnabled = !linked.WriteEnabled;
            Assert.True(adapter.CommunicationObjectConfigurationChanged);
        }

        [Fact]
        public void UnknownKeyGivesOneNewObject()
        {
            Ets3DeviceAdapter adapter = new Ets3DeviceAdapter(EtsHost.NewDevice());
            // An unknown key yields an unconfigured object that is kept, so a second lookup
            // returns the same instance.
            CommunicationObject created = adapter.GetCommunicationObject("99");

            Assert.False(created.ConfigurationValid);
            Assert.Same(created, adapter.GetCommunicationObject("99"));
        }

        [Fact]
        public void ConfigurationSavedOnlyWhenDownloadIsLater()
        {
            DeviceClass device = EtsHost.NewDevice();
            Ets3DeviceAdapter adapter = new Ets3DeviceAdapter(device);
            device.LastModified = new DateTime(2020, 1, 1);
            // Equal timestamps count as unsaved; only a download one minute later counts as saved,
            // so the comparison is strict.
            device.LastDownload = device.LastModified;
            Assert.False(adapter.ConfigurationSaved);
            device.LastDownload = device.LastModified.AddMinutes(1);
            Assert.True(adapter.ConfigurationSaved);
        }

        [Fact]
        public void CommitExportsNamesAndLinksUnlinkedObjects()
        {
            DeviceClass device = EtsHost.NewDevice();
            DeviceCommunicationObjectClass first = device.AddCommunicationObject("1", 1, "Switch");
            DeviceCommunicationObjectClass second = device.AddCommunicationObject("2", 2, "Status");
            Ets3DeviceAdapter adapter = new Ets3DeviceAdapter(device);
            // The template puts new addresses under main group 1, middle group 2, numbered from 0.
            adapter.CreateGroupAddresses = new GroupAddress("ga", "", new MiddleGroup("Lights", "", new MainGroup("Ground floor", "", 1), 2), 0);
            // BeforeCommit runs before names are exported, so this rename reaches both the object
            // and its new address.
            adapter.BeforeCommit += (s, e) => adapter.GetCommunicationObject("1").Name = "Ceiling light";
            bool after = false;
            adapter.AfterCommit += (s, e) => after = true;

            adapter.Commit();

            Assert.True(after);
            Assert.Equal("Ceiling light", first.Name);
            IGroupAddresses created = device.Project.MainGroups["$(Address)=\"1\""].MiddleGroups["$(Address)=\"2\""].GroupAddresses;
            // Names join RoomName, Description and object name; objects "1" and "2" get addresses
            // 0 and 1 in that order.
            Assert.Equal("Kitchen.Panel.Ceiling light", created["$(Address)=0"].Name);
            Assert.Equal("Kitchen.Panel.Status", created["$(Address)=1"].Name);
            // Each previously unlinked object ends with exactly one association.
            Assert.Equal(1, first.Associations.Count);
            Assert.Equal(1, second.Associations.Count);
        }
    }

    public class Ets3HelperTests
    {
        /// <summary>
        /// Code 14 gives 112 bits (14 × 8); code 15 is expected to return -1.
        /// </summary>
        [Theory]
        [InlineData(14, 112)]
        [InlineData(15, -1)]
        public void LengthCodeGivesBits(short code, short bits)
        {
            Assert.Equal(bits, Ets3Helper.ConvertCommunicationLengthToSizeInBits(code));
        }

        [Fact]
        public void GroupAddressStyleIsReadFromTheHost()
        {
            // The static constructor reads the style once; the read is run again for a two-level host.
            MethodInfo read = typeof(Ets3Helper).GetMethod("ReadTwoLevelGroupAddresses", BindingFlags.Static | BindingFlags.NonPublic);
            // The host flag must be set before the private reader runs, since the reader copies
            // it.
            FormatterParserClass.TwoLevelGroupAddresses = true;
            try
            {
                read.Invoke(null, null);
                Assert.True(Ets3Helper.UsesTwoLevelGroupaddresses);
            }
            finally
            {
                // The flag is reset and read again so later tests see single-level addresses.
                FormatterParserClass.TwoLevelGroupAddresses = false;
                read.Invoke(null, null);
            }
            Assert.False(Ets3Helper.UsesTwoLevelGroupaddresses);
        }
    }
}
