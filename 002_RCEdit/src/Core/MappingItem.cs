/*
 * Holds a text Info and an integer ID, stored as set, without checks or change events.
 */
namespace RCEdit.Core
{
    public class MappingItem
    {
        public MappingItem() { }

        string info;

        public string Info
        {
            get { return info; }
            set { info = value; }
        }
        /// <summary>
        /// Stays zero until ID is set.
        /// </summary>
        int id;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
    }
}
