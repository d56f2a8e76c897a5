using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml;

namespace RCEdit.Core
{
    /// <summary>
    /// A skin: colours, background, item backgrounds, symbols, preview images and the drawing
    /// settings per display size. Its folder holds the description file skin.xml, the pictures it
    /// names (paths relative to the folder) and Symbols/&lt;category&gt;/&lt;picture&gt;.
    /// Symbol names a WPF type (BitmapImage), so Load only lists the symbol files; the Symbol
    /// objects are made on first use, and their pictures when Symbols is read (symbol viewer) or
    /// when a symbol is attached to an item or control layer.
    /// </summary>
    public class Skin
    {
        /// <summary>
        /// name of the description file in the skin folder
        /// </summary>
        public const string DescriptionFileName = "skin.xml";

        private static readonly string[] SymbolExtensions = { ".png", ".bmp", ".gif", ".jpg", ".jpeg" };

        private string _Name;
        private string _BasePath;
        private string _ArchivePath;
        private string _Background;
        private Color _BackColor;
        private Color _TextColor;
        private Color _ProgressActiveForeColor;
        private Color _ProgressInactiveForeColor;
        private Color _ProgressBackColor;
        private double _Transparency;
        private List<string> _SymbolFiles;
        private List<Symbol> _Symbols;
        private Dictionary<ItemType, SkinBackgroundImage> _Backgrounds;
        private List<SkinDisplaySetting> _DisplaySettings;
        private List<PreviewImageEntry> _PreviewImages;
        private Bitmap _BackgroundBitmap;
        private readonly object _BackgroundLock = new object();

        private class PreviewImageEntry
        {
            public string Type;
            public string Key;
            public string Path;
            public bool NoProcess;
        }

        /// <summary>
        /// create an empty skin (no name, no folder, nothing to load)
        /// </summary>
        public Skin()
        {
            this.BackColor = Color.Black;
            this.TextColor = Color.White;
            this.ProgressActiveForeColor = Color.White;
            this.ProgressInactiveForeColor = Color.Gray;
            this.ProgressBackColor = Color.DimGray;
            _SymbolFiles = new List<string>();
            _Backgrounds = new Dictionary<ItemType, SkinBackgroundImage>();
            _DisplaySettings = new List<SkinDisplaySetting>();
            _PreviewImages = new List<PreviewImageEntry>();
        }

        /// <summary>
        /// create a skin that is loaded from a folder
        /// </summary>
        /// <param name="name">name of skin</param>
        /// <param name="folder">skin folder</param>
        public Skin(string name, string folder) : this()
        {
            this.Name = name;
            string basePath = Path.GetFullPath(folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            this.BasePath = basePath;
        }

        /// <summary>
        /// create a skin that is loaded from a skin archive (zip), unpacked into a working folder
        /// </summary>
        /// <param name="name">name of skin</param>
        /// <param name="archivePath">path of the .skin file</param>
        /// <param name="tempFolder">folder the archive is unpacked to; its content is replaced</param>
        public Skin(string name, string archivePath, string tempFolder) : this(name, tempFolder)
        {
            _ArchivePath = archivePath;
        }

        /// <summary>
        /// name of skin
        /// </summary>
        public string Name
        {
            get { return _Name; }
            private set { _Name = value; }
        }

        /// <summary>
        /// absolute skin folder, ending with a directory separator
        /// </summary>
        public string BasePath
        {
            get { return _BasePath; }
            private set { _BasePath = value; }
        }

        /// <summary>
        /// folder of the symbols, ending with a directory separator; Symbol.FileName is relative to it
        /// </summary>
        public string SymbolsPath
        {
            get
            {
                if (null == BasePath)
                {
                    return null;
                }
                return BasePath + "Symbols" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// absolute path of the screen background picture, null when the skin has none
        /// </summary>
        public string Background
        {
            get { return _Background; }
            private set { _Background = value; }
        }

        /// <summary>
        /// true when the skin has a screen background picture; item backgrounds are then cut out of
        /// it at the item position
        /// </summary>
        public bool HasBackgroundImage
        {
            get { return !string.IsNullOrEmpty(Background); }
        }

        /// <summary>
        /// screen background colour
        /// </summary>
        public Color BackColor
        {
            get { return _BackColor; }
            private set { _BackColor = value; }
        }

        /// <summary>
        /// text colour of info texts
        /// </summary>
        public Color TextColor
        {
            get { return _TextColor; }
            private set { _TextColor = value; }
        }

        /// <summary>
        /// colour of the active part of progress and status indicators
        /// </summary>
        public Color ProgressActiveForeColor
        {
            get { return _ProgressActiveForeColor; }
            private set { _ProgressActiveForeColor = value; }
        }

        /// <summary>
        /// colour of inactive progress indicators on the device
        /// </summary>
        public Color ProgressInactiveForeColor
        {
            get { return _ProgressInactiveForeColor; }
            private set { _ProgressInactiveForeColor = value; }
        }

        /// <summary>
        /// colour of the empty part of progress indicators and of inactive status indicators
        /// </summary>
        public Color ProgressBackColor
        {
            get { return _ProgressBackColor; }
            private set { _ProgressBackColor = value; }
        }

        /// <summary>
        /// ProgressActiveForeColor as RGB565 in four hex digits, as the device takes it
        /// </summary>
        public string HexProgressActiveForeColor
        {
            get { return ToHexRgb565(ProgressActiveForeColor); }
        }

        /// <summary>
        /// ProgressInactiveForeColor as RGB565 in four hex digits
        /// </summary>
        public string HexProgressInactiveForeColor
        {
            get { return ToHexRgb565(ProgressInactiveForeColor); }
        }

        /// <summary>
        /// ProgressBackColor as RGB565 in four hex digits
        /// </summary>
        public string HexProgressBackColor
        {
            get { return ToHexRgb565(ProgressBackColor); }
        }

        /// <summary>
        /// transparency of drawn symbols and marks, 0 (opaque) to 1
        /// </summary>
        public double Transparency
        {
            get { return _Transparency; }
            private set { _Transparency = value; }
        }

        /// <summary>
        /// the visible symbols for the symbol viewer, ordered by category sort order, category and
        /// name; reading it creates the pictures of all symbols (WPF)
        /// </summary>
        public IEnumerable<Symbol> Symbols
        {
            get
            {
                CreatePictures();
                return GetSymbolList().Where(elem => elem.Visible)
                    .OrderBy(elem => elem.SortOrder)
                    .ThenBy(elem => elem.Category, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(elem => elem.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
        }

        /// <summary>
        /// load the skin: unpack the archive if there is one, read the description file and list
        /// the symbols
        /// </summary>
        public void Load()
        {
            if (null != _ArchivePath)
            {
                string folder = BasePath.TrimEnd(Path.DirectorySeparatorChar);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                ZipFile.ExtractToDirectory(_ArchivePath, folder);
            }

            _Backgrounds = new Dictionary<ItemType, SkinBackgroundImage>();
            _DisplaySettings = new List<SkinDisplaySetting>();
            _PreviewImages = new List<PreviewImageEntry>();
            lock (_BackgroundLock)
            {
                _BackgroundBitmap = null;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(BasePath + DescriptionFileName);
            XmlElement root = doc.DocumentElement;

            string background = ReadString(root, "Background", null);
            Background = string.IsNullOrEmpty(background) ? null : GetFullPath(background);
            BackColor = ReadColor(root, "BackColor", BackColor);
            TextColor = ReadColor(root, "TextColor", TextColor);
            ProgressActiveForeColor = ReadColor(root, "ProgressActiveForeColor", ProgressActiveForeColor);
            ProgressInactiveForeColor = ReadColor(root, "ProgressInactiveForeColor", ProgressInactiveForeColor);
            ProgressBackColor = ReadColor(root, "ProgressBackColor", ProgressBackColor);
            Transparency = ReadDouble(root, "Transparency", 0.0);

            foreach (XmlElement node in root.SelectNodes("Backgrounds/Background"))
            {
                SkinBackgroundImage back = ReadBackground(node);
                _Backgrounds.Add((ItemType)Enum.Parse(typeof(ItemType), back.Key), back);
            }

            foreach (XmlElement node in root.SelectNodes("PreviewImages/PreviewImage"))
            {
                PreviewImageEntry entry = new PreviewImageEntry();
                entry.Type = ReadString(node, "Type", null);
                entry.Key = ReadString(node, "Key", null);
                entry.Path = GetFullPath(ReadString(node, "Path", null));
                entry.NoProcess = ReadBool(node, "NoProcess", false);
                _PreviewImages.Add(entry);
            }

            foreach (XmlElement node in root.SelectNodes("DisplaySettings/Display"))
            {
                _DisplaySettings.Add(ReadDisplaySetting(node));
            }

            _SymbolFiles = ListSymbolFiles();
            _Symbols = null;
        }

        /// <summary>
        /// get the background of an item type
        /// </summary>
        /// <returns>background if defined, else null</returns>
        public SkinBackgroundImage GetSkinBackgroundImage(ItemType type)
        {
            SkinBackgroundImage back;
            if (_Backgrounds.TryGetValue(type, out back))
            {
                return back;
            }
            return null;
        }

        /// <summary>
        /// get the settings for a display size (Layer.DisplaySize)
        /// </summary>
        /// <returns>settings if defined, else null</returns>
        public SkinDisplaySetting GetDisplaySettings(float displaySize)
        {
            return _DisplaySettings.FirstOrDefault(elem => elem.DisplaySize == displaySize);
        }

        /// <summary>
        /// draw the background of an item: the part of the skin background picture at the item
        /// position, or the background colour when the skin has no picture or back colour is
        /// requested; then the lines of the item background
        /// </summary>
        /// <param name="g">graphics to draw</param>
        /// <param name="width">item width</param>
        /// <param name="height">item height</param>
        /// <param name="x">item position on the screen</param>
        /// <param name="y">item position on the screen</param>
        /// <param name="background">item background</param>
        /// <param name="useBackColor">use the back colour instead of the background picture</param>
        public void DrawBackground(Graphics g, int width, int height, int x, int y, SkinBackgroundImage background, bool useBackColor)
        {
            background.DrawGraphics(g, width, height);
            if (!HasBackgroundImage || useBackColor || background.UseBackColor)
            {
                return;
            }

            // The bitmap is shared by the UI thread and the memory calculation worker.
            lock (_BackgroundLock)
            {
                if (null == _BackgroundBitmap)
                {
                    // Copied so that the file is not kept locked.
                    using (Image image = Image.FromFile(Background))
                    {
                        _BackgroundBitmap = new Bitmap(image);
                    }
                }
                g.DrawImage(_BackgroundBitmap, new Rectangle(0, 0, width, height), new Rectangle(x, y, width, height), GraphicsUnit.Pixel);
            }
            background.DrawLines(g, width, height);
        }

        /// <summary>
        /// find a symbol by its file name relative to SymbolsPath, e.g. "Lights/Bulb.png" (either
        /// separator, case ignored)
        /// </summary>
        /// <returns>symbol if found, else null</returns>
        public Symbol FindSymbol(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            string searchName = NormalizeRelativePath(fileName);
            return GetSymbolList().FirstOrDefault(elem => string.Equals(elem.FileName, searchName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// find the symbol of an alarm symbol key of the library's alarm symbol mapping
        /// </summary>
        /// <returns>symbol if key and symbol are found, else null</returns>
        public Symbol FindAlarmSymbol(string key)
        {
            string path;
            if (null != key && RCEdit.Persistence.Library.Instance.AlarmSymbolMapping.TryGetValue(key, out path))
            {
                return FindSymbol(path);
            }
            return null;
        }

        /// <summary>
        /// fill a mapping alarm symbol key -> absolute picture path from the library's alarm
        /// symbol mapping; keys whose symbol the skin does not have are left out
        /// </summary>
        public void AlarmSymbolMapping(Dictionary<string, string> mapping)
        {
            foreach (KeyValuePair<string, string> pair in RCEdit.Persistence.Library.Instance.AlarmSymbolMapping)
            {
                Symbol symbol = FindSymbol(pair.Value);
                if (null != symbol)
                {
                    mapping[pair.Key] = SymbolsPath + symbol.FileName;
                }
            }
        }

        /// <summary>
        /// find the preview image of a function ("Function") or function type ("FunctionType")
        /// </summary>
        /// <returns>image if defined, else null</returns>
        public SkinImage FindPreviewImage(string type, string key)
        {
            PreviewImageEntry entry = _PreviewImages.FirstOrDefault(elem => elem.Type == type && elem.Key == key);
            if (null == entry)
            {
                return null;
            }
            return new SkinImage(entry.Type, entry.Key, entry.Path, entry.NoProcess);
        }

        /// <summary>
        /// check that a text drawn with the body button font of every display size fits into the
        /// smallest text button of the library
        /// </summary>
        /// <returns>true if it fits or nothing is to be checked</returns>
        public bool CheckTextLength(string text)
        {
            int buttonWidth = RCEdit.Persistence.Library.Instance.SmallestButtonWidth;
            if (string.IsNullOrEmpty(text) || 0 == buttonWidth)
            {
                return true;
            }

            foreach (SkinDisplaySetting display in _DisplaySettings)
            {
                SkinItemSetting setting = display.GetSettings(ItemType.Body, ItemStyle.Button);
                if (null == setting)
                {
                    continue;
                }
                if (MeasureText(text, setting.Font, 0).Width > buttonWidth - setting.TextXOffset)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The size of the text drawn with the skin font, wrapped at width when width is above 0.
        /// </summary>
        public static SizeF MeasureText(string text, SkinFont skinFont, int width)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(skinFont.FontFamily, skinFont.FontSize, skinFont.FontStyle))
            {
                return width > 0 ? g.MeasureString(text, font, width) : g.MeasureString(text, font);
            }
        }

        /// <summary>
        /// set the symbols of the layer items from their symbol file names
        /// </summary>
        public void AttachSymbols(IEnumerable<Layer> layers)
        {
            if (null == layers)
            {
                return;
            }
            foreach (Layer layer in layers)
            {
                foreach (LayerItem item in layer.Childs)
                {
                    if (!string.IsNullOrEmpty(item.SymbolFileName))
                    {
                        item.Symbol = CreatePicture(FindSymbol(item.SymbolFileName));
                    }
                }
            }
        }

        /// <summary>
        /// set the symbols of the control layers from their symbol file names
        /// </summary>
        public void AttachSymbols(IEnumerable<ControlLayer> controlLayers)
        {
            if (null == controlLayers)
            {
                return;
            }
            foreach (ControlLayer controlLayer in controlLayers)
            {
                if (!string.IsNullOrEmpty(controlLayer.SymbolFileName))
                {
                    controlLayer.Symbol = CreatePicture(FindSymbol(controlLayer.SymbolFileName));
                }
            }
        }

        /// <summary>
        /// the symbol files relative to SymbolsPath ("category/picture"), ordered by category and name
        /// </summary>
        private List<string> ListSymbolFiles()
        {
            List<string> files = new List<string>();
            if (!Directory.Exists(SymbolsPath))
            {
                return files;
            }
            // One folder per symbol category; the folder name is the category key.
            foreach (string categoryFolder in Directory.GetDirectories(SymbolsPath).OrderBy(elem => elem, StringComparer.OrdinalIgnoreCase))
            {
                string category = Path.GetFileName(categoryFolder);
                foreach (string file in Directory.GetFiles(categoryFolder).OrderBy(elem => elem, StringComparer.OrdinalIgnoreCase))
                {
                    if (SymbolExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                    {
                        files.Add(category + Path.DirectorySeparatorChar + Path.GetFileName(file));
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// the symbols of the listed files, made on first use; the ID is the position in the list
        /// </summary>
        private List<Symbol> GetSymbolList()
        {
            if (null == _Symbols)
            {
                List<Symbol> symbols = new List<Symbol>();
                foreach (string file in _SymbolFiles)
                {
                    Symbol symbol = new Symbol(Path.GetFileName(file), file);
                    symbol.Category = Path.GetDirectoryName(file);
                    symbol.ID = symbols.Count;
                    symbols.Add(symbol);
                }
                _Symbols = symbols;
            }
            return _Symbols;
        }

        private void CreatePictures()
        {
            foreach (Symbol symbol in GetSymbolList())
            {
                CreatePicture(symbol);
            }
        }

        /// <summary>
        /// give the symbol its picture if it has none yet
        /// </summary>
        /// <returns>the symbol (null stays null)</returns>
        private Symbol CreatePicture(Symbol symbol)
        {
            if (null != symbol && null == symbol.Picture)
            {
                symbol.Picture = new BitmapImage(new Uri(SymbolsPath + symbol.FileName));
            }
            return symbol;
        }

        private SkinBackgroundImage ReadBackground(XmlElement node)
        {
            SkinBackgroundImage back = new SkinBackgroundImage(ReadString(node, "ItemType", null));
            back.BackColor = ReadColor(node, "BackColor", BackColor);
            back.TextColor = ReadColor(node, "TextColor", TextColor);
            back.InvertIcons = ReadBool(node, "InvertIcons", true);
            back.InvertPictureOnly = ReadBool(node, "InvertPictureOnly", false);
            back.UseBackColor = ReadBool(node, "UseBackColor", false);

            foreach (XmlElement lineNode in node.SelectNodes("Line"))
            {
                SkinLine line = new SkinLine();
                line.IsOnTop = ReadBool(lineNode, "IsOnTop", false);
                line.OffsetY = ReadInt(lineNode, "OffsetY", 0);
                line.LineColor = ReadColor(lineNode, "Color", back.TextColor);
                back.Lines.Add(line);
            }
            foreach (XmlElement markNode in node.SelectNodes("Mark"))
            {
                back.Marks.Add(ReadMark(markNode));
            }
            foreach (XmlElement iconNode in node.SelectNodes("Icon"))
            {
                back.AddIcon(ReadString(iconNode, "Type", null), ReadString(iconNode, "Style", ""), GetFullPath(ReadString(iconNode, "Path", null)));
            }
            return back;
        }

        private SkinDisplaySetting ReadDisplaySetting(XmlElement node)
        {
            SkinDisplaySetting display = new SkinDisplaySetting(float.Parse(node.GetAttribute("Size"), CultureInfo.InvariantCulture));

            foreach (XmlElement itemNode in node.SelectNodes("Item"))
            {
                display.ItemSettings.Add(ReadItemSetting(itemNode, false));
            }
            foreach (XmlElement itemNode in node.SelectNodes("CustomItem"))
            {
                display.ItemSettings.Add(ReadItemSetting(itemNode, true));
            }
            foreach (XmlElement progressNode in node.SelectNodes("Progress"))
            {
                display.Progresses.Add(ReadProgress(progressNode));
            }
            foreach (XmlElement progressNode in node.SelectNodes("StatusIndicator"))
            {
                display.StatusIndicators.Add(ReadProgress(progressNode));
            }
            return display;
        }

        private SkinItemSetting ReadItemSetting(XmlElement node, bool custom)
        {
            SkinItemSetting setting = new SkinItemSetting();
            setting.Type = (ItemType)Enum.Parse(typeof(ItemType), node.GetAttribute("ItemType"));
            string style = ReadString(node, "Style", null);
            if (!string.IsNullOrEmpty(style))
            {
                setting.Style = (ItemStyle)Enum.Parse(typeof(ItemStyle), style);
            }
            setting.IsCustom = custom;
            if (custom)
            {
                setting.TargetType = ReadString(node, "TargetType", null);
                setting.TargetKey = ReadString(node, "TargetKey", null);
            }
            setting.ButtonWidth = ReadInt(node, "ButtonWidth", 0);
            setting.ButtonHeight = ReadInt(node, "ButtonHeight", 0);
            setting.FrameTop = ReadInt(node, "FrameTop", 0);
            setting.SymbolWidth = ReadInt(node, "SymbolWidth", 0);
            setting.SymbolHeight = ReadInt(node, "SymbolHeight", 0);
            setting.FontKey = ReadString(node, "Font", null);
            setting.TextAlign = (SkinTextAlign)Enum.Parse(typeof(SkinTextAlign), ReadString(node, "TextAlign", SkinTextAlign.Center.ToString()));
            setting.TextXOffset = ReadInt(node, "TextXOffset", 0);
            setting.TextYOffset = ReadInt(node, "TextYOffset", 0);

            XmlElement markNode = node.SelectSingleNode("Mark") as XmlElement;
            if (null != markNode)
            {
                setting.Mark = ReadMark(markNode);
            }
            return setting;
        }

        private SkinProgress ReadProgress(XmlElement node)
        {
            SkinProgress progress = new SkinProgress();
            progress.TargetType = ReadString(node, "TargetType", null);
            progress.TargetKey = ReadString(node, "TargetKey", null);
            string type = ReadString(node, "ItemType", null);
            if (!string.IsNullOrEmpty(type))
            {
                progress.Type = (ItemType)Enum.Parse(typeof(ItemType), type);
            }
            progress.RenderType = ReadString(node, "RenderType", null);
            progress.XOffset = ReadInt(node, "XOffset", 0);
            progress.YOffset = ReadInt(node, "YOffset", 0);
            progress.ProgressWidth = ReadInt(node, "Width", 0);
            progress.ProgressHeight = ReadInt(node, "Height", 0);
            progress.FontKey = ReadString(node, "Font", null);
            progress.PreviewInfo = ReadString(node, "PreviewInfo", null);
            return progress;
        }

        private SkinMarkSettings ReadMark(XmlElement node)
        {
            SkinMarkSettings mark = new SkinMarkSettings();
            mark.TargetKey = ReadString(node, "TargetKey", "");
            string symbol = ReadString(node, "Symbol", null);
            if (!string.IsNullOrEmpty(symbol))
            {
                mark.SymbolPath = GetFullPath(symbol);
            }
            mark.XOffset = ReadInt(node, "XOffset", 0);
            mark.YOffset = ReadInt(node, "YOffset", 0);
            return mark;
        }

        private string GetFullPath(string relativePath)
        {
            return Path.GetFullPath(BasePath + NormalizeRelativePath(relativePath));
        }

        private static string NormalizeRelativePath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private static string ToHexRgb565(Color color)
        {
            int value = ((color.R >> 3) << 11) | ((color.G >> 2) << 5) | (color.B >> 3);
            return value.ToString("X4");
        }

        private static string ReadString(XmlElement node, string name, string defaultValue)
        {
            XmlAttribute attribute = node.Attributes[name];
            return null == attribute ? defaultValue : attribute.Value;
        }

        private static int ReadInt(XmlElement node, string name, int defaultValue)
        {
            string value = ReadString(node, name, null);
            return null == value ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static double ReadDouble(XmlElement node, string name, double defaultValue)
        {
            string value = ReadString(node, name, null);
            return null == value ? defaultValue : double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static bool ReadBool(XmlElement node, string name, bool defaultValue)
        {
            string value = ReadString(node, name, null);
            return null == value ? defaultValue : bool.Parse(value);
        }

        private static Color ReadColor(XmlElement node, string name, Color defaultValue)
        {
            string value = ReadString(node, name, null);
            return null == value ? defaultValue : ColorTranslator.FromHtml(value);
        }
    }
}
