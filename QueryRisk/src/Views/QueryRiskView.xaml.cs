/*
 * A WPF widget that lets the user pick a date range, run a query and page through the results
 * shown in a data grid. Its view model comes from the XAML DataContext, is linked back to this
 * view and subscribed to service events in the constructor, and is unsubscribed in Dispose. A mode
 * value (m_type) comes either from saved settings or from a start-up parameter; mode 1 hides the
 * date controls. Any date change or new query resets paging to the first page, while the next-page
 * button advances the page index and queries again.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QueryRisk.Model;
using QueryRisk.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QueryRisk.Views
{
    public partial class QueryRiskView : SimpleSymbolWidget
    {
        /// <summary>
        /// Taken from DataContext with "as", so the XAML must supply a QueryRiskViewModel;
        /// otherwise the constructor fails on the next use of ViewModel.
        /// </summary>
        QueryRiskViewModel ViewModel;
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        /// <summary>
        /// Filled from widget_menu.txt, with the first field of a line as the key and the second as
        /// the value; a repeated key keeps the last line's value.
        /// </summary>
        private Dictionary<string, string> m_dicWidgetName = new Dictionary<string, string>();
        /// <summary>
        /// startdate and enddate hold the selected dates as yyyyMMdd text, with no separators, set
        /// by the date-picker handlers.
        /// </summary>
        public string startdate;
        public string enddate;
        public QueryRiskView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            ViewModel = this.DataContext as QueryRiskViewModel;
            // parent is set before SetServiceEvents, so any event handled from then on can already
            // call back into this view.
            ViewModel.parent = this;
            ViewModel.SetServiceEvents();

            string _filePath = I4Framework.Prop.AppCulturePath + "widget_menu.txt";
            if (File.Exists(_filePath))
            {
                using (StreamReader sr = new StreamReader(_filePath))
                {
                    string stringLine;
                    while ((stringLine = sr.ReadLine()) != null)
                    {
                        // Lines are split on commas without trimming. "a,b,c" gives key "a" and
                        // value "b"; a line with no comma is skipped.
                        string[] m_szStack = stringLine.Split(',');
                        if (m_szStack.Length > 1)
                        {
                            m_dicWidgetName[m_szStack[0]] = m_szStack[1];
                        }
                    }
                    sr.Close();
                }
            }
            // Formatting and re-parsing drops the time of day, so both the limit and the defaults
            // fall at midnight of today.
            DateTime NowDateTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
            // DisplayDateEnd keeps the calendars from showing days after today; the default range
            // runs from one month back to today.
            datePicker_start.DisplayDateEnd = NowDateTime;
            datePicker_end.DisplayDateEnd = NowDateTime;
            DateTime dt = NowDateTime.AddMonths(-1);
            // Setting SelectedDate raises SelectedDateChanged, so when the handlers below are
            // attached they fill startdate and enddate here too.
            datePicker_start.SelectedDate = dt;
            DateTime dt2 = NowDateTime;
            datePicker_end.SelectedDate = dt2;
        }
        /// <summary>
        /// Saves the mode as compact JSON with the number stored as text: m_type 1 gives
        /// {"Type":"1"}. On an exception it logs and returns an empty string.
        /// </summary>
        public override string GetSettingString()
        {
            string Setting = "";
            try
            {
                JObject jsonObject = new JObject();
                jsonObject["Type"] = ViewModel.m_type.ToString();
                Setting = jsonObject.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                WriteLog($"GetSettingString:{ex}", true);
            }
            return Setting;
        }
        public override void SetSettingString(string setting)
        {
            // Only a JSON object is used; other JSON yields null from "as" and leaves m_type
            // unchanged.
            var jsonObj = JsonConvert.DeserializeObject(setting) as JObject;
            if (jsonObj != null && jsonObj["Type"] != null)
            {
                // TryParse writes 0 when it fails, so "Type":"x" switches the widget to mode 0 and
                // shows the date controls.
                int.TryParse(jsonObj["Type"].ToString(), out ViewModel.m_type);
            }
            // Only mode 1 hides the start and end labels and pickers; every other value, including
            // 0, shows them.
            if (ViewModel.m_type == 1)
            {
                tb_start.Visibility = Visibility.Collapsed;
                datePicker_start.Visibility = Visibility.Collapsed;
                tb_end.Visibility = Visibility.Collapsed;
                datePicker_end.Visibility = Visibility.Collapsed;
            }
            else
            {
                tb_start.Visibility = Visibility.Visible;
                datePicker_start.Visibility = Visibility.Visible;
                tb_end.Visibility = Visibility.Visible;
                datePicker_end.Visibility = Visibility.Visible;
            }
        }
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Only a ResolveWidgetData parameter is acted on; any other object, or null, is
            // ignored.
            ResolveWidgetData resolveWidgetData = parameter as ResolveWidgetData;
            if (resolveWidgetData != null)
            {
                DoStartUp(resolveWidgetData.StartUpParam);
            }
        }
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            DoStartUp(openWidgetEventPlatformArgs.StartUpParam);
        }
        private void DoStartUp(string StartUpParam)
        {
            // A null, empty or non-numeric parameter parses to 0, which shows the date controls.
            int.TryParse(StartUpParam, out ViewModel.m_type);
            if (ViewModel.m_type == 1)
            {
                tb_start.Visibility = Visibility.Collapsed;
                datePicker_start.Visibility = Visibility.Collapsed;
                tb_end.Visibility = Visibility.Collapsed;
                datePicker_end.Visibility = Visibility.Collapsed;
            }
            else
            {
                tb_start.Visibility = Visibility.Visible;
                datePicker_start.Visibility = Visibility.Visible;
                tb_end.Visibility = Visibility.Visible;
                datePicker_end.Visibility = Visibility.Visible;
            }
        }
        protected override void OnEventPlatformMessage(object obj)
        {
        }
        public override void Dispose()
        {
            try
            {
                // A failure while unsubscribing is logged and not rethrown, so disposal of the
                // widget goes on.
                ViewModel.UnSetServiceEvents();
            }
            catch(Exception ex)
            {
                WriteLog($"Dispose:{ex}", true);
            }
        }
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QueryRiskModule.WriteLog("[QueryRiskView]" + strMsg, bIsException);
        }

        public void ShowDialogWindow(int type)
        {
            // BeginInvoke lets this be called from any thread; it returns at once and the modal
            // dialog opens later on the UI thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                dialog.Owner = System.Windows.Window.GetWindow(this);
                // A type of 0 or below shows nothing. Types 14 to 17 set the message text and hide
                // the second button; other positive types keep the dialog's default text and
                // buttons.
                if (type > 0)
                {
                    if (type == 14)
                    {
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("QueryRisk.DialogWindow.k02", "Not Supported").ToString();
                        dialog.btn_ok.Content = I4Framework.Func.GetResource("QueryRisk.DialogWindow.k01", "").ToString();
                        dialog.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == 15)
                    {
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("QueryRisk.DialogWindow.k03", "Query Timeout").ToString();
                        dialog.btn_ok.Content = I4Framework.Func.GetResource("QueryRisk.DialogWindow.k01", "").ToString();
                        dialog.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == 16)
                    {
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("QueryRisk.DialogWindow.k04", "No Data").ToString();
                        dialog.btn_ok.Content = I4Framework.Func.GetResource("QueryRisk.DialogWindow.k01", "").ToString();
                        dialog.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == 17)
                    {
                        dialog.txtBlock1.Text = I4Framework.Func.GetResource("QueryRisk.DialogWindow.k05", "暂不支援此功能").ToString();
                        dialog.btn_ok.Content = I4Framework.Func.GetResource("QueryRisk.DialogWindow.k01", "").ToString();
                        dialog.btn_no.Visibility = Visibility.Collapsed;
                    }
                    // Prefixes the broker name and account id, e.g. type 15 yields
                    // "<broker>-<account> Query Timeout" when the fallback text is used.
                    // SelectTradingAccount must be set by the time the dialog is built.
                    dialog.txtBlock1.Text = ViewModel.SelectTradingAccount.BrokerName + "-" + ViewModel.SelectTradingAccount.AccountId + " " + dialog.txtBlock1.Text;
                    dialog.ShowDialog();
                }
            }));
        }

        private void datePicker_start_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A changed date makes the earlier pages stale, so paging returns to page 0 and the
            // next-page button is hidden.
            ResetPageMode();
            // Clearing a picker leaves the previous string in place, because only a present date
            // is formatted.
            if (datePicker_start.SelectedDate.HasValue)
            {
                startdate = datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
            }
        }

        private void datePicker_end_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetPageMode();
            if (datePicker_end.SelectedDate.HasValue)
            {
                enddate = datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");
            }
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            // Each new query starts from page 0.
            ResetPageMode();
            ViewModel.DoQuery();
        }

        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before the request so repeated clicks cannot ask for the same
            // page twice. The index is raised first so DoQuery reads the next page.
            btn_down.IsEnabled = false;
            ViewModel.iPageIndex++;
            ViewModel.DoQuery();
        }

        /// <summary>
        /// Empties the rows, hides the headers and collapses every column to width 0 with an empty
        /// header, then turns paging off and disables the next-page button.
        /// </summary>
        public void ClearData()
        {
            ViewModel.listQueryRiskDataGrid.Clear();
            myDataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
            for (int i = 0; i < myDataGrid.Columns.Count; i++)
            {
                myDataGrid.Columns[i].Header = "";
                myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                myDataGrid.Columns[i].Width = 0;
            }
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

        /// <summary>
        /// Maps bPageMode onto the button's visibility; callers change the flag first and then call
        /// this.
        /// </summary>
        public void ChangePageMode()
        {
            if (ViewModel.bPageMode == false)
            {
                btn_down.Visibility = Visibility.Collapsed;
            }
            else
            {
                btn_down.Visibility = Visibility.Visible;
            }
        }

        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
