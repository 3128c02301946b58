/*
 * Code-behind of the query-hold-limit widget. The constructor takes its view model from the XAML
 * DataContext, links it back to this view and subscribes its service events, which Dispose later
 * removes. It also loads an optional widget_menu.txt name map. It gives the view model two UI
 * helpers: a modal message dialog chosen by a numeric type, and a reset that empties and hides the
 * result grid. The query button forwards straight to the view model's DoQuery.
 */
namespace QueryHoldLimit.Views
{
    using I4Framework;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Interfaces.Services;
    using QueryHoldLimit.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Controls;
    using TCoreAPI;


    /// <summary>Interaction logic for QueryHoldLimitView.xaml</summary> 
    public partial class QueryHoldLimitView : SimpleSymbolWidget
    {
        QueryHoldLimitViewModel ViewModel;
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        Dictionary<string, string> m_dicWidgetName = new Dictionary<string, string>();

        public QueryHoldLimitView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;

            // DataContext must be a QueryHoldLimitViewModel set by InitializeComponent; otherwise
            // the as-cast yields null and the next line throws.
            ViewModel = DataContext as QueryHoldLimitViewModel;
            ViewModel.parent = this;

            // Subscribed here and unsubscribed in Dispose, so the two calls stay paired.
            ViewModel.SetServiceEvents();

            //widget_menu:避免改名時無法通知QueryHistory改名 
            try
            {
                // The path is a plain concatenation, so AppCulturePath has to end with a directory
                // separator for the file to be found.
                string strSQLPath = Prop.AppCulturePath + "widget_menu.txt";

                if (File.Exists(strSQLPath))
                {
                    using (StreamReader sr = new StreamReader(strSQLPath))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)  //一行行讀到最後一行
                        {
                            // Only the first two comma-separated fields are used: "A,B,C" maps A
                            // to B, a line with no comma is skipped, and a repeated key keeps its
                            // last value.
                            string[] keyValue = line.Split(',');  //逗點分隔
                            if (keyValue.Length > 1)
                            {
                                m_dicWidgetName[keyValue[0]] = keyValue[1];  
                            }
                        }
                        sr.Close();
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>修改幣別時,抓取設定字串</summary>
        public override string GetSettingString()
        {
            return "";
        }

        /// <summary>修改幣別時,儲存Widget設定資訊</summary>
        public override void SetSettingString(string setting)
        {
        }


        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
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
            catch (Exception ex)
            {
                // A failure to unsubscribe is logged as Fatal rather than rethrown.
                WriteLog($"Dispose:{ex}", true);
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QueryHoldLimitModule.WriteLog($"[QueryHoldLimitView]" + strMsg, bIsException);
        }



        #region QueryHoldLimit 

        /// <summary>查詢查索額開窗</summary> 
        public void ShowDialogWindow(int type)
        {
            // BeginInvoke queues the work on the view's UI thread, so callers on other threads can
            // use this; it returns before the dialog appears.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Threading.ThreadStart(() =>
            {
                DialogWindow window = new DialogWindow(false);
                window.Owner = System.Windows.Window.GetWindow(this);
                // Zero or negative types show nothing. Types 14 to 17 pick a message, and any
                // other positive type still shows the dialog with txtBlock1's existing text.
                if (type > 0)
                {
                    if (type == 14)
                    {
                        window.txtBlock1.Text = Func.GetResource("QueryHoldLimit.DialogWindow.k02", "Not Supported").ToString();
                        window.btn_ok.Content = Func.GetResource("QueryHoldLimit.DialogWindow.k01", "").ToString();
                        window.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (type == 15)
                    {
                        window.txtBlock1.Text = Func.GetResource("QueryHoldLimit.DialogWindow.k03", "Query Timeout").ToString();
                        window.btn_ok.Content = Func.GetResource("QueryHoldLimit.DialogWindow.k01", "").ToString();
                        window.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (type == 16)
                    {
                        window.txtBlock1.Text = Func.GetResource("QueryHoldLimit.DialogWindow.k04", "No Data").ToString();
                        window.btn_ok.Content = Func.GetResource("QueryHoldLimit.DialogWindow.k01", "").ToString();
                        window.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (type == 17)
                    {
                        window.txtBlock1.Text = Func.GetResource("QueryHoldLimit.DialogWindow.k05", "暂不支援此功能").ToString();
                        window.btn_ok.Content = Func.GetResource("QueryHoldLimit.DialogWindow.k01", "").ToString();
                        window.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                    } 
                    // Every shown message is prefixed with the selected account: broker X and
                    // account 123 with type 15 give "X-123 Query Timeout" when the resource falls
                    // back to its default.
                    window.txtBlock1.Text = ViewModel.SelectTradingAccount.BrokerName + "-" + ViewModel.SelectTradingAccount.AccountId + " " + window.txtBlock1.Text;
                    window.ShowDialog();
                }
            }));
        }

        /// <summary>清理表格欄位</summary> 
        public void ClearData()
        {
            ViewModel.listQueryHoldLimitDataGrid.Clear();

            // Headers are hidden and each column is collapsed to zero width with an empty header,
            // so whatever fills the grid again must restore header, visibility and width itself.
            myDataGrid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.None;

            for (int i = 0; i < myDataGrid.Columns.Count; i++)
            {
                myDataGrid.Columns[i].Header = "";
                myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Collapsed;
                myDataGrid.Columns[i].Width = new DataGridLength(0);
            }
        }


        private void btn_query_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.DoQuery();
        }

        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion



    }
}
