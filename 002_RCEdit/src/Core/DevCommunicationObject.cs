/*
 * Bundles a header text, an integer ID, a function text and a scene-usage flag into one object
 * marked serializable, and ToString builds a short label from the ID and header.
 */
using System;

namespace RCEdit.Core
{
    #region DevCommunicationObject - Hilfsklasse um Daten zwischen einem Code Device und einem DevAddress zu übertragen

    /// <summary>
    /// Hilfsklasse um Daten zwischen einem Code Device und einem DevAddress zu übertragen
    /// </summary>
    [Serializable]
    public class DevCommunicationObject
    {
        private string mHeader;
        private int mID;
        private string mFunction;
        private bool mUsedInScene;
          

        /// <summary>
        /// Leaves every field at its default: Header and Function null, ID 0, UsedInScene false.
        /// </summary>
        public DevCommunicationObject()
        {
                   
        }

        /// <summary>
        /// Sets only Header and ID, so Function stays null and UsedInScene false until assigned.
        /// </summary>
        public DevCommunicationObject(string header, int id)
        {
            this.Header = header;
            this.ID = id;
        }

        public string Header { get { return mHeader; } set { mHeader = value; } }
        public int ID { get { return mID; } set { mID = value; } }
        public string Function { get { return mFunction; } set { mFunction = value; } }
        public bool UsedInScene { get { return mUsedInScene; } set { mUsedInScene = value; } }

        public override string ToString()
        {
            // For example, ID 7 with header "Lamp" gives "ID=7 Lamp"; a null header gives "ID=7 "
            // with a trailing space.
            return String.Format("ID={0} {1}", this.ID, this.Header);
        }

    }

    #endregion DevCommunicationObject - Hilfsklasse um Daten zwischen einem Code Device und einem DevAddress zu übertragen               
}
