using System;
using System.Collections.Generic;

namespace RCEdit.Hierarchy
{
    /// <summary>
    /// Signature of the Added and Removed events of a hierarchy node. The event arguments carry the
    /// affected subnodes, typed as IHierarchyNode, so handlers can react to any node kind.
    /// </summary>
    public delegate void HierarchyNodeSubitemsChangedDelegate(Object sender, EventListEventArgs<IHierarchyNode> ea);
    /// <summary>
    /// Signature of the ParentChanged event. It passes plain EventArgs, so handlers must read the
    /// new parent from the sender's Parent property.
    /// </summary>
    public delegate void HierarchyNodeParentChangedDelegate(Object sender, EventArgs ea);
    /// <summary>
    /// Describes the element of a project hierarchy
    /// </summary>
    public interface IHierarchyNode
    {
        /// <summary>
        /// Occurs, when a item was added
        /// </summary>
        event HierarchyNodeSubitemsChangedDelegate Added;
        /// <summary>
        /// Occurs, when a item was removed
        /// </summary>
        event HierarchyNodeSubitemsChangedDelegate Removed;
        /// <summary>
        /// Occurs, when the parent of NODE changes
        /// </summary>
        event HierarchyNodeParentChangedDelegate ParentChanged;

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// Gets or sets the parent
        /// </summary>
        IHierarchyNode Parent { get; set; }
        /// <summary>
        /// Gets the path to project file
        /// </summary>
        String Path { get; }
        /// <summary>
        /// Gets the list of subnodes
        /// </summary>
        IEnumerable<IHierarchyNode> Childs { get; }
    }

}
