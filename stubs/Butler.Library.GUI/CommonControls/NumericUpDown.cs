// Stand-in for the common-controls NumericUpDown used by RCEdit: a text box with up/down buttons holding a number as a string.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Butler.Library.Processors.GUI.CommonControls
{
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, OnValueChanged, Coerce));

        private readonly TextBox text = new TextBox();
        private string minimum;
        private string maximum;
        private int decimalPlaces;

        public event RoutedPropertyChangedEventHandler<string> ValueChanged;

        public NumericUpDown()
        {
            RepeatButton up = new RepeatButton { Content = "▲", FontSize = 7 };
            RepeatButton down = new RepeatButton { Content = "▼", FontSize = 7 };
            up.Click += delegate { Step(1); };
            down.Click += delegate { Step(-1); };
            StackPanel buttons = new StackPanel();
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(text);
            text.LostFocus += delegate { Commit(); };
            text.KeyDown += delegate(object s, KeyEventArgs e) { if (e.Key == Key.Enter) Commit(); };
            Content = panel;
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Minimum
        {
            get { return minimum; }
            set { minimum = value; CoerceValue(ValueProperty); }
        }

        public string Maximum
        {
            get { return maximum; }
            set { maximum = value; CoerceValue(ValueProperty); }
        }

        public int DecimalPlaces
        {
            get { return decimalPlaces; }
            set { decimalPlaces = value; CoerceValue(ValueProperty); }
        }

        private void Commit()
        {
            Value = text.Text;
            text.Text = Value;
        }

        private void Step(int direction)
        {
            decimal d;
            UsefullStringOperations.TryParse(Value, true, out d);
            Value = UsefullStringOperations.Format(d + direction * (decimal)Math.Pow(10, -decimalPlaces), decimalPlaces, true);
            text.Text = Value;
        }

        // Unparsable text counts as 0; the result is clamped to Minimum/Maximum and rounded to DecimalPlaces.
        private static object Coerce(DependencyObject d, object baseValue)
        {
            NumericUpDown n = (NumericUpDown)d;
            decimal v, bound;
            UsefullStringOperations.TryParse(baseValue as string, true, out v);
            if (UsefullStringOperations.TryParse(n.maximum, true, out bound) && v > bound)
            {
                v = bound;
            }
            if (UsefullStringOperations.TryParse(n.minimum, true, out bound) && v < bound)
            {
                v = bound;
            }
            return UsefullStringOperations.Format(UsefullStringOperations.Round(v, n.decimalPlaces), n.decimalPlaces, true);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown n = (NumericUpDown)d;
            n.text.Text = (string)e.NewValue;
            if (n.ValueChanged != null)
            {
                n.ValueChanged(n, new RoutedPropertyChangedEventArgs<string>((string)e.OldValue, (string)e.NewValue));
            }
        }
    }
}
