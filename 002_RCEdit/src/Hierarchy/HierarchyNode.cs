using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RCEdit.Hierarchy
{
    /// <summary>
    /// Tree node with children typed SubItemType and a parent typed ParentType; IHierarchyNode
    /// exposes both untyped.
    /// </summary>
    public class HierarchyNode<ParentType, SubItemType> : INotifyPropertyChanged, IHierarchyNode
        where ParentType : IHierarchyNode
        where SubItemType : IHierarchyNode
    {
        #region Properties

        public HierarchyNode(ParentType parent)
        {
            Parent = parent;
            // Childs is created once and never replaced, so listeners only need to watch its
            // contents.
            Childs = new ObservableCollection<SubItemType>();
            Childs.CollectionChanged += new NotifyCollectionChangedEventHandler(Childs_CollectionChanged);
        }

        /// <summary>
        /// Any add, remove, replace, move or reset is reported as a "Childs" property change.
        /// Removed and added children, a move aside, are also reported through Removed and Added.
        /// </summary>
        void Childs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Move)
            {
                if (e.OldItems != null) foreach (SubItemType item in e.OldItems) Children_Removed(sender, new EventListEventArgs<SubItemType>(item));
                if (e.NewItems != null) foreach (SubItemType item in e.NewItems) Children_Added(sender, new EventListEventArgs<SubItemType>(item));
            }
            OnPropertyChanged("Childs");
        }

        void Children_Removed(object sender, EventListEventArgs<SubItemType> ea)
        {
            if (Removed != null)
                Removed(this, new EventListEventArgs<IHierarchyNode>(ea.ListItem));

            OnPropertyChanged("Childs");
        }
        void Children_Added(object sender, EventListEventArgs<SubItemType> ea)
        {
            if (Added != null)
                Added(this, new EventListEventArgs<IHierarchyNode>(ea.ListItem));

            OnPropertyChanged("Childs");
        }


        public ObservableCollection<SubItemType> Childs { get; private set; }

        #endregion

        #region Events

        public event HierarchyNodeSubitemsChangedDelegate Added;
        public event HierarchyNodeSubitemsChangedDelegate Removed;
        public event HierarchyNodeParentChangedDelegate ParentChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion

        #region IHierarchyNode Members

        IEnumerable<IHierarchyNode> IHierarchyNode.Childs
        {
            get
            {
                // Yields lazily, so changing Childs while a caller enumerates throws
                // InvalidOperationException.
                foreach (var item in Childs)
                    yield return item;
            }
        }
        IHierarchyNode IHierarchyNode.Parent
        {
            get
            {
                return Parent;
            }
            set
            {
                // A value that is not a ParentType throws InvalidCastException here.
                Parent = (ParentType)value;
            }
        }


        private ParentType _Parent;
        /// <summary>
        /// Only sets the Parent property to the given one.
        /// </summary>
        /// <param name="value">The new parent. Typically, new Parent's Childs should already be updated.</param>
        public ParentType Parent
        {
            get
            {
                return _Parent;
            }

            set
            {
                // Raises ParentChanged and "Parent" only when the value really differs, so
                // assigning the same parent again is silent. Neither parent's Childs is touched.
                if ((value != null && !value.Equals(_Parent)) ||
                    (value == null && _Parent != null))
                {
                    _Parent = value;

                    if (ParentChanged != null)
                        ParentChanged(this, new System.EventArgs());
                    OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// The name of the node. Usually the base part of the tree path. Example: the node "Sheets" has path "root\Sheets" and a name "Sheets"
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// The tree path of the whole element, delimited by "\" for every tree step
        /// </summary>
        public String Path
        {
            get
            {
                // Recurses up to the root. A root's path is just its Name, and a null Name adds an
                // empty segment.
                if (Parent != null)
                {
                    return Parent.Path + @"\" + Name;
                }
                else
                {
                    return Name;
                }
            }
        }

        #endregion
    }
}
