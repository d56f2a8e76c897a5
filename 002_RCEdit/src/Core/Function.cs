using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace RCEdit.Core
{
    /// <summary>
    /// the function model
    /// </summary>
    [Serializable()]
    public class Function: ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Fields marked NonSerialized come back as null after deserialization, because field
        /// initializers and the constructor do not run then. FunctionType, Header, SymbolFileName,
        /// ControlList and Settings must be set again.
        /// </summary>
        [NonSerialized()]
        private FunctionType _FunctionType = null;
        [NonSerialized()]
        private string _Header;
        /// <summary>
        /// Keeping the handlers out of serialization stops the formatter from trying to serialize
        /// every subscriber along with the function.
        /// </summary>
        [NonSerialized()]
        private PropertyChangedEventHandler _PropertyChanged;
        [NonSerialized()]
        private string _SymbolFileName = null;
        [NonSerialized()]
        private ControlList _ControlList;
        [NonSerialized()]
        private ControlTypeSettings _Settings;

        private string _NameFormat;
        private string _Key;
        private string _TypeKey;
        private string _SubFunction;
        private ObservableCollection<DevCommunicationObject> _DeviceComObjects;
        private ObservableCollection<BCUCommunicationObject> _BCUComObjects;
        private ObservableCollection<Parameter> _Parameters;
        private bool _UsedInMenu;
        private Dependency _ChannelDependency;
        private Dependency _ParameterDependency;

        /// <summary>
        /// create object
        /// </summary>
        public Function()
        {
            DeviceComObjects = new ObservableCollection<DevCommunicationObject>();
            BCUComObjects = new ObservableCollection<BCUCommunicationObject>();
            Parameters = new ObservableCollection<Parameter>();
            // ParameterDependency stays null until assigned, unlike ChannelDependency.
            ChannelDependency = new Dependency();
            UsedInMenu = true;
        }
        public string Header
        {
            get { return _Header; }
            set { _Header = value; }
        }
        public string NameFormat
        {
            get { return _NameFormat; }
            set { _NameFormat = value; }
        }
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        public string TypeKey
        {
            get { return _TypeKey; }
            set { _TypeKey = value; }
        }
        public string SubFunction
        {
            get { return _SubFunction; }
            set { _SubFunction = value; }
        }
        public ObservableCollection<DevCommunicationObject> DeviceComObjects
        {
            get { return _DeviceComObjects; }
            private set { _DeviceComObjects = value; }
        }
        public ObservableCollection<BCUCommunicationObject> BCUComObjects
        {
            get { return _BCUComObjects; }
            private set { _BCUComObjects = value; }
        }
        public ObservableCollection<Parameter> Parameters
        {
            get { return _Parameters; }
            private set { _Parameters = value; }
        }
        public bool UsedInMenu
        {
            get { return _UsedInMenu; }
            set { _UsedInMenu = value; }
        }
        /// <summary>
        /// get channel dependency
        /// </summary>
        public Dependency ChannelDependency
        {
            get { return _ChannelDependency; }
            private set { _ChannelDependency = value; }
        }
        /// <summary>
        /// get device parameter dependency
        /// </summary>
        public Dependency ParameterDependency
        {
            get { return _ParameterDependency; }
            set { _ParameterDependency = value; }
        }
        /// <summary>
        /// file name or path of picture field which gets used in scene for function
        /// </summary>
        public string SymbolFileName
        {
            get { return _SymbolFileName; }
            set { _SymbolFileName = value; }
        }
        /// <summary>
        /// function type
        /// </summary>
        public FunctionType FunctionType
        {
            get { return _FunctionType; }
            set { _FunctionType = value; }
        }
        /// <summary>
        /// checks whether function can be used within a visiual function
        /// </summary>
        /// <returns></returns>
        public bool CanBeUsedInScene()
        {
            if (null != BCUComObjects)
            {
                // True as soon as one BCU object is flagged for scene use; an empty collection
                // gives false.
                foreach (BCUCommunicationObject comObj in BCUComObjects)
                {
                    if (comObj.UsedInScene)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// find bcu communication object for com object type
        /// </summary>
        /// <param name="comObjType">communication object type</param>
        /// <returns>communication object if found, else null</returns>
        internal BCUCommunicationObject GetBCUComObject(string comObjType)
        {
            if (null != BCUComObjects)
            {
                // Exact, case-sensitive match. Each object needs a non-null ComObjectType or
                // Equals throws, and the first of several duplicates wins.
                var found = BCUComObjects.Where(elem => elem.ComObjectType.Equals(comObjType));
                if (found.Count() > 0)
                {
                    return found.First();
                }
            }
            return null;
        }
        /// <summary>
        /// get parameter for key
        /// </summary>
        /// <param name="key">parameter key</param>
        /// <returns>parameter if found else null</returns>
        internal Parameter GetParameter(string key)
        {
            if (null != Parameters)
            {
                // Matches on the parameter's Name, case-sensitive. Name must not be null, and the
                // first of several duplicates wins.
                var found = Parameters.Where(param => param.Name.Equals(key));
                if (found.Count() > 0)
                {
                    return found.First();
                }
            }
            return null;
        }

        /// <summary>
        /// convert object to readable string
        /// </summary>
        /// <returns>readable string</returns>
        public override string ToString()
        {
            // FunctionType is formatted through its ToString and prints empty when null.
            return String.Format("{0}: {1} {2}", FunctionType, Key, Header);
        }

        /// <summary>
        /// function that has to be called when a property changed
        /// </summary>
        /// <param name="sender">who raised the event</param>
        /// <param name="e">argument about property that changed</param>
        public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (null != _PropertyChanged)
                _PropertyChanged(sender, e);
        }
        /// <summary>
        /// event raised when a property of Function changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        /// <summary>
        /// the control list in GUI
        /// </summary>
        public ControlList ControlList
        {
            get { return _ControlList; }
            set { _ControlList = value; }
        }

        /// <summary>
        /// the settings the user may set regarding the object representation
        /// </summary>
        public ControlTypeSettings Settings
        {
            get
            {
                // A function's own settings override its type's. Assigning null makes it fall back
                // to the type's settings again.
                if (null != _Settings)
                    return _Settings;
                else if (_FunctionType != null)
                    return _FunctionType.Settings;
                else
                    return null;
            }
            set { _Settings = value; }
        }

        /// <summary>
        /// gets the given setting if present
        /// </summary>
        /// <param name="key">setting key</param>
        /// <returns>true if setting is on, else false</returns>
        public bool ControlGetSetting(ControlTypeFunctionSetting key)
        {
            // With no settings on the function or its type, every setting reads as off.
            if (null != Settings)
                return Settings.ControlGetSetting(key);
            return false;
        }

        /// <summary>
        /// clone the object, only parameters get deep cloned
        /// </summary>
        /// <returns>returns cloned object</returns>
        public object Clone()
        {
            // MemberwiseClone copies every field reference. The clone shares the com object
            // collections, dependencies, settings override and control list with the original, and
            // also the current event subscribers, which the clone will raise too.
            Function function = (Function) this.MemberwiseClone();
            function.FunctionType = this.FunctionType;
            //clone parameters, settings don't get cloned!
            function.Parameters = new ObservableCollection<Parameter>();
            foreach (Parameter param in Parameters)
            {
                // Each parameter is cloned so that changes on the copy do not reach the original;
                // Parameter.Clone defines how deep that goes.
                function.Parameters.Add((Parameter) param.Clone());
            }
            return function;
        }
    }
}
