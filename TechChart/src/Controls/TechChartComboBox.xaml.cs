/*
 * A numeric up-down input. The text box accepts only single typed digits, the up and down buttons
 * move the number by Step, and every text change is checked against LowerBound and UpperBound,
 * with out-of-range text reverted to the last accepted value. The first change of Value is
 * recorded once as OriginalValue, which also sets that revert value.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TechChart.Controls
{
    public partial class TechChartComboBox : UserControl
    {
        private bool _IsTheOriginalValue;
        public bool IsTheOriginalValue
        {
            get { return _IsTheOriginalValue; }
            set
            {
                _IsTheOriginalValue = value;
            }
        }

        private int _OriginalValue;
        public int OriginalValue
        {
            get { return _OriginalValue; }
            set
            {
                _OriginalValue = value;
                _OldValue = value;
            }
        }

        /// <summary>
        /// The default is -1, so the change callback first fires for the first assigned value other
        /// than -1, and that value becomes OriginalValue.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            name: "Value",
            propertyType: typeof(int),
            ownerType: typeof(TechChartComboBox),
            typeMetadata: new PropertyMetadata(-1, OnValueChanged)
            );

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TechChartComboBox;

            if (control != null)
            {
                // The flag is set true in the constructor and cleared here first, so only the
                // first change is recorded; later Value changes leave OriginalValue and _OldValue
                // alone.
                if (control.IsTheOriginalValue)
                {
                    control.IsTheOriginalValue = false;
                    control.OriginalValue = Convert.ToInt32(e.NewValue);
                }
            }
        }

        private bool _isInit;
        private int _LowerBound;
        public int LowerBound
        {
            get { return _LowerBound; }
            set
            {
                _LowerBound = value;
            }
        }

        private int _UpperBound;
        public int UpperBound
        {
            get { return _UpperBound; }
            set
            {
                _UpperBound = value;
            }
        }

        private int _Step;
        public int Step
        {
            get { return _Step; }
            set
            {
                _Step = value;
            }
        }

        public TechChartComboBox()
        {
            InitializeComponent();

            _Step = 1;
            _LowerBound = 1;
            _UpperBound = int.MaxValue;
            _IsTheOriginalValue = true;
        }

        private int _OldValue = 0;
        private void comboBoxUpButton_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(comboBoxTextBox.Text, out int intResult))
            {
                // With Step 1 and UpperBound 10, text 9 becomes 10; at 10 the sum 11 exceeds the
                // bound and the click does nothing.
                if ((intResult + _Step) <= _UpperBound)
                {
                    comboBoxTextBox.Focus();
                    comboBoxTextBox.Text = (intResult + _Step).ToString();
                }
            }
        }

        private void comboBoxDownButton_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(comboBoxTextBox.Text, out int intResult))
            {
                if (intResult > _LowerBound)
                {
                    comboBoxTextBox.Focus();
                    // Clamps to LowerBound rather than stepping below it: with LowerBound 1 and
                    // Step 5, text 3 becomes 1, because 3 - 5 = -2 is not above 1.
                    comboBoxTextBox.Text = ((intResult - _Step) > _LowerBound) ? (intResult - _Step).ToString() : _LowerBound.ToString();
                }
            }
        }

        private void comboBoxTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(comboBoxTextBox.Text, out int intResult))
            {
                if (intResult >= _LowerBound && intResult <= _UpperBound)
                {
                    _OldValue = intResult;
                    comboBoxBorder.Focusable = true;
                    comboBoxBorder.Focus();
                    comboBoxTextBox.Focus();
                    comboBoxBorder.Focusable = false;
                }
                else
                {
                    // Setting Text re-enters this handler with the last accepted value. Text that
                    // does not parse, such as an empty box, is left as it is.
                    comboBoxTextBox.Text = _OldValue.ToString();
                }
            }

            // Runs once, on the first text change, and puts the caret after the last character.
            if (!_isInit)
            {
                _isInit = true;
                comboBoxTextBox.Select(comboBoxTextBox.Text.Length, 0);
            }
        }

        //當按下鍵盤的時候
        private void comboBoxTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each input chunk must be exactly one digit, so a minus sign, a decimal point or
            // input of several characters is rejected.
            e.Handled = !IsTextAllowed(e.Text);
        }

        //是否可以輸入
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("^[0-9]$");

            return regex.IsMatch(text);
        }

        /// <summary>
        /// Cut and Paste are swallowed, so text arrives only through typing or the buttons;
        /// deleting with the keyboard still works and can leave the box empty.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
    }
}
