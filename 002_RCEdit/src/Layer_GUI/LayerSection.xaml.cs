using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RCEdit.Core;
using RCEdit.Persistence;

namespace RCEdit.Layer_GUI
{
    public partial class LayerSection
    {
        #region index of layers ...
        private ObservableCollection<Layer> mUsedLayers = null;
        #endregion

        #region Fields ...
        /// <summary>
        /// Occurs when the active layer is changed.
        /// </summary>
        public static event LayerEventHandler ActiveLayerChanged;

        /// <summary>
        /// Occurs when a layer was moved from one section to another.
        /// </summary>
        public static event LayerEventHandler LayerMoved;

        // the active layer
        private Layer _ActiveLayer;

        // the active project
        private Project _ActiveProject;

        // true, if handler are added
        private bool _AreHandlersAdded = false;

        /// <summary>
        /// This stays true only until the first Loaded event.
        /// </summary>
        private bool _IgnoreLoaded = true;

        #endregion

        #region drag'n drop fields
        /// <summary>
        /// _isDown is armed on any mouse press in the list. _isDragging stays true while DoDragDrop
        /// runs, so further mouse moves do not start a second drag.
        /// </summary>
        bool _isDown;
        bool _isDragging;
        #endregion

        #region Dependency Properties ...

        /// <summary>
        /// Identifies the <seealso cref="Title"/> dependency properties.
        /// </summary>
        public static readonly DependencyProperty TitleProperty
            = DependencyProperty.Register("Title", typeof(string), typeof(LayerSection));
        #endregion

        #region Construction ...

        /// <summary>
        /// Initializes a new instance of the LayerSection class.
        /// </summary>
        public LayerSection()
        {
            // Subscribing here and setting the flag lets the first Loaded skip subscribing again.
            this.InitializeComponent();

            ProjectLoad.ProjectLoaded += ProjectLoad_ProjectLoaded;

            LayerSection.ActiveLayerChanged += Layer_ActiveLayerChanged;
            LayerSection.LayerMoved += LayerSection_LayerMoved;

            _AreHandlersAdded = true;
        }
        #endregion

        #region Properties ...

        /// <summary>
        /// Gets or sets the title of the section.
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        // the type of the layer section
        private LayerType mType;

        /// <summary>
        /// Gets or sets the type of the layer section.
        /// </summary>
        public LayerType Type
        {
            get { return mType; }
            set { mType = value; }
        }
        #endregion Properties

        #region Event raising ...

        /// <summary>
        /// Raises the ActiveLayerChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="layer"></param>
        public static void OnActiveLayerChanged(object sender, Layer layer)
        {
            if (ActiveLayerChanged != null)
            {
                ActiveLayerChanged(sender, new LayerEventArgs(layer));
            }
        }

        /// <summary>
        /// Raises the LayerMoved event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="layer"></param>
        public static void OnLayerMoved(object sender, Layer layer)
        {
            if (LayerMoved != null)
            {
                LayerMoved(sender, new LayerEventArgs(layer));
            }
        }
        #endregion

        #region Event handling ...

        /// <summary>
        /// The eventhandler helps to coordinate the reaction in all three controls.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Layer_ActiveLayerChanged(object sender, LayerEventArgs e)
        {
            // The events are static, so every live section receives every raise, including its
            // own. A non-null layer activates it here only when this section raised it and
            // deactivates all the others, so at most one section shows an active layer. A null
            // layer clears only sections whose list is empty.
            if (e.Layer != null)
            {
                if (sender == this)
                {
                    // only the active control has to be refresht
                    this.ActivateLayer(e.Layer);
                }
                else
                {
                    // if one of the three controls is focused, there should
                    // be no active layer in the other two controls
                    this.ActivateLayer(null);
                }
            }
            else
            {
                if (mUsedLayers == null || mUsedLayers.Count == 0)
                {
                    // Exception: if a layer was deleted and the project contains
                    // no special layers, the active layer should be null
                    this.ActivateLayer(null);
                }
            }
        }

        /// <summary>
        /// Handles the LayerMoved event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayerSection_LayerMoved(object sender, LayerEventArgs e)
        {
            // Raised by the drop target after it changed layer.Type to its own type. Every other
            // section drops the layer here, while the target keeps it because the types match.
            // Remove simply returns false in sections that never held it.
            if (e.Layer.Type != this.Type)
            {
                // the layer was moved to another section 
                // -- remove it from the internal list
                mUsedLayers.Remove(e.Layer);
            }
        }

        private void Layers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A hidden section has no toolbar and rebuilds completely on any change to the
            // project's layers.
            if (this.Type == LayerType.HiddenLayer)
            {
                this.LoadLayerTree();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            #region add event handler ...
            // Unloaded removes the handlers, so a later Loaded must add them again. The flag
            // prevents a second subscription, which would run every handler twice.
            if (!_AreHandlersAdded)
            {
                // for some strange reasons, event handlers can be lost ;-(
                ProjectLoad.ProjectLoaded += ProjectLoad_ProjectLoaded;

                LayerSection.ActiveLayerChanged += Layer_ActiveLayerChanged;
                LayerSection.LayerMoved += LayerSection_LayerMoved;

                _AreHandlersAdded = true;
            }
            #endregion

            #region hide toolbar for hidden layer ...
            if (this.Type == LayerType.HiddenLayer)
            {
                // hide the toolbar, because in this section there is nothing to do
                this.toolBarSection.Visibility = Visibility.Collapsed;
            }
            #endregion

            // The first Loaded is skipped because the content comes from ProjectLoaded. Only later
            // Loaded events reload the list.
            if (_IgnoreLoaded)
            {
                // this is necessary to avoid refreshing the content on startup
                _IgnoreLoaded = false;
                return;
            }

            this.InitActiveProjectEvents(Project.ActiveProject);

            this.LoadLayerTree();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The events are static, so without removing these handlers this instance would stay
            // reachable and keep reacting.
            ProjectLoad.ProjectLoaded -= ProjectLoad_ProjectLoaded;

            LayerSection.ActiveLayerChanged -= Layer_ActiveLayerChanged;
            LayerSection.LayerMoved -= LayerSection_LayerMoved;

            _AreHandlersAdded = false;
        }

        /// <summary>
        /// Only hidden sections watch the project's Layers. The old project is unsubscribed before
        /// switching so it stops driving reloads. A null project is accepted.
        /// </summary>
        private void InitActiveProjectEvents(Project newProject)
        {
            if (Type == LayerType.HiddenLayer && null != _ActiveProject)
            {
                _ActiveProject.Layers.CollectionChanged -= Layers_CollectionChanged;
            }

            _ActiveProject = newProject;

            if (Type == LayerType.HiddenLayer && null != _ActiveProject)
            {
                _ActiveProject.Layers.CollectionChanged += Layers_CollectionChanged;
            }
        }

        /// <summary>
        /// Handles the ProjectLoaded event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectLoad_ProjectLoaded(object sender, ProjectEventArgs e)
        {
            // The project must be set first, because LoadLayerTree queries _ActiveProject.Layers.
            this.InitActiveProjectEvents(e.Project);
            this.LoadLayerTree();

            // Only the top section selects initially, so exactly one section starts with an active
            // layer.
            if (this.Type == LayerType.TopLayer)
            {
                // select the first item (if there is one and only if it is the top layer)
                if (mUsedLayers.Count > 0)
                {
                    this.ActivateLayer(mUsedLayers[index: 0]);
                    this.SetSelectedItem(
                        ref layerTree
                      , mUsedLayers[index: 0]
                      , true);
                }
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var selectionWindow = new LayerSelectionWindow();
            var result = selectionWindow.ShowDialog();

            // ShowDialog returns a bool?. Null or false means the dialog was cancelled.
            if (result.HasValue && result.Value)
            {
                // The dialog's selected combo item is used as the template and must be a Layer.
                var newLayer = this.AddLayer(
                    (Layer)selectionWindow.cboLayers.SelectedItem, selectionWindow.txtLayer.Text);
                this.ActivateLayer(newLayer);
                this.SetSelectedItem(
                    ref layerTree
                  , newLayer
                  , true);
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (null == _ActiveLayer)
            {
                MessageBox.Show(
                    Properties.Resources.ResourceManager.GetString("NoLayerSelected"
                                                                 , Properties.Resources.Culture)
                  , Properties.Resources.ResourceManager.GetString("InvalidOperation"
                                                                 , Properties.Resources.Culture)
                  , MessageBoxButton.OK
                  , MessageBoxImage.Warning);
                return;
            }

            // save the deleted/active layer because if the layer 
            // is removed from mUsedLayers, the property will be changed ;-(
            var deletedLayer = _ActiveLayer;

            // Removing from the section list first raises mUsedLayers_CollectionChanged, which
            // renumbers positions and reassigns target layers. Going by the comment above, it also
            // changes _ActiveLayer, which is why the layer was saved first.
            this.mUsedLayers.Remove(deletedLayer);

            // clean up the control layers dependencies before deleting
            this.CleanupControlLayers(deletedLayer);

            // The layer is removed from the project only after its children are cleaned up. A
            // hidden section watching Layers rebuilds at this point.
            Project.ActiveProject.Layers.Remove(deletedLayer);

            // After a delete, the first remaining layer becomes active. If none is left, the
            // active layer becomes null.
            if (mUsedLayers.Count > 0)
            {
                _ActiveLayer = mUsedLayers[index: 0];
            }
            else
            {
                _ActiveLayer = null;
            }
            
            this.SetSelectedItem(
                  ref layerTree
                , _ActiveLayer
                , true);

            // _ActiveLayer was set directly, so the buttons are refreshed by this raise coming
            // back through Layer_ActiveLayerChanged with sender == this. If no layer is left, the
            // null raise clears only sections that are empty.
            OnActiveLayerChanged(sender: this, layer: _ActiveLayer);
        }

        /// <summary>
        /// Clean all objects containing a reference to the deleted layer.
        /// </summary>
        /// <param name="layer"></param>
        private void CleanupControlLayers(Layer layer)
        {
            // This returns silently without a project, without a layer, or when the layer has no
            // children. Otherwise each child LayerItem drops its control layer.
            if (_ActiveProject == null)
            {
                return;
            }

            if (layer == null)
            {
                return;
            }

            if (null == layer.Childs)
            {
                return;
            }

            foreach (LayerItem item in layer.Childs)
            {
                item.ClearControlLayer();
            }
        }

        private void layerTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // A null or non-Layer selection broadcasts nothing, so clearing the selection does not
            // deactivate other sections.
            var layer = layerTree.SelectedItem as Layer;
            if (layer != null)
            {
                var item = this.layerTree.ItemContainerGenerator.ContainerFromItem(layer) as ListViewItem;
                if (item != null)
                {
                    // Only realized items have a container, so virtualized items are not scrolled
                    // into view here.
                    item.BringIntoView();
                }

                OnActiveLayerChanged(sender: this, layer: layer);
            }

            this.Cursor = Cursors.Arrow;
        }

        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (null == _ActiveLayer)
            {
                MessageBox.Show(
                    Properties.Resources.ResourceManager.GetString("NoLayerSelected"
                                                                 , Properties.Resources.Culture)
                  , Properties.Resources.ResourceManager.GetString("InvalidOperation"
                                                                 , Properties.Resources.Culture)
                  , MessageBoxButton.OK
                  , MessageBoxImage.Warning);
                return;
            }

            // IndexOf returns -1 for a layer not in this list, and index > 0 excludes both that
            // and the top item. Example: a layer at index 3 moves to 2, and the Move notification
            // updates its LayerGuiPosition.
            var index = mUsedLayers.IndexOf(_ActiveLayer);
            if (index > 0)
            {
                // because the ObservableCollection is synchronized with the treeview item order
                // this changing is enough - no further changed on the treeview is required
                mUsedLayers.Move(index, mUsedLayers.IndexOf(_ActiveLayer)-1);
            }

            // Re-activating recomputes the Up/Down enabled states for the new position.
            this.ActivateLayer(_ActiveLayer);
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (null == _ActiveLayer)
            {
                MessageBox.Show(
                    Properties.Resources.ResourceManager.GetString("NoLayerSelected"
                                                                 , Properties.Resources.Culture)
                  , Properties.Resources.ResourceManager.GetString("InvalidOperation"
                                                                 , Properties.Resources.Culture)
                  , MessageBoxButton.OK
                  , MessageBoxImage.Warning);
                return;
            }

            // Example: with 4 layers, index 3 is the last and stays where it is.
            var index = mUsedLayers.IndexOf(_ActiveLayer);
            if (index < this.mUsedLayers.Count-1)
            {
                // because the ObservableCollection is synchronized with the treeview item order
                // this changing is enough - no further changed on the treeview is required
                mUsedLayers.Move(index, mUsedLayers.IndexOf(_ActiveLayer)+1);
            }

            this.ActivateLayer(_ActiveLayer);
        }

        private void mnuRenameLayer_Click(object sender, RoutedEventArgs e)
        {
            if (this.layerTree.SelectedItem != null)
            {
                var layer = this.layerTree.SelectedItem as Layer;
                if (null == layer)
                {
                    return;
                }

                // set the layer into edit mode
                layer.IsInEditMode = true;
            }
        }

        /// <summary>
        /// Ends the rename started by mnuRenameLayer_Click when the name box loses the focus or
        /// Enter is pressed in it; the typed name is written to the layer first.
        /// </summary>
        private void txtEditName_EndEdit(object sender, RoutedEventArgs e)
        {
            var keyArgs = e as KeyEventArgs;
            if (null != keyArgs && Key.Enter != keyArgs.Key)
            {
                return;
            }

            var box = (TextBox)sender;
            box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            var layer = box.DataContext as Layer;
            if (null != layer)
            {
                layer.IsInEditMode = false;
            }
        }

        /// <summary>
        /// Both mouse buttons come through here, so a right-click selects the item under the mouse
        /// before its menu opens. The menu is reassigned on every click: hidden sections never get
        /// Rename, and other sections get it only when the hit test yields a Layer.
        /// </summary>
        private void ListViewItem_PreviewMouseButtonDown(object sender
                                                       , MouseEventArgs e)
        {
            var item = sender as ListViewItem;
            if (item != null)
            {
                if (Type == LayerType.HiddenLayer)
                {
                    // hide context menu for other items
                    item.ContextMenu = null;
                }
                else
                {
                    object layer = this.GetItemAtLocation(e.GetPosition(this.layerTree));
                    if (layer as Layer == null)
                    {
                        // hide context menu for other items
                        item.ContextMenu = null;
                    }
                    else
                    {
                        item.ContextMenu = this.layerTree.Resources["renameContext"] as ContextMenu;
                    }
                }

                // Selecting the item raises SelectionChanged, which broadcasts ActiveLayerChanged.
                item.Focus();
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event on mUsedLayers list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mUsedLayers_CollectionChanged(object sender
                                                 , System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Add renumbers the items in NewItems and Move every item, each to its current index, so
            // a moved layer and the one it passed both get their new places.
            // Remove renumbers only the layer that slides into the removed layer's old slot.
            // Example: removing position 1 from [0,1,2] sets the former position-2 layer to 1.
            // Removing the last layer finds index equal to Count, so nothing is renumbered. Reset
            // and Replace are ignored.
            int index;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    
                    // update the positions of all items in the collection
                    foreach (Layer layer in System.Collections.Specialized.NotifyCollectionChangedAction.Move == e.Action ? (System.Collections.IList)this.mUsedLayers : e.NewItems)
                    {
                        // get the index of the layer
                        index = this.mUsedLayers.IndexOf(layer);

                        // update the layer itself
                        layer.LayerGuiPosition = index;
                    }

                    this.ReassignTargetLayer();
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:

                    // update the positions of all items in the collection
                    foreach (Layer layer in e.OldItems)
                    {
                        index = layer.LayerGuiPosition;
                        if (index < mUsedLayers.Count)
                        {
                            mUsedLayers[index].LayerGuiPosition = index;
                        }
                    }

                    this.ReassignTargetLayer();
                    break;
            }
        }

        #endregion

        #region drag'n drop support ...
        /// <summary>
        /// Handle this event to track mouse movements, to detect drag and drop operations.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void layerTree_PreviewMouseDown(object sender
                                              , MouseButtonEventArgs e)
        {
            _isDown = true;
        }

        /// <summary>
        /// Handle this event to track mouse movements, to detect drag and drop operations.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void layerTree_PreviewMouseMove(object sender
                                              , MouseEventArgs e)
        {
            // A drag starts on the first move while the button is down, and only if a Layer is
            // selected.
            if (_isDown)
            {
                if (!_isDragging)
                {
                    if (this.layerTree.SelectedItem != null 
                       && (this.layerTree.SelectedItem is Layer))

                    {
                        this.DragStarted(this.layerTree, this.layerTree.SelectedItem as Layer);
                    }
                }
            }
        }

        private void layerTree_PreviewMouseUp(object sender
                                            , MouseButtonEventArgs e)
        {
            if (_isDown)
            {
                this.DragFinished(cancelled: false);
            }
        }

        private void layerTree_DragOver(object sender
                                      , DragEventArgs e)
        {
            // DoDragDrop offers only Copy, so Copy is the only effect that permits a drop. Hidden
            // sections accept nothing, and hidden layers, the home layer and layers already of
            // this section's type are refused.
            if (e.Data.GetDataPresent(typeof(Layer)) 
                && this.Type != LayerType.HiddenLayer)
            {
                // only layers are droppable
                var layer = (Layer)e.Data.GetData(typeof(Layer));
                if (layer == Project.ActiveProject.GetHomeLayer())
                {
                    // the home layer is unchangeable
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    if (layer.Type == LayerType.HiddenLayer)
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    else
                    {
                        if (layer.Type != this.Type)
                        {
                            e.Effects = DragDropEffects.Copy;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                        }
                    }
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void layerTree_Drop(object sender
                                  , DragEventArgs e)
        {
            // These are the same rules as DragOver, except for the hidden-layer check. Handled is
            // set in every case so the drop does not bubble further.
            if (e.Data.GetDataPresent(typeof(Layer)) 
                && this.Type != LayerType.HiddenLayer)
            {
                // only layers are droppable
                var layer = (Layer)e.Data.GetData(typeof(Layer));
                if (layer != Project.ActiveProject.GetHomeLayer())
                {
                    if (layer.Type != this.Type)
                    {
                        // first the layer has to be removed from the current section
                        ((ObservableCollection<Layer>)((ListView)e.Source).ItemsSource).Remove(layer);

                        // refresh the layer = syncext -> project and target project
                        layer.Type = this.Type;

                        // add the layer to the current section
                        this.mUsedLayers.Add(layer);

                        OnLayerMoved(sender: this, layer: layer);

                        this.ActivateLayer(layer);

                    }
                }
            }

            e.Handled = true;
        }
        #endregion


        #region Methods ...

        /// <summary>
        /// Load the list of layers matching this section.
        /// </summary>
        private void LoadLayerTree()
        {
            // Each load replaces the list instance, so the ListView binding and the
            // CollectionChanged subscription both move to the new list. mUsedLayers is null until
            // the first load.
            this.mUsedLayers = new ObservableCollection<Layer>();

            // LINQ orderby is stable, so layers with equal LayerGuiPosition keep their project
            // order.
            var layerList = from layer in _ActiveProject.Layers
                            where layer.Type == this.Type
                            orderby layer.LayerGuiPosition
                            select layer;

            for (int i = 0; i < layerList.Count(); i++)
            {
                this.mUsedLayers.Add(layerList.ElementAt(i));
            }

            this.layerTree.ItemsSource = this.mUsedLayers;

            // The subscription is made only after the list is filled, so loading does not rewrite
            // LayerGuiPosition. The -= guards against a double subscription.
            mUsedLayers.CollectionChanged -= mUsedLayers_CollectionChanged;
            mUsedLayers.CollectionChanged += mUsedLayers_CollectionChanged;
        }

        /// <summary>
        /// Reassigns all target layers (need to be done after adding and removing layers)
        /// </summary>
        private void ReassignTargetLayer()
        {
            // Goal of the next section: 
            // A project can have multiple layers with the same name because
            // each group contain the same controls (eg. button with text SAVE).
            // The template files define a versioning and group technique to 
            // handle the same names. When showing this project in 
            // the editor, each group  have to be assigned a new template,
            // because a group consist of 2 layers and 1 line which compose the
            // group itself. Line1 contains no target code, so the layer where
            // line1 is assigned bevors need to be disabled.
            // Otherwise object in a group will be mentioned 3 times.

            if (!LayerType.TopLayer.Equals(this.Type))
            {
                return;
            }

            if (0 == mUsedLayers.Count)
            {
                return;
            }

            // Add the property for status line and group
            Project.ReassignTargetLayer(mUsedLayers);
        }
        #endregion

        #region Helper methods ...

        /// <summary>
        /// Sets all given flags for the referenced layer.
        /// </summary>
        /// <param name="layer"></param>
        private void ActivateLayer(Layer layer)
        {
            _ActiveLayer = layer;

            // With no active layer, all three buttons are disabled and the current item is
            // deselected.
            if (null == layer)
            {
                this.btnDel.IsEnabled = false;
                this.btnMoveDown.IsEnabled = false;
                this.btnMoveUp.IsEnabled = false;
                this.SetSelectedItem(ref this.layerTree, layerTree.SelectedItem, false);
                return;
            }
            bool isHomeLayer = _ActiveLayer.IsHomeLayer();

            // The home layer can never be deleted or moved by these buttons.
            if (isHomeLayer)
            {
                this.btnDel.IsEnabled = false;
                this.btnMoveDown.IsEnabled = false;
                this.btnMoveUp.IsEnabled = false;
            }
            else
            {
                this.btnDel.IsEnabled = true;

                var index = this.mUsedLayers.IndexOf(_ActiveLayer);

                // Up is enabled only from index 2 onwards, so this button never moves a layer into
                // index 0. Down is disabled on the last item.
                this.btnMoveUp.IsEnabled = (index > 1);
                this.btnMoveDown.IsEnabled = (index < this.mUsedLayers.Count - 1);
            }

            this.SetSelectedItem(ref this.layerTree, layer, true); 
        }

        /// <summary>
        /// Adds a new layer using the template (list of all layers).
        /// </summary>
        /// <param name="template"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private Layer AddLayer(Layer template, string name)
        {
            // clone the template
            var layer = (Layer)template.Clone();

            // A fresh key stops the clone from sharing the template's key.
            layer.Key = System.Guid.NewGuid().ToString();

            // apply the new name 
            layer.Name = name;

            // set the type for the project layer section
            layer.Type = this.Type;

            // synchronize the caption tag
            layer.SyncText();

            // add layer to target project
            this._ActiveProject.Layers.Add(layer);

            // add layer to the list of this section
            this.mUsedLayers.Add(layer);

            return layer;
        }

        /// <summary>
        /// Sets the item as active and move it into the view.
        /// </summary>
        /// <remarks>
        /// taken from: http://www.codeproject.com/KB/WPF/selecting_bringintoview.aspx
        /// </remarks>
        /// <param name="control"></param>
        /// <param name="item"></param>
        /// <param name="isSelected"></param>
        private void SetSelectedItem(ref ListView control, object item, bool isSelected)
        {
            // If no container is generated for the item, the method falls back to SelectedItem,
            // but only when the item is in the list. In that branch isSelected is ignored. A null
            // item therefore changes nothing. Any exception leaves the selection as it was.
            try
            {
                var container = control.ItemContainerGenerator.ContainerFromItem(item);
                if (container == null)
                {
                    if (control.Items.Contains(item))
                    {
                        control.SelectedItem = item;
                    }

                    return;
                }

                ((ListViewItem)container).IsSelected = isSelected;

                // need to call ListBoxItem's protected Select() via reflection:
                var method = typeof(ListViewItem).GetMethod("Select"
                                                          , System.Reflection.BindingFlags.Instance
                                                          | System.Reflection.BindingFlags.NonPublic);
                method.Invoke(container, new object[] { isSelected });
            }
            catch
            {
            }
        }

        #region drag'n drop support ...

        void DragStarted(DependencyObject source
                       , object rawData)
        {
            _isDragging = true;
            var data = new DataObject(rawData);
            // DoDragDrop blocks until the drop completes or is cancelled, and the flags are reset
            // afterwards.
            DragDrop.DoDragDrop(source
                              , data
                              , DragDropEffects.Copy);

            DragFinished(cancelled: false);
        }

        void DragFinished(bool cancelled)
        {
            Mouse.Capture(null);
            _isDragging = false;
            _isDown = false;
        }

        /// <summary>
        /// Gets the object at the given point within the list view.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        /// <remarks>
        /// http://social.msdn.microsoft.com/forums/en-US/wpf/thread/c43da9ab-f4a0-4f50-87a9-9af9eafe934b
        /// </remarks>
        private object GetItemAtLocation(Point location)
        {
            // This returns null when nothing is hit or the hit is not a FrameworkElement.
            // Otherwise it returns the hit element's data context, which need not be a Layer, so
            // callers check the type.
            object item = null;

            HitTestResult hit = VisualTreeHelper.HitTest(this.layerTree
                                                       , location);
            if (hit != null)
            {
                if (hit.VisualHit is FrameworkElement)
                {
                    item = (hit.VisualHit as FrameworkElement).DataContext;
                }
            }

            return item;
        }

        #endregion

        #endregion
    }
}
