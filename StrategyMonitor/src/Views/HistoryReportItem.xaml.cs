/*
 * Shows one history row: a time stamp and a strategy name drawn in that strategy's color. The row
 * also listens for framework rename messages for its strategy and updates the shown name when one
 * arrives.
 */
using I4Framework;
using Puzzle.Predefine;
using StrategyMonitor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StrategyMonitor.Views
{
    /// <summary>
    /// HistoryReportItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class HistoryReportItem : UserControl
    {
        public HistoryReportItemViewModel viewModel;
        public StrategyMonitorView parent;
        public string time = "";
        public string name = "";
        /// <summary>
        /// The XAML must set DataContext to a HistoryReportItemViewModel. StrategyGuid is assigned
        /// before the color lookup and the message registration because both read it, and the guid
        /// must be a key in Common.dict_strategy_color.
        /// </summary>
        public HistoryReportItem(string strategyguid, string orderguid, string time, string name)
        {
            InitializeComponent();           
            viewModel = DataContext as HistoryReportItemViewModel;
            viewModel.view = this;
            viewModel.StrategyGuid = strategyguid;
            viewModel.OrderGuid = orderguid;
            this.time = time;
            this.name = name;
            this.text_time.Text = time;
            this.text_name.Text = name;
            this.text_name.Foreground = new BrushConverter().ConvertFromString(Common.dict_strategy_color[viewModel.StrategyGuid]) as SolidColorBrush;

            Func.RegisterMessage(this, "OrderSetting_ChangeName_" + viewModel.StrategyGuid);
        }
        

        /// <summary>
        /// Acts only on messages whose group equals the key registered in the constructor, and
        /// updates both the name field and the displayed text.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "OrderSetting_ChangeName_" + viewModel.StrategyGuid)
            {
                string name = MsgData.ToString();
                this.name = name;
                this.text_name.Text = name;
            }
        }
    }
}
