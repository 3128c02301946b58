/*
 * Provides a dialog for defining or editing a spread of between two and five symbol legs. The user
 * narrows exchange, then class type, then month through cascading combo boxes, whose handlers call
 * the view model to fill the next list and finally the symbol quotes. Quotes fill price, call and
 * put grids whose vertical scroll positions are kept in step. Add and delete buttons edit the leg
 * list, with the quantity of each leg changed by spinners. OK is enabled only while at least two
 * legs exist, and it rejects a spread name already stored in the settings file, unless the name is
 * the one being edited.
 */
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using SpreadSetting.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace SpreadSetting.Views
{
    /// <summary>
    /// SettingWindowView.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindowView : Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Taken from the DataContext set in XAML; both constructors dereference it right away, so
        /// it must be a SettingWindowViewModel.
        /// </summary>
        public SettingWindowViewModel viewModel;
        ICommonLogs commonLogs = SpreadSettingModule.CommonLogs;
        /// <summary>
        /// Empty means a new spread; Window_Loaded then generates an id.
        /// </summary>
        string m_guid = "";
        /// <summary>
        /// Name of the spread being edited, empty for a new one; the OK check uses it so that
        /// keeping the same name is not reported as a duplicate.
        /// </summary>
        string m_EditName = "";
        private ScrollViewer scrollViewer_Price;
        private ScrollViewer scrollViewer_C;
        private ScrollViewer scrollViewer_P;
        /// <summary>
        /// Maps each grid's ScrollViewer to a group key; viewers sharing a key scroll together.
        /// </summary>
        private Dictionary<ScrollViewer, string> scrollViewers = new Dictionary<ScrollViewer, string>();
        private Dictionary<string, double> verticalScrollOffsets = new Dictionary<string, double>();

        public SettingWindowView(string guid = "")
        {
            InitializeComponent();

            m_guid = guid;
            viewModel = DataContext as SettingWindowViewModel;
            viewModel.view = this;
            // Called so the close button and title-bar drag handlers are attached; a template part
            // that is not found is simply skipped.
            OnApplyTemplate();
            viewModel.SetServices();

            dataGrid_price.ItemsSource = viewModel.priceItems;
            dataGrid_call.ItemsSource = viewModel.quoteItemsCall;
            dataGrid_put.ItemsSource = viewModel.quoteItemsPut;
            dataGrid_symbol.ItemsSource = viewModel.symbolItems;
            // Subscribed before any legs are added, so the edit constructor's adds also update the
            // OK button.
            viewModel.symbolItems.CollectionChanged += SymbolItems_CollectionChanged;

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                Style = Func.GetResource("BlackWindow", null) as Style;
        }

        /// <summary>
        /// Edit constructor: price and Qty are indexed by symbolname's count, so they must be at
        /// least as long as symbolname.
        /// </summary>
        public SettingWindowView(string guid, string spreadname, List<string> symbolname, List<string> price, List<int> Qty)
        {
            InitializeComponent();

            m_guid = guid;
            m_EditName = spreadname;
            viewModel = DataContext as SettingWindowViewModel;
            viewModel.view = this;
            OnApplyTemplate();
            viewModel.SetServices();

            dataGrid_price.ItemsSource = viewModel.priceItems;
            dataGrid_call.ItemsSource = viewModel.quoteItemsCall;
            dataGrid_put.ItemsSource = viewModel.quoteItemsPut;
            dataGrid_symbol.ItemsSource = viewModel.symbolItems;
            viewModel.symbolItems.CollectionChanged += SymbolItems_CollectionChanged;
            viewModel.SpreadName = spreadname;
            // Each Add raises CollectionChanged, so with three legs OK becomes enabled once the
            // second one is added.
            for (int i = 0; i < symbolname.Count; i++)
            {
                viewModel.symbolItems.Add(new SymbolItem(symbolname[i], price[i], Qty[i]));
            }

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                Style = Func.GetResource("BlackWindow", null) as Style;
        }
        private void SymbolItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Fewer than two legs is not a spread; removing legs down to one disables OK again.
            if (viewModel.symbolItems.Count < 2)
                btn_ok.IsEnabled = false;
            else
                btn_ok.IsEnabled = true;
        }

        public override void OnApplyTemplate()
        {
            if (GetTemplateChild("PART_Close") is Button btn_Close)
            {
                btn_Close.Click += Btn_close_Click;
            }
            if (GetTemplateChild("PART_TITLEBAR") is Border bdr_TitleBar)
            {
                bdr_TitleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove throws when the left button is no longer pressed, so the failure is logged
        /// instead of propagated.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(m_guid))
            {
                // A 16-byte GUID encodes to 24 Base64 characters ending in "=="; stripping '/',
                // '+' and '=' leaves at most 22.
                m_guid = Regex.Replace(
                    Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "");
            }
            viewModel.Guid = m_guid;
            // The id is assigned before exchanges are requested.
            viewModel.GetExchanges();

            // The null checks keep a repeated Loaded from adding the same viewer to the dictionary
            // twice, which Add would reject with an exception.
            if (scrollViewer_Price == null)
            {
                scrollViewer_Price = GetScrollViewer(dataGrid_price);
                // All three viewers share one key built from this window's hash code, so only this
                // window's grids are linked.
                scrollViewers.Add(scrollViewer_Price, $"group{GetHashCode()}");
                scrollViewer_Price.ScrollChanged += scrollViewer_ScrollChanged;
            }
            if (scrollViewer_C == null)
            {
                scrollViewer_C = GetScrollViewer(dataGrid_call);
                scrollViewers.Add(scrollViewer_C, $"group{GetHashCode()}");
                scrollViewer_C.ScrollChanged += scrollViewer_ScrollChanged;
            }
            if (scrollViewer_P == null)
            {
                scrollViewer_P = GetScrollViewer(dataGrid_put);
                scrollViewers.Add(scrollViewer_P, $"group{GetHashCode()}");
                scrollViewer_P.ScrollChanged += scrollViewer_ScrollChanged;
            }
        }

        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Horizontal-only changes are ignored.
                if (e.VerticalChange == 0) return;
                ScrollViewer nowSVer = sender as ScrollViewer;
                Scroll(nowSVer);
            }
            catch (Exception ex)
            {
                commonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Copies the changed viewer's offset to every other viewer in its group and records it per
        /// group.
        /// </summary>
        private void  Scroll(ScrollViewer changedScrollViewer)
        {
            string group;
            try
            {
                // The indexer throws for a viewer that was never registered; the catch logs it.
                group = scrollViewers[changedScrollViewer];
                verticalScrollOffsets[group] = changedScrollViewer.VerticalOffset;
                foreach (var s in scrollViewers.Where(s => s.Value == group && s.Key != changedScrollViewer))
                {
                    // Skipping viewers already at the offset stops the ScrollChanged events this
                    // raises from bouncing between grids.
                    if (s.Key.VerticalOffset != changedScrollViewer.VerticalOffset)
                    {
                        s.Key.ScrollToVerticalOffset(changedScrollViewer.VerticalOffset);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Searches the visual tree depth first and returns the first ScrollViewer found, or null
        /// when the element is null or has none; the loop stops as soon as one is found.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null) return null;

            ScrollViewer retour = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && retour == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    retour = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else retour = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
            }
            return retour;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Quote subscriptions and services are released when the dialog closes, however it was
            // closed.
            viewModel.UnSubSymbols();
            viewModel.UnSetServices();
            Window window = this.Owner;
            if (window != null && window != null && window.IsLoaded)
            {
                // 將主視窗設定為前景視窗
                window.Activate();
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it.
            this.DialogResult = false;
        }

        /// <summary>
        /// Reads every section of the settings file and blocks OK when another section already uses
        /// the entered name. For example, editing "A" and keeping "A" passes, while renaming it to
        /// "B" fails if a section named "B" exists.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            var aaa = TCoreAPI.Util.ReadSections(Common.file);
            if (aaa != null)
            {
                foreach (var ss in aaa)
                {
                    if (TCoreAPI.Util.ReadString(ss, "Name", "", Common.file, "utf-8", 1024) == viewModel.SpreadName && viewModel.SpreadName != m_EditName)
                    {
                        TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false)
                        {
                            txtBlock1 = { Text = Func.GetResource("SpreadSetting.NameDuplicate", "价差名称重复").ToString() },
                            btn_ok = { Content = Func.GetResource("SpreadSetting.Close", "关闭").ToString() },
                            Owner = System.Windows.Window.GetWindow(this),
                            btn_no = { Visibility = Visibility.Collapsed }
                        };
                        dialog.ShowDialog();
                        return;
                    }
                }
            }

            // Reached only when no conflicting name is found.
            this.DialogResult = true;
        }
        #region Bind
        /// <summary>
        /// Each ComboBoxItem carries its info object in Tag; a null selection stops the cascade.
        /// </summary>
        private void comboBox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = comboBox_exchange.SelectedItem as ComboBoxItem;
            if (item == null)
                return;
            ExchangeInfo exchangeinfo = item.Tag as ExchangeInfo;
            viewModel.GetClassTypes(exchangeinfo);
        }

        private void comboBox_classType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = comboBox_classType.SelectedItem as ComboBoxItem;
            if (item == null)
                return;
            ClassTypeInfo classTypeInfo = item.Tag as ClassTypeInfo;
            viewModel.GetMonths(classTypeInfo);
        }
        /// <summary>
        /// The month handler only asks the view model to reload symbols, without reading the
        /// selection.
        /// </summary>
        private void comboBox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.GetSymbols();
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // Clearing the selection keeps grid rows from staying highlighted.
            dataGrid.SelectedItem = null;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Legs are capped at five; at the cap a message is shown instead of adding.
            if (viewModel.symbolItems.Count < 5)
            {
                var quoteItem = (sender as Button).Tag as QuoteItem;
                foreach (SymbolItem symbolItem in viewModel.symbolItems)
                {
                    // A symbol already in the list is ignored, so each symbol appears at most
                    // once.
                    if (symbolItem.Symbol == quoteItem.Symbol)
                    {
                        return;
                    }

                }
                // A new leg starts with the quote's price text and a quantity of 1.
                viewModel.symbolItems.Add(new SymbolItem(quoteItem.Symbol, quoteItem.PriceString, 1));

            }
            else
            {
                text_msg.Visibility = Visibility.Visible;
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {

            var symbolItem = (sender as Button).Tag as SymbolItem;
            viewModel.symbolItems.Remove(symbolItem);
        }

        #endregion
        #region Qty

        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled rejects the typed text before it reaches the box.
            e.Handled = !IsTextAllowed_Int(e.Text);
        }
        private static bool IsTextAllowed_Int(string text)
        {
            // Allows only digits and '-'; each piece of typed text is checked on its own, so the
            // minus sign's position is not checked here.
            Regex regex = new Regex("[^0-9-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
        private void btn_spin(object sender, SpinEventArgs e)
        {
            // The spinner's Tag holds the leg whose quantity it edits.
            var qty = ((sender as Spinner) as ButtonSpinner).Tag as SymbolItem;

            int qnowty_ = qty.Qty;

            if (e.Direction == SpinDirection.Increase)
            {
                // Zero is skipped in both directions: -1 increased becomes 1, and 1 decreased
                // becomes -1.
                qnowty_ += 1;
                if (qnowty_ == 0)
                    qnowty_ += 1;

            }
            else
            {
                qnowty_ -= 1;
                if (qnowty_ == 0)
                    qnowty_ -= 1;
            }
            qty.Qty = qnowty_;
        }
        #endregion
    }
}
