/*
 * A list of hierarchy nodes that raises Added after every Add, and raises Removed only when Remove
 * actually removed the item. Enumeration goes straight through to the inner list.
 */
using System.Collections.Generic;
using RCEdit.Controls;
using RCEdit.Core;
using Butler.Library.CustomLocalization;
using System.Windows;
using System.Windows.Controls;
using RCEdit.Hierarchy;

namespace RCEdit.Hierarchy
{
    public class EventList<T> : System.Collections.Generic.IEnumerable<T> where T : IHierarchyNode
    {        
        public delegate void EventListEventDelegate(object sender, EventListEventArgs<T> ea);

        private List<T> _List;
        public event EventListEventDelegate Added;
        public event EventListEventDelegate Removed;
       
        #region Constructors

        public EventList()
        {
            _List = new List<T>();
        }

        #endregion

        #region Methods

         /// <summary>
         /// The event fires after the item is stored, so handlers already see it. Duplicates are
         /// allowed, and each Add raises its own event.
         /// </summary>
         public void Add(T listItem)
        {            
            _List.Add(listItem);
            if ( Added != null ) {
                Added(this, new EventListEventArgs<T>(listItem) );
            }
        }

        /// <summary>
        /// Only the first matching occurrence is removed; when nothing matches it returns false and
        /// raises no event.
        /// </summary>
        public bool Remove(T listItem)
        {
            if (_List.Remove(listItem)){
                if (Removed != null)
                {
                    Removed(this, new EventListEventArgs<T>(listItem));
                }
                return true;
            }
            else{
                return false;
            }
        }

        #endregion                

        #region IEnumerable<T> Members

        /// <summary>
        /// Adding or removing items while enumerating makes the inner list's enumerator throw.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        #endregion
    }
}
