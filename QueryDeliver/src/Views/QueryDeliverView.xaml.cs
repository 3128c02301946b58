/*
 * Code-behind for the delivery query window. The constructor takes the view model from
 * DataContext, hooks its service events, loads an optional widget name map and preselects a range
 * from one month ago to today. The date pickers and buttons reset or advance the paging state kept
 * in the view model (iPageIndex, bPageMode) and call DoQuery, and ChangePageMode mirrors bPageMode
 * onto the next-page button. m_type is saved to and restored from a JSON setting or set from
 * startup parameters, and Dispose unhooks the service events.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TCoreAPI;
using System.Threading;

using System.Windows.Threading;
using Puzzle.Predefine.Domains;
using I4Framework;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using QueryDeliver.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryDeliver.Model;
using Puzzle.Predefine;
namespace QueryDeliver.Views
{
    public partial class QueryDeliverView : SimpleSymbolWidget
    {
        /// <summary>
        /// Taken from DataContext in the constructor, and every handler here relies on it. The
        /// DataContext must therefore be a QueryDeliverViewModel once InitializeComponent returns.
        /// </summary>
        private QueryDeliverViewModel ViewModel;
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        /// <summary>
        /// Set by the date picker handlers below as eight-digit yyyyMMdd text; both stay null until
        /// a date is picked.
        /// </summary>
        public string startdate;
        public string enddate;
        private Dictionary<string, string> m_dicWidgetName = new Dictionary<string, string>();

        public QueryDeliverView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            ViewModel = this.DataContext as QueryDeliverViewModel;
            // parent is assigned before SetServiceEvents so that a service event arriving right
            // after the hook-up already finds it set.
            ViewModel.parent = this;
            ViewModel.SetServiceEvents();
            try
            {
                // Optional map file. Each line of the form "key,value,..." maps key to value.
                // Lines without a comma are skipped, extra fields are ignored and a repeated key
                // keeps its last value. Any read error is swallowed, which leaves the map partly
                // filled or empty.
                string path = Prop.AppCulturePath + "widget_menu.txt";
                if (File.Exists(path))
                {
                    using (StreamReader sr = new StreamReader(path))
                    {
                        string tmp = null;
                        while ((tmp = sr.ReadLine()) != null)
                        {
                            string[] str = tmp.Split(',');
                            if (str.Length > 1)
                            {
                                m_dicWidgetName[str[0]] = str[1];
                            }
                        }
                        sr.Close();
                    }
                }
            }
            catch { }

            // Formatting and reparsing drops the time of day, which gives today at midnight. This
            // value caps both pickers so no future day is offered.
            DateTime nowDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));

            datePicker_start.DisplayDateEnd = nowDate;
            datePicker_end.DisplayDateEnd = nowDate;

            // The default range runs from one month back to today. AddMonths clamps the day, so a
            // 31st becomes the last day of the previous month when that month is shorter.
            DateTime start_date = nowDate.AddMonths(-1);
            datePicker_start.SelectedDate = start_date;
            DateTime end_date = nowDate;
            datePicker_end.SelectedDate = end_date;
        }

        private void datePicker_start_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any date change goes back to page 0 and hides the next-page button, so paging
            // restarts from the first page for the new range.
            this.ResetPageMode();
            if (datePicker_start.SelectedDate.HasValue)
            {
                startdate = datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
            }
        }

        private void datePicker_end_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.ResetPageMode();
            if (datePicker_end.SelectedDate.HasValue)
            {
                enddate = datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");
            }
        }

        //保存报表参数设置
        public override string GetSettingString()
        {
            try
            {
                // Only m_type is saved, as a string, e.g. {"Type":"2"}. On failure the error is
                // logged as fatal and an empty string is returned.
                return new JObject
                {
                    ["Type"] = ViewModel.m_type.ToString()

                }.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception e)
            {
                WriteLog($"GetSettingString:{e}", true);
            }
            return "";
        }

        public override void SetSettingString(string setting)
        {
            JObject aMdiWindow = JsonConvert.DeserializeObject(setting) as JObject;
            int tmp;
            // Reads the form written by GetSettingString: "2" parses to 2, and a missing or
            // non-integer Type leaves m_type unchanged.
            if (aMdiWindow["Type"] != null && Int32.TryParse(aMdiWindow["Type"].ToString(), out tmp))
            {
                ViewModel.m_type = tmp;
            }
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is ResolveWidgetData aResolveWidgetData)
            {
                string param = aResolveWidgetData.StartUpParam;
                // Startup parameter "0" selects type 2; any other value, null included, selects 1.
                ViewModel.m_type = (param == "0") ? 2 : 1;

            }
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            string param = openWidgetEventPlatformArgs.StartUpParam;
            ViewModel.m_type = (param == "0") ? 2 : 1;

        }
        protected override void OnEventPlatformMessage(object obj)
        {

        }

        public override void Dispose()
        {
            try
            {
                ViewModel.UnSetServiceEvents();
            }
            catch (Exception e)
            {
                WriteLog($"Dispose:{e}", true);
            }
        }

       
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QueryDeliverModule.WriteLog($"[QueryDeliverView]{strMsg}", bIsException);
        }
        #region 刷新函数
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// 弹出窗口
        /// </summary>
        /// <param name="type"></param>
        public void ShowDialogWindow(int type)
        {
            // BeginInvoke queues the dialog on the UI thread, so callers on other threads can use
            // this method. It returns before the dialog appears.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                DialogWindow dialog = new DialogWindow(false);
                dialog.Owner = Window.GetWindow(this);
                // Types 14 to 17 each set a localized message with a single OK button. Any other
                // positive type keeps the dialog's own text but still gets the prefix, and zero or
                // a negative type shows nothing.
                if (type > 0)
                {
                    if (type == 14)
                    {
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("QueryDeliver.DialogWindow.k02", "Not Supported").ToString();
                        dialog.btn_ok.Content = I4Framework.Func.GetResource("QueryDeliver.DialogWindow.k01", "").ToString();
                        dialog.btn_no.Visibility = Visibility.Hidden;
                    }
                    else if (type == 15)
                    {
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("QueryDeliver.DialogWindow.k03", "Query Timeout").ToString();
                        dialog.btn_ok.Content = I4Framework.Func.GetResource("QueryDeliver.DialogWindow.k01", "").ToString();
                        dialog.btn_no.Visibility = Visibility.Hidden;
                    }
                    else if (type == 16)
                    {
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("QueryDeliver.DialogWindow.k04", "No Data").ToString();
                        dialog.btn_ok.Content = I4Framework.Func.GetResource("QueryDeliver.DialogWindow.k01", "").ToString();
                        dialog.btn_no.Visibility = Visibility.Hidden;
                    }
                    else if(type == 17)
                    {
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("QueryDeliver.DialogWindow.k05", "暂不支援此功能").ToString();
                        dialog.btn_ok.Content = I4Framework.Func.GetResource("QueryDeliver.DialogWindow.k01", "").ToString();
                        dialog.btn_no.Visibility = Visibility.Hidden;
                    }
                    // Adds a "Broker-Account " prefix to whichever text was chosen, so
                    // SelectTradingAccount must be set before any positive type is shown.
                    dialog.txtBlock1.Text = ViewModel.SelectTradingAccount.BrokerName + "-" + ViewModel.SelectTradingAccount.AccountId + " " + dialog.txtBlock1.Text;
                    dialog.ShowDialog();
                }
            }));
        }
        #endregion
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            // A new query starts from page 0.
            this.ResetPageMode();
            ViewModel.DoQuery();
        }

        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before the next page is requested, so a quick second click
            // cannot advance iPageIndex again.
            btn_down.IsEnabled = false;
            
            ViewModel.iPageIndex++;
            ViewModel.DoQuery();
        }

        /// <summary>
        /// Empties the rows and hides every column with a blank header and zero width. Paging is
        /// then switched off, with the next-page button hidden and disabled.
        /// </summary>
        public void ClearData()
        {
            ViewModel.listQueryDeliverDataGrid.Clear();
            myDataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
            for (Int32 cl = 0; cl < myDataGrid.Columns.Count; cl++)
            {
                myDataGrid.Columns[cl].Header = "";
                myDataGrid.Columns[cl].Visibility = Visibility.Hidden;
                myDataGrid.Columns[cl].Width = 0;
            }
            
            
            ViewModel.bPageMode = false;
            this.ChangePageMode();
            btn_down.IsEnabled = false;
        }

        public void ResetPageMode()
        {
            ViewModel.iPageIndex = 0;
            ViewModel.bPageMode = false;
            this.ChangePageMode();
        }

        public void ChangePageMode()
        {
            // Collapsed, not Hidden, so the button gives up its layout space while paging is off.
            btn_down.Visibility = ViewModel.bPageMode ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
