using System;

namespace RCEdit.Core
{
    /// <summary>
    /// A communication object of the bus coupling unit that a function uses.
    /// </summary>
    [Serializable]
    public class BCUCommunicationObject
    {
        private int _Number;
        private string _ComObjectType;
        private bool _UsedInScene;

        public int Number
        {
            get { return _Number; }
            set { _Number = value; }
        }

        /// <summary>
        /// The role of the object in the function, e.g. "WriteComObj" or "ReadComObj".
        /// </summary>
        public string ComObjectType
        {
            get { return _ComObjectType; }
            set { _ComObjectType = value; }
        }

        public bool UsedInScene
        {
            get { return _UsedInScene; }
            set { _UsedInScene = value; }
        }
    }
}
