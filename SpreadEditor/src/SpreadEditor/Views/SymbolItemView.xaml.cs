/*
 * Code-behind for one leg row of the spread editor: it builds its SymbolItemViewModel, binds it,
 * and turns mouse and keyboard input into view-model changes. Rows live in the parent
 * SpreadEditorView's stackPanel, and the add and delete buttons ask the parent to change that list
 * within a range of two to five rows. A symbol is entered either through the parent's picker, with
 * this row recorded on the parent first, or through a search popup whose picked item may be
 * rewritten from a HOT alias to a concrete month. The quantity box keeps Qty a whole number from 1
 * up to 999999998, whether typed or spun.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using SpreadEditor.ViewModels;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace SpreadEditor.Views
{
    /// <summary>
    /// SymbolItemView.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolItemView : UserControl
    {
        /// <summary>
        /// Set by the owner after construction. Every button and picker handler dereferences it, so
        /// they throw if it is still null.
        /// </summary>
        public SpreadEditorView parent = null;
        public SymbolItemViewModel viewModel;
        bool isFirstLoad = true;
        public SynchronizationContext sync;
        public SymbolItemView()
        {
            this.InitializeComponent();
            // Captures the context of the constructing thread and exposes it for code that must
            // post back to that thread.
            this.sync = SynchronizationContext.Current;
            this.viewModel = new SymbolItemViewModel(this);
            DataContext = viewModel;
            // The popup is given the same view model explicitly, so its list binds to the same
            // instance as the row.
            PART_SymbolListPopup.DataContext = viewModel;
            text_waterMark.Text = I4Framework.Func.GetResource("SpreadEditor.ClickToSet", "点击设置").ToString();
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            // Caps the list at five rows. The check counts all of the parent's children, not only
            // this row.
            if (this.parent.stackPanel.Children.Count >= 5)
            {
                return;
            }
            this.parent.AddSymbolItem();
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // Keeps at least two rows; a delete with two or fewer rows present is ignored.
            if (this.parent.stackPanel.Children.Count <= 2)
            {
                return;
            }
            this.parent.DeleteSymbolItem(this);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection also clears the account and shows the watermark again.
            if (comboBox_account.SelectedItem == null)
            {
                viewModel.TradingAccount = null;
                waterMark_account.Visibility = Visibility.Visible;
                return;
            }
            ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;

            // The account object is carried in the ComboBoxItem's Tag.
            viewModel.TradingAccount = item.Tag as TradingAccount;
            waterMark_account.Visibility = Visibility.Collapsed;
        }

        private void TextBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The row is stored on the parent before the picker opens, so the parent holds the row
            // to fill.
            this.parent.temp_SymbolItemView = this;
            this.parent.ShowSymbolPicker();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(textBox_contract.Text))
            {
                waterMark_contract.Visibility = Visibility.Visible;
            }
            else
            {
                waterMark_contract.Visibility = Visibility.Collapsed;
            }

            // The typed text is copied to SearchSymbol only while SearchSymbol differs from
            // Symbol; when the two are equal, the change is not pushed. The PreviewKeyDown handler
            // below empties SearchSymbol on each key, which reopens this path for typed input.
            if (viewModel.SearchSymbol != viewModel.Symbol)
            {
                viewModel.SearchSymbol = textBox_contract.Text;
            }
            // An emptied box resets the class choice to -1 and swaps the option call/put combo
            // back to the future combo.
            if (String.IsNullOrEmpty(textBox_contract.Text))
            {
                viewModel.ClassTypeIndex = -1;
                combobox_cp_option.Visibility = Visibility.Collapsed;
                comboBox_cp_future.Visibility = Visibility.Visible;
            }
        }

        private void ComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking flips Side between 1 and 2, and any other value is left as it is. Marking
            // the event handled keeps the combo from processing the click itself.
            if (viewModel.Side == 1)
            {
                viewModel.Side = 2;
            }
            else if (viewModel.Side == 2)
            {
                viewModel.Side = 1;
            }
            e.Handled = true;
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Maps the clicked container back to its data item in the list.
            SymbolInfoBase symbolInfoBase = PART_SymbolList.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as SymbolInfoBase;
            // Contains matches both HOT and HOT2 symbols. ConvertFromHOT decides which applies,
            // and the item is then looked up again by the returned symbol.
            if (symbolInfoBase.SymbolType==SymbolType.OverSeaFuture && symbolInfoBase.Symbol.Contains("HOT"))
            {
                string new_Symbol = ConvertFromHOT(symbolInfoBase.Symbol);
                symbolInfoBase = SpreadSetting.SpreadEditorModule.SymbolInfoService.GetSymbolInfo(new_Symbol);
            }
            viewModel.SelectedSymbolInfo = symbolInfoBase;
            PART_SymbolListPopup.IsOpen = false;
        }

        private string ConvertFromHOT(string strSymbol)
        {
            // Starts as the input, so anything that is not a HOT alias passes through unchanged.
            string new_Symbol = strSymbol;
            string[] nameAry = strSymbol.Split('.');
            // The alias must be the fifth dot-separated part. For a symbol split into A, B, C, D
            // and HOT, the fifth part is HOT and HotMonth is used. With four parts or fewer, or
            // any other fifth part, the input is returned.
            if (nameAry.Length > 4)
            {
                if (nameAry[4] == "HOT")
                {
                    new_Symbol = TCoreAPI.Util.GetInstrumentInfo(strSymbol).HotMonth;
                }
                else if (nameAry[4] == "HOT2")
                {
                    new_Symbol = TCoreAPI.Util.GetInstrumentInfo(strSymbol).HotMonth2;
                }
            }
            return new_Symbol;
        }
        private void PART_SymbolPickerButton_Click(object sender, RoutedEventArgs e)
        {
            this.parent.temp_SymbolItemView = this;
            this.parent.ShowSymbolPicker();
        }

        private void textBox_contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key press empties SearchSymbol, so unless Symbol is also empty, the next
            // TextChanged finds them different and copies the new text in.
            viewModel.SearchSymbol = string.Empty;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; the flag limits
            // GetAllClassInfos to the first time.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                viewModel.GetAllClassInfos();
            }
        }

        private void combobox_cp_option_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The same flip as Side, here for CallPutIndex between 0 and 1.
            if (viewModel.CallPutIndex == 0)
            {
                viewModel.CallPutIndex = 1;
            }
            else if (viewModel.CallPutIndex == 1)
            {
                viewModel.CallPutIndex = 0;
            }
            e.Handled = true;
        }

        private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int new_v = 0;
                // A failed parse, including text too long for an int, leaves 0, which is raised to
                // 1 below.
                Int32.TryParse(this.textBox_qty.Text, out new_v);
                if (new_v < 1)
                {
                    new_v = 1;
                    // Writing Text raises TextChanged again, and that second pass parses 1 and
                    // changes nothing more. Typing 0 ends with the box showing 1.
                    textBox_qty.Text = new_v.ToString();
                }
                // Values of 999999999 and above fall back to 1 rather than to a maximum.
                if (new_v >= 999999999)
                {
                    new_v = 1;
                    textBox_qty.Text = new_v.ToString();
                }
                if (this.viewModel != null)
                {
                    this.viewModel.Qty = new_v;
                }
                // After Text is replaced the caret can sit at 0, so it is moved to the end and
                // typing continues after the digits.
                if (this.textBox_qty.CaretIndex == 0)
                {
                    this.textBox_qty.CaretIndex = textBox_qty.Text.Length;
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void spinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int offset = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    // Symbols starting with TC.S step by 100, and all others step by 1.
                    if (viewModel.Symbol != null && viewModel.Symbol.StartsWith("TC.S"))
                    {
                        offset = 100;
                    }
                    else
                    {
                        offset = 1;
                    }

                }
                else
                {
                    if (viewModel.Symbol != null && viewModel.Symbol.StartsWith("TC.S"))
                    {
                        offset = -100;
                    }
                    else
                    {
                        offset = -1;
                    }
                }
                int v = 0;
                Int32.TryParse(this.textBox_qty.Text, out v);
                // Example: 250 on a TC.S symbol, decreased, gives 150, while 50 decreased gives
                // -50, which is clamped to 1.
                v = v + offset;

                if (v < 1)
                {
                    v = 1;
                }
                if (v >= 999999999)
                {
                    v = 1;
                }
                // Text is written before Qty, so textBox_qty_TextChanged runs with the new value
                // and sets Qty as well; the next line then sets the same number.
                this.textBox_qty.Text = v.ToString();
                this.viewModel.Qty = v;
                if (this.textBox_qty.CaretIndex == 0)
                {
                    this.textBox_qty.CaretIndex = textBox_qty.Text.Length;
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void textBox_qty_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel input over the quantity box is marked handled, so the wheel has no effect
            // there.
            e.Handled = true;
        }


        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Returns true only when the text has no character outside 0-9, so signs, spaces and
        /// separators are refused. An empty string also passes.
        /// </summary>
        private static bool IsTextAllowed_PosInt(String text)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

    }

}
