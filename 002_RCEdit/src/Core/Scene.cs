/*
 * A serializable scene that stores per-channel values and also offers scene-specific functions
 * cloned from the library's generic scene functions. Channels are looked up by key and created on
 * demand. A scene is consistent only when it has a name, at least one used channel, and at least
 * one non-null value in every used channel. The function list is not serialized; it is rebuilt on
 * first access, and each copy is registered with the library. Cloning copies channels only.
 */
using RCEdit.Persistence;
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace RCEdit.Core
{
    /// <summary>
    /// Global funcitons and function instances of the scene.
    /// </summary>
    [Serializable]
    public class Scene: GenericElement, ICloneable
    {
        #region Constructor
        public Scene()
        {
            Channels = new ObservableCollection<ChannelValue>();
        }

        public Scene(string key)
            : this()
        {
            Key = key;
        }

        #endregion

        #region Methods

        #region Access

        /// <summary>
        /// The private setter keeps the collection instance fixed from outside the class, though
        /// its contents remain mutable.
        /// </summary>
        public ObservableCollection<ChannelValue> Channels { get; private set; }

        /// <summary>
        /// Returns true, if all functions are consistent.
        /// </summary>
        public bool IsConsistent()
        {
            bool result = true;
            if (string.IsNullOrEmpty(this.Name))
                return false;

            bool used = false;
            bool ok;
            // Example: a used channel with values null and 5, plus an unused channel, gives true;
            // a used channel whose values are all null gives false immediately.
            foreach (ChannelValue channelValue in this.Channels)
            {
                if (channelValue.IsUsed)
                {
                    used = true;
                    ok = false;
                    foreach (ChannelFunctionValue v in channelValue.FunctionValues)
                    {
                        if (null != v.Val)
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (!ok)
                        return false;
                }
            }

            if (!used)
                return false;

            return result;
        }

        public bool HasUsedChannels()
        {
            bool result = false;
            foreach (ChannelValue channelValue in this.Channels)
            {
                if (channelValue.IsUsed)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// Never returns null: an unknown key appends a new ChannelValue to Channels, so lookups
        /// with unknown keys grow the collection.
        /// </summary>
        public ChannelValue GetChannelValues(string channelKey)
        {
            foreach (ChannelValue channelValue in this.Channels)
            {
                if (channelValue.ChannelKey.Equals(channelKey))
                {
                    return channelValue;
                }
            }

            ChannelValue value = new ChannelValue();
            value.ChannelKey = channelKey; 
            this.Channels.Add(value);

            return value;
        }

        public void ValidateChannelValues()
        {
            foreach (ChannelValue cv in this.Channels)
            {
                cv.ValidateValues();
            }
        }

        #region Functions

        /// <summary>
        /// Excluded from serialization, so after deserialization it is null and the getter rebuilds
        /// it.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<Function> _Functions;

        public ObservableCollection<Function> Functions
        {
            get
            {
                if (null == _Functions)
                {
                    _Functions = AttachFunctions();
                }

                // Headers are recomputed on every read from the "Function_" + TypeKey resource and
                // the current Name, so a rename appears on the next read and overwrites the header
                // set in AttachFunctions.
                foreach (Function i in _Functions)
                {
                    i.Header = Properties.Resources.ResourceManager.GetString("Function_" + i.TypeKey, Properties.Resources.Culture) + " " + this.Name;
                }

                return _Functions;
            }
        }

        private ObservableCollection<Function> AttachFunctions()
        {
            ObservableCollection<Function> result = new ObservableCollection<Function>();
            if (null != Library.Instance.SceneGenericFunctions)
            {
                foreach (Function f in Library.Instance.SceneGenericFunctions)
                {
                    // Working on a clone leaves the library's generic function untouched; its key
                    // gets the scene key appended, e.g. "F" with scene key "3" becomes "F3".
                    Function scope = (Function)f.Clone();
                    scope.Header = string.Format(scope.NameFormat, this.Name);
                    scope.Key += this.Key;
                    // When present, the parameter named "SzeneID0" carries this scene's key.
                    Parameter sid = scope.GetParameter("SzeneID0");
                    if (null != sid)
                    {
                        sid.Value = this.Key;
                    }
                    result.Add(scope);
                    // Each per-scene copy is also registered in the library's overall function
                    // set.
                    Library.Instance.AddToAllFunction(scope);
                }
            }
            return result;
        }


        #endregion

        #endregion

        /// <summary>
        /// To String override
        /// </summary>
        public override string ToString()
        {
            // Falls back to DisplayName while the scene has no name.
            if (string.IsNullOrEmpty(this.Name))
                return this.DisplayName;
            else
                return this.Name;
        }

        public object Clone()
        {
            // Key is not copied and Name is blank, so the clone fails IsConsistent until it is
            // named; it builds its own functions on first access.
            Scene clone = new Scene();
            clone.Name = "";
            // No functions
            foreach (ChannelValue cv in this.Channels)
            {
                clone.Channels.Add((ChannelValue)cv.Clone());
            }
            return clone;
        }
        #endregion
    }
}
