using System;
using RCEdit.Core;
using Butler.Library.CustomLocalization;

namespace RCEdit.Core
{
    /// <summary>
    /// Only the ID is serialized; Settings is rebuilt empty by the field initializer on each new
    /// instance, and after deserialization, which runs no initializer.
    /// </summary>
    [Serializable()]
    public class FunctionType
    {
        public FunctionType() { }

        [NonSerialized()]
        private ControlTypeSettings _Settings = new ControlTypeSettings();

        private IconConverter.FunctionIDs _IDProp;
        public IconConverter.FunctionIDs ID
        {
            get { return _IDProp; }
            set { _IDProp = value; }
        }

        /// <summary>
        /// The enum member's name, which ToString combines with the numeric value, for example "X
        /// ID=3".
        /// </summary>
        public string Key
        {
            get { return ID.ToString(); }
        }

        public ControlTypeSettings Settings
        {
            get { return _Settings; }
        }

        [System.Runtime.Serialization.OnDeserialized()]
        void AfterDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            _Settings = new ControlTypeSettings();
        }

        public override string ToString()
        {
            return Key + " ID=" + (int)ID;
        }
    }
}
