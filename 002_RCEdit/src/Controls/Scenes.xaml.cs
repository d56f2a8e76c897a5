/*
 * Presents the active project's scenes as a grid with one column per scene and one row per active
 * channel that can be used in scenes. A row fixed at the top holds an editable name control and a
 * state indicator for each scene, and each other row holds a value editor in each scene that has a
 * value for that channel. Adding, duplicating or deleting a scene, or loading a project, rebuilds
 * everything by calling InitializeGrid, InitializeDataTable and LoadData in that order. LoadData
 * on its own refreshes the rows already in the table. Scene columns are named "Scene" plus the
 * scene key, so a field name leads back to its Scene. Keyboard handlers steer Tab and focus into
 * the embedded controls, and the language editor shows the names of the scene in the active cell.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using RCEdit.Core;
using RCEdit.Persistence;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RCEdit.Controls
{
    /// <summary>
    /// Interaction logic for Scenes.xaml
    /// </summary>
    public partial class Scenes : UserControl
    {
        /// <summary>
        /// Replaced by a new instance on each InitializeGrid; handlers and the data source are
        /// attached to whichever instance is current.
        /// </summary>
        private XamDataGrid mGrid = new XamDataGrid();
        /// <summary>
        /// Rebuilt by InitializeDataTable; LoadData fills it and reuses rows that already exist in
        /// it.
        /// </summary>
        private DataTable mDataTable = null;
        /// <summary>
        /// Set on mouse down and cleared on mouse up or by the next CellActivated, so a cell
        /// activated by a click keeps the focus the click gave it.
        /// </summary>
        private bool IsClick = false;
        private Project _ActiveProject;
        private bool _ShowWarnings;
        /// <summary>
        /// Cell picked by mGrid_ExecutingCommand during a Tab and put back by
        /// mGrid_ExecutedCommand; null means no cell to restore.
        /// </summary>
        private Cell _ActiveCell = null;
        /// <summary>
        /// True between a key down and key up in the language editor, so mGrid_GotKeyboardFocus can
        /// tell that focus came from the keyboard there.
        /// </summary>
        private bool _FromLangEditor = false;
        /// <summary>
        /// Static because the class handler it guards is registered for the LabelPresenter type,
        /// not for one view.
        /// </summary>
        private static bool _HeaderHandlerRegistered = false;

        public Scenes()
        {
            InitializeComponent();
        }

        public bool ShowWarnings
        {
            get { return _ShowWarnings; }
            set { _ShowWarnings = value; }
        }

        /// <summary>
        /// Builds a fresh grid in column 0 of contentGrid and wires its events; callers fill it
        /// afterwards through InitializeDataTable and LoadData.
        /// </summary>
        private void InitializeGrid()
        {
            try
            {
                // Drops the grid from the previous build so that contentGrid holds a single grid;
                // any exception from the removal is ignored.
                contentGrid.Children.Remove(mGrid);
            }
            catch (Exception)
            {
            }

            mGrid = new XamDataGrid();
            // RegisterClassHandler applies to every LabelPresenter of the class, adds one more
            // handler on each call and cannot be undone, so it is registered once for all views; it
            // hands the event to the view that shows the header.
            if (!_HeaderHandlerRegistered)
            {
                EventManager.RegisterClassHandler(typeof(LabelPresenter), FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnAnyHeaderContextMenuOpening));
                _HeaderHandlerRegistered = true;
            }
            // Group-by area above the records, columns auto-fitted to the available width.
            mGrid.GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;
            mGrid.AutoFit = true;
            contentGrid.Children.Add(mGrid);
            Grid.SetColumn(mGrid, 0);
            mGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(mGrid_FieldLayoutInitialized);
            mGrid.InitializeRecord += new EventHandler<InitializeRecordEventArgs>(mGrid_InitializeRecord);
            mGrid.CellActivated += new EventHandler<CellActivatedEventArgs>(mGrid_CellActivated);
            mGrid.CellDeactivating += new EventHandler<CellDeactivatingEventArgs>(mGrid_CellDeactivating);
            mGrid.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(mGrid_PreviewMouseDown);
            mGrid.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(mGrid_PreviewMouseUp);
            mGrid.Sorting += new EventHandler<SortingEventArgs>(mGrid_Sorting);
            mGrid.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(mGrid_GotKeyboardFocus);
            mGrid.ExecutedCommand += new EventHandler<Infragistics.Windows.Controls.Events.ExecutedCommandEventArgs>(mGrid_ExecutedCommand);
            mGrid.ExecutingCommand += new EventHandler<Infragistics.Windows.Controls.Events.ExecutingCommandEventArgs>(mGrid_ExecutingCommand);
            langEditor.KeyDown += new System.Windows.Input.KeyEventHandler(langEditor_KeyDown);
            langEditor.KeyUp += new System.Windows.Input.KeyEventHandler(langEditor_KeyUp);
        }

        /// <summary>
        /// Column order is relied on elsewhere: Key, Name and ChannelType take indices 0 to 2, one
        /// column per scene follows in list order, and AddScene is always last. FindStateControl
        /// scans indices 3 to Count-2, and SetFocusOnLastScene uses Count-2.
        /// </summary>
        private void InitializeDataTable()
        {
            mDataTable = new DataTable();
            DataColumn col = new DataColumn("Key", typeof(string));
            col.Caption = string.Empty;
            col.ReadOnly = true;
            mDataTable.Columns.Add(col);
            col = new DataColumn("Name", typeof(Label));
            col.Caption = string.Empty;
            col.ReadOnly = true;
            mDataTable.Columns.Add(col);
            col = new DataColumn("ChannelType", typeof(Label));
            col.Caption = string.Empty;
            col.ReadOnly = true;
            mDataTable.Columns.Add(col);
            // A project with no scenes gets scene "0" added to the project itself, so the grid
            // always has at least one scene column.
            if (_ActiveProject.Scenes.Count == 0)
            {
                _ActiveProject.Scenes.Add(new Scene("0"));
            }
            foreach (Scene sc in _ActiveProject.Scenes)
            {
                // Typed object because the top row holds a SceneNameControl here and channel rows
                // hold a ChannelValuesEditor or nothing.
                col = new DataColumn("Scene" + sc.Key, typeof(object));
                // Caption numbers scenes from one: key "0" becomes the Scene resource text
                // followed by " 1", and key "4" becomes "… 5". Keys must parse as integers for
                // Convert.ToInt32.
                col.Caption = RCEdit.Properties.Resources.Scene + " " + (Convert.ToInt32(sc.Key) + 1);
                mDataTable.Columns.Add(col);
            }
            col = new DataColumn("AddScene", typeof(Button));
            col.Caption = "";
            mDataTable.Columns.Add(col);
        }

        /// <summary>
        /// Fills mDataTable from _ActiveProject and binds it to the grid. Each row is looked up by
        /// its Key first, and new rows are appended only after their cells are filled. Existing
        /// controls are reused and only get their text, tags, DataContext and state refreshed, so
        /// running it again on the same table does not duplicate rows.
        /// </summary>
        private void LoadData()
        {
            langEditor.Languages = _ActiveProject.Languages;
            bool bExists = true;
            // The top row is keyed by the Channel resource text. It carries the header labels, one
            // scene name control per scene and the add-scene button.
            DataRow dr = FindDataRow(RCEdit.Properties.Resources.Channel);
            if (null == dr)
            {
                bExists = false;
                dr = mDataTable.NewRow();
                dr["Key"] = RCEdit.Properties.Resources.Channel;
                Label lbName = new Label();
                lbName.Content = RCEdit.Properties.Resources.Name;
                dr["Name"] = lbName;
                Label lbType = new Label();
                lbType.Content = RCEdit.Properties.Resources.ChannelType;
                dr["ChannelType"] = lbType;
                Button btnAdd = new Button();
                // The add-scene button only exists in the top row, so channel rows leave the
                // AddScene cell empty.
                BitmapImage bmp = new BitmapImage(new Uri("pack://application:,,,/RCEdit;component/Resources/Images/AddElem.png"));
                Image img = new Image();
                img.Source = bmp;
                btnAdd.Height = 20;
                img.Stretch = System.Windows.Media.Stretch.Fill;
                btnAdd.Content = img;
                btnAdd.Click += new RoutedEventHandler(btnAddScene_Click);
                dr["AddScene"] = btnAdd;
            }
            foreach (Scene sc in _ActiveProject.Scenes)
            {
                // Removed first, so reloads on the same scenes keep a single handler.
                sc.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(scene_PropertyChanged);
                sc.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(scene_PropertyChanged);
                // The cast gives null for a cell never filled, such as a new row or a new scene
                // column, and then a control is created.
                SceneNameControl nameCtrl = dr["Scene" + sc.Key] as SceneNameControl;
                if (null == nameCtrl)
                {
                    nameCtrl = new SceneNameControl();
                    nameCtrl.sceneName.LostFocus += new RoutedEventHandler(sceneName_LostFocus);
                    nameCtrl.sceneName.KeyDown += new System.Windows.Input.KeyEventHandler(sceneName_KeyDown);
                    nameCtrl.CloseSceneButton.Click += new RoutedEventHandler(CloseSceneButton_Click);
                    dr["Scene" + sc.Key] = nameCtrl;
                }
                nameCtrl.SceneName.Text = sc.Name;
                // The tags tie the name box, the state item and the close button back to their
                // Scene for SceneNameRefresh, FindStateControl and CloseSceneButton_Click.
                nameCtrl.sceneName.Tag = sc;
                nameCtrl.sceneStateItem.Tag = sc;
                // Passing the state item directly avoids FindStateControl, which reads the top row
                // from the table before that row has been added on a first load.
                SetStatusControl(sc, nameCtrl.sceneStateItem);
                nameCtrl.CloseSceneButton.Tag = sc;
            }
            if (!bExists)
            {
                mDataTable.Rows.Add(dr);
            }
            foreach (Channel ch in _ActiveProject.Channels)
            {
                // Only active channels that report they can be used in a scene get a row.
                if (ch.IsActive == true && ch.CanBeUsedInScene())
                {
                    bExists = true;
                    // The row key is the channel key from index 8 onward, so a channel key must be
                    // at least 8 characters long.
                    dr = FindDataRow(ch.Key.Substring(8));
                    if (null == dr)
                    {
                        bExists = false;
                        dr = mDataTable.NewRow();
                        dr["Key"] = ch.Key.Substring(8);
                        Label lbName = new Label();
                        lbName.Content = ch.Name;
                        lbName.Tag = ch;
                        dr["Name"] = lbName;
                        Label lbType = new Label();
                        lbType.Content = ch.ValueDisplay;
                        dr["ChannelType"] = lbType;
                    }
                    foreach (Scene sc in _ActiveProject.Scenes)
                    {
                        RCEdit.SchedulerEditors.ChannelValuesEditor chValCtrl = dr["Scene" + sc.Key] as RCEdit.SchedulerEditors.ChannelValuesEditor;
                        // A scene with no value entry for this channel gets an empty cell instead
                        // of an editor.
                        ChannelValue chVal = sc.GetChannelValues(ch.Key);
                        if (null == chVal)
                        {
                            // Empties the cell, so an editor created on an earlier load disappears
                            // once the scene no longer has a value for the channel.
                            dr["Scene" + sc.Key] = null;
                        }
                        else
                        {
                            if (null == chValCtrl)
                            {
                                chValCtrl = new RCEdit.SchedulerEditors.ChannelValuesEditor();
                                chValCtrl.ContentValueChanged += new EventHandler(chValCtrl_ChannelValueChanged);
                                dr["Scene" + sc.Key] = chValCtrl;
                            }
                            chValCtrl.Tag = ch;
                            // The editor edits the ChannelValue through its DataContext, and its
                            // Tag keeps the channel.
                            chValCtrl.DataContext = chVal;
                            chValCtrl.IsUsageCheckVisible = true;
                        }
                    }
                    if (!bExists)
                    {
                        mDataTable.Rows.Add(dr);
                    }
                }
            }
            mGrid.DataSource = mDataTable.DefaultView;
        }

        /// <summary>
        /// Changes Tab so it runs down each scene column before moving right. From AddScene, Tab
        /// wraps to the first scene cell. In a scene column it tries CellBelow, and at the bottom
        /// row, where CellBelow fails, it activates the top cell of the same column and leaves Tab
        /// unhandled so the grid moves one column right. Example with two scenes: Scene0 top,
        /// Scene0 rows, Scene1 top, Scene1 rows, AddScene, then Scene0 top again. Requires an
        /// active cell.
        /// </summary>
        void mGrid_ExecutingCommand(object sender, Infragistics.Windows.Controls.Events.ExecutingCommandEventArgs e)
        {
            _ActiveCell = null;
            if (e.Command == DataPresenterCommands.CellNextByTab)
            {
                if (mGrid.ActiveCell.Field.Name.Equals("AddScene"))
                {
                    e.Handled = true;
                    SetFocusOnFirstCell();
                    _ActiveCell = mGrid.ActiveCell;
                }
                else if (mGrid.ActiveCell.Field.Name.StartsWith("Scene"))
                {
                    // A successful CellBelow does the move itself, so the Tab is marked handled
                    // and the new cell is kept for mGrid_ExecutedCommand.
                    if (!mGrid.ExecuteCommand(DataPresenterCommands.CellBelow))
                    {
                        // Sorted[0] is the first record in display order, which is the fixed scene
                        // name row.
                        mGrid.ActiveCell = mGrid.RecordManager.Sorted[0].Cells[mGrid.ActiveCell.Field.Index];
                        _ActiveCell = null;
                    }
                    else
                    {
                        e.Handled = true;
                        _ActiveCell = mGrid.ActiveCell;
                    }
                }
            }
        }


        /// <summary>
        /// Puts back the cell chosen during ExecutingCommand. If Tab landed on a non-scene column,
        /// Tab runs again. Landing on AddScene therefore goes through the AddScene branch above and
        /// wraps to the first scene cell.
        /// </summary>
        void mGrid_ExecutedCommand(object sender, Infragistics.Windows.Controls.Events.ExecutedCommandEventArgs e)
        {
            if (e.Command == DataPresenterCommands.CellNextByTab)
            {
                if (null != _ActiveCell)
                {
                    mGrid.ActiveCell = _ActiveCell;
                }
                if (!mGrid.ActiveCell.Field.Name.StartsWith("Scene"))
                {
                    mGrid.ExecuteCommand(DataPresenterCommands.CellNextByTab);
                }
            }
        }

        private void langEditor_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            _FromLangEditor = false;
        }

        private void langEditor_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            _FromLangEditor = true;
        }

        /// <summary>
        /// When focus reaches the grid by keyboard from the language editor, it is sent on into the
        /// name text box of the active scene cell instead of staying on the cell.
        /// </summary>
        void mGrid_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (_FromLangEditor)
            {
                _FromLangEditor = false;
                if (null != mGrid.ActiveCell)
                {
                    Control ctrl = mGrid.ActiveCell.ConvertedValue as Control;
                    if (null != ctrl)
                    {
                        if (ctrl.GetType() == typeof(SceneNameControl))
                        {
                            ctrl.Focus();
                            // The name text is the panel's second child, after the state item.
                            if (((SceneNameControl)ctrl).sceneNamePannel.Children.Count > 1)
                            {
                                ((SceneNameControl)ctrl).sceneNamePannel.Children[1].Focus();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the header labels of active channels from Channel.Name, which is called when
        /// the language option changes.
        /// </summary>
        private void ReloadChannelNames()
        {
            foreach (Channel ch in _ActiveProject.Channels)
            {
                // IsActive is a nullable bool here, and Value needs it to be set.
                if (ch.IsActive.Value)
                {
                    Label lb = FindChannelName(ch);
                    if (null != lb)
                    {
                        lb.Content = ch.Name;
                    }
                }
            }
        }
        
        /// <summary>
        /// Finds the Name label whose Tag is this channel by reference. The top row's label carries
        /// no Tag, so it never matches. Returns null when the channel has no row.
        /// </summary>
        private Label FindChannelName(Channel channel)
        {
            foreach (DataRow dr in mDataTable.Rows)
            {
                Label lb = (Label)dr["Name"];
                if ((Channel)lb.Tag == channel)
                {
                    return lb;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan that returns the first row whose Key equals the given text, or null.
        /// </summary>
        private DataRow FindDataRow(string key)
        {
            foreach (DataRow dr in mDataTable.Rows)
            {
                if (dr["Key"].Equals(key))
                {
                    return dr;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes a scene only when the project reports it as unused or the user confirms with OK.
        /// </summary>
        private void DeleteScene(Scene sc)
        {
            if ((!_ActiveProject.IsSceneUsed(sc)) || (MessageBox.Show(string.Format(RCEdit.Properties.Resources.Scenes_SceneInUse, sc.Name), RCEdit.Properties.Resources.Scenes_SceneUsed, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK))
            {
                _ActiveProject.Scenes.Remove(sc);
                // Removing a scene removes a column, so the whole grid and table are rebuilt
                // instead of being refreshed by LoadData.
                InitializeGrid();
                InitializeDataTable();
                LoadData();
                SetFocusOnFirstCell();
            }
        }

        /// <summary>
        /// Maps a field index back to a Scene by removing the five-character "Scene" prefix from
        /// the field name: "Scene3" gives key "3". "Key" and "Name" are too short to be checked.
        /// "ChannelType" and "AddScene" give "elType" and "cene", which match no key, so the result
        /// is null.
        /// </summary>
        private Scene GetSceneFromField(int fieldIndex)
        {
            Field fld = mGrid.FieldLayouts[0].Fields[fieldIndex];
            
            if ((fld.Name.Length > 5))
            {
                string key = fld.Name.Substring(5);
                foreach (Scene sc in _ActiveProject.Scenes)
                {
                    if (sc.Key.Equals(key))
                    {
                        return sc;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the smallest integer key in 0..MAX_SCENE_NR-1 that no scene uses, or -1 when the
        /// project already has MAX_SCENE_NR scenes. Example: keys "0" and "2" give 1, so freed keys
        /// are reused.
        /// </summary>
        private int GetNextSceneKey()
        {
            if (_ActiveProject.Scenes.Count < Project.MAX_SCENE_NR)
            {
                for (int i = 0; i < Project.MAX_SCENE_NR; i++)
                {
                    bool bExists = false;
                    foreach (Scene sc in _ActiveProject.Scenes)
                    {
                        if (sc.Key.Equals(i.ToString()))
                        {
                            bExists = true;
                            break;
                        }
                    }
                    if (!bExists)
                    {
                        return i;
                    }
                }
                return -1;
            }
            else
            {
                return -1;
            }
        }
        
        /// <summary>
        /// Collects every problem for a scene into one message, with lines joined by "\n", and
        /// returns false if there is any. For each active language it checks that the name is not
        /// empty, that its length passes the active skin's check, and that no other scene has the
        /// same name in that language. Then each used channel value needs at least one function
        /// value with a non-null Val. Only a duplicate name sets error, and the caller turns that
        /// into Error instead of Warning.
        /// </summary>
        private bool IsSceneNameValid(Scene scene, out bool error, out string message)
        {
            message = "";
            error = false;
            bool bRet = true;
            foreach (Butler.Library.CustomLocalization.Language lang in _ActiveProject.Languages)
            {
                if (lang.IsActive)
                {
                    if (String.IsNullOrEmpty(scene.GetName(lang.Id)))
                    {
                        bRet = false;
                        message += ("".Equals(message) ? "" : "\n") + String.Format(RCEdit.Properties.Resources.Scenes_State_NoNameCrtLanguage, lang.DisplayName);
                    }
                    else
                    {
                        string strId = lang.Id;
                        string strName = scene.GetName(strId);

                        // The length check uses the skin of Project.ActiveProject, not
                        // _ActiveProject.
                        if (!Project.ActiveProject.ActiveSkin.CheckTextLength(strName))
                        {
                            bRet = false;
                            message += ("".Equals(message) ? "" : "\n") + String.Format(RCEdit.Properties.Resources.Scenes_State_SceneNameTooLong, lang.DisplayName);
                        }

                        // Stops at the first other scene with the same name, so each language adds
                        // at most one duplicate line.
                        foreach (Scene sp in _ActiveProject.Scenes)
                        {
                            if (sp == scene)
                            {
                            }
                            else if (strName.Equals(sp.GetName(strId)))
                            {
                                error = true;
                                bRet = false;
                                message += ("".Equals(message) ? "" : "\n") + String.Format(RCEdit.Properties.Resources.Scenes_State_SameName, lang.DisplayName);
                                break;
                            }
                        }
                    }
                }
            }
            foreach (ChannelValue chVal in scene.Channels)
            {
                if (chVal.IsUsed)
                {
                    bool bChannelUsed = false;
                    // A used channel with null or empty FunctionValues counts as having no value.
                    if (null != chVal.FunctionValues)
                    {
                        foreach (ChannelFunctionValue chfVal in chVal.FunctionValues)
                        {
                            if (chfVal.Val != null)
                            {
                                bChannelUsed = true;
                                break;
                            }
                        }
                    }
                    if (!bChannelUsed)
                    {
                        bRet = false;
                        message += ("".Equals(message) ? "" : "\n") + RCEdit.Properties.Resources.Scenes_State_NoValueForSelectedChannel;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Sets a scene's state indicator to Ok, Warning or Error with its message. A null scene
        /// does nothing. A null ctrl is looked up in the top row, and if none is found nothing
        /// happens. With ShowWarnings off every scene shows Ok without validation.
        /// </summary>
        private void SetStatusControl(Scene scene, StateItemControl ctrl)
        {
            if (null == scene)
            {
            }
            else
            {
                if (null == ctrl)
                {
                    ctrl = FindStateControl(scene);
                }
                if (null == ctrl)
                {
                }
                else
                {
                    if (ShowWarnings)
                    {
                        string strMessage;
                        bool error;
                        if (!IsSceneNameValid(scene, out error, out strMessage))
                        {
                            if (error)
                            {
                                ctrl.SetStatusControl(ItemStatus.Error, strMessage);
                            }
                            else
                            {
                                ctrl.SetStatusControl(ItemStatus.Warning, strMessage);
                            }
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
            }
        }

        /// <summary>
        /// Compares Scene.Name against every other scene by value and returns true on the first
        /// match.
        /// </summary>
        private bool IsDuplicateName(Scene scene)
        {
            foreach (Scene sc in _ActiveProject.Scenes)
            {
                if (sc == scene)
                {
                }
                else
                {
                    if (sc.Name.Equals(scene.Name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the top row of the table, which holds a SceneNameControl in every scene column (3
        /// to Count-2), and matches the state item's Tag to the scene by reference.
        /// </summary>
        private StateItemControl FindStateControl(Scene scene)
        {
            for (int i = 3; i < mDataTable.Columns.Count - 1; i++)
            {
                StateItemControl statCtrl = ((SceneNameControl)mDataTable.Rows[0][i]).sceneStateItem;
                if ((Scene)statCtrl.Tag == scene)
                {
                    return statCtrl;
                }
            }
            return null;
        }

        /// <summary>
        /// Points the language editor at the scene's names, or at null for non-scene cells.
        /// </summary>
        private void UpdateLanguageEditor(Scene scene)
        {

            // The assignment runs between SaveState and ResetToSavedState on the project's
            // Modifiers, as in UserControl_Loaded, so the Modifiers state afterwards matches the
            // state saved just before.
            RCEdit.Core.Project.ActiveProject.Modifiers.SaveState();
            if (null != scene)
            {
                langEditor.Names = scene.Names;
            }
            else
            {
                langEditor.Names = null;
            }
            RCEdit.Core.Project.ActiveProject.Modifiers.ResetToSavedState();
        }
        /// <summary>
        /// Activates the last scene column of the first record and focuses its name text box. With
        /// AddScene last, Cells.Count-2 is the newest scene, because added and duplicated scenes
        /// are appended to the list.
        /// </summary>
        private void SetFocusOnLastScene()
        {
            if (mGrid.Records.Count > 0)
            {
                DataRecord dr = mGrid.Records[0] as DataRecord;
                mGrid.ActiveRecord = dr;
                mGrid.ActiveCell = mGrid.RecordManager.Sorted[0].Cells[dr.Cells.Count - 2];
                Control ctrl = mGrid.ActiveCell.ConvertedValue as Control;
                if (ctrl.GetType() == typeof(SceneNameControl))
                {
                    if (((SceneNameControl)ctrl).sceneNamePannel.Children.Count > 1)
                    {
                        ((SceneNameControl)ctrl).sceneNamePannel.Children[1].Focus();
                    }
                }

            }
        }

        /// <summary>
        /// Activates the first cell (Key) of the first displayed record, then uses Tab to move on.
        /// Key is not a scene field, so Tab repeats through ChannelType until the first scene
        /// column's name cell is active.
        /// </summary>
        private void SetFocusOnFirstCell()
        {
            // Refreshes the sort so that RecordManager.Sorted reflects the records just loaded
            // before index 0 is read.
            mGrid.Records.RefreshSort();
            if (mGrid.RecordManager.Sorted.Count > 0)
            {
                mGrid.ActiveCell = mGrid.RecordManager.Sorted[0].Cells[0];
                mGrid.Focus();
                if (!mGrid.ActiveCell.Field.Name.StartsWith("Scene"))
                {
                    mGrid.ExecuteCommand(DataPresenterCommands.CellNextByTab);
                }
            }
        }

        /// <summary>
        /// Commits the typed name to the Scene in the box's Tag and shows it in the language
        /// editor. It runs on lost focus and on Return.
        /// </summary>
        private void SceneNameRefresh(TextBox txt)
        {
            if (null != txt)
            {
                Scene scene = (Scene)txt.Tag;
                if (null != scene)
                {
                    scene.Name = txt.Text;
                    UpdateLanguageEditor(scene);
                }
            }
        }

        #region Events
        /// <summary>
        /// Full rebuild after a scene is added or duplicated, then focus on the new last scene.
        /// </summary>
        void ReloadGridContent()
        {
            InitializeGrid();
            InitializeDataTable();
            LoadData();
            SetFocusOnLastScene();
        }

        /// <summary>
        /// Every LabelPresenter in the application reaches this handler. It walks up the visual
        /// tree to the Scenes view that contains the header, and headers outside any Scenes view
        /// are ignored.
        /// </summary>
        static void OnAnyHeaderContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DependencyObject view = sender as DependencyObject;
            while (null != view && !(view is Scenes))
                view = System.Windows.Media.VisualTreeHelper.GetParent(view);
            if (null != view)
                ((Scenes)view).OnHeaderContextMenuOpening(sender, e);
        }

        /// <summary>
        /// Builds a new Duplicate and Delete menu each time a scene header opens. Both items carry
        /// the field index in their Tag for the click handlers.
        /// </summary>
        void OnHeaderContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Only scene columns get a menu; GetSceneFromField finds no scene for Key, Name,
            // ChannelType and AddScene.
            if (null != GetSceneFromField((sender as LabelPresenter).Field.Index))
            {
                ContextMenu cm = new ContextMenu();

                MenuItem mnu = new MenuItem();
                mnu.Tag = (sender as LabelPresenter).Field.Index;
                mnu.Header = RCEdit.Properties.Resources.Scene_DuplicateScene;
                mnu.Click += new RoutedEventHandler(menuItem_Click);
                cm.Items.Add(mnu);
                mnu = new MenuItem();
                mnu.Tag = (sender as LabelPresenter).Field.Index;
                mnu.Header = RCEdit.Properties.Resources.Scene_DeleteScene;
                mnu.Click += new RoutedEventHandler(menuDeleteScene_Click);
                cm.Items.Add(mnu);
                (sender as LabelPresenter).ContextMenu = cm;
            }
        }

        void mGrid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsClick = true;
        }

        /// <summary>
        /// After a click in a channel values editor, focuses every child whose top-left corner lies
        /// above and to the left of the pointer, so the last such child in order keeps focus.
        /// </summary>
        void mGrid_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsClick = false;
            if (null == mGrid.ActiveCell)
            {
            }
            else
            {
                Control ctrl = mGrid.ActiveCell.ConvertedValue as Control;
                if (null != ctrl)
                {
                    if (ctrl.GetType() == typeof(RCEdit.SchedulerEditors.ChannelValuesEditor))
                    {
                        foreach (Control myCtrl in ((RCEdit.SchedulerEditors.ChannelValuesEditor)ctrl).StackCannelVals.Children)
                        {
                            if ((e.GetPosition(myCtrl).X > 0) && (e.GetPosition(myCtrl).Y > 0))
                            {
                                myCtrl.Focus();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every sort request is cancelled, so rows keep the order LoadData added them in.
        /// </summary>
        void mGrid_Sorting(object sender, SortingEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Duplicates the scene of the clicked header under the next free key and rebuilds. When no
        /// key is free, a message is shown and nothing changes.
        /// </summary>
        void menuItem_Click(object sender, RoutedEventArgs e)
        {
            int key = GetNextSceneKey();
            if (key > -1)
            {
                Scene orgScene = GetSceneFromField((int)(sender as MenuItem).Tag);
                // The copy only differs from the original in its key, so it starts with the same
                // names and values.
                Scene newScene = (Scene)orgScene.Clone();
                newScene.Key = key.ToString();
                _ActiveProject.Scenes.Add(newScene);
                ReloadGridContent();
            }
            else
            {
                MessageBox.Show(RCEdit.Properties.Resources.Scenes_TooManyScenes, RCEdit.Properties.Resources.InvalidOperation, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// A value change re-evaluates the state of every scene.
        /// </summary>
        void chValCtrl_ChannelValueChanged(object sender, EventArgs e)
        {
            foreach (Scene sc in _ActiveProject.Scenes)
            {
                SetStatusControl(sc, null);
            }
        }

        /// <summary>
        /// Loads the grid for the current project and subscribes to project loads, option changes
        /// and language editor updates; UserControl_Unloaded removes those three subscriptions.
        /// Grid, table and data are built in that order before focus moves to the first scene cell.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The setup runs between SaveState and ResetToSavedState on the Modifiers, so the
            // Modifiers state afterwards matches the state saved here.
            RCEdit.Core.Project.ActiveProject.Modifiers.SaveState();
            _ActiveProject = Project.ActiveProject;
            InitializeGrid();
            ProjectLoad.ProjectLoaded += new ProjectEventHandler(ProjectLoad_ProjectLoaded);
            ShowWarnings = WorkspaceOptions.Instance.ShowWarnings;
            WorkspaceOptions.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Instance_PropertyChanged);
            langEditor.ItemUpdated += new EventHandler<Butler.Library.CustomLocalization.ItemUpdatedEventArgs>(langEditor_ItemUpdated);
            InitializeDataTable();
            LoadData();
            SetFocusOnFirstCell();
            RCEdit.Core.Project.ActiveProject.Modifiers.ResetToSavedState();
        }

        /// <summary>
        /// Applies a name edited in the language editor to the scene of the active cell. The name
        /// box in the top row is updated only when the edited language is the project's active
        /// language. All scenes are then re-checked, because a new name can create or clear a
        /// duplicate in another scene.
        /// </summary>
        void langEditor_ItemUpdated(object sender, Butler.Library.CustomLocalization.ItemUpdatedEventArgs e)
        {
            Butler.Library.CustomLocalization.LocalizedItem item = e.Item;
            if (null != item)
            {
                Cell destCell = mGrid.ActiveCell;
                if (null != destCell) {
                    int fieldIndex = destCell.Field.Index;
                    Scene scene = GetSceneFromField(fieldIndex);
                    if (null != scene)
                    {
                        if (item.LanguageKey.Equals(_ActiveProject.ActiveLanguage))
                        {
                            // Records[0] is the fixed scene name row, and fieldIndex selects that
                            // scene's name control in it.
                            DataRecord dataRec = mGrid.Records[0] as DataRecord;
                            if (null != dataRec)
                            {
                                SceneNameControl ctrl = dataRec.Cells[fieldIndex].Value as SceneNameControl;
                                ctrl.SceneName.Text = e.Item.Value;
                            }
                        }
                        foreach (Scene sp in _ActiveProject.Scenes)
                        {
                            SetStatusControl(sp, null);
                        }
                    }
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a new delegate works because delegates with the same target and method are
            // equal, so these undo the subscriptions made in UserControl_Loaded.
            ProjectLoad.ProjectLoaded -= new ProjectEventHandler(ProjectLoad_ProjectLoaded);
            WorkspaceOptions.Instance.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Instance_PropertyChanged);
            langEditor.ItemUpdated -= new EventHandler<Butler.Library.CustomLocalization.ItemUpdatedEventArgs>(langEditor_ItemUpdated);
        }

        private void CloseSceneButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteScene((Scene)((Button)sender).Tag);
        }

        void menuDeleteScene_Click(object sender, RoutedEventArgs e)
        {
            DeleteScene(GetSceneFromField((int)(sender as MenuItem).Tag));
        }

        void sceneName_LostFocus(object sender, RoutedEventArgs e)
        {
            SceneNameRefresh(sender as TextBox);
        }

        /// <summary>
        /// Return commits the name without leaving the box.
        /// </summary>
        void sceneName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SceneNameRefresh(sender as TextBox);
            }
        }

        /// <summary>
        /// A change on any scene re-checks all scenes, because duplicate names involve more than
        /// one scene.
        /// </summary>
        void scene_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (Scene sc in _ActiveProject.Scenes)
            {
                SetStatusControl(sc, null);
            }
        }


        /// <summary>
        /// The scene name row, the first record, stays fixed at the top while channel rows scroll.
        /// </summary>
        void mGrid_InitializeRecord(object sender, InitializeRecordEventArgs e)
        {
            if (e.Record.Index == 0)
            {
                e.Record.FixedLocation = FixedRecordLocation.FixedToTop;
            }
        }

        /// <summary>
        /// Gives fixed widths to the columns and pins Key, Name and ChannelType to the left and
        /// AddScene to the right. Each scene column gets 150 pixels, and the indexer needs a field
        /// for every scene in the project, which InitializeDataTable creates.
        /// </summary>
        void mGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            mGrid.FieldLayoutSettings.AllowRecordFixing = AllowRecordFixing.Top;
            mGrid.FieldLayoutSettings.FixedRecordUIType = FixedRecordUIType.Button;
            mGrid.FieldLayouts[0].Fields["Key"].Settings.CellMaxWidth = 55;
            mGrid.FieldLayouts[0].Fields["Key"].Settings.CellMinWidth = 55;
            mGrid.FieldLayouts[0].Fields["Key"].Settings.AllowEdit = false;
            Style st = new Style(typeof(CellValuePresenter));
            st.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Center));
            mGrid.FieldLayouts[0].Fields["Key"].Settings.CellValuePresenterStyle = st;
            mGrid.FieldLayouts[0].Fields["ChannelType"].Settings.CellMaxWidth = 100;
            mGrid.FieldLayouts[0].Fields["ChannelType"].Settings.CellMinWidth = 100;
            mGrid.FieldLayouts[0].Fields["ChannelType"].Settings.AllowEdit = false;
            mGrid.FieldLayouts[0].Fields["Name"].Settings.CellMaxWidth = 150;
            mGrid.FieldLayouts[0].Fields["Name"].Settings.CellMinWidth = 150;
            mGrid.FieldLayouts[0].Fields["Name"].Settings.AllowEdit = false;
            mGrid.FieldLayouts[0].Fields["AddScene"].Settings.CellMaxWidth = 20;
            mGrid.FieldLayouts[0].Fields["AddScene"].Settings.CellMinWidth = 20;
            mGrid.FieldLayouts[0].Fields["Name"].FixedLocation = FixedFieldLocation.FixedToNearEdge;
            mGrid.FieldLayouts[0].Fields["ChannelType"].FixedLocation = FixedFieldLocation.FixedToNearEdge;
            mGrid.FieldLayouts[0].Fields["Key"].FixedLocation = FixedFieldLocation.FixedToNearEdge;
            mGrid.FieldLayouts[0].Fields["AddScene"].FixedLocation = FixedFieldLocation.FixedToFarEdge;
            foreach (Scene sc in _ActiveProject.Scenes)
            {
                mGrid.FieldLayouts[0].Fields["Scene" + sc.Key].Settings.CellMinWidth = 150;
                mGrid.FieldLayouts[0].Fields["Scene" + sc.Key].Settings.CellMaxWidth = 150;
            }
        }

        /// <summary>
        /// A newly loaded project replaces _ActiveProject and rebuilds the grid, without the focus
        /// step or the Modifiers save and reset used in UserControl_Loaded.
        /// </summary>
        void ProjectLoad_ProjectLoaded(object sender, ProjectEventArgs e)
        {
            _ActiveProject = e.Project;
            InitializeGrid();
            InitializeDataTable();
            LoadData();
        }

        /// <summary>
        /// Appends a new empty scene under the next free key and rebuilds. At MAX_SCENE_NR scenes
        /// the message is shown instead.
        /// </summary>
        private void btnAddScene_Click(object sender, RoutedEventArgs e)
        {
            int key = GetNextSceneKey();
            if (key > -1)
            {
                _ActiveProject.Scenes.Add(new RCEdit.Core.Scene(key.ToString()));
                ReloadGridContent();

            }
            else if (key == -1)
            {
                MessageBox.Show(RCEdit.Properties.Resources.Scenes_TooManyScenes, RCEdit.Properties.Resources.InvalidOperation, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // LoadData re-runs SetStatusControl for every scene under the new setting.
                case "ShowWarnings":
                    ShowWarnings = WorkspaceOptions.Instance.ShowWarnings;
                    LoadData();
                    break;
                // Channel labels and scene rows are refreshed for the changed language.
                case "Language":
                    ReloadChannelNames();
                    LoadData();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Points the language editor at the scene of the newly active column, or at null. Only
        /// activation by keyboard moves focus into the cell's control: the first child of a value
        /// editor, or the name text box of a name control.
        /// </summary>
        private void mGrid_CellActivated(object sender, CellActivatedEventArgs e)
        {
            if (e.Cell.Field.Name.StartsWith("Scene"))
            {
                UpdateLanguageEditor(GetSceneFromField(e.Cell.Field.Index));
            }
            else
            {
                UpdateLanguageEditor(null);
            }
            if (IsClick)
            {
                IsClick = false;
            }
            else
            {
                Control ctrl = e.Cell.ConvertedValue as Control;
                if (null != ctrl)
                {
                    ctrl.Focus();
                    if (ctrl.GetType() == typeof(RCEdit.SchedulerEditors.ChannelValuesEditor))
                    {
                        if (((RCEdit.SchedulerEditors.ChannelValuesEditor)ctrl).StackCannelVals.Children.Count > 0)
                        {
                            ((RCEdit.SchedulerEditors.ChannelValuesEditor)ctrl).StackCannelVals.Children[0].Focus();
                        }
                    }

                    if (ctrl.GetType() == typeof(SceneNameControl))
                    {
                        if (((SceneNameControl)ctrl).sceneNamePannel.Children.Count > 1)
                        {
                            ((SceneNameControl)ctrl).sceneNamePannel.Children[1].Focus();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// During keyboard navigation a control with KeepFocus holds the cell. A value editor just
        /// cancels leaving it, and a name control moves focus to the next element and then cancels.
        /// Clicks are never blocked.
        /// </summary>
        private void mGrid_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            if (!IsClick)
            {
                Control ctrl = e.Cell.ConvertedValue as Control;
                if (null != ctrl)
                {
                    if (ctrl.GetType() == typeof(RCEdit.SchedulerEditors.ChannelValuesEditor))
                    {
                        if (((RCEdit.SchedulerEditors.ChannelValuesEditor)ctrl).KeepFocus)
                        {
                            e.Cancel = true;
                        }
                    }

                    if (ctrl.GetType() == typeof(SceneNameControl))
                    {
                        if (((SceneNameControl)ctrl).KeepFocus)
                        {
                            mGrid.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        #endregion

    }
}
