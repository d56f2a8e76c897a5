/*
 * Presents one layer of the active project as an editable grid of item controls on drawingCanvas,
 * next to a rendered preview on previewCanvas. When LayerSection or loading sets ActiveLayer,
 * ShowActiveLayer groups the layer's items into rows and DrawOneButton builds each item's
 * controls. ShowPreview then has a BinaryGenerator render the layer, and PreviewOneButton shows
 * one picture per item. Clicks, focus changes and drops set ActiveItem, which drives langEditor,
 * while item property changes refresh the status icons and the preview. Drag and drop assigns
 * symbols and functions to items that IsLayerItemReadOnly leaves editable, and a static cache maps
 * function keys to FunctionGUIReference objects used for display names.
 */
using Butler.Library.CustomLocalization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Butler.Project;
using RCEdit.Core;
using RCEdit.Controls;
using IconConverter;
using RCEdit.Persistence;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace RCEdit.Layer_GUI
{
    /// <summary>
    /// Interaction logic for Layers.xaml
    /// </summary>
    public partial class Layers : UserControl
    {
        #region Constructor

        /// <summary>
        /// Hooks tunnelling preview events on both canvases, so a press selects or cycles an item
        /// before the child control under the pointer handles it. The drawing canvas reacts to any
        /// mouse button, the preview only to the left one. Layer switches reported by LayerSection
        /// redraw the control.
        /// </summary>
        public Layers()
        {
            InitializeComponent();
            drawingCanvas.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(drawingCanvas_MouseClick);
            previewCanvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(previewCanvas_MouseClick);
            drawingCanvas.PreviewGotKeyboardFocus += new KeyboardFocusChangedEventHandler(drawingCanvas_PreviewGotKeyboardFocus);
            LayerSection.ActiveLayerChanged += Layer_ActiveLayerChanged;
        }

        #endregion

        /// <summary>
        /// Runs before any control inside drawingCanvas gets keyboard focus. On a Tab move where
        /// the active item has controls of its own but none of them is focused, _IgnoreActivate is
        /// set. The text box and check box focus handlers then send focus back to the active item
        /// instead of selecting another item. If the active item has none of these controls, or one
        /// of them already has focus, the flag is cleared and focus moves normally.
        /// </summary>
        void drawingCanvas_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.Tab))
            {
                TextBox ctrlText = FindTextBox(ActiveItem);
                CheckBox ctrlCheck = FindCheckbox(ActiveItem);
                ComboBox ctrlCombo = FindCombo(ActiveItem);
                
                if(ctrlText == null && ctrlCheck == null && ctrlCombo == null)
                {
                    _IgnoreActivate = false;
                }
                else
                {
                    bool hasFocusText = (ctrlText != null) ? ctrlText.IsKeyboardFocused : false;
                    bool hasFocusCheck = (ctrlCheck != null) ? ctrlCheck.IsKeyboardFocused : false;
                    bool hasFocusCombo = (ctrlCombo != null) ? ctrlCombo.IsKeyboardFocused : false;
                    _IgnoreActivate = hasFocusText == false && hasFocusCheck == false && hasFocusCombo == false;
                }
            }
        }

        /// <summary>
        /// Called from outside once loading is done; keeps the preview pane from being shrunk below
        /// 265 device-independent units.
        /// </summary>
        public void LayoutSettingsAfterLoad()
        {            previewSplitPane.MinHeight = 265;
        }

        private Layer _ActiveLayer = null;
        /// <summary>
        /// Layer whose items are drawn. The setter moves the PropertyChanged subscriptions from the
        /// old layer's items to the new one's, so only items of the shown layer trigger status and
        /// preview refreshes. Only items in Childs at the moment of assignment are subscribed.
        /// Assigning the same layer again does nothing.
        /// </summary>
        private Layer ActiveLayer
        {
          get
          {
            return _ActiveLayer;
          }
          set
          {
            if(_ActiveLayer == value)
            {
              return;
            }
            if (_ActiveLayer != null)
            {
              foreach (LayerItem li in _ActiveLayer.Childs)
              {
                li.PropertyChanged -= new PropertyChangedEventHandler(LayerItem_PropertyChanged);
              }
            }
            _ActiveLayer = value;
            if (_ActiveLayer != null)
            {
              foreach (LayerItem li in _ActiveLayer.Childs)
              {
                li.PropertyChanged += new PropertyChangedEventHandler(LayerItem_PropertyChanged);
              }
            }
          }
        }

        /// <summary>
        /// The selection is cleared before redrawing, because the old ActiveItem belongs to the
        /// previous layer; clearing it also empties langEditor.
        /// </summary>
        private void Layer_ActiveLayerChanged(object sender, LayerEventArgs e)
        {
            ActiveLayer = e.Layer;
            ActiveItem = null;
            ShowActiveLayer();
        }

        /// <summary>
        /// Vertical distance between drawn rows. A row's controls reach down to 120 (admin caption
        /// at +102, height 18), so consecutive rows do not overlap.
        /// </summary>
        private const int EditableButtonHeight = 122;
        /// <summary>
        /// Height of the black rectangle that frames an item and accepts drops.
        /// </summary>
        private const int DeviceButtonHeight = 97;

        /// <summary>
        /// Set by the canvas focus preview on Tab, so that the next text box or check box focus
        /// handler redirects focus to the active item instead of selecting; those handlers clear it
        /// once they find a control to redirect to.
        /// </summary>
        private bool _IgnoreActivate = false;
        /// <summary>
        /// True until the first Loaded event, which UserControl_Loaded then skips.
        /// </summary>
        private bool _IgnoreLoaded = true;

        private LayerItem _ActiveItem = null;
        /// <summary>
        /// Currently selected item, mirrored into langEditor. Setting null clears langEditor's
        /// names. Setting any item, even the current one again, reloads its Texts and enables the
        /// editor only when the item requires text. The langEditor updates are wrapped in SaveState
        /// and ResetToSavedState on the project's Modifiers, the same pairing UserControl_Loaded
        /// uses around its setup.
        /// </summary>
        public LayerItem ActiveItem
        {
            get { return _ActiveItem; }
            set
            {
                if (value != _ActiveItem)
                {
                    _ActiveItem = value;
                    if (null == _ActiveItem)
                    {
                        langEditor.Names = null;
                    }
                }

                if (null != _ActiveItem)
                {
                    Project.ActiveProject.Modifiers.SaveState();
                    langEditor.Names = _ActiveItem.Texts;
                    if (false == _ActiveItem.IsTextRequired)
                    {
                        langEditor.IsEnabled = false;
                    }
                    else
                    {
                        langEditor.IsEnabled = true;
                    }
                    Project.ActiveProject.Modifiers.ResetToSavedState();
                }
            }
        }

        /// <summary>
        /// Rebuilds drawingCanvas from scratch for ActiveLayer; with no layer it stays empty and
        /// the preview is left as it was. A row is placed by its rank, not by its Y value: items at
        /// Y 10 and Y 50 land at canvas tops 0 and 122, while X is used as given. Each call also
        /// regenerates the preview and recomputes the memory status.
        /// </summary>
        private void ShowActiveLayer()
        {
            drawingCanvas.Children.Clear();
            if (ActiveLayer == null)
            {
                return;
            }

            SortedDictionary<int, SortedDictionary<int, LayerItem>> orderedDict = GetLayerItemsByRows();
            int indexY = 0;
            foreach (KeyValuePair<int, SortedDictionary<int, LayerItem>> kvpY in orderedDict)
            {
                SortedDictionary<int, LayerItem> orderedList = kvpY.Value;
                foreach (KeyValuePair<int, LayerItem> kvpX in orderedList)
                {
                    LayerItem li = kvpX.Value;
                    DrawOneButton(li, indexY);
                }
                indexY += EditableButtonHeight;
            }
            
            ShowPreview();
            RoomControllerEditor.ComputeMemoryStatus();
        }

        /// <summary>
        /// Adds the controls for one item, all at the item's X and width. From the top down: the
        /// black rectangle (0 to 97) with the symbol image over its top 37 units. At +37, a Goto
        /// label for control-layer keys or a layer combo for Lightning functions. Then the item's
        /// text box at +62, a read-only function text at +82, and the admin caption with its check
        /// box at +102. A StateItemControl sits at the top right. Items marked Ignore get nothing
        /// and leave a gap in their row.
        /// </summary>
        private void DrawOneButton(LayerItem li, int startLayerY)
        {
            if (li.Ignore)
            {
                return;
            }
            Rectangle rect = new Rectangle();
            // Both the rectangle and the image accept drops; the image keeps the rectangle in its
            // Tag, so r_DragOver and r_Drop can reach the item through either one.
            rect.DragOver += new System.Windows.DragEventHandler(r_DragOver);
            rect.Drop += new DragEventHandler(r_Drop);
            rect.Tag = li;
            rect.DataContext = li;
            rect.Width = li.Width;
            rect.Height = DeviceButtonHeight;
            Canvas.SetLeft(rect, li.X);
            Canvas.SetTop(rect, startLayerY);
            rect.Fill = System.Windows.Media.Brushes.Black;
            // Dark blue outline for EditByCustomer items, red otherwise; r_DragOver accepts drops
            // only on EditByCustomer items.
            if(li.EditByCustomer)
                rect.Stroke = System.Windows.Media.Brushes.DarkBlue;
            else
                rect.Stroke = System.Windows.Media.Brushes.Red;

            rect.ContextMenu = new ContextMenu();
            MenuItem menuItemDel = new MenuItem();
            menuItemDel.Click += new RoutedEventHandler(LayerItemDel_Click);
            menuItemDel.Header = Properties.Resources.ResourceManager.GetString("btnDel", Properties.Resources.Culture);
            menuItemDel.Tag = li;
            rect.ContextMenu.Items.Add(menuItemDel);
            // Disabling the menu blocks Delete for read-only items; the image shares this same
            // menu instance, so one flag covers both.
            if(IsLayerItemReadOnly(li))
            {
                rect.ContextMenu.IsEnabled = false;
            }

            drawingCanvas.Children.Add(rect);

            Image image = new Image();
            image.ContextMenu = rect.ContextMenu;
            if (li.Symbol != null)
                image.Source = li.Symbol.Picture;
            else image.Source = null;
            image.DragOver += new System.Windows.DragEventHandler(r_DragOver);
            image.Drop += new DragEventHandler(r_Drop);
            image.Tag = rect;
            image.DataContext = li;
            image.Width = li.Width;
            image.Height = 37;
            Canvas.SetLeft(image, li.X);
            Canvas.SetTop(image, startLayerY);
            drawingCanvas.Children.Add(image);

            if(null != li.ControlLayerKey)
            {
                Label label = new Label();
                // Shows the target layer's name, or stays blank while no target layer is set.
                label.Content = (li.TargetLayer == null) ? "" : ("Goto: " + li.TargetLayer.Name);  
                label.Foreground = new SolidColorBrush(Colors.Yellow);
                label.FontSize = 10;
                label.Width = li.Width;
                label.Height = 25;
                Canvas.SetLeft(label, li.X);
                Canvas.SetTop(label, startLayerY + 37);
                drawingCanvas.Children.Add(label);
            }
            else if(null != li.Function && li.Function.FunctionType.ID == IconConverter.FunctionIDs.Lightning)
            {
                ComboBox combo = new ComboBox();
                combo.FontSize = 10;
                combo.Width = li.Width;
                combo.Height = 25;
                Canvas.SetLeft(combo, li.X);
                Canvas.SetTop(combo, startLayerY + 37);
                drawingCanvas.Children.Add(combo);
                Binding binding_combo = new Binding();
                // On a hidden layer the combo offers every project layer; on any other layer it
                // offers only the visible ones.
                if(LayerType.HiddenLayer.Equals(_ActiveLayer.Type))
                {
                    binding_combo.Source = Project.ActiveProject.Layers;
                }
                else
                {
                    binding_combo.Source = Project.ActiveProject.GetVisibleLayers();
                }
                binding_combo.Mode = BindingMode.OneWay;
                combo.SetBinding(ComboBox.ItemsSourceProperty, binding_combo);

                combo.DisplayMemberPath = "Name";
                // The second binding ties the chosen entry two-way to TargetLayer;
                // SelectionChanged then refreshes the item's status icon.
                binding_combo = new Binding();
                binding_combo.Source = li;
                binding_combo.Path = new PropertyPath("TargetLayer");
                binding_combo.Mode = BindingMode.TwoWay;
                combo.SetBinding(ComboBox.SelectedItemProperty, binding_combo);
                // The combo's DataContext is left unset, so FindCombo and
                // LayerItemGoto_SelectionChanged find the item through Tag.
                combo.Tag = li;
                combo.SelectionChanged += new SelectionChangedEventHandler(LayerItemGoto_SelectionChanged);
                combo.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(cb_GotKeyboardFocus);
                if(IsLayerItemReadOnly(li))
                {
                    combo.IsEnabled = false;
                }
            }
            // This is the first TextBox added with the item as DataContext. FindTextBox,
            // GetEditedText and langEditor_ItemUpdated rely on that order to reach it rather than
            // the function text box below, which shares the same DataContext.
            TextBox text_gui = new TextBox();

            text_gui.Text = li.Text;
            text_gui.TextAlignment = System.Windows.TextAlignment.Center;
            text_gui.FontFamily = new System.Windows.Media.FontFamily("Arial");
            text_gui.FontSize = 10;
            text_gui.Width = li.Width;
            text_gui.Height = 20;
            Canvas.SetLeft(text_gui, li.X);
            Canvas.SetTop(text_gui, startLayerY + 62);
            drawingCanvas.Children.Add(text_gui);
            text_gui.DataContext = li;
            Binding b = new Binding();
            b.Path = new PropertyPath("Text");
            b.Mode = BindingMode.TwoWay;
            // A PropertyChanged trigger writes each keystroke into the item's Text at once, not
            // only when focus leaves the box.
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            text_gui.SetBinding(TextBox.TextProperty, b);
            text_gui.PreviewMouseDown += new MouseButtonEventHandler(t_PreviewMouseDown);
            text_gui.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(t_GotKeyboardFocus);
            text_gui.KeyDown += new KeyEventHandler(t_KeyDown);
            // Text is locked when the item needs none or is read-only; either condition alone
            // disables it.
            if(false == li.IsTextRequired)
            {
                text_gui.IsEnabled = false;
            }
            if(true == IsLayerItemReadOnly(li))
            {
                text_gui.IsEnabled = false;
            }

            // Read-only description of the item's role. It shows the control-layer key if there is
            // one, otherwise the display name of the cached FunctionGUIReference, falling back to
            // the function's header. It stays blank when the item has neither a key nor a
            // function.
            TextBox text_device = new TextBox();
            text_device.IsEnabled = false;
            if (null != li.ControlLayerKey)
            {
                text_device.Text = li.ControlLayerKey;
            }
            else if (li.Function != null)
            {
                FunctionGUIReference fRef = GetFunctionGUIReference(li.Function);
                if (null != fRef)
                {
                    text_device.Text = fRef.NameDisplay;
                }
                else
                {
                    text_device.Text = li.Function.Header;
                }
            }
            
            text_device.TextAlignment = System.Windows.TextAlignment.Center;
            text_device.FontFamily = new System.Windows.Media.FontFamily("Arial");
            text_device.FontSize = 10;
            text_device.Width = li.Width;
            text_device.Height = 20;
            text_device.AllowDrop = false;
            Canvas.SetLeft(text_device, li.X);
            Canvas.SetTop(text_device, startLayerY + 82);
            drawingCanvas.Children.Add(text_device);
            text_device.DataContext = li;

            TextBox textControl = new TextBox();
            textControl.IsEnabled = false;
            textControl.Text = Properties.Resources.AdminMode;
            // textControl only shows the admin-mode caption. textPane receives the item as
            // DataContext here, so after a redraw it holds whichever item was drawn last.
            textPane.DataContext = li;
            textControl.TextAlignment = System.Windows.TextAlignment.Center;
            textControl.FontFamily = new System.Windows.Media.FontFamily("Arial");
            textControl.FontSize = 10;
            textControl.Width = li.Width;
            textControl.Height = 18;
            textControl.AllowDrop = false;
            Canvas.SetLeft(textControl, li.X);
            Canvas.SetTop(textControl, startLayerY + 102);
            drawingCanvas.Children.Add(textControl);

            // The check box binds two-way to AdminOnly; its Checked and Unchecked handlers redraw
            // the preview, where admin-only items are hidden unless previewMode is checked.
            CheckBox cb = new CheckBox();
            cb.AllowDrop = false;
            cb.Checked += new RoutedEventHandler(LayerItemAdminMode_Changed);
            cb.Unchecked += new RoutedEventHandler(LayerItemAdminMode_Changed);
            cb.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(c2_GotKeyboardFocus);
            cb.KeyDown+=new KeyEventHandler(c2_KeyDown);
            Canvas.SetLeft(cb, li.X + 3);
            Canvas.SetTop(cb, startLayerY + 104);
            drawingCanvas.Children.Add(cb);
            cb.DataContext = li;
            b = new Binding();
            b.Path = new PropertyPath("AdminOnly");
            b.Mode = BindingMode.TwoWay;
            cb.SetBinding(CheckBox.IsCheckedProperty, b);


            StateItemControl sic = new StateItemControl();
            
            sic.Tag = li;
            sic.DataContext = li;
            // The status control is aligned to the item's right edge using its own Width, so that
            // width has to be known before the control is placed.
            Canvas.SetLeft(sic, li.X + li.Width - sic.Width);
            Canvas.SetTop(sic, startLayerY);
            SetStatusControl(li, sic);
            drawingCanvas.Children.Add(sic);
        }

        /// <summary>
        /// Shift+Tab on an admin check box moves focus to the element before drawingCanvas itself
        /// and consumes the key, so WPF's own tab navigation inside the canvas does not run.
        /// </summary>
        private void c2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Tab && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
            {
                drawingCanvas.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                e.Handled = true;
            }
        }
        /// <summary>
        /// Return writes the text to the item immediately and moves focus down. Tab without Shift
        /// moves focus to the element before drawingCanvas and is consumed; Shift+Tab is left to
        /// normal navigation.
        /// </summary>
        private void t_KeyDown(object sender, KeyEventArgs e)
        {
            if(System.Windows.Input.Key.Return == e.Key)
            {
                BindingExpression exp = System.Windows.Data.BindingOperations.GetBindingExpression(
                    (TextBox)sender, TextBox.TextProperty);
                exp.UpdateSource();
                // Set focus to next textbox
                ((TextBox)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
            if (System.Windows.Input.Key.Tab == e.Key)
            {
                if (!(System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift))
                {
                    drawingCanvas.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    e.Handled = true;
                }
            }
        }
        
        /// <summary>
        /// A text box gaining focus normally makes its item active. After a Tab into the canvas
        /// (_IgnoreActivate set), it instead returns focus to the active item's text box and steps
        /// on to the next control. If the active item has no text box, the flag stays set and the
        /// selection is unchanged.
        /// </summary>
        private void t_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!_IgnoreActivate)
            {
                ActiveItem = ((TextBox)sender).DataContext as LayerItem;
            }
            else
            {
                TextBox ctrl = FindTextBox(ActiveItem);
                if (null != ctrl)
                {
                    _IgnoreActivate = false;
                    Keyboard.Focus(ctrl);
                    ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
        /// <summary>
        /// Works like t_GotKeyboardFocus for the admin check box, except that the redirect steps
        /// back to the previous control from the active item's check box.
        /// </summary>
        private void c2_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!_IgnoreActivate)
            {
                ActiveItem = ((CheckBox)sender).DataContext as LayerItem;
            }
            else
            {
                CheckBox ctrl = FindCheckbox(ActiveItem);
                if (null != ctrl)
                {
                    _IgnoreActivate = false;
                    Keyboard.Focus(ctrl);
                    ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }
        }
        /// <summary>
        /// Combos always select their item; they take no part in the _IgnoreActivate redirect.
        /// </summary>
        private void cb_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ActiveItem = ((ComboBox)sender).Tag as LayerItem;
        }
        /// <summary>
        /// Selecting on mouse press makes a click on an item's text box activate that item before
        /// the box takes keyboard focus.
        /// </summary>
        private void t_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ActiveItem = ((TextBox)sender).DataContext as LayerItem;
        }

        /// <summary>
        /// Returns the text of the first TextBox bound to li, which DrawOneButton makes the item's
        /// editable box. Returns an empty string when the item has no box on the canvas, for
        /// example an Ignore item.
        /// </summary>
        private string GetEditedText(LayerItem li)
        {
            foreach (object o in drawingCanvas.Children)
            {
                TextBox tb = o as TextBox;
                if (null != tb)
                {
                    if (li == tb.DataContext)
                    {
                        return tb.Text;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Builds a label for a function. With a Channel as reference, it is the channel name plus
        /// the function's SubFunction: a channel named Hall with SubFunction On gives "Hall On".
        /// Any other or null reference gives the function header. A null function gives an empty
        /// string, even when a channel is given.
        /// </summary>
        private string GetFunctionNiceName(Function f, object reference)
        {
            string reference_name = "";
            if(null != reference)
            {
                Channel ch = reference as Channel;
                if(null != ch)
                {
                    reference_name = ch.Name;
                    if (null != f)
                    {
                        return reference_name + " " + f.SubFunction;
                    }
                }
            }
            if (null != f)
            {
                return f.Header;
            }
            return "";
        }

        #region mouse click

        /// <summary>
        /// Hit-tests the press and selects the LayerItem found in the DataContext of the element
        /// hit. DataContext is inherited, so parts inside an item's text box resolve to the item
        /// too. Hits without a LayerItem context change nothing.
        /// </summary>
        private void drawingCanvas_MouseClick(object sender, MouseButtonEventArgs e)
        {
            var item = GetItemAtLocation(e.GetPosition(this.drawingCanvas), this.drawingCanvas);
            if (null != item)
            {
                var layerItem = item as LayerItem;
                if (null != layerItem)
                {
                    ActiveItem = layerItem;
                }
            }
        }
        /// <summary>
        /// Clicking a preview picture swaps it for a fresh one. The old Image is detached and
        /// PreviewOneButton adds a new one, whose path lookup raises the item's counter. Repeated
        /// clicks therefore ask the generator for counter values 1, 2, 3 for that item, until the
        /// next ShowPreview resets them to 0.
        /// </summary>
        private void previewCanvas_MouseClick(object sender, MouseButtonEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            var item = GetItemAtLocation(e.GetPosition(canvas), canvas);
            if (null != item)
            {
                var layerItem = item as LayerItem;
                if (null != layerItem)
                {
                    foreach (object o in this.previewCanvas.Children)
                    {
                        Image im = o as Image;
                        if (null != im)
                        {
                            LayerItem candidateDelete = im.Tag as LayerItem;
                            if (candidateDelete == layerItem)
                            {
                                im.Source = null;
                                this.previewCanvas.Children.Remove(im);
                                break;
                            }
                        }
                    }
                    // The new image is appended to the children, so it is drawn above any
                    // overlapping item.
                    PreviewOneButton(layerItem);
                }
            }
        }
        #endregion
        #region helpers
        /// <summary>
        /// Groups ActiveLayer's items into rows keyed by Y, each row holding its items keyed by X;
        /// both levels are sorted ascending. Two items with the same X and Y make
        /// SortedDictionary.Add throw an ArgumentException.
        /// </summary>
        private SortedDictionary<int, SortedDictionary<int, LayerItem>> GetLayerItemsByRows()
        {
            SortedDictionary<int, SortedDictionary<int, LayerItem>> rows = new SortedDictionary<int, SortedDictionary<int, LayerItem>>();
            SortedDictionary<int, LayerItem> innerDict;
            // build KVP structure: int(y) => SortedDictionary<int(x), layerItem (c)>
            foreach (LayerItem li in ActiveLayer.Childs)
            {
                if (!rows.TryGetValue(li.Y, out innerDict))
                {
                    innerDict = new SortedDictionary<int, LayerItem>();
                    innerDict.Add(li.X, li);
                    rows.Add(li.Y, innerDict);
                }
                else
                {
                    innerDict.Add(li.X, li);
                }
            }
            return rows;
        }
        #endregion

        #region events
        /// <summary>
        /// Changing the admin flag only affects the preview, because the canvas always shows every
        /// item.
        /// </summary>
        private void LayerItemAdminMode_Changed(object sender, RoutedEventArgs e)
        {
            ShowPreview();
        }
        /// <summary>
        /// A new Goto target can change the item's content errors, so its status icon is
        /// recomputed; passing null makes SetStatusControl look the icon up.
        /// </summary>
        private void LayerItemGoto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LayerItem li = (LayerItem)((ComboBox)sender).Tag;
            SetStatusControl(li, null);
        }

        /// <summary>
        /// Delete empties the item through Clear rather than removing it from the layer. The layer
        /// is then redrawn and the item stays selected, so langEditor reloads its texts.
        /// </summary>
        private void LayerItemDel_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem m = sender as System.Windows.Controls.MenuItem;
            
            if (null != m)
            {
                LayerItem li = m.Tag as LayerItem;
                if(li != null)
                {
                    li.Clear();
                    ShowActiveLayer();
                    ActiveItem = li;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Any property change of an item on the shown layer refreshes its status icon and the
        /// whole preview; the canvas controls themselves are not rebuilt.
        /// </summary>
        private void LayerItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LayerItem li = sender as LayerItem;
            if (null != li)
            {
                SetStatusControl(li, null);
                ShowPreview();
            }
        }

        #region drag and drop
        /// <summary>
        /// Decides the drop effect. A TreeViewItem whose Tag is neither a Function nor a
        /// FunctionGUIReference is refused. The target rectangle is reached directly or through an
        /// image's Tag. Read-only items are refused, and so is a Symbol dropped on an item whose
        /// control type needs no symbol. Only EditByCustomer items accept, with Copy; every other
        /// case ends as None.
        /// </summary>
        private void r_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeViewItem)))
            {
                TreeViewItem droppedItem = (TreeViewItem)e.Data.GetData(typeof(TreeViewItem));
                Function f = droppedItem.Tag as Function;
                FunctionGUIReference fRef = droppedItem.Tag as FunctionGUIReference;
                if (null == f && null == fRef)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
            }
            Rectangle target;
            Image im = sender as Image;
            if (null != im)
            {
                target = im.Tag as Rectangle;
            }
            else
            {
                target = sender as Rectangle;
            }
            if (null != target)
            {
                LayerItem li = target.Tag as LayerItem;
                if (null != li)
                {
                    if(IsLayerItemReadOnly(li))
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    if(null != li.ControlType && false == li.ControlType.SymbolRequired)
                    {
                        object symbol = e.Data.GetData(typeof(Symbol));
                        if (null != symbol && symbol is Symbol)
                        {
                            e.Effects = DragDropEffects.None;
                            return;
                        }
                    }
                    if (li.EditByCustomer)
                    {
                        e.Effects = System.Windows.DragDropEffects.Copy;
                        return;
                    }
                }
            }
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Applies a dropped Symbol and/or function to the target item, writes a summary into the
        /// Text element and selects the item. The layer is redrawn afterwards in every case; an
        /// exception is shown in a message box before that redraw.
        /// </summary>
        private void r_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                Rectangle target;
                Image im = sender as Image;
                if (null != im)
                {
                    target = im.Tag as Rectangle;
                }
                else
                {
                    target = sender as Rectangle;
                }
                LayerItem li = target.Tag as LayerItem;
                // The format strings are the full type names, which is the format WPF assigns when
                // a drag is started with the object itself.
                Symbol ss = e.Data.GetData("RCEdit.Core.Symbol") as Symbol;
                if (ss != null)
                {
                    li.Symbol = ss;
                }
                FunctionGUIReference fRef = null;
                TreeViewItem tvi = e.Data.GetData("System.Windows.Controls.TreeViewItem") as TreeViewItem;
                if (null != tvi)
                {
                    fRef = tvi.Tag as FunctionGUIReference;
                    // DropCheckControlLayer runs for every dropped tree item, even one whose Tag
                    // is not a FunctionGUIReference. When it returns true, the item keeps its
                    // current Function but still takes the reference's data reference.
                    bool newControlLayer = ControlLayerHandler.DropCheckControlLayer(fRef, li, _ActiveLayer);

                    if (null != fRef)
                    {
                        fRef.SetDefaultNames(li);
                        Function f = fRef.Function;
                        if (false == newControlLayer)
                        {
                            li.Function = f;
                        }
                        li.FunctionDataReference = fRef.Reference;
                        if (null != f)
                        {
                            // An existing text is kept. Otherwise, text typed into the item's box
                            // but not yet stored is used, and only when that is also empty does
                            // the reference's display name become the text.
                            if (string.IsNullOrEmpty(li.Text))
                            {
                                string edited = GetEditedText(li);
                                if (string.IsNullOrEmpty(edited))
                                {
                                    li.Text = fRef.NameDisplay;
                                }
                                else
                                {
                                    li.Text = edited;
                                }
                            }
                        }
                    }
                }
                // Builds a summary in the Text element: symbol file name, control-layer key,
                // function display name and control type name, one per line. The display name is
                // looked up by FunctionKey when the drop carried no reference. Earlier contents
                // are replaced only when a symbol is set; otherwise lines are appended to them.
                if (null != li.Symbol)
                {
                    Text.Text = li.Symbol.FileName.ToString() + "\n";
                }

                if (null != li.ControlLayerKey)
                {
                    Text.Text += li.ControlLayerKey + "\n";
                }
                if (li.Function != null)
                {
                    if (null == fRef)
                    {
                        fRef = GetFunctionGUIReference(li.FunctionKey);
                    }
                    if (null != fRef)
                    {
                        Text.Text += fRef.NameDisplay;
                    }
                    else
                    {                    
                        Text.Text += li.Function.Header;
                    }
                    Text.Text += "\n";
                }
                if (li.ControlType != null)
                {
                    Text.Text += li.ControlType.Name;
                    Text.Text += "\n";
                }
                // Selecting after the drop reloads langEditor with the item's texts, which
                // SetDefaultNames may have just set.
                ActiveItem = li;
            }
            catch (Exception ex) 
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            ShowActiveLayer();
        }

        #endregion


        #region check status functions
        /// <summary>
        /// Whether status icons report content errors; read by SetStatusControl. Setting it does
        /// not redraw; Instance_PropertyChanged redraws after copying it from the workspace
        /// options.
        /// </summary>
        public bool ShowWarnings
        {
            get
            {
                return _ShowWarnings;
            }
            set
            {
                _ShowWarnings = value;
            }
        }
        private bool _ShowWarnings = false;

        /// <summary>
        /// Decides whether an item may be edited or receive drops; requires an active layer. Every
        /// item on a hidden layer, a null item and any Header item is read-only. On a top layer
        /// other than the home layer, non-footer items are editable, and a footer is read-only only
        /// when its function's TypeKey is "SwitchLayer". On the home layer only the footer keyed
        /// "GotoNext" is locked. Items on other layer types are editable.
        /// </summary>
        private bool IsLayerItemReadOnly(LayerItem li)
        {
            if(_ActiveLayer.Type == LayerType.HiddenLayer)
            {
                return true;
            }
            if(null == li)
            {
                return true;
            }
            else if (ItemType.Header.Equals(li.Type))
            {
                return true; 
            }
            else
            {
                if (LayerType.TopLayer == _ActiveLayer.Type)
                {
                    if (false == object.ReferenceEquals(_ActiveLayer, Project.ActiveProject.GetHomeLayer()))
                    {
                        if (li.Type != ItemType.Footer)
                        {
                            return false;
                        }
                        if (null != li.Function && false == string.IsNullOrEmpty(li.Function.TypeKey) && li.Function.TypeKey.Equals("SwitchLayer"))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (li.Type == ItemType.Footer && "GotoNext".Equals(li.Key))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Opens the weather settings as a modal dialog and returns once it closes.
        /// </summary>
        private void OpenWeatherConfigDialog(object sender, RoutedEventArgs e)
        {
            WeatherConfigurationWindow weatherConfig = new WeatherConfigurationWindow();
            weatherConfig.ShowDialog();
        }
        #region helper functions
        /// <summary>
        /// Returns the DataContext of the topmost FrameworkElement under the point. Returns null
        /// when nothing is hit or the visual hit is not a FrameworkElement.
        /// </summary>
        private object GetItemAtLocation(Point location, Visual control)
        {
            object result = null;

            HitTestResult val = VisualTreeHelper.HitTest(control, location);
            if (null != val)
            {
                if (val.VisualHit is FrameworkElement)
                {
                    result = (val.VisualHit as FrameworkElement).DataContext;
                }
            }
            return result;
        }

        /// <summary>
        /// Updates an item's status icon. When ctrl is null, the icon is searched on drawingCanvas,
        /// and nothing happens if there is none, as for an Ignore item. With warnings on, the
        /// item's content errors for the layer's display size give Error when IsError is set,
        /// Warning otherwise, and Ok with no text when there are none. With warnings off the status
        /// is always Ok.
        /// </summary>
        private void SetStatusControl(LayerItem item, StateItemControl ctrl)
        {
            if(null == item)
            {
                return;
            }
            if(null == ctrl)
            {
                ctrl = FindStateControl(item);
            }
            if(null == ctrl)
            {
                return;
            }
            if (ShowWarnings)
            {
                GenerationErrorHandler errors = item.GetContentErrors(ActiveLayer.DisplaySize, ActiveLayer.Name);
                if (errors.Count > 0)
                {
                    ItemStatus status = errors.IsError ? ItemStatus.Error : ItemStatus.Warning;
                    ctrl.SetStatusControl(status, errors.FormatErrors(false));
                }
                else
                {
                    ctrl.SetStatusControl(ItemStatus.Ok, "");
                }
            }
            else
            {
                ctrl.SetStatusControl(ItemStatus.Ok, "");
            }
        }

        /// <summary>
        /// Scans drawingCanvas in order and returns the first status control whose Tag is the item,
        /// or null.
        /// </summary>
        private StateItemControl FindStateControl(LayerItem layerItem)
        {
            foreach (Visual v in drawingCanvas.Children)
            {
                StateItemControl ctrl = v as StateItemControl;
                if (null != ctrl)
                {
                    if ((LayerItem)ctrl.Tag == layerItem)
                    {
                        return ctrl;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Matches by DataContext and returns the first hit, which is the item's editable text box
        /// because it is added before the function text box that shares the same DataContext.
        /// </summary>
        private TextBox FindTextBox(LayerItem layerItem)
        {
            foreach (Visual v in drawingCanvas.Children)
            {
                TextBox ctrl = v as TextBox;
                if (null != ctrl)
                {
                    if ((LayerItem)ctrl.DataContext == layerItem)
                    {
                        return ctrl;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Matches the admin check box by DataContext; null when the item has none on the canvas.
        /// </summary>
        private CheckBox FindCheckbox(LayerItem layerItem)
        {
            foreach (Visual v in drawingCanvas.Children)
            {
                CheckBox ctrl = v as CheckBox;
                if (null != ctrl)
                {
                    if ((LayerItem)ctrl.DataContext == layerItem)
                    {
                        return ctrl;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Combos have no DataContext of their own, so they are matched through the item kept in
        /// Tag.
        /// </summary>
        private ComboBox FindCombo(LayerItem layerItem)
        {
            foreach (Visual v in drawingCanvas.Children)
            {
                ComboBox ctrl = v as ComboBox;
                if (null != ctrl)
                {
                    if ((LayerItem)ctrl.Tag == layerItem)
                    {
                        return ctrl;
                    }
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Checks with == over the project's layer list whether the layer still belongs to it;
        /// false when the list is null.
        /// </summary>
        private bool IsLayerPresentInProject(Layer layer)
        {
          if(Project.ActiveProject.Layers != null)
          {
            foreach (Layer l in Project.ActiveProject.Layers)
            {
              if (layer == l)
              {
                return true;
              }
            }
          }
          return false;
        }

        /// <summary>
        /// The first Loaded event is skipped through _IgnoreLoaded; only later loads run the setup.
        /// Each later load subscribes the handlers again. Unloaded removes the options, project and
        /// langEditor handlers.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(_IgnoreLoaded)
            {
                _IgnoreLoaded = false;
                return;
            }
            // All setup runs between SaveState and ResetToSavedState on the project's Modifiers;
            // textPane is visible only in development mode.
            Project.ActiveProject.Modifiers.SaveState();
            if (WorkspaceOptions.DevelopmentMode)
            {
                textPane.Visibility = Visibility.Visible;
            }
            else
            {
                textPane.Visibility = Visibility.Collapsed;
            }
            langEditor.Languages = Project.ActiveProject.Languages;

            ShowWarnings = WorkspaceOptions.Instance.ShowWarnings;

            WorkspaceOptions.Instance.PropertyChanged += Instance_PropertyChanged;
            ProjectLoad.ProjectLoaded += new ProjectEventHandler(ProjectLoad_ProjectLoaded);
            langEditor.ItemUpdated += new EventHandler<ItemUpdatedEventArgs>(langEditor_ItemUpdated);
            // Dynamic layers are synchronized first. Then a missing or no longer listed active
            // layer is replaced by the project's first layer; with a null or empty list, the old
            // value is kept.
            RCEdit.Core.ControlLayerHandler.SynchronizeDynamicLayersForOutput();
            if (_ActiveLayer == null || false == IsLayerPresentInProject(_ActiveLayer))
            {
                if (Project.ActiveProject != null && Project.ActiveProject.Layers != null && Project.ActiveProject.Layers.Count > 0)
                {
                    ActiveLayer = Project.ActiveProject.Layers[0];
                }
            }
            ShowActiveLayer();
            Project.ActiveProject.Modifiers.ResetToSavedState();
        }

        /// <summary>
        /// Each project load re-synchronizes the dynamic layers; the canvas is not redrawn here.
        /// </summary>
        private void ProjectLoad_ProjectLoaded(object sender, ProjectEventArgs e)
        {
            RCEdit.Core.ControlLayerHandler.SynchronizeDynamicLayersForOutput();
        }
        /// <summary>
        /// When langEditor changes a text in the project's active language, the new value goes into
        /// the active item's text box, and its two-way binding passes it on to the item's Text.
        /// Edits in other languages leave the canvas untouched. The active item's status icon is
        /// refreshed in every case.
        /// </summary>
        private void langEditor_ItemUpdated(object sender, ItemUpdatedEventArgs e)
        {
            LocalizedItem item = e.Item;

            if (null != item)
            {
                if (item.LanguageKey.Equals(Project.ActiveProject.ActiveLanguage))
                {
                    foreach (UIElement ue in drawingCanvas.Children)
                    {
                        TextBox tb = ue as TextBox;
                        if (null == tb)
                            continue;
                        LayerItem li = tb.DataContext as LayerItem;

                        if (null == li)
                            continue;

                        if (null != _ActiveItem && _ActiveItem == li)
                        {
                            tb.Text = item.Value;
                            break;
                        }
                    }
                }
            }
            SetStatusControl(_ActiveItem, null);
        }
        /// <summary>
        /// Removes the three subscriptions made in UserControl_Loaded. Delegate removal matches
        /// target and method, so the newly built delegate removes the one added earlier.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            WorkspaceOptions.Instance.PropertyChanged -= Instance_PropertyChanged;
            ProjectLoad.ProjectLoaded -= ProjectLoad_ProjectLoaded;
            langEditor.ItemUpdated -= new EventHandler<ItemUpdatedEventArgs>(langEditor_ItemUpdated);
        }

        /// <summary>
        /// Only two option names are handled. ShowWarnings is copied and the layer redrawn so the
        /// icons follow it; Language re-synchronizes the dynamic layers and redraws.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ShowWarnings":
                    ShowWarnings = WorkspaceOptions.Instance.ShowWarnings;
                    ShowActiveLayer();
                    break;
                case "Language":
                    RCEdit.Core.ControlLayerHandler.SynchronizeDynamicLayersForOutput();
                    ShowActiveLayer();
                    break;
            }
        }

        /// <summary>
        /// Copies the preview to the clipboard as one bitmap the size of previewCanvas. Each
        /// preview Image with a LayerItem in Tag has its pixels copied into a System.Drawing bitmap
        /// of the item's size, which is then drawn at the item's X and Y. A 24-bit source maps to
        /// 24bppRgb; any other depth maps to 32bppRgb.
        /// </summary>
        private void contextCopy_Click(object sender, RoutedEventArgs e)
        {
            // overall image
            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(Convert.ToInt32(this.previewCanvas.Width), Convert.ToInt32(this.previewCanvas.Height), System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm);
            
            foreach (Visual v in previewCanvas.Children)
            {
                Image im = v as Image;
                if (null != im)
                {
                    // layeritem image
                    LayerItem li = im.Tag as LayerItem;
                    if (null != li)
                    {
                        System.Drawing.Bitmap liBm = null;
                        // convert image type WPF => Drawing
                        BitmapSource winfmap = im.Source as BitmapSource;
                        if (null != winfmap)
                        {
                            int height = winfmap.PixelHeight;
                            System.Drawing.Imaging.PixelFormat pf;

                            switch (winfmap.Format.BitsPerPixel)
                            {
                                case 24:
                                    pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                                    break;
                                case 32:
                                    pf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
                                    break;
                                default:
                                    pf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
                                    break;
                            }

                            liBm = new System.Drawing.Bitmap(li.Width, li.Height, pf);
                            System.Drawing.Imaging.BitmapData bmpData =
                                liBm.LockBits(new System.Drawing.Rectangle(0, 0, liBm.Width, liBm.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                liBm.PixelFormat);
                            int bmpStride = bmpData.Stride;
                            // The buffer holds the source's pixel rows at the target bitmap's
                            // stride. CopyPixels uses that same stride, so Marshal.Copy can move
                            // the whole buffer into the locked bits in one step. For example, a
                            // 100-pixel-wide 32-bit item has stride 400, so 37 rows take 14800
                            // bytes.
                            byte[] tst = new byte[height * bmpStride];
                            winfmap.CopyPixels(tst, bmpStride, 0);

                            System.Runtime.InteropServices.Marshal.Copy(tst, 0, bmpData.Scan0, tst.Length);
                            liBm.UnlockBits(bmpData);
                            // insert into overall image
                            g.DrawImage(liBm, li.X, li.Y, li.Width, li.Height);
                            liBm.Dispose();
                        }
                    }
                }
            }

            g.Dispose();
            // The clipboard is cleared first, then the bitmap is stored under the "Bitmap" format.
            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetData("Bitmap", bm);
        }

        #region pictures for preview
        /// <summary>
        /// Adds one Image for the item on previewCanvas, at the item's own X, Y and size. It is
        /// loaded from the BMP file the generator names for the item's current counter. OnLoad
        /// caching reads the pixels before the stream is closed. A file that fails to decode leaves
        /// the image empty, as does an empty path.
        /// </summary>
        private void PreviewOneButton(LayerItem li)
        {
            string file = GetPreviewImagePath(li);
            Image displaypict = new Image();
            if (!string.IsNullOrEmpty(file))
            {
                BitmapSource winfo = null;

                // Errors opening the file are outside the try and go to the caller; under
                // ShowPreview, its catch reports them in previewInfo.
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read)) 
                    try
                    {
                        BmpBitmapDecoder bbd = new BmpBitmapDecoder(fs, 
                            BitmapCreateOptions.PreservePixelFormat, 
                            BitmapCacheOption.OnLoad);
                        if (null != bbd.Frames && bbd.Frames.Count > 0)
                            winfo = bbd.Frames[0];
                    }
                    catch ( Exception ) {}

                displaypict.Source = winfo;
            }
            else
            {
                displaypict.Source = null;
            }
            displaypict.DataContext = li;
            displaypict.Tag = li;
            displaypict.Width = li.Width;
            displaypict.Height = li.Height;
            Canvas.SetLeft(displaypict, li.X);
            Canvas.SetTop(displaypict, li.Y);
            this.previewCanvas.Children.Add(displaypict);
        }

        /// <summary>
        /// Redraws previewCanvas. The background comes from the skin's image or its back color. Old
        /// images are released and removed, the counters are reset, and a new BinaryGenerator
        /// renders the active layer before one image per item is added. An exception from
        /// generation or drawing stops the loop and its message appears in previewInfo; images
        /// added so far remain.
        /// </summary>
        private void ShowPreview()
        {
            if (Project.ActiveProject.ActiveSkin.HasBackgroundImage)
            {
                ImageBrush bgBrush = new ImageBrush();
                bgBrush.ImageSource = new BitmapImage(new Uri(Project.ActiveProject.ActiveSkin.Background));
                this.previewCanvas.Background = bgBrush;
            }
            else
            {
                System.Drawing.Color c = Project.ActiveProject.ActiveSkin.BackColor;
                // Only red, green and blue are taken over; FromRgb makes the brush fully opaque.
                this.previewCanvas.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(c.R, c.G, c.B));
            }
            this.previewInfo.Text = "";
            foreach (Visual v in previewCanvas.Children)
            {
                Image im = v as Image;
                if (null != im)
                {
                    im.Source = null;
                }
            }
            this.previewCanvas.Children.Clear();
            if (ActiveLayer == null)
                return;

            try
            {
                this.mPreviewItemStatus.Clear();
                this.mBinaryGenerator = new BinaryGenerator();
                this.mBinaryGenerator.Generate(_ActiveLayer, GenerationMode.Preview);

                this.previewCanvas.Children.Clear();
                // Admin-only items are left out unless previewMode is checked.
                foreach (LayerItem li in _ActiveLayer.Childs)
                {
                    // hide admin only items
                    if (li.AdminOnly && previewMode.IsChecked.Value != true)
                        continue;

                    PreviewOneButton(li);
                }
            }
            catch ( Exception ex )
            {
                this.previewInfo.Text = ex.Message;
            }
        }

        /// <summary>
        /// Generator of the most recent preview; GetPreviewImagePath asks it for picture file
        /// names.
        /// </summary>
        private BinaryGenerator mBinaryGenerator;
        /// <summary>
        /// Per-item count of picture requests since the last ShowPreview cleared it.
        /// </summary>
        private Dictionary<LayerItem, int> mPreviewItemStatus = new Dictionary<LayerItem, int>(); 
        /// <summary>
        /// Returns the picture file for the item and advances its counter. The first request after
        /// a ShowPreview passes 0, and each later one (preview clicks) passes 1, 2 and so on.
        /// Returns null while no generator exists.
        /// </summary>
        private string GetPreviewImagePath(LayerItem item)
        {
            string result = null;
            if (this.mBinaryGenerator != null && null != this.mPreviewItemStatus)
            {
                int status;
                if (mPreviewItemStatus.TryGetValue(item, out status))
                {
                    status++;
                    mPreviewItemStatus[item] = status;
                }
                else
                {
                    status = 0;
                    mPreviewItemStatus.Add(item, status);
                }
                result = this.mBinaryGenerator.GetPictureFileName(item, status);
                return result;
            }
            return result;
        }
        #endregion

        #region test controls

        /// <summary>
        /// Toggling previewMode redraws the preview with or without the admin-only items.
        /// </summary>
        private void previewMode_CheckedChanged(object sender, RoutedEventArgs e)
        {
            ShowPreview();
        }
        #endregion

        #region static GUIStructure related
        /// <summary>
        /// Cache shared by all Layers instances, keyed by Function.Key.
        /// </summary>
        private static Dictionary<string, FunctionGUIReference> _FunctionGUIReferences = new Dictionary<string, FunctionGUIReference>();
        /// <summary>
        /// Empties the cache; GetFunctionGUIReference(Function) rebuilds entries on demand
        /// afterwards.
        /// </summary>
        internal static void ClearFunctionGUIReferences()
        {
            _FunctionGUIReferences.Clear();
        }

        /// <summary>
        /// A null reference or one without a Function is ignored; for a key that is already cached,
        /// the first reference registered stays and later ones are dropped.
        /// </summary>
        internal static void AddFunctionGUIReference(FunctionGUIReference fRef)
        {
            if (null != fRef)
            {
                if(null != fRef.Function)
                {
                    Function f = fRef.Function; 
                    if (false == _FunctionGUIReferences.ContainsKey(f.Key))
                    {
                        _FunctionGUIReferences.Add(f.Key, fRef);                        
                    }
                }
            }
        }
        /// <summary>
        /// Lookup by function key; null when nothing is cached for it.
        /// </summary>
        internal static FunctionGUIReference GetFunctionGUIReference(string key)
        {
            FunctionGUIReference result;
            if (_FunctionGUIReferences.TryGetValue(key, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the cached reference for the function, creating and caching a plain
        /// FunctionGUIReference when none exists. For a non-null function the result is therefore
        /// never null; it is null only for a null function.
        /// </summary>
        internal static FunctionGUIReference GetFunctionGUIReference(Function f)
        {
            if (null != f)
            {
                FunctionGUIReference result = GetFunctionGUIReference(f.Key);
                if (null != result)
                {
                    return result;
                }
                else
                {
                    result = new FunctionGUIReference(f);
                    AddFunctionGUIReference(result);
                }
                return result;
            }
            return null;
        }
        #endregion
    }
}
