using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RCEdit.Core
{
    /// <summary>
    /// A menu page of the display: a library template (Library.LayerTemplates) or a project layer
    /// cloned from one (Project.Layers).
    /// </summary>
    [Serializable()]
    public class Layer : ICloneable, INotifyPropertyChanged
    {
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        [NonSerialized()]
        private bool _IsInEditMode;

        private string _Name;
        private string _Key;
        private string _GroupKey;
        private string _LayerTemplate;
        private LayerType _Type;
        private int _LayerID;
        private int _LayerGuiPosition;
        private int _Width;
        private int _Height;
        private bool _ClearScreen;
        private float _DisplaySize;
        private bool _VisibleToUser;
        private ObservableCollection<LayerItem> _Childs;

        public Layer()
        {
            _Childs = new ObservableCollection<LayerItem>();
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Unique key in the project; LayerItem.TargetLayerKey refers to it
        /// </summary>
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// Key of the group of hidden layers a control layer built; LayerItem.LinkedLayerGroupKey
        /// of the item that opens them holds the same key
        /// </summary>
        public string GroupKey
        {
            get { return _GroupKey; }
            set { _GroupKey = value; }
        }

        /// <summary>
        /// Key of the library template the layer was cloned from
        /// </summary>
        public string LayerTemplate
        {
            get { return _LayerTemplate; }
            set { _LayerTemplate = value; }
        }

        public LayerType Type
        {
            get { return _Type; }
            set
            {
                if (_Type != value)
                {
                    _Type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Number of the layer in the output; the generator sets it on each run
        /// </summary>
        public int LayerID
        {
            get { return _LayerID; }
            set { _LayerID = value; }
        }

        /// <summary>
        /// Position in the list of its section; the top layer at position 0 is the home layer
        /// </summary>
        public int LayerGuiPosition
        {
            get { return _LayerGuiPosition; }
            set
            {
                if (_LayerGuiPosition != value)
                {
                    _LayerGuiPosition = value;
                    OnPropertyChanged("LayerGuiPosition");
                }
            }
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

        public bool ClearScreen
        {
            get { return _ClearScreen; }
            set { _ClearScreen = value; }
        }

        /// <summary>
        /// Display size the layer is made for; selects the skin's display settings
        /// </summary>
        public float DisplaySize
        {
            get { return _DisplaySize; }
            set { _DisplaySize = value; }
        }

        /// <summary>
        /// Whether the user may add the template as a layer
        /// </summary>
        public bool VisibleToUser
        {
            get { return _VisibleToUser; }
            set { _VisibleToUser = value; }
        }

        /// <summary>
        /// True while the user renames the layer in the layer list
        /// </summary>
        public bool IsInEditMode
        {
            get { return _IsInEditMode; }
            set
            {
                if (_IsInEditMode != value)
                {
                    _IsInEditMode = value;
                    RaisePropertyChanged("IsInEditMode");
                }
            }
        }

        public ObservableCollection<LayerItem> Childs
        {
            get { return _Childs; }
        }

        /// <summary>
        /// The first item with the key, or null.
        /// </summary>
        public LayerItem GetItem(string key)
        {
            foreach (LayerItem item in _Childs)
            {
                if (null != item.Key && item.Key.Equals(key))
                {
                    return item;
                }
            }
            return null;
        }

        public bool IsHomeLayer()
        {
            return object.ReferenceEquals(this, Project.ActiveProject.GetHomeLayer());
        }

        /// <summary>
        /// Brings the texts of all items to the languages of the active project.
        /// </summary>
        public void SyncText()
        {
            foreach (LayerItem item in _Childs)
            {
                item.SyncText();
            }
        }

        /// <summary>
        /// The content errors and warnings of all items.
        /// </summary>
        public IEnumerable<GenerationError> GetLayerErrors()
        {
            GenerationErrorHandler errors = new GenerationErrorHandler();
            foreach (LayerItem item in _Childs)
            {
                errors.AddRange(item.GetContentErrors(_DisplaySize, _Name));
            }
            return errors;
        }

        /// <summary>
        /// Copies the layer with copies of its items, so editing the clone leaves the original (a
        /// template) unchanged. The items share the library objects (functions, symbols,
        /// dependencies, default texts). The clone's texts are synchronised with the project
        /// languages at once, because a new project's home layer is used as cloned.
        /// </summary>
        public object Clone()
        {
            Layer clone = (Layer)this.MemberwiseClone();
            clone.PropertyChanged = null;
            clone._IsInEditMode = false;
            clone._Childs = new ObservableCollection<LayerItem>();
            foreach (LayerItem item in _Childs)
            {
                clone._Childs.Add(item.Clone());
            }
            clone.SyncText();
            return clone;
        }

        /// <summary>
        /// Raises PropertyChanged and marks the active project as modified, which also means that
        /// the memory card content is out of date.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);

            Project.ActiveProject.Modifiers.MarkContentModified();
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
