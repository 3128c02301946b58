/*
 * Code-behind for the matrix grid that handles mouse, keyboard and spinner input on
 * simulated-position cells. Clicking the border of a SimPosition QuoteEditCell sets IsEdit, and
 * leaving the editor or pressing Return clears it again. Inside the editor, left and right clicks
 * on the text box and spins of the spinner step the bound QuoteCell.IntValue. The step is 100 for
 * symbols starting with "TC.S." and 1 otherwise, and typed and clicked values are clamped to
 * ±9,999,999. On load the control hands itself to its MatrixGridViewModel and caches the list
 * box's scroll viewer. A header menu item zeroes every nonzero simulated position through the
 * module's order service.
 */
using OptionsMatrix.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using OptionsMatrix.Interface;
using System.Text.RegularExpressions;
using OptionsMatrix.DataStruct;
using Puzzle.Predefine.Enum;
using Xceed.Wpf.Toolkit;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using I4Framework;

namespace OptionsMatrix.Views
{
    /// <summary>
    /// MatrixGridView.xaml 的交互逻辑
    /// </summary>
    public partial class MatrixGridView : UserControl
    {
        /// <summary>
        /// Falls back to Navy when no DataGridTitleBGColor resource is found; it is read once, when
        /// the class is first used.
        /// </summary>
        private static Color DataGridTitleBGColor = (Color)(I4Framework.Func.GetResource("DataGridTitleBGColor", System.Windows.Media.Colors.Navy));

        /// <summary>
        /// Set in UserControl_Loaded from the list box's DataContext; it stays null until then, or
        /// if that context is not a MatrixGridViewModel.
        /// </summary>
        MatrixGridViewModel viewModel = null;

        /// <summary>
        /// Set in UserControl_Loaded from the list box template part named scrollViewer; it stays
        /// null if the template has no part of that name or type.
        /// </summary>
        public ScrollViewer scrollViewer; 

        public MatrixGridView()
        {
            this.InitializeComponent();
            // When no ColumnBackground resource exists, the title colour is placed in this
            // control's own resources under DataGridTitleBGColor, so lookups of that key from
            // inside the control resolve.
            if (Func.GetResource("ColumnBackground", null) == null)
                this.Resources["DataGridTitleBGColor"] = DataGridTitleBGColor;
        }

        /// <summary>
        /// Only QuoteEditCell contexts react. A SimPosition cell that is already being edited
        /// leaves the click unhandled, so it reaches the editor inside. Otherwise a SimPosition
        /// cell enters edit mode, and for any QuoteEditCell the click is marked handled and goes no
        /// further.
        /// </summary>
        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fb = sender as FrameworkElement;
            if (null != fb)
            {
                object rt = fb.DataContext;

                var cell = rt as OptionsMatrix.DataStruct.QuoteEditCell;

                if (cell != null)
                {
                    if (cell.ColumnValueSourceType == ColumnValueSourceTypeEnum.SimPosition)
                    {
                        if (cell.IsEdit)
                        {
                            return;
                        }

                        cell.IsEdit = true;
                    }
                    
                    e.Handled = true;
                }
                
            }
        }

        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void IntegerUpDown_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement fb = sender as FrameworkElement;
            if (null != fb)
            {
                object rt = fb.DataContext;

                var cell = rt as OptionsMatrix.DataStruct.QuoteEditCell;

                if(cell != null)
                {
                    // Ends edit mode on the bound QuoteEditCell, undoing what
                    // Border_PreviewMouseLeftButtonDown set when the cell was clicked.
                    cell.IsEdit = false;
                }
            }
        }

        private void ScrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the scroll viewer from scrolling when a child
            // element asks to be brought into view.
            e.Handled = true;
        }

        /// <summary>
        /// This control's Tag decides which item is dropped from the combo box: "PIV" when the Tag
        /// is "Call", and "CIV" for any other Tag. Only the first match is removed, and Remove
        /// needs ItemsSource to be a List of string-object tuples. Any exception in this method is
        /// caught and ignored.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string type = this.Tag.ToString();
                ComboBox comboBox = sender as ComboBox;
                var list = comboBox.ItemsSource as List<Tuple<string, object>>;
                Tuple<string, object> removeTuple = null;
                foreach (Tuple<string, object> tupleItem in comboBox.ItemsSource)
                {
                    if (tupleItem != null)
                    {
                        if (type == "Call")
                        {
                            if (tupleItem.Item1 == "PIV")
                            {
                                removeTuple = tupleItem;
                                break;
                            }
                        }
                        else
                        {
                            if (tupleItem.Item1 == "CIV")
                            {
                                removeTuple = tupleItem;
                                break;
                            }
                        }
                    }
                }

                if (removeTuple != null)
                {
                    list.Remove(removeTuple);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A left click on an unfocused box only focuses it and selects its text. A click on the
        /// focused box adds one step to IntValue and then clamps the result. For example, a "TC.S."
        /// symbol at 9,999,950 becomes 10,000,050, which is cut to 9,999,999 and written back to
        /// the text. The event is marked handled in every case, including after a caught exception.
        /// </summary>
        private void textBox_simqty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var m_View = sender as TextBox;
                var data = m_View.Tag as OptionsMatrix.DataStruct.QuoteCell;
                if (data != null)
                {
                    if (m_View.IsFocused)
                    {
                        if (data.Symbol != null)
                        {
                            int value = data.IntValue;

                            if (data.Symbol.StartsWith("TC.S."))
                            {
                                value = value + 100;
                            }
                            else
                            {
                                value = value + 1;
                            }

                            if (value > 9999999)
                            {
                                value = 9999999;
                                m_View.Text = value.ToString();
                            }
                            else if (value < -9999999)
                            {
                                value = -9999999;
                                m_View.Text = value.ToString();
                            }

                            data.IntValue = value;
                        }

                        m_View.Focus();
                        m_View.SelectAll();
                    }
                    else
                    {
                        m_View.Focus();
                        m_View.SelectAll();
                    }
                }
            }
            catch (Exception)
            {
            }
            
            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the left-click handler but subtracts the step. For example, at 0 a "TC.S."
        /// symbol goes to -100 and any other symbol goes to -1. The box's ContextMenu is set to
        /// null on every right click, before the Tag is checked.
        /// </summary>
        private void textBox_simqty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var m_View = sender as TextBox;
                m_View.ContextMenu = null;

                var data = m_View.Tag as OptionsMatrix.DataStruct.QuoteCell;
                if (data != null)
                {
                    if (m_View.IsFocused)
                    {
                        if (data.Symbol != null)
                        {
                            int value = data.IntValue;
                            if (data.Symbol.StartsWith("TC.S."))
                            {
                                value = value - 100;
                            }
                            else
                            {
                                value = value - 1;
                            }

                            if (value > 9999999)
                            {
                                value = 9999999;
                                m_View.Text = value.ToString();
                            }
                            else if (value < -9999999)
                            {
                                value = -9999999;
                                m_View.Text = value.ToString();
                            }

                            data.IntValue = value;
                        }

                        m_View.Focus();
                        m_View.SelectAll();
                    }
                    else
                    {
                        m_View.Focus();
                        m_View.SelectAll();
                    }
                    
                }
            }
            catch (Exception)
            {
            }
            
            e.Handled = true;
        }

        /// <summary>
        /// Keeps IntValue in step with the typed text. A row without a symbol is forced to 0, with
        /// an empty value and empty text. A lone "-" is left alone, so typing a negative number can
        /// start with its sign without IntValue being reset. Text that fails to parse, such as ""
        /// or "1-2", sets IntValue to 0 but stays in the box. Parsed values beyond ±9,999,999 are
        /// clamped and written back, which raises this handler again with the clamped text.
        /// </summary>
        private void textBox_simqty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var m_View = sender as TextBox;
                var data = m_View.Tag as OptionsMatrix.DataStruct.QuoteCell;
                if (data != null)
                {
                    if (data.Symbol == null)
                    {
                        data.IntValue = 0;
                        data.Value = "";
                        m_View.Text = "";
                    }
                    else if (m_View.Text != "-")
                    {
                        int value;
                        if (int.TryParse(m_View.Text, out value))
                        {
                            if (value > 9999999)
                            {
                                value = 9999999;
                                m_View.Text = value.ToString();
                            }
                            else if (value < -9999999)
                            {
                                value = -9999999;
                                m_View.Text = value.ToString();
                            }

                            data.IntValue = value;
                        }
                        else
                        {
                            data.IntValue = 0;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// The QuoteCell comes from the spinner's Tag, not its DataContext. Each spin moves
        /// IntValue by 100 for "TC.S." symbols and by 1 otherwise, up or down according to the
        /// direction. Rows without a symbol are left unchanged.
        /// </summary>
        private void spinner_simqty_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                var spinner = sender as Spinner;
                var m_View = spinner.Tag as OptionsMatrix.DataStruct.QuoteCell;
                if (m_View != null)
                {
                    if (e.Direction == SpinDirection.Increase)
                    {
                        if (m_View.Symbol != null)
                        {
                            if (m_View.Symbol.StartsWith("TC.S."))
                            {
                                m_View.IntValue = m_View.IntValue + 100;
                            }
                            else
                            {
                                m_View.IntValue = m_View.IntValue + 1;
                            }
                        }
                    }
                    else
                    {
                        if (m_View.Symbol != null)
                        {
                            if (m_View.Symbol.StartsWith("TC.S."))
                            {
                                m_View.IntValue = m_View.IntValue - 100;
                            }
                            else
                            {
                                m_View.IntValue = m_View.IntValue - 1;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void textBox_simqty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled rejects the whole typed chunk when it holds any character besides
            // digits and '-'.
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        /// <summary>
        /// Only the character set is checked, not where the minus sign sits; a result such as "1-2"
        /// gets through here and is then turned into 0 by the parse in textBox_simqty_TextChanged.
        /// </summary>
        private static bool IsTextAllowed_Int(string text)
        {
            Regex regex = new Regex("[^0-9-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        private void spinner_simqty_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement fb = sender as FrameworkElement;
            if (null != fb)
            {
                object rt = fb.DataContext;

                var cell = rt as OptionsMatrix.DataStruct.QuoteEditCell;
                if (cell != null)
                {
                    // Same effect as leaving the IntegerUpDown: edit mode on the bound
                    // QuoteEditCell ends when the pointer leaves the spinner.
                    cell.IsEdit = false;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the view model a back-reference to this control, but only when the list box's
            // DataContext is a MatrixGridViewModel.
            viewModel = this.listBox.DataContext as MatrixGridViewModel;
            if (viewModel != null)
            {
                viewModel.view = this;
            }

            // Template parts can be looked up only once the template has been applied, which is
            // why this lookup runs in Loaded rather than in the constructor.
            ScrollViewer scrollViewer = this.listBox.Template.FindName("scrollViewer", this.listBox) as ScrollViewer;
            if (scrollViewer != null)
            {
                this.scrollViewer = scrollViewer;
            }
        }

        /// <summary>
        /// Walks the rows of this control's own DataContext, not the list box's. For each row with
        /// a symbol, it builds the key SimPositionPage + Symbol and looks it up in the shared
        /// dict_acc_sim_position. Only entries with a nonzero Quantity are reset to 0 through the
        /// order service, and each reset is logged. The method relies on OptionsMatrixModule having
        /// set OrderService and Logger.
        /// </summary>
        private void menuItem_clearCPSimQty_Click(object sender, RoutedEventArgs e)
        {
            var item = this.DataContext as MatrixGridViewModel;
            if (item != null)
            {
                foreach (var row in item.Rows)
                {
                    if (!string.IsNullOrEmpty(row.Symbol))
                    {
                        string Symbol = row.Symbol;
                        if (OptionsMatrixViewModel.dict_acc_sim_position.ContainsKey(row.SimPositionPage + Symbol)
                            && OptionsMatrixViewModel.dict_acc_sim_position[row.SimPositionPage + Symbol].Quantity != 0)
                        {
                            OptionsMatrixModule.OrderService.SetSimPosition(row.SimPositionPage + Symbol, 0, null);

                            OptionsMatrixModule.Logger.Debug(this, "[menuItem_clearCPSimQty_Click] SetSimPosition symbol=" + row.SimPositionPage + Symbol + " qty=0");
                        }
                    }
                }
            }
        }

        private void titleTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // A left click opens the header's context menu only when its Tag equals the
            // SimPosition resource text, or the literal shown here when that resource is missing.
            if (tb.Tag != null && tb.Tag.ToString() == Func.GetResource("OptionsMatrix.DataStruct.ColumnValueSourceTypeEnum.SimPosition", "虚拟仓").ToString())
            {
                tb.ContextMenu.IsOpen = true;
            }
            
        }

        private void titleTextBlock_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // Uses the same Tag test as the left-click handler, so the context menu is refused for
            // every header other than the SimPosition one, whichever way it is opened.
            if (tb.Tag == null || tb.Tag.ToString() != Func.GetResource("OptionsMatrix.DataStruct.ColumnValueSourceTypeEnum.SimPosition", "虚拟仓").ToString())
            {
                tb.ContextMenu.IsOpen = false;
                e.Handled = true;
            }
        }

        private void textBox_simqty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return ends edit mode on the bound QuoteEditCell. The key is not marked handled, so
            // the text box still receives it.
            if (e.Key == Key.Return)
            {
                FrameworkElement fb = sender as FrameworkElement;
                if (null != fb)
                {
                    object rt = fb.DataContext;

                    var cell = rt as OptionsMatrix.DataStruct.QuoteEditCell;
                    if (cell != null)
                    {
                        cell.IsEdit = false;
                    }
                }
            }
        }

        private void comboBox_simPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void spinner_simqty_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Spinner spinner = sender as Spinner;
                // The check uses the Visibility property, not the event's new value. Focus and
                // select-all are queued at ContextIdle, so they run after layout and rendering
                // have finished and not during the visibility change itself.
                if (spinner.Visibility == Visibility.Visible)
                {
                    TextBox textBox = spinner.FindName("textBox_simqty") as TextBox;

                    this.Dispatcher.BeginInvoke(
                        DispatcherPriority.ContextIdle,
                        new ThreadStart(delegate
                        {
                            textBox.Focus();
                            textBox.SelectAll();

                            return;
                        })
                    );
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
