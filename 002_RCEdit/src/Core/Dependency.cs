using System;

namespace RCEdit.Core
{
    /// <summary>
    /// A condition from the library: the value a parameter must have. Type names what ParameterKey
    /// refers to, e.g. "ETSParameter", "Channel", "ChannelType", "ParameterValue", "FunctionType".
    /// </summary>
    [Serializable()]
    public class Dependency
    {
        private string _Type;
        private string _ParameterKey;
        private string _Value;

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public string ParameterKey
        {
            get { return _ParameterKey; }
            set { _ParameterKey = value; }
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }
}
