using Butler.CustomLocalization.GUI;
using Butler.GUI.WPF.ParameterDialog;
using Butler.Library.CustomLocalization;
using Butler.Project.eib;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using RCEdit.Core;
using RCEdit.Persistence;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RCEdit.Controls
{
    /// <summary>
    /// Show the list of requested channels, and allow the configuration
    /// Channel name and configuration type.  Also if the configuration 
    /// is opened, the appropriate details will appear to allow for
    /// the configuration of the channel and its options.
    /// </summary>
    public partial class Channels : UserControl
    {
        /// <summary>
        /// Channel value that marks a channel as unused. ActivateChannel(Channel) never checks a
        /// channel whose Value equals it, and chk_Click unchecks such a channel again right after
        /// the user activates it.
        /// </summary>
        private static string UNUSED_CHANNEL_VALUE = "0";

        /// <summary>
        /// Grid to display channels in.
        /// </summary>
        private XamDataGrid mGrid = null;
        private DataTable mDataTable = null;
        /// <summary>
        /// Starts true, so the first Loaded event is swallowed and data is loaded only from the
        /// second Loaded onward. Subscriptions made in UserControl_Loaded are removed in
        /// UserControl_Unloaded, so they are never doubled across reloads.
        /// </summary>
        private bool _IgnoreLoaded = true;

        /// <summary>
        /// Makes sure RoomControllerEditor.ParametersMapping is called only once over the control's
        /// lifetime, even though Loaded can fire again after every Unloaded.
        /// </summary>
        private bool _IsLoadedFlag = false;
        private Project _ActiveProject;
        /// <summary>
        /// Either a Channel or a DeviceParameter. It decides how langEditor_ItemUpdated reads an
        /// edited localized value: as a channel name, or as a text parameter value.
        /// </summary>
        private object _languageEditorTarget;

        /// <summary>
        /// Flag to check if current channel
        /// active property needs changing
        /// </summary>
        private bool _IsCurrentChannelActive = false;

        /// <summary>
        /// Flag to check if the parameters 
        /// values should be preserved
        /// </summary>
        private bool _SaveParameterValues = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Channels()
        {
            this.InitializeComponent();

            // The grid is created in code, not in XAML, and placed in column 0 of contentGrid next
            // to the language and parameter editors. Its events are hooked up here, before
            // InitializeDataTable, so the first FieldLayoutInitialized is not missed.
            mGrid = new XamDataGrid();
            mGrid.GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;
            mGrid.AutoFit = true;
            contentGrid.Children.Add(mGrid);
            Grid.SetColumn(mGrid, 0);

            mGrid.FieldLayoutInitialized += mGrid_FieldLayoutInitialized;
            mGrid.SelectedItemsChanged += mGrid_SelectedItemsChanged;
            mGrid.CellActivated += mGrid_CellActivated;
            mGrid.GotFocus += mGrid_GotFocus;
            mGrid.Sorting += mGrid_Sorting;
            mGrid.ExecutedCommand += mGrid_ExecutedCommand;
            mGrid.PreviewKeyDown += mGrid_PreviewKeyDown;

            // Tab out of the parameter editor hands focus back to the grid. See
            // ParamEditor_ExitOnTab.
            ParamEditor.ExitOnTab += ParamEditor_ExitOnTab;

            // Init table before binding it to control.
            InitializeDataTable();
        }

        /// <summary>
        /// Flag to show or hide warnings.
        /// </summary>
        public bool ShowWarnings
        {
            get;
            set;
        }

        #region Initialization

        /// <summary>
        /// Initialize data table. This function should be called before binding to control.
        /// </summary>
        private void InitializeDataTable()
        {
            mDataTable = new DataTable();

            // Column names are used as string keys throughout, in row["..."], Cells["..."] and
            // Fields["..."]. A rename has to be made in every one of those places. Each cell holds
            // a WPF control, not a plain value, and each control's Tag holds the Channel.
            DataColumn col = new DataColumn("Key", typeof(string));
            col.Caption = "#";
            col.ReadOnly = true;
            mDataTable.Columns.Add(col);

            col = new DataColumn("State", typeof(StateItemControl));
            col.Caption = RCEdit.Properties.Resources.State;
            col.ReadOnly = true;
            mDataTable.Columns.Add(col);

            col = new DataColumn("Name", typeof(TextBox));
            col.Caption = RCEdit.Properties.Resources.Name;
            mDataTable.Columns.Add(col);

            col = new DataColumn("Active", typeof(CheckBox));
            col.Caption = RCEdit.Properties.Resources.Active;
            mDataTable.Columns.Add(col);

            col = new DataColumn("ChannelType", typeof(Label));
            col.Caption = RCEdit.Properties.Resources.ChannelType;
            mDataTable.Columns.Add(col);
        }

        #endregion

        #region Data Management

        /// <summary>
        /// Load data into data table.
        /// </summary>
        private void LoadData()
        {
            bool isEditable =
                RCEdit.Core.WorkspaceOptions.Instance.IsPlugin
                || RCEdit.Core.WorkspaceOptions.ETSDevelopmentMode;

            // Set editability for the localization control.
            langEditor.IsEnabled = isEditable;

            // Assign the language collection to the language editor in order to
            // know the languages.
            langEditor.Languages = _ActiveProject.Languages;

            DataRow row;
            bool rowExists;
            string key;

            // Loop over project channels.
            foreach (Channel item in _ActiveProject.Channels)
            {
                // Subscribe to property changes, once: LoadData runs again on reloads
                item.PropertyChanged -= item_PropertyChanged;
                item.PropertyChanged += item_PropertyChanged;
                // Set to false only when a new row is built, so that only new rows are added to
                // mDataTable further down.
                rowExists = true;
                // Drops the first 8 characters of the channel key and uses the rest as the row key
                // shown in the "#" column. A key shorter than 8 characters makes Substring throw.
                key = item.Key.Substring(8);
                // Reuses the existing row when LoadData runs again (on project load or an options
                // change), so the controls and their event handlers are not created twice. rowExists
                // records whether the row already sits in the table.
                row = FindDataRow(key);

                if (null == row)
                {
                    rowExists = false;
                    row = mDataTable.NewRow();
                    row["Key"] = key;
                }

                // No need to check if new item has created or not, always
                // set value to its control.

                // Add state control to row.
                StateItemControl ctlState = row["State"] as StateItemControl;

                if (null == ctlState)
                {
                    ctlState = new StateItemControl();
                    row["State"] = ctlState;
                }

                // Every row control carries the Channel in its Tag. FindStateControl,
                // FindChannelType, GetCurrentSelectedChannel and the event handlers all rely on
                // this to map back to the channel.
                ctlState.Tag = item;

                // Refresh state items.
                SetStatusControl(item, ctlState);

                // Channel name.
                TextBox ctlName = row["Name"] as TextBox;
                if (null == ctlName)
                {
                    ctlName = new TextBox();
                    // Handlers are attached only when the control is first created. Reused
                    // controls already carry them, so LoadData can run many times without firing a
                    // handler more than once.
                    ctlName.LostFocus += txt_LostFocus;
                    ctlName.KeyDown += txt_KeyDown;
                    row["Name"] = ctlName;
                }

                // Name and Active can be edited only in plugin mode or in ETS development mode. In
                // every other mode these controls stay disabled.
                ctlName.IsEnabled = isEditable;
                ctlName.Tag = item;
                ctlName.Text = item.Name;

                // Active
                CheckBox chx = row["Active"] as CheckBox;
                if (null == chx)
                {
                    chx = new CheckBox();
                    chx.PreviewMouseDown += chk_PreviewMouseDown;
                    chx.Click += chk_Click;
                    row["Active"] = chx;
                }

                chx.IsEnabled = isEditable;
                chx.Tag = item;
                // Setting IsChecked from code raises no Click event. That is why refreshing the
                // grid does not go through the in-use confirmation in chk_Click.
                chx.IsChecked = item.IsActive;

                // Channel mode type.
                Label lblType = row["ChannelType"] as Label;
                if (null == lblType)
                {
                    lblType = new Label();
                    row["ChannelType"] = lblType;
                }

                lblType.Content = item.ValueDisplay;
                lblType.Tag = item;

                // Add rows to data table
                if (!rowExists)
                {
                    // A new row is added only after all its cells are filled, so the grid never
                    // shows a half-built row.
                    mDataTable.Rows.Add(row);
                }
            }

            // Bind data table to grid.
            mGrid.DataSource = mDataTable.DefaultView;

            // Must come after the DataSource is bound, so that text parameters shown in
            // ParamEditor pick up the values of the current language.
            RefreshLocalizedParameters();
        }

        /// <summary>
        /// Find a data row by a key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private DataRow FindDataRow(string key)
        {
            // A linear search on the string key. row["Key"] is a string, so Equals compares
            // values. Returns null when no row matches.
            foreach (DataRow row in mDataTable.Rows)
            {
                if (row["Key"].Equals(key))
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// Activate spesified channel (check it as active)
        /// </summary>
        /// <param name="channel"></param>
        private void ActivateChannel(Channel channel)
        {
            // A channel whose type value is still unused is not checked automatically when its
            // name or type is edited.
            if (!channel.Value.Equals(UNUSED_CHANNEL_VALUE))
            {
                ActivateChannel(channel, true);
            }
        }

        /// <summary>
        /// Activate/deactivate specified channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="isActive"></param>
        private void ActivateChannel(Channel channel, bool isActive)
        {
            CheckBox chx;

            // Looks for the checkbox whose Tag is this exact Channel instance and stops at the
            // first match. Both the checkbox and the channel model are updated, so the two stay in
            // step. Nothing happens if no row matches.
            foreach (Record row in mGrid.Records)
            {
                chx = (CheckBox)((DataRecord)row.UltimateParentRecord).Cells["Active"].Value;

                if (null != chx && null != (chx.Tag as Channel))
                {
                    if (channel == (chx.Tag as Channel))
                    {
                        chx.IsChecked = isActive;
                        channel.IsActive = isActive;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Set channel status control.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="ctrl"></param>
        private void SetStatusControl(Channel channel, StateItemControl ctrl)
        {
            if (null == channel)
            {
                return;
            }

            if (null == ctrl)
            {
                // Callers that do not have the control at hand pass null here, and the control is
                // looked up by channel. The method returns quietly if none is found, for example
                // before LoadData has run.
                ctrl = FindStateControl(channel);
            }

            if (null == ctrl)
            {
                return;
            }

            ItemStatus status = ItemStatus.Ok;
            string message = "";

            if (ShowWarnings)
            {
                bool isError;

                // Inactive channels, and all channels when ShowWarnings is false, always show Ok
                // with an empty message.
                if (channel.IsActive.Value)
                {
                    // message is reset by IsChannelNameValid (out) and then extended by
                    // IsAlarmChannelValid (ref). This call therefore has to come first, or the
                    // alarm messages would be lost.
                    if (!IsChannelNameValid(channel, out isError, out message))
                    {
                        if (isError)
                        {
                            status = SetStatus(status, ItemStatus.Error);
                        }
                        else
                        {
                            status = SetStatus(status, ItemStatus.Warning);
                        }
                    }
                    if (channel.IsAlarmChannel)
                    {
                        if (!IsAlarmChannelValid(channel, out isError, ref message))
                        {
                            if (isError)
                            {
                                status = SetStatus(status, ItemStatus.Error);
                            }
                            else
                            {
                                status = SetStatus(status, ItemStatus.Warning);
                            }
                        }
                    }
                }
            }

            ctrl.SetStatusControl(status, message);
        }

        /// <summary>
        /// Deciding final channel status.
        /// </summary>
        /// <param name="oldStatus"></param>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        private ItemStatus SetStatus(ItemStatus oldStatus, ItemStatus newStatus)
        {
            // Severity only ever rises: None < Ok < Warning < Error. For example Ok+Warning gives
            // Warning, Warning+Ok gives Warning, and Error+anything gives Error.
            switch (oldStatus)
            {
                case ItemStatus.None:
                    return newStatus;
                case ItemStatus.Ok:
                    if (newStatus == ItemStatus.Error || newStatus == ItemStatus.Warning)
                    {
                        return newStatus;
                    }
                    else
                    {
                        return oldStatus;
                    }
                case ItemStatus.Warning:
                    if (newStatus == ItemStatus.Error)
                    {
                        return newStatus;
                    }
                    else
                    {
                        return oldStatus;
                    }
                case ItemStatus.Error:
                    return oldStatus;
            }

            return newStatus;
        }

        /// <summary>
        /// Find data row indexed by channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        private StateItemControl FindStateControl(Channel channel)
        {
            StateItemControl ctrl;

            foreach (DataRow row in mDataTable.Rows)
            {
                // Assumes every row's State cell holds a StateItemControl whose Tag is a Channel,
                // which is how LoadData fills it.
                ctrl = (StateItemControl)row["State"];

                if ((Channel)ctrl.Tag == channel)
                {
                    return ctrl;
                }
            }

            return null;
        }

        /// <summary>
        /// Find data row indexed by channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        private Label FindChannelType(Channel channel)
        {
            Label lbl;

            foreach (DataRow row in mDataTable.Rows)
            {
                lbl = (Label)row["ChannelType"];

                if ((Channel)lbl.Tag == channel)
                {
                    return lbl;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the currently selected channel.
        /// </summary>
        /// <returns></returns>
        private Channel GetCurrentSelectedChannel()
        {
            Channel current = null;
            Record row = mGrid.ActiveRecord;

            if (null != row)
            {
                // Reaches the channel through the Active checkbox's Tag on the top-level record.
                // Returns null when no record is active.
                current = (Channel)((CheckBox)((DataRecord)row.UltimateParentRecord).Cells["Active"].Value).Tag;
            }

            return current;
        }

        /// <summary>
        /// Check AlarmType in Alarm Channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool IsAlarmChannelValid(Channel channel, out bool error, ref string message)
        {
            error = false;

            bool result = true;

            GenerationErrorHandler gehErros = channel.GetAlarmChannelErrors();

            result = (gehErros.Count == 0);

            if (!result)
            {
                error = gehErros.IsError;
                // Adds a newline only when message already holds text, so that name and alarm
                // messages are joined one per line.
                message += ("".Equals(message) ? "" : "\n");
                message += gehErros.FormatErrors(true);
            }
            
            return result;
        }

        /// <summary>
        /// Check channel name for all of the languages.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool IsChannelNameValid(Channel channel, out bool error, out string message)
        {
            // message and error are always reset here. The caller counts on this before it appends
            // alarm messages.
            message = "";
            error = false;

            bool result = true;
            string key;
            string name;

            foreach (Language item in _ActiveProject.Languages)
            {
                // Only active languages are checked. A missing name gives a warning, because error
                // stays false unless some other check in the same loop sets it.
                if (item.IsActive)
                {
                    if (string.IsNullOrEmpty(channel.GetName(item.Id)))
                    {
                        result = false;
                        message += ("".Equals(message) ? "" : "\n");
                        message += item.DisplayName + RCEdit.Properties.Resources.Channels_State_NoChannelName;
                    }
                    else
                    {
                        // Refuse colliding channel name of the same generation.
                        key = item.Id;
                        name = channel.GetName(key);

                        // Check applicaton's maximum length for name.
                        if (name.Length > 50)
                        {
                            error = true;
                            result = false;
                            message += ("".Equals(message) ? "" : "\n");
                            message += item.DisplayName + RCEdit.Properties.Resources.Channels_State_TooManyCharacters + 50;
                        }

                        // Check text length - eibPort symbol table limitation.
                        if (!Project.ActiveProject.ActiveSkin.CheckTextLength(name))
                        {
                            result = false;
                            message += ("".Equals(message) ? "" : "\n");
                            message += item.DisplayName + RCEdit.Properties.Resources.Channels_State_NameTooLong;
                        }

                        // Duplicate not allowed
                        foreach (Channel c in _ActiveProject.Channels)
                        {
                            // A name is a duplicate only if it matches the same language's name of
                            // another channel that is active. The first clash is reported once per
                            // language.
                            if (c.IsActive == false ||
                                c == channel)
                            {
                                // Inactive channels are not considered,
                                // not inspect "channel" itself.
                                continue;
                            }

                            if (name.Equals(c.GetName(key)))
                            {
                                error = true;
                                result = false;
                                message += ("".Equals(message) ? "" : "\n");
                                message += item.DisplayName + RCEdit.Properties.Resources.Channels_State_DuplicateChannelName;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region UI Events

        /// <summary>
        /// On control loaded event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_IgnoreLoaded)
            {
                _IgnoreLoaded = false;
            }
            else
            {
                // Memorize current state, before loading data
                // as at this point, langEditor is called and
                // it changes some modifyers.
                Project.ActiveProject.Modifiers.SaveState();

                // Update some settings.
                ShowWarnings = WorkspaceOptions.Instance.ShowWarnings;
                // The project is captured once here and replaced only by
                // ProjectLoad_ProjectLoaded. Calls made through Project.ActiveProject read
                // whatever project is current at the time.
                _ActiveProject = Project.ActiveProject;

                // Fill data.
                LoadData();

                // Subscribe to ProjectLoaded event.
                ProjectLoad.ProjectLoaded += ProjectLoad_ProjectLoaded;

                // Subscribe to track property changes on options.
                WorkspaceOptions.Instance.PropertyChanged += Instance_PropertyChanged;

                // subscribe to localization change event to refresh channel status.
                langEditor.ItemUpdated += langEditor_ItemUpdated;

                // Sort data.
                mGrid.Records.RefreshSort();

                // If the data source contains records, set the ActiveRecord to the first one.
                if (mGrid.RecordManager.Sorted.Count > 0)
                {
                    // Activates the first cell in sorted order. IsSelected is cleared and set
                    // again so that selection-changed logic runs even when the cell was already
                    // selected, and the editors then show the first channel.
                    mGrid.ActiveCell = mGrid.RecordManager.Sorted[0].Cells[0];

                    if (mGrid.ActiveCell.IsSelected)
                    {
                        mGrid.ActiveCell.IsSelected = false;
                    }

                    mGrid.ActiveCell.IsSelected = true;
                }

                // Monitor parameter collection changes.
                Persistence.Library.Instance.ETSDevice.TopParameters.CollectionChanged += TopParameters_CollectionChanged;

                // Map parameter editor to RoomControllerEditor
                if (!_IsLoadedFlag)
                {
                    // A one-time mapping of this ParamEditor into RoomControllerEditor.
                    // _IsLoadedFlag stops it from running again on later Loaded events.
                    RoomControllerEditor.ParametersMapping(ParamEditor);
                    _IsLoadedFlag = true;
                }

                // Reset active project modifier states to what
                // it were before this control loaded.
                Project.ActiveProject.Modifiers.ResetToSavedState();
            }
        }

        /// <summary>
        /// On control unload event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Mirrors every subscription made in UserControl_Loaded, so that a control that is
            // unloaded and reloaded does not handle each event twice. Per-channel PropertyChanged
            // handlers are not removed here.
            ProjectLoad.ProjectLoaded -= ProjectLoad_ProjectLoaded;

            WorkspaceOptions.Instance.PropertyChanged -= Instance_PropertyChanged;

            langEditor.ItemUpdated -= langEditor_ItemUpdated;

            Persistence.Library.Instance.ETSDevice.TopParameters.CollectionChanged -= TopParameters_CollectionChanged;
        }

        /// <summary>
        /// Pressing tab on the values list will move focus back into the grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamEditor_ExitOnTab(object sender, EventArgs e)
        {
            mGrid.Focus();

            // Tabbing on past the last column wraps to the first cell displayed in the grid. From
            // any other column, Tab just moves to the next cell.
            if (mGrid.ActiveCell.Field.Name.Equals("ChannelType"))
            {
                if (mGrid.ActiveCell.Record.Index == mGrid.ActiveCell.DataPresenter.Records.Count - 1)
                {
                    mGrid.ExecuteCommand(DataPresenterCommands.CellFirstDisplayed);
                }
                else
                {
                    mGrid.ExecuteCommand(DataPresenterCommands.CellNextByTab);
                }
            }
        }

        /// <summary>
        /// Limit cell navigation using the keyboard to only the fields that the user can edit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mGrid_ExecutedCommand(object sender, ExecutedCommandEventArgs e)
        {
            // From ChannelType, Tab leaves the grid and moves focus on, which reaches the editors
            // on the right. Cells that cannot be edited are skipped. If no next cell exists,
            // navigation wraps to the first one.
            if (e.Command == DataPresenterCommands.CellNextByTab ||
                e.Command == DataPresenterCommands.CellFirstDisplayed)
            {
                if (mGrid.ActiveCell.Field.Name.Equals("ChannelType"))
                {
                    mGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (false.Equals(mGrid.ActiveCell.Field.Settings.AllowEdit))
                {
                    if (!mGrid.ExecuteCommand(DataPresenterCommands.CellNextByTab))
                    {
                        mGrid.ExecuteCommand(DataPresenterCommands.CellFirstDisplayed);
                    }
                }
            }

            if (e.Command == DataPresenterCommands.CellPreviousByTab ||
                e.Command == DataPresenterCommands.CellLastDisplayed)
            {
                // Shift+Tab from the Key column leaves the grid backwards. Otherwise cells that
                // cannot be edited are skipped, wrapping to the last cell displayed.
                if (mGrid.ActiveCell.Field.Name.Equals("Key"))
                {
                    mGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else if (false.Equals(mGrid.ActiveCell.Field.Settings.AllowEdit))
                {
                    if (!mGrid.ExecuteCommand(DataPresenterCommands.CellPreviousByTab))
                    {
                        mGrid.ExecuteCommand(DataPresenterCommands.CellLastDisplayed);
                    }
                }
            }
        }

        /// <summary>
        /// Update editors to display recently clicked on textparameter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamEditor_ParameterGotFocus(object sender, DevParametersEventArgs e)
        {
            // null means show the value without writing it. Only ParamEditor_TextEntered passes a
            // new value to store.
            UpdateTextParametersEditors(e.Device, null);
        }

        /// <summary>
        /// Update editors to display recently modified textparameter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamEditor_TextEntered(object sender, DevParamNewValueEventArgs e)
        {
            UpdateTextParametersEditors(e.Device, e.TextValue);

            // The status is refreshed after the value is written, because a text parameter can
            // affect channel validation.
            SetStatusControl(GetCurrentSelectedChannel(), null);
        }

        /// <summary>
        /// Pre-process modified textparameter and send language values to language editor and parameter editor.
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="modifiedVal"></param>
        private void UpdateTextParametersEditors(DeviceParameter dev, string modifiedVal)
        {
            // format language editor and set values
            if (null != dev)
            {
                langEditor.Title = dev.Description;

                if (Project.ActiveProject != null)
                {
                    ETSParameter etsPar = Project.ActiveProject.GetEtsParameter(dev);

                    if (etsPar != null)
                    {
                        if (modifiedVal != null)
                        {
                            // The new text is written to the ETS parameter before its localized
                            // values reach langEditor, so the editor shows the value just entered.
                            etsPar.Value = modifiedVal;
                        }

                        // Once langEditor shows a parameter instead of a channel, language edits
                        // go to that parameter until a channel is selected again.
                        _languageEditorTarget = dev;

                        langEditor.Names = etsPar.LocalizedValue;

                        SetMaxLengthForStringValues(dev);
                    }
                }
            }
        }

        /// <summary>
        /// Limit localized string parameter to its MaxLength.
        /// </summary>
        /// <param name="device"></param>
        private void SetMaxLengthForStringValues(DeviceParameter device)
        {
            if (null == device)
            {
                return;
            }

            // Only String and Text parameters set MaxLength. For other types the length limit from
            // before stays in place.
            if (ParameterBaseType.String.Equals(device.Parameter.ParamType.BaseType) ||
                ParameterBaseType.Text.Equals(device.Parameter.ParamType.BaseType))
            {
                if (null != device.Parameter.ParamType.MaximumValue)
                {
                    int maximumValue = 0;

                    // If MaximumValue does not parse as an int, maximumValue stays 0 and
                    // langEditor.MaxLength is set to 0.
                    int.TryParse(device.Parameter.ParamType.MaximumValue.ToString(), out maximumValue);

                    langEditor.MaxLength = maximumValue;
                }
            }
        }

        /// <summary>
        /// Reflect localization changes done on language editor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void langEditor_ItemUpdated(object sender, ItemUpdatedEventArgs e)
        {
            LocalizedItem langItem = e.Item;

            if (null == langItem)
            {
                return;
            }

            string unifiedLanguageValue = e.Item.Value;

            Channel ch = _languageEditorTarget as Channel;

            // record is a channel
            if (null != ch)
            {
                // Only an edit in the active language is copied into the grid's Name textbox,
                // because that textbox shows the active-language name.
                if (langItem.LanguageKey.Equals(_ActiveProject.ActiveLanguage))
                {
                    // Update form UI.
                    DataRecord targetRow = mGrid.ActiveRecord as DataRecord;

                    if (null != targetRow)
                    {
                        TextBox txtName = (TextBox)targetRow.Cells["Name"].Value;

                        if (null != txtName)
                        {
                            txtName.Text = unifiedLanguageValue;
                        }
                    }
                }

                // Channel name (or other configurations) has changed,
                // Active this channel.
                Channel currentChannel = GetCurrentSelectedChannel();

                if (null != currentChannel)
                {
                    // Editing any language name checks the selected channel as active, unless its
                    // type value is still unused.
                    ActivateChannel(currentChannel);
                }
            }
            // record is an etsParameter
            else
            {
                DeviceParameter proParameter = _languageEditorTarget as DeviceParameter;

                if (null != proParameter)
                {
                    // Update form UI.
                    SetStatusControl(GetCurrentSelectedChannel(), null);

                    // set value
                    if (langItem.LanguageKey.Equals(_ActiveProject.ActiveLanguage))
                    {
                        // Only an edit in the active language changes the stored ETS parameter
                        // value. Edits in other languages are left to langEditor's own item.
                        Project.ActiveProject.SetETSParameterValue(proParameter, unifiedLanguageValue);
                        proParameter.Value = unifiedLanguageValue;
                    }

                    //check if text parameter values are totally filled
                    WorkspaceOptions.Instance.CheckParameterStatus();
                }
            }
        }

        /// <summary>
        /// Set optimized column width for grid columns.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Style should be assigned manually for non editable cells.
            Style style = new Style(typeof(CellValuePresenter));

            // One shared style centers the content of the Key and Active cells. Non-editable cells
            // do not take a style any other way.
            style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));

            // The fixed widths here are given as min = max, so AutoFit cannot resize these
            // columns. Name is the only column that is left flexible.
            mGrid.FieldLayouts[0].Fields["Key"].Settings.CellMaxWidth = 55;
            mGrid.FieldLayouts[0].Fields["Key"].Settings.CellMinWidth = 55;
            mGrid.FieldLayouts[0].Fields["Key"].Settings.CellValuePresenterStyle = style;
            // These AllowEdit=false settings are read by mGrid_ExecutedCommand to skip cells while
            // tabbing. The Active column is left editable so its checkbox can be reached.
            mGrid.FieldLayouts[0].Fields["Key"].Settings.AllowEdit = false;

            mGrid.FieldLayouts[0].Fields["Active"].Settings.CellMaxWidth = 60;
            mGrid.FieldLayouts[0].Fields["Active"].Settings.CellMinWidth = 60;
            mGrid.FieldLayouts[0].Fields["Active"].Settings.AllowResize = false;
            mGrid.FieldLayouts[0].Fields["Active"].Settings.CellValuePresenterStyle = style;

            mGrid.FieldLayouts[0].Fields["State"].Settings.CellMaxWidth = 60;
            mGrid.FieldLayouts[0].Fields["State"].Settings.CellMinWidth = 60;
            mGrid.FieldLayouts[0].Fields["State"].Settings.AllowEdit = false;

            mGrid.FieldLayouts[0].Fields["ChannelType"].Settings.CellMaxWidth = 130;
            mGrid.FieldLayouts[0].Fields["ChannelType"].Settings.CellMinWidth = 130;
            mGrid.FieldLayouts[0].Fields["ChannelType"].Settings.AllowEdit = false;

            // Set selection to single record.
            mGrid.FieldLayoutSettings.MaxSelectedRecords = 1;
            mGrid.FieldLayoutSettings.SelectionTypeRecord = SelectionType.Single;
            mGrid.FieldLayoutSettings.SelectionTypeCell = SelectionType.Single;
        }

        /// <summary>
        /// Update editors content.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Memorize most recent state
            Project.ActiveProject.Modifiers.SaveState();

            UpdateChannelEditors(GetCurrentSelectedChannel());

            // Set back to most recent state
            Project.ActiveProject.Modifiers.ResetToSavedState();
        }

        /// <summary>
        /// Update editors content.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            // No save and restore of modifier state happens here, unlike in the GotFocus and
            // CellActivated handlers.
            UpdateChannelEditors(GetCurrentSelectedChannel());
        }

        /// <summary>
        /// Update editors content.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mGrid_CellActivated(object sender, CellActivatedEventArgs e)
        {
            // Memorize previous state
            Project.ActiveProject.Modifiers.SaveState();

            UpdateChannelEditors(GetCurrentSelectedChannel());

            // Set focus on cell first.
            System.Windows.Controls.Control c = e.Cell.ConvertedValue as System.Windows.Controls.Control;

            if (null != c)
            {
                // Moves keyboard focus into the control inside the cell, so that typing or Space
                // reaches the TextBox or CheckBox directly.
                c.Focus();
            }

            // Reset from current state
            Project.ActiveProject.Modifiers.ResetToSavedState();
        }

        /// <summary>
        /// Suppress sorting event so that the layout does not change while
        /// rows are being updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mGrid_Sorting(object sender, SortingEventArgs e)
        {
            // Every sort requested through the UI is cancelled. The only ordering comes from
            // RefreshSort in UserControl_Loaded.
            e.Cancel = true;
        }

        /// <summary>
        /// Editors are updated.
        /// </summary>
        /// <param name="ch"></param>
        private void UpdateChannelEditors(Channel ch)
        {
            UpdateChannelEditors(ch, false);
        }

        /// <summary>
        /// Update editors.
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="langEditorOnly"></param>
        private void UpdateChannelEditors(Channel ch, bool langEditorOnly)
        {
            if (null != ch)
            {
                // The channel number shown in the title comes from Definition.Number, not from the
                // row key.
                langEditor.Title = RCEdit.Properties.Resources.Channel + " " + ch.Definition.Number.ToString();

                // Update editors with new selection set.
                langEditor.Names = ch.Names;

                _languageEditorTarget = ch;

                // Rename paths pass true, so ParamEditor keeps its current DataContext and the
                // parameter edits in progress are kept.
                if (false == langEditorOnly)
                {
                    ParamEditor.DataContext = ch.ETSTopParameter;
                }
            }
        }

        #endregion

        #region Channel Events

        /// <summary>
        /// On channel property changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A type change updates only that channel's label. If the label is not found,
            // FindChannelType returns null and the next line throws.
            if ("Value".Equals(e.PropertyName))
            {
                Channel channel = sender as Channel;

                if (null != channel)
                {
                    Label lbl = FindChannelType(channel);

                    lbl.Content = channel.ValueDisplay;
                }
            }

            // Refresh staus for all channels.
            foreach (Channel ch in _ActiveProject.Channels)
            {
                SetStatusControl(ch, null);
            }

            //if channel is active then refresh project encoders
            if ("IsActive".Equals(e.PropertyName))
            {
                // A channel that becomes active or inactive changes which encoders are valid.
                Project.ActiveProject.ConfigEncoderRefresh();
            }
        }

        #endregion

        #region CheckBox events


        /// <summary>
        /// Previosly selected channel's active property should change only
        /// if current active channel has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void mGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && mGrid.ActiveCell.Field.Name.Equals("Active"))
            {
                // Stores the state the checkbox is expected to reach after Space, so that
                // chk_Click can apply it once the change is confirmed. Assumes the Active cell
                // holds a CheckBox with a non-null IsChecked.
                _IsCurrentChannelActive = !((bool)((CheckBox)mGrid.ActiveCell.Value).IsChecked);
            }
        }

        /// <summary>
        /// Previosly selected channel's active property should change only
        /// if current active channel has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chk_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Captured before the toggle happens. chk_Click restores this intended value only
            // after the user confirms.
            _IsCurrentChannelActive = !((CheckBox)sender).IsChecked.Value;
        }

        /// <summary>
        /// Set channel active/inactive status (IsActive property).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chk_Click(object sender, RoutedEventArgs e)
        {
            Channel ch = (Channel)((CheckBox)sender).Tag;

            // Channels in use need confirmation. Once confirmed, or if the channel is not in use,
            // DeactivateChannelCleanUp runs before IsActive changes, and this happens for both
            // activation and deactivation.
            if (IsValueChangeConfirmed(ch, RCEdit.Properties.Resources.Channels_ChannelInUse))
            {
                ((CheckBox)sender).IsChecked = _IsCurrentChannelActive;
                ch.IsActive = ((CheckBox)sender).IsChecked;
            }
            else
            {
                ((CheckBox)sender).IsChecked = ch.IsActive;
            }

            // A channel whose type value is still unused cannot stay active. It is switched off
            // again straight away.
            if (ch.IsActive.Value && ch.Value.Equals(UNUSED_CHANNEL_VALUE))
            {
                ActivateChannel(ch, false);
            }
        }

        /// <summary>
        /// If channel has encoder(s), show warning message
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        private bool IsValueChangeConfirmed(Channel ch, string message)
        {
            if (null != ch)
            {
                if (!_ActiveProject.IsChannelUsed(ch) ||
                    MessageBox.Show(
                         string.Format(message, ch.Name),
                          RCEdit.Properties.Resources.Channels_ChannelUsed,
                          MessageBoxButton.OKCancel,
                          MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                {
                    Project.ActiveProject.DeactivateChannelCleanUp(ch);
                    return true;
                }
                return false;
            }

            return false;
        }

        #endregion

        #region TextBox events

        /// <summary>
        /// Lost focus, update channel name.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            ChannelNameRefresh((TextBox)sender, true);
        }

        /// <summary>
        /// Key down, update channel on return.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox txt = sender as TextBox;
            Channel ch = txt.Tag as Channel;

            if (e.Key == Key.Return)
            {
                ChannelNameRefresh(txt, true);
            }
            else
            {
                // Any key other than Return checks an inactive channel as active as soon as typing
                // starts, unless its type value is still unused.
                if (ch != null && ch.IsActive == false)
                {
                    ActivateChannel(ch);
                }
            }
        }

        /// <summary>
        /// Update channel name.
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="updateEditors"></param>
        private void ChannelNameRefresh(TextBox txt, bool updateEditors)
        {
            if (null != txt)
            {
                Channel ch = txt.Tag as Channel;

                if (null != ch)
                {
                    // An empty name does not activate the channel, but it is still saved below.
                    if (!string.IsNullOrEmpty(txt.Text))
                    {
                        // Ignore this part if text has not changed.
                        if (!ch.Name.Equals(txt.Text))
                        {
                            // Based on specifications, channel should be activated
                            // by its Name, Type,...
                            ActivateChannel(ch);
                        }
                    }

                    // Save name content.
                    // If null, Value of name can be null or
                    // only whitespaces and this is by specification.
                    ch.Name = txt.Text;

                    // A rename changes only the names shown in langEditor and leaves ParamEditor
                    // as it is.
                    if (updateEditors)
                    {
                        // Update channel name in language editor
                        UpdateChannelEditors(ch, true);
                    }
                }
            }
        }

        #endregion

        #region Functions related to window

        /// <summary>
        /// Triggered on any project load.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectLoad_ProjectLoaded(object sender, ProjectEventArgs e)
        {
            // Get ActiveProject and refresh data.
            _ActiveProject = e.Project;
            // LoadData reuses the rows whose keys still exist. Rows of channels that are no longer
            // in the new project are not removed.
            LoadData();

            // Set the ActiveRecord to the first one.
            if (null != mGrid.Records && mGrid.Records.Count > 0)
            {
                mGrid.ActiveRecord = mGrid.Records[0];

                // IsSelected is cleared and set again so that a selection-changed event is raised
                // even when the record was already selected. This refreshes the editors for the
                // new project.
                if (mGrid.ActiveRecord.IsSelected)
                {
                    mGrid.ActiveRecord.IsSelected = false;
                }

                mGrid.ActiveRecord.IsSelected = true;
            }
        }

        /// <summary>
        /// Property of WorkspaceOptions has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ShowWarnings":
                    ShowWarnings = WorkspaceOptions.Instance.ShowWarnings;
                    // LoadData is run again to rebuild the status controls with the new
                    // ShowWarnings value, and again for Language to reload the names of the active
                    // language.
                    LoadData();
                    break;
                case "Language":
                    LoadData();
                    break;
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Get localized parameter values the current language and display it.
        /// </summary>
        private void RefreshLocalizedParameters()
        {
            if (ParamEditor.DataContext != null)
            {
                TopParameter dat = ParamEditor.DataContext as TopParameter;

                if (dat != null)
                {
                    foreach (DeviceParameter value in dat.ValueParameters)
                    {
                        // Only Text and String parameters have localized values. Other parameter
                        // types are left as they are.
                        if (ParameterBaseType.Text.Equals(value.Parameter.ParamType.BaseType) ||
                            ParameterBaseType.String.Equals(value.Parameter.ParamType.BaseType))
                        {
                            ETSParameter etsPar = Project.ActiveProject.GetEtsParameter(value);

                            if (etsPar != null)
                            {
                                value.Value = etsPar.Value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load current language for content after parameter editor has loaded new data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshLocalizedParameters();
        }

        /// <summary>
        /// Event handler to react on load of the conditional parameters.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Conditional parameter groups are only of interest while a channel is selected.
            if (null == GetCurrentSelectedChannel())
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TopParameter tp in e.NewItems)
                    {
                        // load data as soon as the given parameter group is loaded
                        // needed in order to activate channel in case of content parameter group
                        if (GetCurrentSelectedChannel().Key.Equals(tp.Name))
                        {
                            ParamEditor.DataContext = tp;
                            _SaveParameterValues = true;

                            if (tp.ValueParameters != null)
                            {
                                // Removed before being added so that the handler is never attached
                                // twice when the same group is added again.
                                tp.ValueParameters.CollectionChanged -= ValueParameters_CollectionChanged;
                                tp.ValueParameters.CollectionChanged += ValueParameters_CollectionChanged;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Event handler to react on change of the conditional parameters' values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValueParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Parameter changes during a project load are not user edits. No confirmation is asked
            // and nothing is cached.
            if (Persistence.ProjectLoad.IsProjectLoading)
            {
                return;
            }

            ObservableCollection<DeviceParameter> ctrlSender = sender as ObservableCollection<DeviceParameter>;

            if (null == ctrlSender)
            {
                return;
            }

            Channel ch = GetCurrentSelectedChannel();

            if (ch == null)
            {
                return;
            }

            DeviceParameter dev = ch.GetETSParameterForChannelType(ctrlSender);

            // ch.Value is implicit set in the channel class
            // we need to pass the value in order to check
            // if we eberything is up to date
            if (null != dev)
            {
                string newChannelValue = dev.Value;

                // The change is handled only when the channel type parameter really differs from
                // ch.Value. A null value is ignored.
                if (null != newChannelValue && newChannelValue != ch.Value)
                {
                    if (IsValueChangeConfirmed(ch, RCEdit.Properties.Resources.Channels_ChannelTypeInUse))
                    {
                        ch.Value = newChannelValue;
                        // Applying an unused type value also clears the active checkbox. Any other
                        // value checks it.
                        ActivateChannel(ch, !ch.Value.Equals(UNUSED_CHANNEL_VALUE));
                    }
                    else
                    {
                        // rollback device parameters
                        Persistence.Library.Instance.ETSDevice.RollbackParameterValues();
                        _SaveParameterValues = false;
                    }
                }

                // The flag stays false after a cancel until a matching group is added again, so
                // later edits are not preserved until then.
                if (_SaveParameterValues)
                {
                    // save parameters values
                    ch.PreserveETSDependencyParameters(ctrlSender);
                    Persistence.Library.Instance.ETSDevice.CacheParameterValues();
                }

                // Refresh status.
                SetStatusControl(ch, null);
            }

            // Runs even when no channel type parameter was found.
            WorkspaceOptions.Instance.CheckParameterStatus(true);
        }

        #endregion
    }
}
