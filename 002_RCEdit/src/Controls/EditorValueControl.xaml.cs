/*
 * Wraps a text box that edits one integer, shown through an optional composite format string, and
 * checks it against an inclusive Min–Max range. Checking runs when Return is pressed or the text
 * box loses focus. It compares the text with the last accepted text, parses the extracted number,
 * and then either reformats it and raises TextChanged or shows a message and restores the previous
 * text. Setting TextValue from code also updates the last accepted text, so that value is not
 * checked again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RCEdit.Core;

namespace RCEdit.Controls
{
    #region Internal settings
    /// <summary>
    /// Interaction logic for EditorValueControl.xaml
    /// </summary>
    public partial class EditorValueControl : UserControl
    {
        /// <summary>
        /// Composite format placed around the number, with the number as argument {0}; when null or
        /// empty the plain number is shown.
        /// </summary>
        private string valueFormat;
        private int _Min, _Max;
        /// <summary>
        /// Last accepted display text; ValidateText restores it after bad input and compares
        /// against it to skip unchanged text.
        /// </summary>
        private string _LastValue = null;

        public EditorValueControl(string valFormat, int min, int max)
        {
            InitializeComponent();

            valueFormat = valFormat;
            // Starts as an empty string rather than null so that LastValue.Equals in ValidateText
            // cannot fail before any value is set.
            LastValue = "";
            Min = min;
            Max = max;
            
            Focusable = true;
            // Focus given to the control itself is passed on to the inner text box, so keyboard
            // input lands where it is edited.
            GotFocus += new RoutedEventHandler(EditorValueControl_GotFocus);
        }

        void EditorValueControl_GotFocus(object sender, RoutedEventArgs e)
        {
            valueText.Focus();
        }

        #region Properties
        /// <summary>
        /// Reports focus of the inner text box, not of the user control.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return valueText.IsFocused;
            }
        }
        public int Min
        {
            get { return _Min; }
            set { _Min = value; }
        }
        public int Max
        {
            get { return _Max; }
            set { _Max = value; }
        }

        public string TextValue
        {
            get
            {
                return ExtractValue();
            }
            // Records the formatted text as the last accepted value, so a following Return or
            // focus loss finds no change and raises no TextChanged.
            set
            {
                if (string.IsNullOrEmpty(valueFormat))
                {
                    valueText.Text = value;
                }
                else
                {
                    valueText.Text = string.Format(valueFormat, value);
                }
                LastValue = valueText.Text;
            }
        }

        private string LastValue
        {
            get { return _LastValue; }
            set { _LastValue = value; }
        }

        #endregion

        /// <summary>
        /// With a format, the first piece that ParseExact returns is taken as the value; if it
        /// returns none, the whole displayed text is used.
        /// </summary>
        private string ExtractValue()
        {
            if (string.IsNullOrEmpty(valueFormat))
            {
                return valueText.Text;
            }
            else
            {
                string[] values = valueText.Text.ParseExact(valueFormat);
                if (values.Length > 0)
                {
                    return values[0];
                }
                else
                {
                    return valueText.Text;
                }
            }
        }

        /// <summary>
        /// Unchanged text does nothing; a non-integer or out-of-range value shows a message and
        /// reverts. For example, with Min 0 and Max 255, entering 300 restores the previous text,
        /// while entering 200 is accepted.
        /// </summary>
        private void ValidateText()
        {
            if (!string.IsNullOrEmpty(valueText.Text))
            {
                if (!LastValue.Equals(valueText.Text))
                {
                    int valueTest;
                    if (int.TryParse(ExtractValue(), out valueTest))
                    {
                        // Both bounds are inclusive, so Min and Max themselves are accepted.
                        if (valueTest > Max || valueTest < Min)
                        {
                            MessageBox.Show(
                                Properties.Resources.InvalidValue + string.Format("\n" + Properties.Resources.NeededValue, Min, Max), 
                                Properties.Resources.InvalidOperation, 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Exclamation);
                            valueText.Text = LastValue;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(valueFormat))
                            {
                                // Rewriting from the parsed int normalises the text, for example
                                // "007" becomes "7", before it is stored as the last accepted
                                // value.
                                valueText.Text = valueTest.ToString();
                            }
                            else
                            {
                                valueText.Text = string.Format(valueFormat, valueTest.ToString());
                            }
                            LastValue = valueText.Text;
                            OnTextChanged(new System.EventArgs());
                        }
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.InvalidValue + string.Format("\n" + Properties.Resources.NeededValue, Min, Max),
                            Properties.Resources.InvalidOperation,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        valueText.Text = LastValue;
                    }
                }
            }
            else
            {
                // Empty text skips both parsing and the range check, but still raises TextChanged.
                OnTextChanged(new System.EventArgs());
            }
        }

        private void valueText_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return triggers checking; other keys just edit the text.
            if (e.Key == Key.Return)
            {
                ValidateText();
            }
        }

        private void valueText_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateText();
        }

        #region Events
        //Custom event definition
        public event EditorEventHandler TextChanged;
        // Invoke the TextChanged event; called whenever text changed
        public void OnTextChanged(System.EventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(this, e);
            }
        }

        #endregion
    }
    #endregion
}
