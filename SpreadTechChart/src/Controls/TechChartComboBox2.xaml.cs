/*
 * Numeric up/down entry: a TextBox plus up and down buttons around a nullable double Value
 * dependency property. Every assignment to Value runs a coerce callback that floors it in integer
 * mode, clamps it to the bounds and rewrites the text box with TextChanged detached, so the
 * callback's own text writes do not re-enter parsing. Typing flows the other way: PreviewTextInput
 * filters each keystroke, TextChanged validates and parses the whole text into Value, and
 * _OldValue keeps the last parsed number to fall back on. The buttons step Value by Step and set a
 * flag that TextChanged clears after moving the caret to the end.
 */
using SpreadTechChart.Enums;
using SpreadTechChart.ViewModels.Indicators;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SpreadTechChart.Controls
{
    /// <summary>
    /// TechChartComboBox2.xaml 的互動邏輯
    /// </summary>
    public partial class TechChartComboBox2 : UserControl
    {
        #region DependencyProperty
        public bool IsInteger
        {
            get { return (bool)GetValue(IsIntegerProperty); }
            set { SetValue(IsIntegerProperty, value); }
        }
        public static readonly DependencyProperty IsIntegerProperty =
            DependencyProperty.Register("IsInteger", typeof(bool), typeof(TechChartComboBox2), new PropertyMetadata(false));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Only a coerce callback is registered, with no change callback, so the coerced result is
        /// what the property stores and what bindings read.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(TechChartComboBox2), new PropertyMetadata(null, null, CoerceValueCallback));
        /// <summary>
        /// Runs on every set of Value, including the buttons' arithmetic and TextChanged parsing.
        /// Flooring comes before clamping: with IsInteger and bounds 0..10, 12.7 floors to 12 and
        /// then clamps to 10, while -3.2 floors to -4 and then clamps to 0. Null skips both steps.
        /// </summary>
        private static object CoerceValueCallback(DependencyObject d, object baseValue)
        {
            TechChartComboBox2 box = d as TechChartComboBox2;
            if (box != null)
            {
                var value = baseValue as double?;
                if (box.IsInteger && value != null)
                {
                    value = (int)Math.Floor(value.Value);
                }

                if (value != null)
                {
                    if (value > box._UpperBound) { //超過最大值時
                        box.Value = box._UpperBound; //重置為最大值
                        value = box._UpperBound;
                    }
                    else if (value < box._LowerBound) { //低於最小值時
                        box.Value = box._LowerBound; //重置為最小值
                        value = box._LowerBound;
                    }
                }
                // Passing format false keeps text such as "10.50" when it already parses to the
                // coerced number. Otherwise the text is replaced, so typing 15 with an upper bound
                // of 10 shows "10".
                box.UpdateTextBoxTextPurely(box.comboBoxTextBox, value, false);
                return value; //需要用新數值回傳，setter和changed event才能收到
            }
            return baseValue;
        }

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(double), typeof(TechChartComboBox2), new PropertyMetadata(0.0));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(TechChartComboBox2), new PropertyMetadata(new CornerRadius(4)));

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TechChartComboBox2), new PropertyMetadata(TextAlignment.Left));
        #endregion

        #region Constructor
        public TechChartComboBox2()
        {
            InitializeComponent();
            this.Loaded += TechChartComboBox2_Loaded;
            // With the full double range as bounds, nothing is clamped until LowerBound or
            // UpperBound is assigned.
            _LowerBound = double.MinValue;
            _UpperBound = double.MaxValue;
            // Overrides the registered default of 0.0, so the buttons move by 1 unless Step is
            // set.
            Step = 1;
        }
        private void TechChartComboBox2_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing limits this to the first Loaded event, so later reloads do not rewrite
            // the text.
            this.Loaded -= TechChartComboBox2_Loaded;
            if (Value != null)
            {
                comboBoxTextBox.Text = FormatValue(Value);
            }
        }
        #endregion
        #region 對外屬性
        private double _LowerBound;
        /// <summary>
        /// These are plain CLR properties, so changing a bound does not re-coerce the current
        /// Value. The new range applies from the next assignment to Value.
        /// </summary>
        public double LowerBound
        {
            get { return _LowerBound; }
            set { _LowerBound = value; }
        }

        private double _UpperBound;
        public double UpperBound
        {
            get { return _UpperBound; }
            set { _UpperBound = value; }
        }
        #endregion

        /// <summary>
        /// Set by the up and down buttons and cleared by TextChanged once it has moved the caret to
        /// the end.
        /// </summary>
        private bool changeValueFromUpDown;
        /// <summary>
        /// Holds the last number TextChanged parsed, after coercion. It is restored when the text
        /// stops matching IsTextAllowed, and its text is written back in integer mode when a dot is
        /// typed.
        /// </summary>
        private double? _OldValue = null;
        #region Events
        private void comboBoxUpButton_Click(object sender, RoutedEventArgs e)
        {
            // A null Value starts from zero, so with Step 1 the first Up click gives 1 and the
            // first Down click gives -1. Both results still pass through the coerce clamp.
            if (Value == null)
            {
                Value = 0.0;
            }
            comboBoxTextBox.Focus();
            changeValueFromUpDown = true;
            Value = Value + Step;
            // Rewrites the text from the coerced Value. If that changes the text, TextChanged
            // parses it again and clears the flag.
            comboBoxTextBox.Text = FormatValue(Value);
        }

        private void comboBoxDownButton_Click(object sender, RoutedEventArgs e)
        {
            if (Value == null)
            {
                Value = 0.0;
            }
            comboBoxTextBox.Focus();
            changeValueFromUpDown = true;
            Value = Value - Step;
            comboBoxTextBox.Text = FormatValue(Value);
        }
        /// <summary>
        /// Parses the whole text after every edit. Empty text clears Value. Text matching
        /// IsTextAllowed that parses as a double sets Value. Text that matches but does not parse,
        /// such as "-" or ".", changes nothing, so typing can continue. Any other text sets Value
        /// back to _OldValue.
        /// </summary>
        private void comboBoxTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(comboBoxTextBox.Text))
            {
                Value = null;
            }
            else
            {
                // && binds tighter than ||, so this reads EndsWith(".") || (EndsWith("0") &&
                // Contains(".")). "24." and "24.50" match, but "10" does not because it has no
                // dot. In decimal mode a match leaves Value unchanged.
                if ((comboBoxTextBox.Text.EndsWith(".")) || (comboBoxTextBox.Text.EndsWith("0")) && (comboBoxTextBox.Text.Contains("."))) //24.0
                {
                    //數值為10.34，輸入過程中，可能要輸入為10.34567，這時會出現10.345就暫停，激活這個判斷式
                    //但是，輸入過程中，假設要輸入的是10.02345，輸入到10.02時，會出現為10.02，也會激活這個判斷式，導致使用者無法輸入...
                    if (this.IsInteger)
                    {
                        comboBoxTextBox.Text = FormatValue(_OldValue); //因為小數點錯誤，無法更改屬性數值，所以直接寫入文字看起來就會回去
                        comboBoxTextBox.CaretIndex = comboBoxTextBox.Text.Length;
                    }
                }
                else
                {
                    if (IsTextAllowed(comboBoxTextBox.Text))
                    {
                        double data;
                        if (double.TryParse(comboBoxTextBox.Text, out data))
                        {
                            // The coerce callback may floor or clamp data, so _OldValue is read
                            // back from Value rather than taken from data.
                            Value = data;
                            _OldValue = Value; //只有在数值合理的情况下更新old value.
                            
                            if (this.changeValueFromUpDown)
                            {
                                comboBoxTextBox.CaretIndex = comboBoxTextBox.Text.Length;
                                this.changeValueFromUpDown = false;
                            }
                        }
                    }
                    else
                    {
                        //输入不合理的数值时revert为old value
                        Value = _OldValue;
                    }
                }
            }
        }
        //輸入驗證方法二 : 輸入事件...
        private void comboBoxTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the keystroke is checked, not the resulting text, so "-" can still land
            // mid-number. TextChanged then rejects "1-2" and restores _OldValue.
            if (!IsInputAllowed(e.Text)) //(-,3,.)或(-,3) || (-Mixed) || (3.5.)...
            {
                //当用键盘输入不合法字符时阻止textBox更新
                e.Handled = true;
            }
            else
            {
                // In integer mode IsInputAllowed already refuses ".", so this check only matters
                // in decimal mode.
                if ((e.Text == ".") && (comboBoxTextBox.Text.Contains(".")))
                {
                    //输入合法字符-'.'，最后阻止textBox更新，这样保证一个UpDown控件中只有一个小数点
                    e.Handled = true;
                }
            }
        }

        private bool IsInputAllowed(string text)
        {
            // The pattern is an unanchored character class that also lists a comma. It matches
            // when the input contains any minus, comma, digit or dot, so a single keystroke passes
            // only if it is one of those characters.
            var result = "[-,0-9,.]";
            if (this.IsInteger)
            {
                result = "[-,0-9]";
            }
            return System.Text.RegularExpressions.Regex.IsMatch(text, result);
        }
        private bool IsTextAllowed(string text)
        {
            // Both patterns are anchored to the whole text. Decimal mode accepts "", "-", ".",
            // "-.5" and "12.34" but not "1.2.3". Integer mode accepts only an optional leading
            // minus followed by digits.
            var result = "^\\-?(\\d*\\.)?\\d*$";
            if (this.IsInteger)
            {
                result = "^\\-?\\d*$";
            }
            return System.Text.RegularExpressions.Regex.IsMatch(text, result);
        }

        
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // disable text commands (Cut, Paste)
            if (e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                // Handling the command in the preview stage stops the TextBox from carrying it
                // out. Copy and other commands still run.
                e.Handled = true;
            }
        }
        

        private void comboBoxTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // format true always rewrites the text, so partial input is normalised when focus
            // leaves: "24." becomes "24", "24.50" becomes "24.5", and a lone "-" is replaced by
            // the current Value.
            UpdateTextBoxTextPurely(comboBoxTextBox, Value, true);
        }

        //移除item的text changed事件, 否则会触发
        private void UpdateTextBoxTextPurely(TextBox textBox, object value, bool format)
        {
            textBox.TextChanged -= comboBoxTextBox_TextChanged;
            // A boxed double? arrives here as a plain double, so this test applies to values
            // passed from Value.
            if (false == format && value is double)
            {
                var doubleValue = (double)value;
                double textData;
                // When the current text already parses to the same number, it is left alone,
                // keeping the user's "10.50" while Value is 10.5. The handler is reattached before
                // returning.
                if (double.TryParse(textBox.Text, out textData) && (doubleValue == textData))
                {
                    //更新相同的数值不需要继续执行
                    textBox.TextChanged += comboBoxTextBox_TextChanged;
                    return;
                }
            }

            textBox.Text = FormatValue(value);
            if (textBox.Text != null)
            {
                // Puts the caret after the rewritten text so further typing appends to it.
                textBox.CaretIndex = textBox.Text.Length;
            }
            textBox.TextChanged += comboBoxTextBox_TextChanged;
        }

        #endregion

        private string FormatValue(double? value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // Prints up to eight decimals with no trailing zeros or group separators, using the
            // current culture's decimal mark. For example, 24.0 gives "24" and 1.123456789 gives
            // "1.12345679".
            return value.Value.ToString("0.########");
        }

        private string FormatValue(object value)
        {
            // Doubles are routed through the double? overload so they share its format. Any other
            // non-null object falls back to ToString, and null yields null rather than an empty
            // string.
            if (value is double)
            {
                var doubleValue = (double)value;
                return FormatValue(doubleValue);
            }
            return (value == null) ? null : value.ToString();
        }
    }
}
