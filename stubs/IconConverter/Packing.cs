// Stand-in for the converter's packers used by RCEdit: rcconfig.bin (BinFilePacker) and firmware files (FirmwarePacker).
// All numbers little-endian. str = uint16 byte count + UTF-8 bytes.
// table = int32 count, count x (str name, int32 offset, int32 length), then the files' bytes; offset counts from the first byte after the table.
// rcconfig.bin = "RCPK", str ConfigEncoder.ToETSParameterString(), table.
// firmware     = "RCFW", byte DeviceFamily, byte DeviceType, byte major, byte minor, uint16 build, table.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IconConverter
{
    internal static class FileTable
    {
        public static void WriteString(BinaryWriter w, string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s ?? "");
            w.Write((ushort)b.Length);
            w.Write(b);
        }

        public static string ReadString(BinaryReader r)
        {
            return Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));
        }

        public static void Write(BinaryWriter w, List<KeyValuePair<string, byte[]>> files)
        {
            w.Write(files.Count);
            int offset = 0;
            foreach (var f in files)
            {
                WriteString(w, f.Key);
                w.Write(offset);
                w.Write(f.Value.Length);
                offset += f.Value.Length;
            }
            foreach (var f in files)
            {
                w.Write(f.Value);
            }
        }

        public static List<KeyValuePair<string, byte[]>> Read(BinaryReader r)
        {
            int count = r.ReadInt32();
            var names = new string[count];
            var offsets = new int[count];
            var lengths = new int[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = ReadString(r);
                offsets[i] = r.ReadInt32();
                lengths[i] = r.ReadInt32();
            }
            long dataStart = r.BaseStream.Position;
            var files = new List<KeyValuePair<string, byte[]>>();
            for (int i = 0; i < count; i++)
            {
                r.BaseStream.Position = dataStart + offsets[i];
                files.Add(new KeyValuePair<string, byte[]>(names[i], r.ReadBytes(lengths[i])));
            }
            return files;
        }

        public static void WriteFile(string file, string magic, List<KeyValuePair<string, byte[]>> files, string config)
        {
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write(Encoding.ASCII.GetBytes(magic));
                if (config != null)
                {
                    WriteString(w, config);
                }
                Write(w, files);
            }
        }
    }

    public class BinFilePacker
    {
        private readonly List<string> _files = new List<string>();

        public void AddFromDir(string dir)
        {
            _files.AddRange(Directory.GetFiles(dir));
        }

        public void PackToFile(string file, ConfigEncoder encoder)
        {
            var files = new List<KeyValuePair<string, byte[]>>();
            foreach (string f in _files)
            {
                files.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(f), File.ReadAllBytes(f)));
            }
            FileTable.WriteFile(file, "RCPK", files, encoder.ToETSParameterString());
        }
    }

    public class FirmwareHeader
    {
        public DeviceFamily DeviceFamily { get; set; }
        public DeviceType DeviceType { get; set; }
        public byte Major { get; set; }
        public byte Minor { get; set; }
        public ushort Build { get; set; }
    }

    public class FirmwarePacker
    {
        public bool TryReadHeader(string file, out FirmwareHeader header)
        {
            header = null;
            try
            {
                using (var r = new BinaryReader(File.OpenRead(file)))
                {
                    header = ReadHeader(r);
                }
            }
            catch (IOException)
            {
            }
            return header != null;
        }

        // path: the firmware file.
        public void UnpackToDir(string path, string dir)
        {
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                if (ReadHeader(r) == null)
                {
                    throw new InvalidDataException("Not a firmware file.");
                }
                Directory.CreateDirectory(dir);
                foreach (var f in FileTable.Read(r))
                {
                    File.WriteAllBytes(Path.Combine(dir, f.Key), f.Value);
                }
            }
        }

        private static FirmwareHeader ReadHeader(BinaryReader r)
        {
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RCFW")
            {
                return null;
            }
            var h = new FirmwareHeader();
            h.DeviceFamily = (DeviceFamily)r.ReadByte();
            h.DeviceType = (DeviceType)r.ReadByte();
            h.Major = r.ReadByte();
            h.Minor = r.ReadByte();
            h.Build = r.ReadUInt16();
            return h;
        }
    }
}
