using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Butler.Library.CustomLocalization;

namespace RCEdit.Core
{
    /// <summary>
    /// A button or text field of a layer. Function, Symbol, TargetLayer and FunctionDataReference
    /// are not stored with the project: ProjectLoad and the skin attach them again from
    /// FunctionKey, SymbolFileName and TargetLayerKey.
    /// </summary>
    [Serializable()]
    public class LayerItem : INotifyPropertyChanged
    {
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        [NonSerialized()]
        private Function _Function;
        [NonSerialized()]
        private Symbol _Symbol;
        [NonSerialized()]
        private Layer _TargetLayer;
        [NonSerialized()]
        private object _FunctionDataReference;
        // set by the generator on each run
        [NonSerialized()]
        private int _XText;
        [NonSerialized()]
        private int _YText;

        private string _Key;
        private ItemType _Type;
        private int _X;
        private int _Y;
        private int _Width;
        private int _Height;
        private bool _EditByCustomer;
        private bool _AdminOnly;
        private bool _Ignore;
        private bool _NoText;
        private bool _ReverseInvertFlag;
        private string _Text;
        private LocalizedResource _Texts;
        private Dictionary<string, string> _DefaultTexts;
        private Dependency _TextDependency;
        private string _FunctionKey;
        private string _SubFunctionType;
        private string _SymbolFileName;
        private string _TargetLayerKey;
        private string _ControlLayerKey;
        private string _LinkedLayerGroupKey;

        public LayerItem()
        {
            _Texts = new LocalizedResource();
        }

        /// <summary>
        /// Key of the item in its template
        /// </summary>
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        public ItemType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public int X
        {
            get { return _X; }
            set { _X = value; }
        }

        public int Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }

        public int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        /// <summary>
        /// Text position relative to the item, computed by the generator from the skin
        /// </summary>
        public int XText
        {
            get { return _XText; }
            set { _XText = value; }
        }

        public int YText
        {
            get { return _YText; }
            set { _YText = value; }
        }

        /// <summary>
        /// Whether the user may drop functions and symbols on the item
        /// </summary>
        public bool EditByCustomer
        {
            get { return _EditByCustomer; }
            set { _EditByCustomer = value; }
        }

        /// <summary>
        /// The item is shown in admin mode only
        /// </summary>
        public bool AdminOnly
        {
            get { return _AdminOnly; }
            set
            {
                if (_AdminOnly != value)
                {
                    _AdminOnly = value;
                    OnPropertyChanged("AdminOnly");
                }
            }
        }

        /// <summary>
        /// The item is left out of the output (e.g. "GotoNext" on the last layer)
        /// </summary>
        public bool Ignore
        {
            get { return _Ignore; }
            set { _Ignore = value; }
        }

        /// <summary>
        /// No text is drawn on the item, whatever its control type says
        /// </summary>
        public bool NoText
        {
            get { return _NoText; }
            set { _NoText = value; }
        }

        public bool ReverseInvertFlag
        {
            get { return _ReverseInvertFlag; }
            set { _ReverseInvertFlag = value; }
        }

        /// <summary>
        /// The text in the active project language. Until the texts hold languages (templates, see
        /// SyncText) it is the item's own text, which SyncText also uses for languages without a
        /// default text.
        /// </summary>
        public string Text
        {
            get
            {
                if (null != _Texts && 0 < _Texts.Count)
                {
                    string text = _Texts.GetString(ActiveLanguage);
                    if (null != text)
                    {
                        return text;
                    }
                }
                return _Text;
            }
            set
            {
                string oldText = Text;
                _Text = value;
                if (null != _Texts && 0 < _Texts.Count)
                {
                    _Texts.SetString(ActiveLanguage, value);
                }
                if (oldText != value)
                {
                    OnPropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// The texts per project language
        /// </summary>
        public LocalizedResource Texts
        {
            get { return _Texts; }
            set
            {
                if (_Texts != value)
                {
                    _Texts = value;
                    OnPropertyChanged("Texts");
                }
            }
        }

        /// <summary>
        /// The library's texts per language id (LayerItem/Human/Language)
        /// </summary>
        public Dictionary<string, string> DefaultTexts
        {
            get { return _DefaultTexts; }
            set { _DefaultTexts = value; }
        }

        /// <summary>
        /// Source of the texts in hidden layers: "ETSParameter" (a channel parameter) or "Channel"
        /// with ParameterKey "Name" (the channel names)
        /// </summary>
        public Dependency TextDependency
        {
            get { return _TextDependency; }
            set { _TextDependency = value; }
        }

        /// <summary>
        /// Setting the function also sets FunctionKey.
        /// </summary>
        public Function Function
        {
            get { return _Function; }
            set
            {
                bool changed = _Function != value;
                _Function = value;
                _FunctionKey = (null != value) ? value.Key : null;
                if (changed)
                {
                    OnPropertyChanged("Function");
                }
            }
        }

        /// <summary>
        /// Key of the function; kept when a loaded project names a function the library lacks
        /// </summary>
        public string FunctionKey
        {
            get { return _FunctionKey; }
        }

        /// <summary>
        /// The data the function works on, usually the Channel (or Scene) it was dropped from
        /// </summary>
        public object FunctionDataReference
        {
            get { return _FunctionDataReference; }
            set { _FunctionDataReference = value; }
        }

        /// <summary>
        /// In hidden layers the function is taken from the channel by this sub function type
        /// </summary>
        public string SubFunctionType
        {
            get { return _SubFunctionType; }
            set { _SubFunctionType = value; }
        }

        /// <summary>
        /// The control type of the function, from the library
        /// </summary>
        public ControlType ControlType
        {
            get { return Persistence.Library.Instance.GetControlType(_Function); }
        }

        public ItemStyle Style
        {
            get
            {
                ControlType controlType = ControlType;
                return (null != controlType) ? controlType.Style : ItemStyle.Button;
            }
        }

        /// <summary>
        /// Items without a control type count as text items.
        /// </summary>
        public bool IsTextRequired
        {
            get
            {
                ControlType controlType = ControlType;
                return null == controlType || controlType.TextRequired;
            }
        }

        /// <summary>
        /// Setting a symbol also sets SymbolFileName; setting null keeps the file name, so the
        /// skin can attach the symbol again.
        /// </summary>
        public Symbol Symbol
        {
            get { return _Symbol; }
            set
            {
                bool changed = _Symbol != value;
                _Symbol = value;
                if (null != value)
                {
                    _SymbolFileName = value.FileName;
                }
                if (changed)
                {
                    OnPropertyChanged("Symbol");
                }
            }
        }

        public string SymbolFileName
        {
            get { return _SymbolFileName; }
            set { _SymbolFileName = value; }
        }

        /// <summary>
        /// The layer a goto function opens. Setting it also sets TargetLayerKey.
        /// </summary>
        public Layer TargetLayer
        {
            get { return _TargetLayer; }
            set
            {
                bool changed = _TargetLayer != value;
                _TargetLayer = value;
                _TargetLayerKey = (null != value) ? value.Key : null;
                if (changed)
                {
                    OnPropertyChanged("TargetLayer");
                }
            }
        }

        public string TargetLayerKey
        {
            get { return _TargetLayerKey; }
        }

        /// <summary>
        /// Key of the control layer dropped on the item
        /// </summary>
        public string ControlLayerKey
        {
            get { return _ControlLayerKey; }
            set { _ControlLayerKey = value; }
        }

        /// <summary>
        /// GroupKey of the hidden layers the item's control layer built
        /// </summary>
        public string LinkedLayerGroupKey
        {
            get { return _LinkedLayerGroupKey; }
            set { _LinkedLayerGroupKey = value; }
        }

        /// <summary>
        /// Items of the menu bar (footer), whose goto functions lead to the previous, next or home
        /// layer
        /// </summary>
        public bool IsMenuItem
        {
            get { return ItemType.Footer == _Type; }
        }

        /// <summary>
        /// No function is assigned.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(_FunctionKey); }
        }

        /// <summary>
        /// Name of the item in messages
        /// </summary>
        public string DisplayName
        {
            get
            {
                string text = Text;
                return string.IsNullOrEmpty(text) ? _Key : text;
            }
        }

        /// <summary>
        /// Whether the preview renders the item; otherwise it gets an empty picture.
        /// </summary>
        public bool IsValidForPreview()
        {
            return !_Ignore && null != _Function && null != ControlType;
        }

        /// <summary>
        /// Brings the texts to the languages of the active project. A language without text gets
        /// the library's default text for it, or else the item's own text; texts already set are
        /// kept.
        /// </summary>
        public void SyncText()
        {
            string oldText = Text;
            if (null == _Texts)
            {
                _Texts = new LocalizedResource();
            }
            ObservableCollection<Language> languages = Project.ActiveProject.Languages;
            _Texts.SyncLanguage(languages);
            foreach (Language language in languages)
            {
                if (string.IsNullOrEmpty(_Texts.GetString(language.Id)))
                {
                    string text = null;
                    if (null != _DefaultTexts)
                    {
                        _DefaultTexts.TryGetValue(language.Id, out text);
                    }
                    if (string.IsNullOrEmpty(text))
                    {
                        text = _Text;
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        _Texts.SetString(language.Id, text);
                    }
                }
            }
            if (oldText != Text)
            {
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Removes what the user put on the item: control layer, function, target, symbol, admin
        /// flag and texts (the languages stay, with empty texts).
        /// </summary>
        public void Clear()
        {
            ClearControlLayer();
            Function = null;
            FunctionDataReference = null;
            TargetLayer = null;
            Symbol = null;
            _SymbolFileName = null;
            AdminOnly = false;
            LocalizedResource texts = new LocalizedResource();
            if (null != _Texts)
            {
                foreach (LocalizedItem item in _Texts)
                {
                    texts.SetString(item.LanguageKey, "");
                }
            }
            _Text = null;
            Texts = texts;
        }

        /// <summary>
        /// Unlinks the item from its control layer and deletes the hidden layers it built, unless
        /// other items still open them.
        /// </summary>
        public void ClearControlLayer()
        {
            ClearControlLayer(false);
        }

        /// <summary>
        /// Unlinks the item from its control layer and deletes the hidden layers it built; with
        /// force they are deleted even if other items still open them. An item that had a control
        /// layer loses the function and target the control layer gave it.
        /// </summary>
        public void ClearControlLayer(bool force)
        {
            if (!string.IsNullOrEmpty(_LinkedLayerGroupKey))
            {
                Project project = Project.ActiveProject;
                if (force || !project.OtherLayerItemsAreUsingGroup(_LinkedLayerGroupKey, this))
                {
                    project.DeleteLayers(project.GetLayersByGroup(_LinkedLayerGroupKey));
                }
            }
            if (null != _ControlLayerKey)
            {
                Function = null;
                TargetLayer = null;
            }
            _ControlLayerKey = null;
            _LinkedLayerGroupKey = null;
        }

        /// <summary>
        /// Errors and warnings that keep the item from being generated as shown: a function
        /// without control type, a missing text (per active language) where the control type
        /// requires one, a text that does not fit on the item with the skin's font for the display
        /// size (warning), and a layer change without target.
        /// </summary>
        public GenerationErrorHandler GetContentErrors(float displaySize, string layerName)
        {
            GenerationErrorHandler errors = new GenerationErrorHandler();
            if (_Ignore || IsEmpty)
            {
                return errors;
            }

            ControlType controlType = ControlType;
            if (null == controlType)
            {
                errors.Add(new GenerationError(layerName, DisplayName, true, _FunctionKey + Properties.Resources.LayerItem_State_NoControlType));
                return errors;
            }

            if (controlType.TextRequired && !_NoText)
            {
                SkinItemSetting settings = GetSkinItemSetting(displaySize);
                foreach (Language language in Project.ActiveProject.Languages)
                {
                    if (!language.IsActive)
                    {
                        continue;
                    }
                    string text = _Texts.GetString(language.Id);
                    if (string.IsNullOrEmpty(text))
                    {
                        errors.Add(new GenerationError(layerName, DisplayName, true, language.DisplayName + Properties.Resources.LayerItem_State_NoText));
                    }
                    else if (null != settings && !FitsOnItem(text, settings))
                    {
                        errors.Add(new GenerationError(layerName, DisplayName, false, language.DisplayName + Properties.Resources.LayerItem_State_TextTooLong));
                    }
                }
            }

            // The generator needs a target layer unless the function goes to the home layer.
            if (null != _Function.FunctionType && IconConverter.FunctionIDs.ChangeLayer == _Function.FunctionType.ID && null == _TargetLayer)
            {
                Parameter target = _Function.GetParameter("Target");
                if (null == target || !"Home".Equals(target.Value))
                {
                    errors.Add(new GenerationError(layerName, DisplayName, true, Properties.Resources.LayerItem_State_NoTargetLayer));
                }
            }
            return errors;
        }

        /// <summary>
        /// Copy for a cloned layer: own texts, shared library objects, no event handlers.
        /// </summary>
        internal LayerItem Clone()
        {
            LayerItem clone = (LayerItem)this.MemberwiseClone();
            clone.PropertyChanged = null;
            clone._Texts = new LocalizedResource();
            if (null != _Texts)
            {
                foreach (LocalizedItem item in _Texts)
                {
                    clone._Texts.SetString(item.LanguageKey, item.Value);
                }
            }
            return clone;
        }

        private static string ActiveLanguage
        {
            get { return Project.ActiveProject.ActiveLanguage; }
        }

        /// <summary>
        /// The skin settings the generator uses for the item (see BinaryGenerator.GetItemSettings).
        /// </summary>
        private SkinItemSetting GetSkinItemSetting(float displaySize)
        {
            Skin skin = Project.ActiveProject.ActiveSkin;
            if (null == skin)
            {
                return null;
            }
            SkinDisplaySetting displaySettings = skin.GetDisplaySettings(displaySize);
            if (null == displaySettings)
            {
                return null;
            }
            SkinItemSetting settings = displaySettings.GetCustomSettings(_Type, _Function);
            if (null == settings)
            {
                settings = displaySettings.GetSettings(_Type, Style);
            }
            return settings;
        }

        /// <summary>
        /// Measures the text in the box the generator draws it into (from the text offset to the
        /// item's right and bottom edge), wrapped at the box width.
        /// </summary>
        private bool FitsOnItem(string text, SkinItemSetting settings)
        {
            int x = settings.TextXOffset;
            int y = (settings.TextYOffset < 0) ? _Height + settings.TextYOffset : settings.TextYOffset;
            int width = _Width - x;
            int height = _Height - y;
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            return Skin.MeasureText(text, settings.Font, width).Height <= height;
        }

        /// <summary>
        /// Raises PropertyChanged and marks the active project as modified, which also means that
        /// the memory card content is out of date.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            Project.ActiveProject.Modifiers.MarkContentModified();
        }
    }
}
