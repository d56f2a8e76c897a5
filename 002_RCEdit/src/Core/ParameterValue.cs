using System;

namespace RCEdit.Core
{
    /// <summary>
    /// One value of a parameter type, e.g. a channel type.
    /// </summary>
    [Serializable]
    public class ParameterValue
    {
        private string _Key;
        private string _Name;
        private string _Value;
        private bool _UsedInScene;

        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// The name in the library language.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        /// <summary>
        /// Whether channels with this value take part in scenes.
        /// </summary>
        public bool UsedInScene
        {
            get { return _UsedInScene; }
            set { _UsedInScene = value; }
        }
    }
}
