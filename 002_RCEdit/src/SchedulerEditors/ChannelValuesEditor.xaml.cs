/*
 * A WPF editor for one channel value. When it loads, it reads the channel from Tag and the
 * ChannelValue from DataContext, creating a ChannelValue if DataContext has none. It then fills a
 * stack panel with a usage checkbox and one value editor for each function the channel uses in the
 * scene. Which editor each function gets depends on its FunctionValueFormat. Edits in the child
 * controls write into the matching ChannelFunctionValue, tick the usage box if it was explicitly
 * unchecked, and raise ContentValueChanged. Loaded and Unloaded must pair up, because Loaded
 * subscribes the handlers and Unloaded removes them and clears the loaded flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RCEdit.Core;
using Butler.Library.Processors.GUI.Scheduler_GUI;
using RCEdit.Controls;
using Butler.Library.Processors.GUI.CommonControls;
using RCEdit.Persistence;
using log4net;

namespace RCEdit.SchedulerEditors
{
    /// <summary>
    /// Interaction logic for ChannelValuesEditor.xaml
    /// </summary>
    [EditorType(typeof(RCEdit.Core.ChannelValue))]
    public partial class ChannelValuesEditor : UserControl, ICustomEditor
    {
        /// <summary>
        /// One checkbox instance is created in the constructor and re-added to the panel on every
        /// build; its Width of 18 is subtracted from the space shared out in ResizeUserControl.
        /// </summary>
        private CheckBox mChkUsed;
        /// <summary>
        /// Set once a build completes so repeated Loaded events do nothing; Unloaded clears it so
        /// the next Loaded rebuilds the panel from scratch.
        /// </summary>
        private bool _IsLoaded = false;     
    
        #region Events

        /// <summary>
        /// Raised after any change the editor makes to the bound ChannelValue, including function
        /// values added during loading.
        /// </summary>
        public event EventHandler ContentValueChanged;

        #endregion

        #region Contructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelValuesEditor"/> class.
        /// </summary>
        public ChannelValuesEditor()
        {
            this.InitializeComponent();
            // Defaults: the usage checkbox stays hidden and all new values count as used unless a
            // caller sets IsUsageCheckVisible to true before the control loads.
            this.IsUsageCheckVisible = false;
            this.KeepFocus = true;
            this.mChkUsed = new CheckBox();
            this.mChkUsed.Width = 18;
            this.mChkUsed.FlowDirection = FlowDirection.RightToLeft;
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>The values.</value>
        public ChannelValue Values
        {
            get { return this._Values; }
            set { this._Values = value; }
        }

        /// <summary>
        /// Read during loading and resizing, so changing it after the control has loaded does not
        /// rebuild or re-layout the panel.
        /// </summary>
        public bool IsUsageCheckVisible
        {
            get { return this._IsUsageCheckVisible; }
            set { this._IsUsageCheckVisible = value; }
        }

        /// <summary>
        /// Set by the Tab handler: true when focus moved to a following child inside this editor,
        /// false when there was no focusable next child.
        /// </summary>
        public bool KeepFocus
        {
            get
            {
                return _KeepFocus;
            }
            set
            {
                _KeepFocus = value;
            }
        }

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Guard against a second build while the control is still loaded; without it the
            // checkbox handlers would be subscribed twice.
            if (this._IsLoaded)
                return;

            // Modifier state is saved before the build and restored after it on both paths that
            // reach the functions lookup.
            Project.ActiveProject.Modifiers.SaveState();
            StackCannelVals.Children.Clear();

            // Tag must hold the Channel being edited; without one the panel stays empty.
            RCEdit.Core.Channel channel = this.Tag as RCEdit.Core.Channel;
            if (null == channel)
                return;

            ChannelValue chVal = this.DataContext as ChannelValue;

            // With no ChannelValue supplied, a new one is created for this channel key and set as
            // DataContext; it counts as used at once when the usage box is hidden.
            if (chVal == null)
            {
                chVal = new ChannelValue();
                chVal.ChannelKey = channel.Key;
                if (!this.IsUsageCheckVisible)
                    chVal.IsUsed = true;

                this.DataContext = chVal;
            }

            if (!this.IsUsageCheckVisible)
                mChkUsed.Visibility = Visibility.Collapsed;

            // The checkbox carries its ChannelValue in Tag so the shared Checked/Unchecked handler
            // knows what to update.
            mChkUsed.IsChecked = chVal.IsUsed;
            mChkUsed.Tag = chVal;
            StackCannelVals.Children.Add(mChkUsed);

            mChkUsed.Checked += new System.Windows.RoutedEventHandler(mChkUsed_Checked);
            mChkUsed.Unchecked += new System.Windows.RoutedEventHandler(mChkUsed_Checked);
            
            ObservableCollection<RCEdit.Core.Function> functions = channel.GetFunctionsUsedInScene();
            if (functions == null)
            {
                // Loaded and restored like a row with functions, so a later Loaded builds nothing twice.
                _IsLoaded = true;
                Project.ActiveProject.Modifiers.ResetToSavedState();
                return;
            }

            // Set when a function value has to be created, so listeners learn that the model grew
            // while loading.
            bool hasChanged = false;
            foreach (RCEdit.Core.Function function in functions)
            {
                
                RCEdit.Core.FunctionValueFormat format = RCEdit.Persistence.Library.Instance.GetFunctionValueFormat(function.TypeKey);
                string fctKey = function.Key;
                ChannelFunctionValue fctVal = null;

                if (null == chVal.FunctionValues)
                    chVal.FunctionValues = new ObservableCollection<ChannelFunctionValue>();

                // Looks up an existing value for this function by key; the first match wins.
                foreach (ChannelFunctionValue cfv in chVal.FunctionValues)
                {
                    if (fctKey.Equals(cfv.FunctionKey))
                    {
                        fctVal = cfv;
                        break;
                    }
                }

                // A function with no stored value gets a new entry; its Val starts at "0" only
                // when the usage box is hidden, otherwise it is left unset.
                if (null == fctVal)
                {
                    fctVal = new ChannelFunctionValue();
                    fctVal.FunctionKey = function.Key;
                    
                    if (!this.IsUsageCheckVisible)
                    {
                        fctVal.Val = "0";

                    }
                    chVal.FunctionValues.Add(fctVal);
                    hasChanged = true;
                }

               

              
                // NameFormat is used as a format string with the channel name as argument {0}.
                string tooltip = string.Format(function.NameFormat, channel.Name);

                this.CreateEditValueControl(format, fctVal, tooltip);//new value editor control


            }
            // Subscribed here and removed in Unloaded; reaching this point requires a non-null
            // function list.
            this.KeyDown += new KeyEventHandler(ChannelValuesEditor_KeyDown);
            if (hasChanged)
                this.RaiseContentValueChanged(EventArgs.Empty);

            // ActualWidth is used so the new editors get their widths right away, without waiting
            // for a SizeChanged event.
            ResizeUserControl(this.ActualWidth);
            _IsLoaded = true;
            Project.ActiveProject.Modifiers.ResetToSavedState();
        }

        /// <summary>
        /// Tab moves focus from the child holding keyboard focus to the next child in the panel.
        /// The event is not marked handled.
        /// </summary>
        void ChannelValuesEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                // Example: focus is in child 1 of 3. If child 2 is focusable, it gets focus and
                // KeepFocus becomes true. If child 2 is not focusable, or child 1 was the last
                // child, KeepFocus becomes false.
                for (int u = 0; u < this.StackCannelVals.Children.Count; u++)
                {
                    if (StackCannelVals.Children[u].IsKeyboardFocusWithin)
                    {
                        if (u + 1 < this.StackCannelVals.Children.Count)
                        {
                            if (StackCannelVals.Children[u + 1].Focusable)
                            {
                                StackCannelVals.Children[u + 1].Focus();
                                this.KeepFocus = true;
                                break;
                            }

                            this.KeepFocus = false;
                        }
                        else
                        {
                            this.KeepFocus = false;
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked, so IsChecked.Value is true or false here and is
        /// copied to IsUsed.
        /// </summary>
        void mChkUsed_Checked(object sender, RoutedEventArgs e)
        {
            this.AssignUsedValue((ChannelValue)((CheckBox)sender).Tag, ((CheckBox)sender).IsChecked.Value);
        }

        /// <summary>
        /// Handles the Unloaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the handlers added in Loaded and resets the flag, so a re-load rebuilds the
            // children and subscribes the handlers again.
            this.mChkUsed.Checked -= new System.Windows.RoutedEventHandler(mChkUsed_Checked);
            this.mChkUsed.Unchecked -= new System.Windows.RoutedEventHandler(mChkUsed_Checked);
            this.KeyDown -= new KeyEventHandler(ChannelValuesEditor_KeyDown);
            this._IsLoaded = false;
           
        }

        /// <summary>
        /// Handles the SelectionChanged event of the sw control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void sw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The box is ticked only when it is explicitly false, not when it is indeterminate.
            // Ticking it fires Checked, which sets IsUsed and raises the event once. The line
            // after raises it a second time.
            if (!this.mChkUsed.IsChecked.GetValueOrDefault() && this.mChkUsed.IsChecked.HasValue)
                this.mChkUsed.IsChecked = true;

            this.RaiseContentValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Handles the TextChanged event of the mEditorValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void mEditorValue_TextChanged(object sender, EventArgs e)
        {
            #region Methods
            // Each editor's Tag holds the ChannelFunctionValue it edits, set in
            // CreateEditValueControl.
            ChannelFunctionValue fctVal = (ChannelFunctionValue)((EditorValueControl)sender).Tag;

            // Non-empty text is stored and marks the channel value as used. Cleared text sets Val
            // to null and leaves the usage box as it is.
            if (!string.IsNullOrEmpty(((EditorValueControl)sender).TextValue))
            {
                fctVal.Val = ((EditorValueControl)sender).TextValue;
                if (!this.mChkUsed.IsChecked.GetValueOrDefault() && this.mChkUsed.IsChecked.HasValue)
                    this.mChkUsed.IsChecked = true;
            }
            else
            {
                fctVal.Val = null;
            }

            this.RaiseContentValueChanged(EventArgs.Empty);
            #endregion
        }

        /// <summary>
        /// Handles the ValueChanged event of the numUpDwn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        void numUpDwn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Val itself is not written here; the TwoWay binding set in CreateNumericUpDown keeps
            // it in step. This handler only manages the usage box and the event.
            ChannelFunctionValue fctVal = (ChannelFunctionValue)((NumericUpDown)sender).Tag;

            if (!string.IsNullOrEmpty(((NumericUpDown)sender).Value))
            {
                if (!this.mChkUsed.IsChecked.GetValueOrDefault() && this.mChkUsed.IsChecked.HasValue)
                    this.mChkUsed.IsChecked = true;
            }

            this.RaiseContentValueChanged(EventArgs.Empty);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ResizeUserControl(e.NewSize.Width);
        }

        #endregion

        #region ValueControl

        /// <summary>
        ///  Creates the edit value control.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="value">The value.</param>
        /// <param name="tooltip">The tooltip.</param>
        private void CreateEditValueControl(FunctionValueFormat format, ChannelFunctionValue value, string tooltip)
        {
            #region Method

            // List formats get a SwitchControl that reads its choices from the format through
            // DataContext.
            if (format != null && FunctionValueEditorType.List.Equals(format.EditorType))
            {
                SwitchControl lst = new SwitchControl();
                lst.Tag = value;
                lst.DataContext = format;
                if (!string.IsNullOrEmpty(tooltip))
                    lst.ToolTip = tooltip;

                lst.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(sw_SelectionChanged);
                this.StackCannelVals.Children.Add(lst);
            }
            else
            {
               
                // A floating-point format naming both a min and a max dependency takes its bounds
                // from the channel's device parameters. If a parameter is not found, it falls
                // through to the text editor below.
                if (format != null && FunctionValueEditorType.FloatingPointNumber.Equals(format.EditorType)
                    && !string.IsNullOrEmpty(format.DependencyMin) && !string.IsNullOrEmpty(format.DependencyMax))
                {
                    RCEdit.Core.Channel ch = this.Tag as RCEdit.Core.Channel;
                    if (null != ch)
                    {
                        // One parameter named twice supplies both bounds from its type's minimum
                        // and maximum. Two different names use each parameter's current Value as
                        // min and max.
                        if (format.DependencyMin.Equals(format.DependencyMax))
                        {
                            Butler.Project.eib.DeviceParameter paramAtt = ch.GetDevParameter(format.DependencyMin);
                            if (null != paramAtt)
                            {
                                this.CreateNumericUpDown(paramAtt.Parameter.ParamType.MinimumValue, paramAtt.Parameter.ParamType.MaximumValue, paramAtt.Parameter.ParamType.Hint, value, tooltip);
                                return;
                            }
                        }
                        else
                        {
                            Butler.Project.eib.DeviceParameter paramAttMin = ch.GetDevParameter(format.DependencyMin);
                            Butler.Project.eib.DeviceParameter paramAttMax = ch.GetDevParameter(format.DependencyMax);
                            if (paramAttMin != null && paramAttMax != null)
                            {
                                this.CreateNumericUpDown(paramAttMin.Value, paramAttMax.Value, paramAttMin.Parameter.ParamType.Hint, value, tooltip);
                                return;

                            }
                        }


                    }
                }

                RCEdit.Controls.EditorValueControl editControl;
                // Without a format, the text editor gets an empty value format and the range 0 to
                // 100.
                if (format == null)
                {//no format specified, leave editor editable
                    editControl = new EditorValueControl("", 0, 100);
                }
                else
                {
                    editControl = new EditorValueControl(format.ValueFormat, format.Min, format.Max);
                }
                editControl.Tag = value;
                if (!string.IsNullOrEmpty(tooltip))
                    editControl.ToolTip = tooltip;

                // The editor starts with the stored value shown as text, if there is one.
                if (null != value.Val)
                    editControl.TextValue = value.Val.ToString();

                editControl.TextChanged += new EditorEventHandler(mEditorValue_TextChanged);

                this.StackCannelVals.Children.Add(editControl);
            }
            #endregion
        }

        /// <summary>
        /// Creates the numeric up DWN.
        /// </summary>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        /// <param name="hint">The hint, e.g. "DecimalPlaces=2".</param>
        /// <param name="chFctValue">The value.</param>
        /// <param name="tooltip">The tooltip.</param>
        private void CreateNumericUpDown(object min, object max, string hint, ChannelFunctionValue chFctValue, string tooltip)
        {
            #region Method

            // Builds a NumericUpDown bounded by min and max; a null bound leaves the control's
            // default in place.
            Butler.Library.Processors.GUI.CommonControls.NumericUpDown numUpDwn = new Butler.Library.Processors.GUI.CommonControls.NumericUpDown();
            if (null != min)
                numUpDwn.Minimum = min.ToString();

            if (null != max)
                numUpDwn.Maximum = max.ToString();

            if (!string.IsNullOrEmpty(hint))
            {
                // Only the "DecimalPlaces=" hint is read. For example, "DecimalPlaces=2" gives 2
                // decimal places; an unparsable number gives 0 because TryParse outputs 0 when it
                // fails.
                if (hint.StartsWith("DecimalPlaces="))
                {
                    int val;
                    int.TryParse(hint.Replace("DecimalPlaces=", ""), out val);
                    numUpDwn.DecimalPlaces = val;
                }
            }
            numUpDwn.Background = Brushes.White;
            // The TwoWay binding on Val lets the control write edits directly into the function
            // value.
            Binding binding = new System.Windows.Data.Binding("Val");
            binding.Source = chFctValue;
            binding.Mode = BindingMode.TwoWay;
            numUpDwn.SetBinding(NumericUpDown.ValueProperty, binding);
            // After binding, the control's current Value is copied back into Val so both start
            // with the same value.
            chFctValue.Val = numUpDwn.Value;

            if (!string.IsNullOrEmpty(tooltip))
                numUpDwn.ToolTip = tooltip;

            numUpDwn.Tag = chFctValue;
            numUpDwn.ValueChanged += new RoutedPropertyChangedEventHandler<string>(numUpDwn_ValueChanged);
            // Each numeric editor gets TabIndex 1.
            numUpDwn.TabIndex = 1;
            this.StackCannelVals.Children.Add(numUpDwn);
            #endregion
        }

        /// <summary>
        /// Assigns the used value.
        /// </summary>
        /// <param name="cv">The cv.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private void AssignUsedValue(ChannelValue cv, bool value)
        {
            #region Method

            // A checkbox whose Tag holds no ChannelValue changes nothing and raises no event.
            if (null == cv)
                return;

            cv.IsUsed = value;
            this.RaiseContentValueChanged(EventArgs.Empty);

            #endregion

        }
        #endregion

        /// <summary>
        /// Resizes the user control.
        /// </summary>
        /// <param name="width">The width.</param>
        private void ResizeUserControl(double width)
        {
            // The loop skips the usage checkbox, and the divisor is Count-1. The checkbox is
            // always in the panel after loading, even when collapsed, so the remaining children
            // share the width.
            if (this.StackCannelVals.Children.Count == 0)
                return;
            
            // Example: width 300, visible checkbox of 18, and 3 editors give (300-18)/3 = 94 each;
            // with the box hidden each gets 300/3 = 100.
            if (width > 0)
            {
                double tmpWidth;
                if(!this.IsUsageCheckVisible)
                    tmpWidth = width / (this.StackCannelVals.Children.Count-1);
                else
                    tmpWidth = (width - this.mChkUsed.Width) / (this.StackCannelVals.Children.Count - 1);
                foreach (Visual v in this.StackCannelVals.Children)
                {
                    if (v is CheckBox && v == this.mChkUsed)
                        continue;

                    // Only EditorValueControl and SwitchControl children are resized; other child
                    // types keep their own width.
                    EditorValueControl editVal = v as EditorValueControl;
                    if (null != editVal)
                        editVal.Width = tmpWidth;

                    SwitchControl sw = v as SwitchControl;
                    if (null != sw)
                        sw.Width = tmpWidth;
                }
            }
        }

        /// <summary>
        /// Raises the value changed event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void RaiseContentValueChanged(EventArgs e)
        {
            // Public so callers can signal a change from outside; nothing is raised when no
            // handler is attached.
            if(null != ContentValueChanged)
                ContentValueChanged(this, e);
        }

        #region Fields (2) 

        private RCEdit.Core.ChannelValue _Values;
        private bool _IsUsageCheckVisible;
        private bool _KeepFocus;

        #endregion Fields 
    }
}
