using System;
using System.Windows;
using System.Windows.Controls;
using ImageInterfaces;

namespace ColorAdjustment
{
    /// <summary>
    /// Shows the red, green, blue, density and contrast values of an AdjustValuesEventArgs in
    /// steps of its Increment, with + and - buttons, Hold and Clear. Every change raises adjust with
    /// a new AdjustValuesEventArgs, so values the host has stored or copied are never changed.
    /// </summary>
    public partial class ucColorAdjust : UserControl
    {
        /// <summary>
        /// Keypad presses (027 maps the number pad to them). p and m move the selected value one
        /// step up or down, pp and mm density, pc and mc contrast; pm and mp select the next or
        /// previous value; c clears all five values.
        /// </summary>
        public enum ColorPress
        {
            c, p, m, mm, pp, mc, pm, mp, pc
        }

        private enum Value
        {
            Red, Green, Blue, Density, Contrast
        }

        public event EventHandler<AdjustValuesEventArgs> adjust;

        private AdjustValuesEventArgs _adjustValues = new AdjustValuesEventArgs(3);
        private Value _selected = Value.Red;

        public ucColorAdjust()
        {
            InitializeComponent();
            Show();
        }

        /// <summary>
        /// The values shown. Setting shows them without raising adjust; null keeps the increment
        /// and clears the values.
        /// </summary>
        public AdjustValuesEventArgs AdjustValues
        {
            get { return _adjustValues; }
            set
            {
                _adjustValues = value ?? new AdjustValuesEventArgs(_adjustValues.Increment);
                Show();
            }
        }

        public void SetColor(ColorPress colorPress)
        {
            switch (colorPress)
            {
                case ColorPress.c:
                    Change(values => values.Red = values.Green = values.Blue = values.Density = values.Contrast = 0);
                    break;
                case ColorPress.p:
                    Step(_selected, 1);
                    break;
                case ColorPress.m:
                    Step(_selected, -1);
                    break;
                case ColorPress.pp:
                    Step(Value.Density, 1);
                    break;
                case ColorPress.mm:
                    Step(Value.Density, -1);
                    break;
                case ColorPress.pc:
                    Step(Value.Contrast, 1);
                    break;
                case ColorPress.mc:
                    Step(Value.Contrast, -1);
                    break;
                case ColorPress.pm:
                    _selected = (Value)(((int)_selected + 1) % 5);
                    Show();
                    break;
                case ColorPress.mp:
                    _selected = (Value)(((int)_selected + 4) % 5);
                    Show();
                    break;
            }
        }

        private void Step(Value value, int steps)
        {
            // A zero increment would never move, so it steps by one.
            int step = Math.Max((int)_adjustValues.Increment, 1) * steps;
            Change(values => Set(values, value, (sbyte)Math.Min(sbyte.MaxValue, Math.Max(sbyte.MinValue, Get(values, value) + step))));
        }

        /// <summary>
        /// Changes a copy (Rotation, Hold and Increment included), shows it and raises adjust.
        /// </summary>
        private void Change(Action<AdjustValuesEventArgs> change)
        {
            var values = new AdjustValuesEventArgs(_adjustValues.Increment);
            values.SetValues(_adjustValues);
            change(values);
            _adjustValues = values;
            Show();
            adjust?.Invoke(this, values);
        }

        private static sbyte Get(AdjustValuesEventArgs values, Value value)
        {
            switch (value)
            {
                case Value.Red:
                    return values.Red;
                case Value.Green:
                    return values.Green;
                case Value.Blue:
                    return values.Blue;
                case Value.Density:
                    return values.Density;
                default:
                    return values.Contrast;
            }
        }

        private static void Set(AdjustValuesEventArgs values, Value value, sbyte number)
        {
            switch (value)
            {
                case Value.Red:
                    values.Red = number;
                    break;
                case Value.Green:
                    values.Green = number;
                    break;
                case Value.Blue:
                    values.Blue = number;
                    break;
                case Value.Density:
                    values.Density = number;
                    break;
                default:
                    values.Contrast = number;
                    break;
            }
        }

        /// <summary>
        /// Values are shown in steps, truncated as in AdjustValuesEventArgs.ToString.
        /// </summary>
        private void Show()
        {
            int step = Math.Max((int)_adjustValues.Increment, 1);
            TextRed.Text = (_adjustValues.Red / step).ToString();
            TextGreen.Text = (_adjustValues.Green / step).ToString();
            TextBlue.Text = (_adjustValues.Blue / step).ToString();
            TextDensity.Text = (_adjustValues.Density / step).ToString();
            TextContrast.Text = (_adjustValues.Contrast / step).ToString();
            CheckHold.IsChecked = _adjustValues.Hold;
            RadioRed.IsChecked = _selected == Value.Red;
            RadioGreen.IsChecked = _selected == Value.Green;
            RadioBlue.IsChecked = _selected == Value.Blue;
            RadioDensity.IsChecked = _selected == Value.Density;
            RadioContrast.IsChecked = _selected == Value.Contrast;
        }

        private static Value TagValue(object sender)
        {
            return (Value)Enum.Parse(typeof(Value), (string)((FrameworkElement)sender).Tag);
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            _selected = TagValue(sender);
        }

        private void ButtonPlus_Click(object sender, RoutedEventArgs e)
        {
            Step(TagValue(sender), 1);
        }

        private void ButtonMinus_Click(object sender, RoutedEventArgs e)
        {
            Step(TagValue(sender), -1);
        }

        private void CheckHold_Click(object sender, RoutedEventArgs e)
        {
            Change(values => values.Hold = CheckHold.IsChecked == true);
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            SetColor(ColorPress.c);
        }
    }
}
