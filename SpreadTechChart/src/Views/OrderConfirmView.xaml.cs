/*
 * Confirmation dialog shown before a spread order is sent. The constructor changes the passed-in
 * OrderSpreadModel in place: it flips quantity signs for a sell and drops legs flagged as
 * calculation-only. It then stores the order values for binding and builds one position-action
 * label per leg that remains. It also applies the dark style when the host theme is "Dark".
 * Confirm saves the "don't remind" choice, notifies the framework, and closes with DialogResult
 * true.
 */
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using SpreadTechChart.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace SpreadTechChart.Views
{
    /// <summary>
    /// OrderConfirmView.xaml 的互動邏輯
    /// </summary>
    public partial class OrderConfirmView : Window
    {
        /// <summary>
        /// Counts how many times L1 and L2 have been resized to the border. Resizing stops after
        /// two.
        /// </summary>
        int _updateWidthCount = 0;
        public OrderSpreadModel OrderSpreadModel { get; set; }
        public ObservableCollection<string> PositionActionItemsSource { get; set; }

        public Puzzle.Predefine.Domains.Services.Order.BSType BSType { get; set; }
        public double Price { get; set; }
        public int OrderMultiplier { get; set; }
        public int OrderCount { get; set; }

        /// <summary>
        /// The caller's orderSpreadModel is mutated, so its lists stay negated and trimmed after
        /// this window closes.
        /// </summary>
        public OrderConfirmView(OrderSpreadModel orderSpreadModel, double price, int orderMultiplier, int orderCount, Puzzle.Predefine.Domains.Services.Order.BSType bSType, int positionAction)
        {
            InitializeComponent();

            //買賣方向
            if (bSType == Puzzle.Predefine.Domains.Services.Order.BSType.Sell)
            {
                // A sell is expressed by negating every leg quantity, for example 2 becomes -2 and
                // -1 becomes 1. This runs before calc-only legs are removed, so it covers all
                // legs.
                for (int i = 0; i < orderSpreadModel.Qunatities.Count; i++)
                {
                    orderSpreadModel.Qunatities[i] *= -1;
                }
            }

            //比價單不送委託
            for (var i = orderSpreadModel.Symbols.Count - 1; i >= 0; i--)
            {
                // OnlyCalcs itself is read but not trimmed, so after this loop its indices no
                // longer match the trimmed lists.
                if (orderSpreadModel.OnlyCalcs[i])
                {
                    // These seven lists are parallel per leg and must be removed together to stay
                    // aligned.
                    orderSpreadModel.Symbols.RemoveAt(i);
                    orderSpreadModel.SymbolShowNames.RemoveAt(i);
                    orderSpreadModel.SymbolNames.RemoveAt(i);
                    orderSpreadModel.Qunatities.RemoveAt(i);
                    orderSpreadModel.DisplayQunatities.RemoveAt(i);
                    orderSpreadModel.TimeInForces.RemoveAt(i);
                    orderSpreadModel.Accounts.RemoveAt(i);
                }
            }

            //存值
            this.BSType = bSType;
            this.Price = price;
            this.OrderMultiplier = orderMultiplier;
            this.OrderCount = orderCount;
            this.OrderSpreadModel = orderSpreadModel;

            //下拉式項目
            this.CreatePositionActionItemsSource(orderSpreadModel, positionAction);

            // Binding to the window itself exposes OrderSpreadModel, Price, the order values and
            // PositionActionItemsSource to the XAML.
            this.DataContext = this;

            this.LayoutUpdated += OrderConfirmView_LayoutUpdated;

            // Only the exact theme value "Dark" swaps in the BlackWindow style. Any other value
            // keeps the default style.
            if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
            } //else default
            // Called right after the style is chosen so that the close button and title bar
            // handlers are attached.
            OnApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            // Any exception while hooking template parts is swallowed, so the window still opens
            // without those handlers.
            try
            {
                if (GetTemplateChild("PART_Close") is Button button)
                    button.Click += Close_Click;
                if (GetTemplateChild("PART_TITLEBAR") is Border titlebar)
                    titlebar.MouseLeftButtonDown += Border_MouseLeftButtonDown;
            }
            catch
            {
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OrderConfirmView_LayoutUpdated(object sender, EventArgs e)
        {
            // The 0.0001 tolerance avoids resizing on tiny floating-point differences. Each resize
            // triggers another layout pass, so at most two adjustments are made before the handler
            // detaches itself.
            if(Math.Abs(L1.Width - border.ActualWidth) > 0.0001 && _updateWidthCount != 2)
            {
                L1.Width = border.ActualWidth;
                L2.Width = border.ActualWidth;
                _updateWidthCount++;
            }

            if(_updateWidthCount == 2)
            {
                this.LayoutUpdated -= OrderConfirmView_LayoutUpdated;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.LayoutUpdated -= OrderConfirmView_LayoutUpdated;
            this.DialogResult = false;
            this.Close();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            this.LayoutUpdated -= OrderConfirmView_LayoutUpdated;
            // Saves the checkbox state as the "Order-DontRemind" key under the "SpreadTechChart"
            // section of the user settings file. IsChecked is bool?, so the value written is
            // "True", "False", or an empty string for null.
            Util.WriteString("SpreadTechChart", "Order-DontRemind", this.CBDontRemind.IsChecked.ToString(),
               GlobalDefine.USER_SETTING_PATH, "utf-8");
            // Broadcasts the change so that other listeners can pick up the new show-confirmation
            // setting.
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MTChange, null, "SpreadTechChart_ChangeShowOrderConfirmWindow");
            this.DialogResult = true;
        }

        /// <summary>
        /// Runs after calc-only legs are removed, so count is the number of legs that will actually
        /// be ordered. For positionAction 2 with three legs, the list gets three copies of the
        /// localized "Auto.Open" text. Values of 7 or more leave the list empty.
        /// </summary>
        private void CreatePositionActionItemsSource(OrderSpreadModel orderSpreadModel, int positionAction)
        {
            this.PositionActionItemsSource = new ObservableCollection<string>();
            var count = orderSpreadModel.Symbols.Count;

            if (positionAction < 7)
            {
                for (var i = 0; i < count; i++)
                {
                    this.PositionActionItemsSource.Add(this.GetPositionActionString(positionAction));
                }
            }
        }

        /// <summary>
        /// Maps codes 0 to 7 to localized position-action labels. Any other value, including a
        /// negative one that passes the check above, yields an empty string.
        /// </summary>
        private string GetPositionActionString(int positionAction)
        {
            var positionActionString = "";
            switch (positionAction)
            {
                case 0:
                    //"自動/本日優先";
                    positionActionString = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.TradePanel.PositionAction.Auto.TodayPriority");
                    break;
                case 1:
                    //"自動/次日優先";
                    positionActionString = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.TradePanel.PositionAction.Auto.TomorrowPriority");
                    break;
                case 2:
                    //"自動/開倉";
                    positionActionString = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.TradePanel.PositionAction.Auto.Open");
                    break;
                case 3:
                    //"自動/平倉";
                    positionActionString = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.TradePanel.PositionAction.Auto.Close");
                    break;
                case 4:
                    //"自動/平及當倉";
                    positionActionString = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.TradePanel.PositionAction.Auto.CloseToady");
                    break;
                case 5:
                    //"自動/禁平當倉";
                    positionActionString = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.TradePanel.PositionAction.Auto.ForbidCloseToday");
                    break;
                case 6:
                    //"自動/無當沖倉";
                    positionActionString = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.TradePanel.PositionAction.Auto.U");
                    break;
                case 7:
                    //"自動/自訂";
                    positionActionString = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.TradePanel.PositionAction.Auto.Custom");
                    break;
            }
            return positionActionString;
        }
    }
}
