using System.Globalization;
using System.IO;
using System.Xml;

namespace RCEdit.Core
{
    /// <summary>
    /// The program settings shipped in AppConfig.xml next to the program:
    /// <code>
    /// &lt;AppConfig&gt;
    ///   &lt;RootOutputDirectory&gt;|ApplicationData|\RCEdit&lt;/RootOutputDirectory&gt;
    ///   &lt;RCMemory&gt;8192&lt;/RCMemory&gt;
    ///   ...
    /// &lt;/AppConfig&gt;
    /// </code>
    /// Every element is optional; a missing element, or a missing file, keeps the default.
    /// </summary>
    public class AppConfig
    {
        private const string ConfigFileName = "AppConfig.xml";

        private string _RootOutputDirectory;
        private float _RCMemory = 8192;
        private bool _DevelopmentMode;
        private bool _ETSDevelopmentMode;
        private bool _UseSkinArchive = true;
        private string _UnpackedSkinsFolder;
        private string _GUILanguage;

        /// <summary>
        /// Folder for the output, the logs and the temporary files: rooted, relative to the setup
        /// folder, or starting with "|ApplicationData|". Empty means the setup folder.
        /// </summary>
        public string RootOutputDirectory
        {
            get { return _RootOutputDirectory; }
        }

        /// <summary>
        /// The memory of the room controller in KB.
        /// </summary>
        public float RCMemory
        {
            get { return _RCMemory; }
        }

        public bool DevelopmentMode
        {
            get { return _DevelopmentMode; }
        }

        /// <summary>
        /// Allows editing the ETS parameters outside the ETS plug-in.
        /// </summary>
        public bool ETSDevelopmentMode
        {
            get { return _ETSDevelopmentMode; }
        }

        /// <summary>
        /// true: the skins are the archives Skins\&lt;name&gt;.skin of the setup folder; false: the
        /// skins are the folders of UnpackedSkinsFolder.
        /// </summary>
        public bool UseSkinArchive
        {
            get { return _UseSkinArchive; }
        }

        public string UnpackedSkinsFolder
        {
            get { return _UnpackedSkinsFolder; }
        }

        public string GUILanguage
        {
            get { return _GUILanguage; }
        }

        /// <summary>
        /// Reads AppConfig.xml from the setup folder. Without the file the defaults stay, because
        /// the workspace cannot go on without an output path; a file that is not valid XML throws.
        /// </summary>
        public void Load(string setupDirectory)
        {
            string file = Path.Combine(setupDirectory, ConfigFileName);
            if (!File.Exists(file))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement root = doc.DocumentElement;

            _RootOutputDirectory = ReadText(root, "RootOutputDirectory", _RootOutputDirectory);
            string memory = ReadText(root, "RCMemory", null);
            if (!string.IsNullOrEmpty(memory))
            {
                _RCMemory = float.Parse(memory, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            _DevelopmentMode = ReadBool(root, "DevelopmentMode", _DevelopmentMode);
            _ETSDevelopmentMode = ReadBool(root, "ETSDevelopmentMode", _ETSDevelopmentMode);
            _UseSkinArchive = ReadBool(root, "UseSkinArchive", _UseSkinArchive);
            _UnpackedSkinsFolder = ReadText(root, "UnpackedSkinsFolder", _UnpackedSkinsFolder);
            _GUILanguage = ReadText(root, "GUILanguage", _GUILanguage);
        }

        private static string ReadText(XmlElement root, string name, string defaultValue)
        {
            XmlNode node = root.SelectSingleNode(name);
            return null == node ? defaultValue : node.InnerText.Trim();
        }

        private static bool ReadBool(XmlElement root, string name, bool defaultValue)
        {
            string text = ReadText(root, name, null);
            return string.IsNullOrEmpty(text) ? defaultValue : XmlConvert.ToBoolean(text.ToLowerInvariant());
        }
    }
}
