using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RCEdit.Core;
using RCEdit.Persistence;
using Project=RCEdit.Core.Project;
using log4net;

namespace RCEdit.Layer_GUI
{
    /// <summary>
    /// Interaction logic for FunctionsView.xaml.
    /// Menu for functions that can be dragged and dropped onto the layers canvas.
    /// </summary>
    public partial class FunctionsView : UserControl
    {
        /// <summary>
        /// Log used to log errors.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(FunctionsView));

        /// <summary>
        /// Constructor.
        /// Create the component.
        /// </summary>
        public FunctionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Register and setup everything when loaded.
        /// </summary>
        /// <param name="sender">Event sender. In this case the user control. It is not used here.</param>
        /// <param name="e">Event arguments not used in this method.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // _IgnoreLoaded starts true, so the first Loaded event after construction does nothing
            // at all. Setup and subscriptions happen on the next Loaded.
            if (_IgnoreLoaded)
            {
                _IgnoreLoaded = false;
            }
            else
            {
                // Prevents a second population and double subscription while the view is still
                // loaded. The flag is reset in Unloaded.
                if (_IsLoadedFlag) { return; }
                _IsLoadedFlag = true;
                // PopulateTree reads this cached project. It is replaced only by ProjectLoaded.
                _ActiveProject = Project.ActiveProject;
                PopulateTree();
                ProjectLoad.ProjectLoaded += new ProjectEventHandler(ProjectLoad_ProjectLoaded);
                RCEdit.Core.WorkspaceOptions.Instance.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);
            }
        }

        /// <summary>
        /// Handle change in options.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event args. Contains changed property name.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Language":
                    // Only items below the top-level groups get new headers. Group headers keep
                    // the text they got when the tree was populated.
                    foreach (TreeViewItem tvi in FunctionsTree.Items)
                    {
                        RefreshNamesOnTree(tvi);
                    }
                    break;
            }
        }

        /// <summary>
        /// Do cleanup when unloaded.
        /// </summary>
        /// <param name="sender">Event sender. In this case the user control. It is not used here.</param>
        /// <param name="e">Event arguments not used in this method.</param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _IsLoadedFlag = false;
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method.
            ProjectLoad.ProjectLoaded -= new ProjectEventHandler(ProjectLoad_ProjectLoaded);
            RCEdit.Core.WorkspaceOptions.Instance.PropertyChanged -= new PropertyChangedEventHandler(Instance_PropertyChanged);
        }

        /// <summary>
        /// Indicate if the loading should be ignored.
        /// </summary>
        private bool _IgnoreLoaded = true;
        /// <summary>
        /// Indate if the view is loaded.
        /// </summary>
        private bool _IsLoadedFlag = false;

        /// <summary>
        /// Reference to prevent activeproject query.
        /// </summary>
        private Project _ActiveProject;

        /// <summary>
        /// React on new project event.
        /// </summary>
        /// <param name="sender">Event sender. Contains the new project.</param>
        /// <param name="e">Event arguments, indicates new project is returned.</param>
        private void ProjectLoad_ProjectLoaded(object sender, ProjectEventArgs e)
        {
            _ActiveProject = e.Project;
            PopulateTree();
        }

        /// <summary>
        /// Refresh all names catched in ui by recursion.
        /// </summary>
        /// <param name="tvi"></param>
        private void RefreshNamesOnTree(TreeViewItem tvi)
        {
            foreach (TreeViewItem i in tvi.Items)
            {
                // Children are updated first, whatever the parent's tag is.
                RefreshNamesOnTree(i);
                // Tags are checked in the order Channel, FunctionGUIReference, Scene. Items with
                // any other tag keep their header.
                Channel c = i.Tag as Channel;
                if (null != c)
                {
                    i.Header = c.DisplayName;
                    continue;
                }
                FunctionGUIReference fgr = i.Tag as FunctionGUIReference;
                if (null != fgr)
                {
                    // A channel or scene item right below a group carries its only function or
                    // layer as tag and keeps the channel or scene name.
                    object owner = null == tvi.Tag ? fgr.Reference : null;
                    i.Header = owner is Channel ? ((Channel)owner).DisplayName : owner is Scene ? ((Scene)owner).Name : fgr.NameDisplay;
                    continue;
                }
                Scene s = i.Tag as Scene;
                if (null != s)
                {
                    i.Header = s.Name;
                    continue;
                }
            }
        }

        /// <summary>
        /// Populate function tree.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void PopulateTree()
        {
            // The tree and the function references in Layers are both cleared, so a rebuild does
            // not keep references from the previous project.
            FunctionsTree.Items.Clear();
            Layers.ClearFunctionGUIReferences();
            string errors = "";
            // Dictionary to store channel groups
            Dictionary<string, TreeViewItem> groups = new Dictionary<string, TreeViewItem>();
            // Channels are added before functions in menu items, create the parent element
            foreach (Channel c in _ActiveProject.Channels)
            {
                // Inactive, unused and alarm channels never appear in the menu.
                if (c.IsActive == false || c.IsUnused || c.IsAlarmChannel)
                {
                    continue;
                }
                TreeViewItem tviChannel = new TreeViewItem();
                tviChannel.Tag = c;
                tviChannel.Header = c.DisplayName;
                // Channels get grouped by their parameter value
                string symbol = "";
                ParameterValue pv = Library.Instance.GetParameterValue(c.Definition.ParameterType, c.Value);
                if (null != pv)
                {
                    symbol = pv.Name;
                }
                if (string.IsNullOrEmpty(symbol)) 
                { 
                    symbol = Properties.Resources.Layers_Tree_Channels; 
                }
                TreeViewItem grp;

                // Channels whose parameter values share a name end up in one group. A value name
                // equal to the fallback resource text merges with the fallback group.
                if (!groups.TryGetValue(symbol, out grp))
                {
                    grp = new TreeViewItem();
                    grp.Header = symbol;
                    FunctionsTree.Items.Add(grp);
                    groups.Add(symbol, grp);
                }
                grp.Items.Add(tviChannel);
                bool firstLayerOfChannelIsAdded = false;
                // Add layer if there is one
                List<ControlLayer> cls = Library.Instance.GetControlLayers("Channel", c.Definition.ParameterType, c.Value, c);
                if (null != cls && cls.Count > 0)
                {
                    // The first control layer becomes the channel item's own drag payload and
                    // replaces the Channel tag.
                    ControlLayer cl = cls[0];
                    FunctionGUIReference fr = new FunctionGUIReference(cl, c);
                    tviChannel.Tag = fr;
                    firstLayerOfChannelIsAdded = true;
                    // With more than one layer, every layer, including the first, is added as a
                    // child. For example, 3 layers give the item layer 0 as its tag plus 3
                    // children.
                    if (cls.Count > 1)
                    {
                        // There are more layers available for the same channel value combination
                        // Add them as sub items of that channel item.
                        foreach (ControlLayer acl in cls)
                        {
                            AddFunctionItem(tviChannel, new FunctionGUIReference(acl, c));
                        }
                    }
                }
                // Functions are used only when no control layer matched the channel and value.
                if (!firstLayerOfChannelIsAdded)
                {
                    // Add layers for functions
                    IEnumerable<Function> funcList = c.GetFunctionsUsedInMenu();
                    if (0 == funcList.Count())
                    {
                        errors += "\n" + String.Format(Properties.Resources.Error_Channel_NoFunction, c.DisplayName);
                        // A channel without functions is removed and reported. Its group is
                        // removed too when it becomes empty, and the key is dropped so a later
                        // channel with the same symbol recreates the group.
                        grp.Items.Remove(tviChannel);
                        if (0 == grp.Items.Count)
                        {
                            FunctionsTree.Items.Remove(grp);
                            groups.Remove(symbol);
                        }
                    }
                    else
                        AddFunctionItems(tviChannel, funcList, c);
                }
            }
            // One blocking message lists all channels without functions. It is shown before the
            // Others and Scenes groups are built.
            if ("" != errors)
            {
                MessageBox.Show(errors, Properties.Resources.Layers_Tree_Functions, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // And now the others group
            TreeViewItem grpO = null;
            // Get standard functions
            IEnumerable<Function> funcListO = Library.Instance.GetFunctionsUsedInMenu();
            // Any non-null list creates the Others group, even an empty one.
            if (null != funcListO)
            {
                grpO = new TreeViewItem();
                grpO.Header = Properties.Resources.ResourceManager.GetString("Layers_Tree_Others", Properties.Resources.Culture);
                FunctionsTree.Items.Add(grpO);
                AddFunctionItems(grpO, funcListO, null);
            }
            // Add control layers for menus that are active
            ObservableCollection<ControlLayer> clso = Library.Instance.GetControlLayersForMenus();
            if (null != clso && clso.Count > 0)
            {
                // Reuses the Others group if functions already created it, so only one such group
                // exists.
                if (null == grpO)
                {
                    grpO = new TreeViewItem();
                    grpO.Header = Properties.Resources.ResourceManager.GetString("Layers_Tree_Others", Properties.Resources.Culture);
                    FunctionsTree.Items.Add(grpO);
                }
                foreach (ControlLayer cl in clso)
                {
                    // Only layers whose feature is active are added. The group may still exist
                    // with no layer children.
                    if(Library.Instance.IsFeatureActive("ControlLayer", cl.Key))
                    AddFunctionItem(grpO, new FunctionGUIReference(cl));
                }
            }

            // Add scenes
            if (_ActiveProject.Scenes.Count > 0)
            {
                // The Scenes header is created on the first consistent scene only, so inconsistent
                // scenes alone produce no header.
                TreeViewItem tviScene = null;
                foreach(Scene scene in _ActiveProject.Scenes)
                {
                    if(scene.IsConsistent())
                    {
                        if (null == tviScene)
                        {
                            tviScene = new TreeViewItem();
                            tviScene.Header = Properties.Resources.ResourceManager.GetString("Layers_Tree_Scenes", Properties.Resources.Culture);
                            FunctionsTree.Items.Add(tviScene);
                        }
                        TreeViewItem tvi = new TreeViewItem();
                        tvi.Tag = scene;
                        tvi.Header = scene.Name;
                        tviScene.Items.Add(tvi);
                        // A scene with exactly one function gets that function as its own tag
                        // instead of a child item.
                        AddFunctionItems(tvi, scene.Functions, scene);
                    }
                }
            }
        }

        /// <summary>
        /// Add function items. Takes functions and references to create function item references.
        /// All items are added to the parent item.
        /// Recognizes if there is just one item to add and a reference, otherwise the reference is ignored.
        /// Attaches the items to the Tag property of tree view items.
        /// </summary>
        /// <param name="parent">Parent tree view item that should have the newly created objects as childs.</param>
        /// <param name="funcList">List of functions that are used.</param>
        /// <param name="reference">Reference to store, for example channel or scene.</param>
        private void AddFunctionItems(TreeViewItem parent, IEnumerable<Function> funcList, object reference)
        {
            if(null == parent || null == funcList)
            {
                return;
            }
            // With a reference and exactly one function, the parent item itself carries the
            // function and no child is made. A channel with two functions gets two children and
            // keeps its Channel tag. The Others group passes no reference, so it always gets
            // children.
            bool tagOnly = null != reference && 1 == funcList.Count();
            foreach (Function f in funcList)
            {
                FunctionGUIReference fr = new FunctionGUIReference(f, reference);
                // Every function reference is registered with Layers, whether it ends up as a tag
                // or as a child.
                Layers.AddFunctionGUIReference(fr);
                if (tagOnly)
                {
                    parent.Tag = fr;
                }
                else
                    AddFunctionItem(parent, fr);
            }
        }

        /// <summary>
        /// Add function item. Creates a tree view item and adds it to the parent.
        /// </summary>
        /// <param name="parent">Tree view item that is the parent for the newly created one.</param>
        /// <param name="funcRef"></param>
        private void AddFunctionItem(TreeViewItem parent, FunctionGUIReference funcRef)
        {
            if (null == parent || null == funcRef)
            {
                return;
            }
            TreeViewItem tvi = new TreeViewItem();
            tvi.Header = funcRef.NameDisplay;
            tvi.Tag = funcRef;
            parent.Items.Add(tvi);
        }

        /// <summary>
        /// Start dragging of element.
        /// </summary>
        /// <param name="source">DependencyObject that is the source of the drag.</param>
        /// <param name="rawData">Data that useful for drop.</param>
        private void DragStarted(DependencyObject source, Object rawData)
        {
            // Set before DoDragDrop so that mouse moves during the drag do not start another one.
            _isDragging = true;
            DataObject data = new DataObject(rawData);
            // DoDragDrop blocks until the drop completes or is cancelled. The state is reset only
            // after it returns.
            DragDrop.DoDragDrop(source, data, DragDropEffects.Copy);
            DragFinished(false);
        }

        /// <summary>
        /// Finish dragging, capture is done here.
        /// </summary>
        /// <param name="cancelled">True to cancel, false to complete the drag.</param>
        private void DragFinished(bool cancelled)
        {
            Mouse.Capture(null);
            _isDragging = false;
            _isDown = false;
        }

        /// <summary>
        /// Set status to down on mousedown in tree.
        /// </summary>
        /// <param name="sender">Control raising th event, the tree in this case. Not used.</param>
        /// <param name="e">Event arguments. Not used.</param>
        private void FunctionsTree_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button marks the tree as pressed. A drag starts on the next mouse move.
            _isDown = true;
        }

        /// <summary>
        /// Finish dragging if the mouse has gone up on the tree.
        /// </summary>
        /// <param name="sender">Control raising th event, the tree in this case. Not used.</param>
        /// <param name="e">Event arguments. Not used.</param>
        private void FunctionsTree_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Resetting on release stops a plain click from starting a drag on later mouse moves.
            if (_isDown)
            {
                DragFinished(false);
            }
        }

        /// <summary>
        /// Do drag of tree item if the mouse is down and not already dragging.
        /// </summary>
        /// <param name="sender">Control raising th event, the tree in this case. Not used.</param>
        /// <param name="e">Event arguments. Not used.</param>
        private void FunctionsTree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isDown)
            {
                if (!_isDragging)
                {
                    // The drag data is the selected TreeViewItem itself, not its Tag. Nothing is
                    // dragged while no item is selected.
                    if (FunctionsTree.SelectedItem as TreeViewItem != null)
                        DragStarted(FunctionsTree, FunctionsTree.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Indicates that a drag oberation has started on the tree and is still active.
        /// </summary>
        private bool _isDragging;

        /// <summary>
        /// Indicates that the mouse is down in the tree.
        /// </summary>
        bool _isDown;
    }
}
