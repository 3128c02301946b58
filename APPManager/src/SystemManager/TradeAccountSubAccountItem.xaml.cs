/*
 * Shows one sub-account row: the creator sets account and accountName, and on load they are
 * written to two text blocks, with the name in parentheses.
 */
using static I4Framework.Define;
using System;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountSubAccountItem.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountSubAccountItem : UserControl
    {
        // TradeAccountSubAccountItem 為交易帳號子帳號集合Item布局邏輯

        // 交易帐号
        public string account = "";

        // 交易帐号名称
        public string accountName = "";

        // 交易帐号类型
        public string accountType = "";

        // 交易帐号状态
        public string status = "";


        /// <summary>
        /// The fields are read only once, when the control loads, so they must be set before then;
        /// later changes are not shown.
        /// </summary>
        public TradeAccountSubAccountItem()
        {
            InitializeComponent();
            
            this.Loaded += TradeAccountSubAccountItem_Loaded;
        }

        #region TradeAccountSubAccountItem_Loaded 此顆粒被動態加載時觸發
        // 窗口開啟時的初始化
        private void TradeAccountSubAccountItem_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.text_account.Text = account;
                this.text_accountName.Text = "("+accountName+")";
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
