/*
 * Checks parts of the editor's setup that need no window: AppConfig defaults when no file is
 * found, loading the shipped Default skin from its archive and then from the unpacked folder, and
 * the device-type check on the shipped firmware header. The skin and firmware tests share the
 * xUnit collection "Editor", so they never run in parallel with each other.
 */
using System;
using System.IO;
using IconConverter;
using RCEdit.Core;
using Xunit;

namespace RCEdit.Tests.Editor
{
    public class AppConfigTests
    {
        [Fact]
        public void FolderWithoutFileKeepsTheDefaults()
        {
            AppConfig config = new AppConfig();
            // A fresh GUID under the temp path names a folder that does not exist, so there is no
            // file to read.
            config.Load(Path.GetTempPath() + Guid.NewGuid().ToString("N"));

            Assert.Null(config.RootOutputDirectory);
            Assert.Equal(8192f, config.RCMemory);
            Assert.True(config.UseSkinArchive);
        }
    }

    [Collection("Editor")]
    public class SkinTests
    {
        // The shipped archive, unpacked, then loaded again from the folder it unpacks to.
        static Skin LoadShipped()
        {
            // Each call unpacks into a new GUID-named folder under setup/Temp, so the two skin
            // tests never read each other's files.
            string folder = Path.Combine(TestLibrary.SetupDir, "Temp", Guid.NewGuid().ToString("N"));
            Skin skin = new Skin("Default", Path.Combine(TestLibrary.BaseDir, "Skins", "Default.skin"), folder);
            skin.Load();
            skin = new Skin("Default", folder);
            skin.Load();
            return skin;
        }

        [Fact]
        public void ShippedSkinLoads()
        {
            // Runs first because Load, on its first call only, deletes and recreates the setup
            // folder that LoadShipped unpacks into.
            TestLibrary.Load();
            Skin skin = LoadShipped();

            Assert.True(File.Exists(skin.BasePath + Skin.DescriptionFileName));
            Assert.True(File.Exists(Path.Combine(skin.SymbolsPath, "Lights", "Bulb.png")));
            Assert.True(File.Exists(skin.Background));
            Assert.NotNull(skin.GetDisplaySettings(3.5f));
            Assert.Null(skin.GetDisplaySettings(7f));
            Assert.False(skin.GetSkinBackgroundImage(ItemType.Body).UseBackColor);
            Assert.True(skin.GetSkinBackgroundImage(ItemType.Header).UseBackColor);
            Assert.True(skin.GetSkinBackgroundImage(ItemType.Footer).UseBackColor);
        }

        [Fact]
        public void TextLengthIsCheckedAgainstTheSmallestButton()
        {
            TestLibrary.Load();
            Skin skin = LoadShipped();

            Assert.True(skin.CheckTextLength("Light"));
            Assert.False(skin.CheckTextLength("Ceiling light in the living room"));
        }
    }

    [Collection("Editor")]
    public class FirmwareTests
    {
        [Fact]
        public void ShippedFirmwareFitsTheDevice()
        {
            FirmwareHeader header;
            Assert.True(new FirmwarePacker().TryReadHeader(Path.Combine(TestLibrary.BaseDir, "Input", "Firmware", "rc-firmware.fw"), out header));

            Assert.True(Firmware.IsCompatible(header));
            // Only the device type differs between the two checks, so the false result shows that
            // IsCompatible depends on it.
            header.DeviceType = (DeviceType)2;
            Assert.False(Firmware.IsCompatible(header));
        }
    }
}
