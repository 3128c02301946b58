/*
 * Code-behind for the order-history widget. The constructor takes its view model from the XAML
 * DataContext, loads an optional comma-separated menu-name map and sets the date pickers to span
 * the last month up to today. The widget's saved setting and its startup parameters both parse
 * into the view model's m_type. The date pickers and query buttons update the paging state in the
 * view model before DoQuery runs. The public members show a localized message dialog on the UI
 * thread and clear the grid.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using QueryHistoryOrder.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using System.Collections.Generic;
using Puzzle.Predefine.Interfaces.Services;
using QueryHistoryOrder.Model;
using static TCoreAPI.CommDataTransRespond;
using Puzzle.Predefine.Enum;

namespace QueryHistoryOrder.Views
{
    /// <summary>
    /// QueryHistoryOrderView.xaml 的交互逻辑
    /// </summary>
    public partial class QueryHistoryOrderView : SimpleSymbolWidget
    {
        /// <summary>
        /// 事件广播平台工厂
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory;

        /// <summary>
        /// 全局设置
        /// </summary>
        public IGobalSetting gobalSetting;

        /// <summary>
        /// Taken from the DataContext that the XAML sets. If it is not a
        /// QueryHistoryOrderViewModel, the as cast gives null and the constructor throws on its
        /// next line.
        /// </summary>
        private QueryHistoryOrderViewModel ViewModel;

        /// <summary>
        /// 菜单名称标准
        /// </summary>
        private Dictionary<string, string> m_dicWidgetName = new Dictionary<string, string>();

        /// <summary>
        /// 首屏构造函数
        /// </summary>
        /// <param name="eventPlatformFactory"></param>
        /// <param name="gobalSetting"></param>
        public QueryHistoryOrderView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            ViewModel = DataContext as QueryHistoryOrderViewModel;
            ViewModel.parent = this;
            // Subscribes the view model to its services. Dispose undoes this through
            // UnSetServiceEvents.
            ViewModel.SetServiceEvents();

            //菜单名称标准化
            string strFilePath = Prop.AppCulturePath + "widget_menu.txt";
            if (System.IO.File.Exists(strFilePath) == true)
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(strFilePath))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Each line is read as "key,value". Lines without a comma are skipped,
                            // fields after the second are ignored, and a later duplicate key
                            // overwrites an earlier one. For example, "A,B,C" maps A to B.
                            string[] hh = line.Split(',');
                            if (hh.Length > 1)
                            {
                                m_dicWidgetName[hh[0]] = hh[1];
                            }
                        }
                        sr.Close();
                    }
                }
                catch (Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }
            }

            // Formatting the date and parsing it back drops the time of day, leaving midnight
            // today.
            DateTime now = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
            // Neither calendar lets the user pick a day after today.
            datePicker_start.DisplayDateEnd = now;
            datePicker_end.DisplayDateEnd = now;

            #region 设置初始日期
            // AddMonths clamps to the month's last valid day, so on 31 March the start becomes the
            // last day of February.
            DateTime date_start = now.AddMonths(-1);
            datePicker_start.SelectedDate = date_start;

            DateTime date_end = now;
            datePicker_end.SelectedDate = date_end;
            #endregion
        }

        public override string GetSettingString()
        {
            try
            {
                var obj = new JObject();
                // m_type is stored as a string, so a value of 2 is saved as {"Type":"2"} with no
                // indentation.
                obj["Type"] = ViewModel.m_type.ToString();
                return obj.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("GetSettingString:{0}", ex), true);
            }

            // When serialization fails, an empty setting is returned instead.
            return "";
        }

        public override void SetSettingString(string setting)
        {
            var obj = JsonConvert.DeserializeObject(setting) as JObject;
            if (obj != null && obj["Type"] != null)
            {
                // int.TryParse writes 0 to m_type when the text is not a number. If the JSON is
                // not an object or has no "Type" key, m_type stays unchanged.
                int.TryParse(obj["Type"].ToString(), out ViewModel.m_type);
            }
        }

        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            var param = parameter as ResolveWidgetData;
            if (param != null)
            {
                DoStartUp(param.StartUpParam);
            }
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            DoStartUp(openWidgetEventPlatformArgs.StartUpParam);
        }

        private void DoStartUp(string StartUpParam)
        {
            // A null or non-numeric startup parameter also sets m_type to 0.
            int.TryParse(StartUpParam, out ViewModel.m_type);
        }

        protected override void OnEventPlatformMessage(object obj)
        {
        }

        public override void Dispose()
        {
            try
            {
                // A failure during unsubscribing is only logged, so Dispose never throws.
                ViewModel.UnSetServiceEvents();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Dispose:{0}", ex), true);
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QueryHistoryOrderModule.WriteLog("[QueryHistoryOrderView]" + strMsg, bIsException);
        }

        private void datePicker_start_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetPageMode();
            // Dates are kept as yyyyMMdd strings, e.g. 15 Feb 2024 becomes "20240215". A cleared
            // picker gives null, and DoQuery then sends nothing.
            startdate = datePicker_start.SelectedDate?.ToString("yyyyMMdd");
        }

        private void datePicker_end_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetPageMode();
            enddate = datePicker_end.SelectedDate?.ToString("yyyyMMdd");
        }

        public string startdate;

        public string enddate;

        /// <summary>
        /// 接口弹窗消息
        /// </summary>
        /// <param name="type"></param>
        public void ShowDialogWindow(int type)
        {
            // BeginInvoke queues the dialog on the UI thread and returns at once, so this method
            // can be called from any thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                DialogWindow window = new DialogWindow(false);
                window.Owner = Window.GetWindow(this);
                // Zero or negative codes show nothing. A positive code outside the four handled
                // cases still opens the dialog, showing only the account prefix before the
                // window's own text.
                if (type > 0)
                {
                    if (type == (int)QhRespEnum.QhUnsupport)
                    {
                        window.txtBlock1.Text = I4Framework.Func.GetResource("QueryHistoryOrder.DialogWindow.k02", "Not Supported").ToString();
                        window.btn_ok.Content = I4Framework.Func.GetResource("QueryHistoryOrder.DialogWindow.k01", "").ToString();
                        window.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == (int)QhRespEnum.QhTimeout)
                    {
                        window.txtBlock1.Text = I4Framework.Func.GetResource("QueryHistoryOrder.DialogWindow.k03", "Query Timeout").ToString();
                        window.btn_ok.Content = I4Framework.Func.GetResource("QueryHistoryOrder.DialogWindow.k01", "").ToString();
                        window.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == (int)QhRespEnum.QhNullResponse)
                    {
                        window.txtBlock1.Text = I4Framework.Func.GetResource("QueryHistoryOrder.DialogWindow.k04", "No Data").ToString();
                        window.btn_ok.Content = I4Framework.Func.GetResource("QueryHistoryOrder.DialogWindow.k01", "").ToString();
                        window.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == (int)QhRespEnum.QhNotImplemented)
                    {
                        window.txtBlock1.Text = I4Framework.Func.GetResource("QueryHistoryOrder.DialogWindow.k05", "暂不支援此功能").ToString();
                        window.btn_ok.Content = I4Framework.Func.GetResource("QueryHistoryOrder.DialogWindow.k01", "").ToString();
                        window.btn_no.Visibility = Visibility.Collapsed;
                    }
                    // The text is prefixed with the selected account, for example
                    // "BrokerName-AccountId Query Timeout", so SelectTradingAccount must not be
                    // null.
                    window.txtBlock1.Text = ViewModel.SelectTradingAccount.BrokerName + "-" + ViewModel.SelectTradingAccount.AccountId + " " + window.txtBlock1.Text;
                    window.ShowDialog();
                }
            }));
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            ResetPageMode();
            // Paging is reset first, so a new query always starts from page index 0.
            ViewModel.DoQuery();
        }

        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            // After this click the button ignores further clicks until something enables it again,
            // so each enable advances the page only once.
            btn_down.IsEnabled = false;
            // The index is advanced rather than reset. From 0 it becomes 1, and DoQuery then asks
            // for the next page.
            ViewModel.iPageIndex++;
            ViewModel.DoQuery();
        }

        /// <summary>
        /// 清空資料
        /// </summary>
        public void ClearData()
        {
            ViewModel.listQueryHistoryOrderDataGrid.Clear();

            //清除表身欄位
            myDataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
            // Columns are hidden by clearing the header, collapsing the column and setting its
            // width to 0. The column objects are kept and not removed.
            for (int i = 0; i < myDataGrid.Columns.Count; i++)
            {
                myDataGrid.Columns[i].Header = "";
                myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                myDataGrid.Columns[i].Width = new DataGridLength(0);
            }

            // Turning paging off here also hides the next-page button through ChangePageMode.
            ViewModel.bPageMode = false;
            ChangePageMode();

            btn_down.IsEnabled = false;
        }

        public void ResetPageMode()
        {
            ViewModel.iPageIndex = 0;
            ViewModel.bPageMode = false;
            ChangePageMode();
        }
        public void ChangePageMode()
        {
            // The next-page button is shown only while bPageMode is true.
            btn_down.Visibility = ViewModel.bPageMode == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
