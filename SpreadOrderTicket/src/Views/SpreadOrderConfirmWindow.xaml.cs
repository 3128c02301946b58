/*
 * Shows a modal confirmation of a spread order before it is sent. The caller passes a spread key,
 * a side, a price text, per-leg accounts and the owning ticket view. On load, the spread's legs
 * are read from OrderSpread.ini in the entry assembly's folder, and each leg that is sent gets a
 * row in six column panels. The title-bar and close template parts are hooked by hand. The confirm
 * and cancel buttons report their choice through DialogResult. A "don't remind" checkbox writes
 * the user's show-confirmation setting, notifies the host, and syncs the parent view's menu check
 * from the value read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;

namespace SpreadOrderTicket.Views
{
    /// <summary>
    /// SpreadOrderConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadOrderConfirmWindow : System.Windows.Window
    {
        /// <summary>
        /// SpreadGuid names the ini section to read. Side 1 means buy and any other value means
        /// sell. Price is shown exactly as the text received.
        /// </summary>
        SpreadOrderTicketView parent;
        private string SpreadGuid = "";
        private int Side;
        private string Price = "";
        private int _updateWidthCount = 0;
        /// <summary>
        /// The accounts are indexed by leg position, not by displayed row.
        /// </summary>
        private List<string> list_acc = new List<string>();
        public SpreadOrderConfirmWindow(string spreadGuid, int side, string price, List<string> accounts, SpreadOrderTicketView _SpreadOrderTicketView)
        {
            this.InitializeComponent();
            this.SpreadGuid = spreadGuid;
            this.Side = side;
            this.Price = price;
            this.parent = _SpreadOrderTicketView;
            // ToList makes a new list, so later changes to the caller's list do not alter the
            // rows.
            this.list_acc = accounts.ToList();
            // The dialog is owned by the window that contains the ticket view, so it stays tied to
            // that window.
            var owner = Window.GetWindow(_SpreadOrderTicketView);
            this.Owner = owner;
            this.Icon = Application.Current.MainWindow.Icon;
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
            }

            // This is called directly so the template parts get hooked if the template already
            // exists. GetTemplateChild returns null otherwise, and the null checks below skip
            // those parts.
            this.OnApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Any exception while hooking the parts is swallowed, which leaves the window
                // without custom close or drag handling.
                Button close = this.GetTemplateChild("PART_Close") as Button;
                if (close != null)
                {
                    close.Click += this.Close_Click;
                }

                Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (border != null)
                {
                    border.MouseLeftButtonDown += this.Border_MouseLeftButtonDown;
                }
            }
            catch
            {
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Closing through the template button leaves DialogResult unset, so it does not count as a
        /// confirmation.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and hands the value to
            // the caller.
            this.DialogResult = false;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no spread key, nothing is read and all the per-leg panels stay empty.
            if (!string.IsNullOrEmpty(this.SpreadGuid))
            {
                System.IO.FileInfo fileEntry = new System.IO.FileInfo(Assembly.GetEntryAssembly().Location);
                string m_sFile = fileEntry.Directory.FullName + @"\OrderSpread.ini";

                // Missing keys come back empty, and "".Split(',') gives one empty element. So a
                // missing Symbol still yields one leg with an empty symbol.
                string symbols = Util.ReadString(this.SpreadGuid, "Symbol", "", m_sFile, "utf-8", 1024);
                string name = Util.ReadString(this.SpreadGuid, "Name", "", m_sFile, "utf-8", 1024);
                string Qty = Util.ReadString(this.SpreadGuid, "Qty", "", m_sFile, "utf-8", 1024);
                string OnlyCalc = Util.ReadString(this.SpreadGuid, "OnlyCalc", "", m_sFile, "utf-8", 1024);
                string TimeInForce_list = Util.ReadString(this.SpreadGuid, "TimeInForce", "", m_sFile, "utf-8", 1024);
                this.textBlock_spreadName.Text = name;//取得價差單名稱
                // The header side comes from the caller's Side and is independent of each leg's
                // own side below.
                this.text_side.Foreground = (this.Side == 1) ? Func.GetResource("OM_FG_Buy", null) as SolidColorBrush : Func.GetResource("OM_FG_Sell", null) as SolidColorBrush;
                this.text_side.Text = (this.Side == 1) ? Func.GetResource("SpreadOrderTicket.SpreadOrderConfirm.Buy", "买").ToString() : Func.GetResource("SpreadOrderTicket.SpreadOrderConfirm.Sell", "卖").ToString();
                // Copy count and multiple are read from the parent's view model once, at load
                // time.
                this.text_copy.Text = this.parent.viewModel.OrderCopy.ToString();
                this.text_multiple.Text = this.parent.viewModel.OrderMultiple.ToString();
                this.text_price.Text = this.Price;
                // Symbol, Qty, OnlyCalc and TimeInForce are parallel comma lists indexed by leg.
                // A leg with no entry in a shorter list is treated as sent, with quantity 0 and
                // an empty time-in-force cell.
                string[] symbolarray = symbols.Split(',');
                string[] qtyarray = Qty.Split(',');
                string[] OnlyCalcarray = OnlyCalc.Split(',');
                string[] TimeInforcearray = TimeInForce_list.Split(',');
                for (int i = 0; i < symbolarray.Length; i++)
                {
                    // A leg is skipped only when its OnlyCalc entry is exactly "1".
                    // Only-calculation legs produce no row at all.
                    if (i >= OnlyCalcarray.Length || OnlyCalcarray[i] != "1")//如果該腳非僅計算
                    {
                        string symbol = symbolarray[i];
                        string showname = Util.GetProductShowName(symbol);
                        string symbolname = Util.GetSymbolName(symbol);
                        int qty = 0;//數量
                        // If parsing fails, qty stays 0.
                        int.TryParse(i < qtyarray.Length ? qtyarray[i] : "", out qty);
                        // The leg's side comes from the sign of its quantity: "3" gives buy, while
                        // "-2" and "0" give sell.
                        int side = qty > 0 ? 1 : 2;//下單方向
                        string account = "";//委託帳號
                        // The account is looked up by leg index, so skipped legs still use up a
                        // slot. For example, with legs A,B,C, OnlyCalc 0,1,0 and accounts x,y,z,
                        // the rows show A with x and C with z.
                        if (this.list_acc.Count > i)
                        {
                            account = this.list_acc[i];
                        }

                        string timeinfoce = "";
                        string tifCode = i < TimeInforcearray.Length ? TimeInforcearray[i] : "";
                        // Codes 1, 2 and 3 map to ROD, IOC and FOK. Any other code leaves the cell
                        // empty.
                        if (tifCode == "1")
                        {
                            timeinfoce = "ROD";
                        }
                        else if (tifCode == "2")
                        {
                            timeinfoce = "IOC";
                        }
                        else if (tifCode == "3")
                        {
                            timeinfoce = "FOK";
                        }

                        //以下把每一個腳的各種資訊設定到stackPanel控制項，做為使用者確認資訊
                        TextBlock textBlock_showName = new TextBlock();
                        textBlock_showName.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
                        textBlock_showName.FontSize = 13;
                        textBlock_showName.Text = showname;
                        this.stackPanel_showName.Children.Add(textBlock_showName);

                        TextBlock textBlock_symbolName = new TextBlock();
                        textBlock_symbolName.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
                        textBlock_symbolName.FontSize = 13;
                        textBlock_symbolName.Text = symbolname;
                        this.stackPanel_symbolName.Children.Add(textBlock_symbolName);

                        TextBlock textBlock_side = new TextBlock();
                        textBlock_side.Foreground = (side == 1) ? Func.GetResource("OM_FG_Buy", null) as SolidColorBrush : Func.GetResource("OM_FG_Sell", null) as SolidColorBrush;
                        textBlock_side.FontSize = 13;
                        // Sell text is prefixed with a full-width space that buy text does not
                        // get.
                        textBlock_side.Text = (side == 1) ? Func.GetResource("SpreadOrderTicket.SpreadOrderConfirm.Buy", "买").ToString() : "　" + Func.GetResource("SpreadOrderTicket.SpreadOrderConfirm.Sell", "卖").ToString();
                        this.stackPanel_side.Children.Add(textBlock_side);

                        TextBlock textBlock_qty = new TextBlock();
                        textBlock_qty.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
                        textBlock_qty.FontSize = 13;
                        // The sign is already shown by the side column, so the quantity cell shows
                        // the absolute value: -2 displays as 2.
                        textBlock_qty.Text = Math.Abs(qty).ToString();
                        this.stackPanel_qty.Children.Add(textBlock_qty);

                        TextBlock textBlock_TimeInForce = new TextBlock();
                        textBlock_TimeInForce.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
                        textBlock_TimeInForce.FontSize = 13;
                        textBlock_TimeInForce.Text = timeinfoce;
                        this.stackPanel_timeInForce.Children.Add(textBlock_TimeInForce);

                        TextBlock textBlock_Account = new TextBlock();
                        textBlock_Account.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
                        textBlock_Account.FontSize = 13;
                        textBlock_Account.Text = account;
                        this.stackPanel_account.Children.Add(textBlock_Account);


                    }
                }
            }
        }

        private void Window_LayoutUpdated(object sender, EventArgs e)
        {
            // This matches L1 and L2 to the border's width, with a 0.0001 tolerance. It makes at
            // most two adjustments: two width changes bring the count to 2, and the handler then
            // detaches. If the widths already match, the count does not move and the handler stays
            // attached.
            if (Math.Abs(this.L1.Width - this.border.ActualWidth) > 0.0001 && this._updateWidthCount != 2)
            {
                this.L1.Width = this.border.ActualWidth;
                this.L2.Width = this.border.ActualWidth;
                this._updateWidthCount++;
            }

            if (this._updateWidthCount == 2)
            {
                this.LayoutUpdated -= this.Window_LayoutUpdated;
            }
        }

        private void CBDontRemind_Click(object sender, RoutedEventArgs e)
        {
            if (this.parent != null)
            {
                // A checked box means don't remind, which is stored as "0". Unchecked restores
                // "1".
                if ((sender as CheckBox).IsChecked == true)
                {
                    Util.WriteString(SpreadOrderTicketView.user_setting_section, "SpreadShowOrderConfirmWindow", "0", SpreadOrderTicketView.user_setting_file, "utf-8");
                }
                else
                {
                    Util.WriteString(SpreadOrderTicketView.user_setting_section, "SpreadShowOrderConfirmWindow", "1", SpreadOrderTicketView.user_setting_file, "utf-8");
                }

                // The host is notified only after the new value has been written.
                Func.SendMessage(this, Define.MessageType.WRITE_MdiChild, null, "SpreadOrderTicket_ChangeSpreadShowOrderConfirmWindow");
                // The setting is read back with default "1", so the parent's menu check mirrors
                // what was actually stored rather than the checkbox state.
                if (Util.ReadString(SpreadOrderTicketView.user_setting_section, "SpreadShowOrderConfirmWindow", "1", SpreadOrderTicketView.user_setting_file, "utf-8", 1024) == "1")
                {
                    this.parent.item_showOrderConfirm.IsChecked = true;
                }
                else
                {
                    this.parent.item_showOrderConfirm.IsChecked = false;
                }
            }
        }
    }
}
