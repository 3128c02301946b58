/*
 * A numeric spinner made of a text box and up and down buttons, bounded by LowerBound and
 * UpperBound and moved by Step. Typing is limited to single digits, and cut and paste are blocked.
 * Each text change that parses inside the range is remembered in _OldValue, and text that parses
 * outside the range is replaced by that remembered value. Only the first change of the Value
 * dependency property after construction is captured, as OriginalValue.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SpreadTechChart.Controls
{
    /// <summary>
    /// TechChartComboBox.xaml 的互動式邏輯
    /// </summary>
    public partial class TechChartComboBox : UserControl
    {
        #region member
        /// <summary>
        /// Set to true in the constructor and cleared by the first Value change. Setting it back to
        /// true makes the next Value change be captured again.
        /// </summary>
        private bool _IsTheOriginalValue;
        private int _OriginalValue;
        private int _LowerBound;
        private int _UpperBound;
        private int _Step;
        /// <summary>
        /// This is the last in-range value seen in the text box. Out-of-range text is reset to it.
        /// </summary>
        private int _OldValue;
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Value defaults to −1. If the first assignment is 20, then OriginalValue and _OldValue
        /// both become 20 and the flag clears, so later changes are not captured here.
        /// </summary>
        private static void OnValueChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            TechChartComboBox tcComboBox = d as TechChartComboBox;

            // 解析剛傳入的 e.NewValue 並設定回 OriginalValue
            if (tcComboBox != null && tcComboBox.IsTheOriginalValue == true)
            {
                tcComboBox.IsTheOriginalValue = false;
                tcComboBox.OriginalValue = Convert.ToInt32(e.NewValue);

            }
        }

        public bool IsTheOriginalValue
        {
            get { return _IsTheOriginalValue; }
            set
            {
                _IsTheOriginalValue = value;
            }
        }

        public int OriginalValue
        {
            set
            {
                _OriginalValue = value;
                _OldValue = value;
            }
            get
            {
                return _OriginalValue;
            }
        }


        public int LowerBound
        {
            set
            {
                _LowerBound = value;
            }
            get
            {

                return _LowerBound;


            }
        }
        public int UpperBound
        {
            set
            {
                _UpperBound = value;
            }
            get
            {
                return _UpperBound;
            }
        }
        public int Step
        {
            set
            {
                _Step = value;
            }
            get
            {
                return _Step;
            }

        }
        #endregion
        public TechChartComboBox()
        {
            InitializeComponent();

            // 預設
            _Step = 1;
            _LowerBound = 1;
            _UpperBound = Int32.MaxValue;
            _IsTheOriginalValue = true;

        } 
        #region event reaction
        private void comboBoxUpButton_Click(object sender, RoutedEventArgs e)
        {
            Int32 intValue;
            if (Int32.TryParse(comboBoxTextBox.Text, out intValue) == true)
            {
                // The up button refuses a step that would pass the upper bound instead of
                // clamping. With UpperBound 10 and Step 2, 9 stays 9.
                if (intValue + _Step <= _UpperBound)
                {
                    comboBoxTextBox.Focus();
                    comboBoxTextBox.Text = (intValue + _Step).ToString();
                }
            }
            
        }
        private void comboBoxDownButton_Click(object sender, RoutedEventArgs e)
        {
            Int32 intValue;
            if (Int32.TryParse(comboBoxTextBox.Text, out intValue) == true)
            {
                // Unlike up, the down button clamps to the bound. With LowerBound 1 and Step 5, 3
                // becomes 1; at the bound itself nothing happens.
                if (intValue > _LowerBound)
                {
                    comboBoxTextBox.Focus();
                    comboBoxTextBox.Text = (intValue - _Step > _LowerBound ? (intValue - _Step).ToString() : _LowerBound.ToString());
                }
            }

        }

        private void comboBoxTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Int32 intValue;
            if (Int32.TryParse(comboBoxTextBox.Text, out intValue) == true)
            {
                // Text that does not parse, such as an empty box, is left alone. Text that parses
                // outside the range is overwritten, which runs this handler again with the
                // restored in-range value.
                if (intValue >= _LowerBound && intValue <= _UpperBound)
                {
                    _OldValue = intValue;

                    // Makes the border focusable just long enough to move keyboard focus to it and
                    // back to the text box, then makes it unfocusable again.
                    comboBoxBorder.Focusable = true;
                    comboBoxBorder.Focus();
                    comboBoxTextBox.Focus();
                    comboBoxBorder.Focusable = false;
                }
                else
                {
                    comboBoxTextBox.Text = _OldValue.ToString();
                }
            }
        }

        private void comboBoxTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops any input that is not exactly one digit character,
            // including minus signs and multi-character compositions.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            return Regex.IsMatch(text, "^[0-9]$");
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste does not raise PreviewTextInput, so it would get past the digit filter. Cut is
            // blocked along with it.
            if (e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
        #endregion
        public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value", typeof(int),
          typeof(TechChartComboBox), new PropertyMetadata(-1, OnValueChanged));
    }
}
