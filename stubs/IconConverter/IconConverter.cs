// Stand-in for the converter class used by RCEdit: turns the generator's XML files and bitmaps into the controller's binaries.
// Record files (Menu, Texts, Languages, CommunicationObjects, Szenarios, GlobalData, Timing, Alarms .bin), little-endian:
//   "RCXB", int32 record count, per XML element in document order (comments skipped):
//   byte depth (root = 0), str element name, byte attribute count, per attribute str name + str value
//   (str = uint16 byte count + UTF-8 bytes).
// Picture <id>.raw: uint16 width, uint16 height, width*height uint16 RGB565 pixels, rows top to bottom.
// Icons.bin: "RCIC", then the table of Packing.cs with one entry per PictureMapping id (name = id, data = <id>.raw).
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace IconConverter
{
    public class IconConverter
    {
        private readonly BinFilePacker _packer = new BinFilePacker();
        private XmlDocument _comObjects;

        public Version Version { get; set; }

        public BinFilePacker BinFilePacker
        {
            get { return _packer; }
        }

        public void ProcessPictures(RoomControllerPath path)
        {
            XmlDocument doc = Load(Path.Combine(path.PictureMappingDir, "PictureMapping.xml"));
            if (doc == null)
            {
                return;
            }
            foreach (XmlElement pic in doc.SelectNodes("//Picture"))
            {
                string file = Path.GetFullPath(Path.Combine(path.PictureDir, pic.GetAttribute("name")));
                File.WriteAllBytes(Path.Combine(path.ConvertedPicturesDir, pic.GetAttribute("id") + ".raw"), ToRgb565(file));
            }
        }

        public void WriteIconBinary(RoomControllerPath path)
        {
            XmlDocument doc = Load(Path.Combine(path.PictureMappingDir, "PictureMapping.xml"));
            if (doc == null)
            {
                return;
            }
            var icons = new List<KeyValuePair<string, byte[]>>();
            foreach (XmlElement pic in doc.SelectNodes("//Picture"))
            {
                string id = pic.GetAttribute("id");
                icons.Add(new KeyValuePair<string, byte[]>(id, File.ReadAllBytes(Path.Combine(path.ConvertedPicturesDir, id + ".raw"))));
            }
            FileTable.WriteFile(Path.Combine(path.Output, "Icons.bin"), "RCIC", icons, null);
        }

        public void ProcessCommunicationObjectsBinary(RoomControllerPath path)
        {
            _comObjects = Load(Path.Combine(path.CommunicationObjectsDir, "CommunicationObjects.xml"));
        }

        public void WriteCommunicationObjectsBinary(RoomControllerPath path)
        {
            if (_comObjects != null)
            {
                WriteRecords(_comObjects, Path.Combine(path.Output, "CommunicationObjects.bin"));
            }
        }

        public void WriteMenuBinary(RoomControllerPath path)
        {
            WriteRecords(path.MenuFile, path, "Menu.bin");
        }

        public void WriteTextBinary(RoomControllerPath path)
        {
            WriteRecords(Path.Combine(path.TextDir, "Texts.xml"), path, "Texts.bin");
            WriteRecords(path.UsedLanguagesFile, path, "Languages.bin");
        }

        public void WriteSzenarios(RoomControllerPath path)
        {
            WriteRecords(path.SzenariosFile, path, "Szenarios.bin");
        }

        public void WriteGlobalData(RoomControllerPath path)
        {
            WriteRecords(Path.Combine(path.GlobalDataDir, "GlobalData.xml"), path, "GlobalData.bin");
        }

        public void WriteTimingBinary(RoomControllerPath path)
        {
            WriteRecords(Path.Combine(path.TimingDir, "Timing.xml"), path, "Timing.bin");
        }

        public void WriteAlarmsBinary(RoomControllerPath path)
        {
            WriteRecords(Path.Combine(path.AlarmDir, "Alarm.xml"), path, "Alarms.bin");
        }

        private static XmlDocument Load(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        // A missing XML file (written only in some cases) is skipped.
        private static void WriteRecords(string xmlFile, RoomControllerPath path, string binName)
        {
            XmlDocument doc = Load(xmlFile);
            if (doc != null)
            {
                WriteRecords(doc, Path.Combine(path.Output, binName));
            }
        }

        private static void WriteRecords(XmlDocument doc, string binFile)
        {
            XmlNodeList elements = doc.SelectNodes("//*");
            using (var w = new BinaryWriter(File.Create(binFile)))
            {
                w.Write(Encoding.ASCII.GetBytes("RCXB"));
                w.Write(elements.Count);
                foreach (XmlElement e in elements)
                {
                    byte depth = 0;
                    for (XmlNode n = e.ParentNode; n is XmlElement; n = n.ParentNode)
                    {
                        depth++;
                    }
                    w.Write(depth);
                    FileTable.WriteString(w, e.Name);
                    w.Write((byte)e.Attributes.Count);
                    foreach (XmlAttribute a in e.Attributes)
                    {
                        FileTable.WriteString(w, a.Name);
                        FileTable.WriteString(w, a.Value);
                    }
                }
            }
        }

        private static byte[] ToRgb565(string file)
        {
            using (var bmp = new Bitmap(file))
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                int width = bmp.Width;
                int height = bmp.Height;
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var argb = new int[width * height];
                Marshal.Copy(data.Scan0, argb, 0, argb.Length);
                bmp.UnlockBits(data);
                w.Write((ushort)width);
                w.Write((ushort)height);
                foreach (int p in argb)
                {
                    w.Write((ushort)(((p >> 8) & 0xF800) | ((p >> 5) & 0x07E0) | ((p >> 3) & 0x001F)));
                }
                w.Flush();
                return ms.ToArray();
            }
        }
    }
}
