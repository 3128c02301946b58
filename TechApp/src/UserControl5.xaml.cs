/*
 * Hosts two linked day-trend charts, one in Right_Grid and one in Left_Grid, built from
 * chart-content strings chosen by the "TechAppType" app property and the type argument. The left
 * chart gets the right chart's TC_HashCode, and both join one scroll control on the first Loaded.
 * OnFrameworkMessageEx handles several kinds of framework messages: quote-connect status, a
 * one-shot last-symbol reply, mouse move and mouse out over the trend, and symbol changes that
 * update the title and refill cboFirst and cboSecond. Those combo selections decide which info
 * items and sub-panes each chart shows. isInit blocks that work until Loaded has run, and isInit
 * plus isConnect make sure "Ready" is published once both have happened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;
using TechLine.Controller;
using DataObject = TCoreAPI.DataObject;

namespace TechApp
{
    public partial class UserControl5 : UserControl
    {
        /// <summary>
        /// Messages whose group equals this name are handled as symbol changes, the same as
        /// "i3SendTopic".
        /// </summary>
        private string m_GroupName = "";
        /// <summary>
        /// Replaced in initCtrl by the "TechAppType" property; only the exact value "GALAXY"
        /// changes the layouts, combo items and pane sizing.
        /// </summary>
        private string m_AppName = "ALGO";
        /// <summary>
        /// The last symbol applied; a message carrying the same symbol is ignored, so the combos
        /// are not reset again.
        /// </summary>
        private string m_symbol = "";
        private MultiMainControl rightMainCtrl;
        private MultiMainControl leftMainCtrl;
        private DayTrendControl rightContainer;
        private DayTrendControl leftContainer;
        /// <summary>
        /// isInit is set on the first Loaded, isOpt when the symbol contains ".O." after position
        /// 0, and isConnect when a QuoteConnect status arrives.
        /// </summary>
        private bool isInit = false, isOpt = false, isConnect = false;
        /// <summary>
        /// Kept for the resize handler; the parameterless constructor leaves it at 0.
        /// </summary>
        private int m_type = 0;

        //GALAXY預設無隱波IV
        public UserControl5()
        {
            // initCtrl must run first, because the registrations below read rightMainCtrl, which
            // it creates; this path uses the literal group "ChangeSymbol" and type 0.
            initCtrl("ChangeSymbol");
            Func.RegisterMessage(this, "i3SendTopic");
            Func.RegisterMessage(this, rightMainCtrl.TC_StatusChange);
            this.rightMainCtrl.subTopic();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not listen for "i3SendTopic"
        /// directly; it asks for the last symbol and waits for a single "DockTrader_LastSymbol"
        /// reply.
        /// </summary>
        public UserControl5(string strGroupName, int type = 0)
        {
            initCtrl(strGroupName, type);
            Func.RegisterMessage(this, "DockTrader_LastSymbol");
            Func.SendMessage(this, Define.MessageType.Command, null, "DockTrader_RequestLastSymbol");
        }

        /// <summary>
        /// Builds both containers, applies the theme brushes and registers the messages and
        /// handlers; InitializeComponent runs first so that Right_Grid, Left_Grid and the combos
        /// exist.
        /// </summary>
        private void initCtrl(string strGroupName, int type =0)
        {
            InitializeComponent();
            m_GroupName = strGroupName;
            string strMainChartContent = "";
            m_type = type;
            m_AppName = Func.GetAppCommonProperty("TechAppType", "ALGO").ToString();
            // GALAXY, or type 0, gets the two semicolon-separated entries (Avg and Volume); every
            // other case adds a third OptGreeks IV entry. The resize handler uses the same test to
            // pick a third or a half of the height.
            if (m_AppName.Equals("GALAXY") || type == 0)
            {
                strMainChartContent = "0:平均价:平均价:TechLine.Components.Avg:1,Gray,1,1,1;" +
                        "1:TechLine.Components.Volume:Aqua,Aqua,Aqua,0,DeepSkyBlue";
            }
            else
            {
                strMainChartContent = "0:平均价:平均价:TechLine.Components.Avg:1,Gray,1,1,1;" +
                        "1:TechLine.Components.Volume:Aqua,Aqua,Aqua,0,DeepSkyBlue;" +
                        "2:IV:IV指标:TechLine.Components.OptGreeks:#FF0000,75,0";
            }

            // The right container goes into Right_Grid straight away, while the left one is added
            // only after the theme is applied.
            rightContainer = new DayTrendControl(strMainChartContent, "rDayTrend", strGroupName, true, 
                "53,0,0,1,0.5");
            rightContainer.SetBrushCustomProperty("ChartBackground", "Transparent");
            rightContainer.SetBrushCustomProperty("ChartBorderColor", "Black");
            rightContainer.SetBrushCustomProperty("ChartFontColor", "Black");
            rightContainer.SetBrushCustomProperty("GridLineColor", "Transparent");
            rightContainer.SetBrushCustomProperty("ChartParColor", "Black");
            rightContainer.SetBrushCustomProperty("CrossLineColor", "DarkGray");
            Right_Grid.Children.Add(rightContainer);
            // Taken from the container so the constructors, the message handler and Loaded can
            // reach the right chart's controller directly.
            rightMainCtrl = rightContainer.mainControl;
            string strFChartMainContent = "";
            string ivTitle = Func.GetResource("InfoItem.k16", null).ToString();
            // The left content has a group of backquote-joined IV entries and a group of P/C OI
            // and Volume entries. GALAXY adds an HV20 entry to the first group, and the last
            // branch adds one more IV entry after a final semicolon.
            if (m_AppName.Equals("GALAXY"))
            {
                strFChartMainContent = "2:IV:" + ivTitle + ":TechLine.Components.OptGreeks:#990000,75,0" +
                        "`2:IV:IV指标:TechLine.Components.OptGreeks:#990000,75,0" +
                        "`2:HV:HV20:TechLine.Components.HV:#0000FF,20,0;" +
                    "2:P/C OI:P/C OI:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,2" +
                    "`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#0000FF,#FF00FF,#990000,0,3" +
                    "`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,1";
            }
            else if (type == 0)
            {
                strFChartMainContent = "2:IV:" + ivTitle + ":TechLine.Components.OptGreeks:#990000,75,0" +
                        "`2:IV:IV指标:TechLine.Components.OptGreeks:#990000,75,0;" +
                    "2:P/C OI:P/C OI:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,2" +
                    "`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#0000FF,#FF00FF,#990000,0,3" +
                    "`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,1";
            }
            else
            {
                strFChartMainContent = "2:IV:" + ivTitle + ":TechLine.Components.OptGreeks:#990000,75,0" +
                        "`2:IV:IV指标:TechLine.Components.OptGreeks:#990000,75,0;" +
                    "2:P/C OI:P/C OI:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,2" +
                    "`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,3" +
                    "`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,1;" +
                    "2:IV:IV指标:TechLine.Components.OptGreeks:#990000,75,0";
            }
            // The parameter string ends with the right controller's TC_HashCode, the only link
            // between the two charts set up here.
            leftContainer = new DayTrendControl(strFChartMainContent, "lDayTrend", strGroupName, true,
                "53,1,1,1,0.5," + rightContainer.mainControl.TC_HashCode);
            leftContainer.SetBrushCustomProperty("ChartBackground", "Transparent");
            leftContainer.SetBrushCustomProperty("ChartBorderColor", "Black");
            leftContainer.SetBrushCustomProperty("ChartFontColor", "Black");
            leftContainer.SetBrushCustomProperty("GridLineColor", "Transparent");
            leftContainer.SetBrushCustomProperty("ChartParColor", "Black");
            leftContainer.SetBrushCustomProperty("CrossLineColor", "DarkGray");
            leftMainCtrl = leftContainer.mainControl;
            leftMainCtrl.TC_MOUSEIN = true;
            leftContainer.m_hide = true;
            
            // White is the default; the dark style below replaces it, while ChartBackground stays
            // Transparent in both styles.
            Background = new SolidColorBrush(Colors.White);
            Func.RegisterMessage(this, "DAYTRENDMOUSEMOVE");
            Func.RegisterMessage(this, "DAYTRENDMOUSEOUT");
            Func.RegisterMessage(this, strGroupName);
            SizeChanged += UserControl5_SizeChanged;
            string style = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
            // Only the exact value "Dark" switches the brushes; any other value, including empty,
            // keeps the light settings.
            if (style == "Dark")
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF141414"));
                rightContainer.SetBrushCustomProperty("ChartBorderColor", "White");
                rightContainer.SetBrushCustomProperty("ChartFontColor", "Gray");
                rightContainer.SetBrushCustomProperty("GridLineColor", "White");
                rightContainer.SetBrushCustomProperty("ChartParColor", "White");
                rightContainer.SetBrushCustomProperty("CrossLineColor", "DarkGray");
                leftContainer.SetBrushCustomProperty("ChartBorderColor", "White");
                leftContainer.SetBrushCustomProperty("ChartFontColor", "Gray");
                leftContainer.SetBrushCustomProperty("GridLineColor", "White");
                leftContainer.SetBrushCustomProperty("ChartParColor", "White");
                leftContainer.SetBrushCustomProperty("CrossLineColor", "DarkGray");
            }
            Left_Grid.Children.Add(leftContainer);
            // Runs after the theme block, so the right chart's grid lines end up Gray in both
            // styles, overriding both Transparent and White.
            rightContainer.SetBrushCustomProperty("GridLineColor", "Gray");
        }

        #region TC_Close
        //======== TC_Close ===========//
        public void TC_Close()
        {
            // Closes both containers; nothing else is released here.
            rightContainer.TC_Close();
            leftContainer.TC_Close();
        }

        /// <summary>
        /// ChartBackground goes to the left container and to this control's own Background, but not
        /// to the right container. Any other key goes to both. The value is parsed by
        /// BrushConverter and cast to SolidColorBrush, so a string it cannot parse throws from
        /// here.
        /// </summary>
        public void SetViewProperty(string strKey, string strValue)
        {
            if (strKey == "ChartBackground")
            {
                leftContainer.SetBrushCustomProperty(strKey, strValue);
                BrushConverter bc = new BrushConverter();
                SolidColorBrush mBrush = (SolidColorBrush)bc.ConvertFrom(strValue);
                Background = mBrush;
            }
            else
            {
                leftContainer.SetBrushCustomProperty(strKey, strValue);
                rightContainer.SetBrushCustomProperty(strKey, strValue);
            }
        }

        /// <summary>
        /// Group is read with "as string", so a group that is not a string becomes null and matches
        /// no branch. Any exception is logged with its stack trace and swallowed.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            try
            {
                string parent = Group as string;
                // A status message from the right chart. If Loaded has already run, "Ready" is
                // published now; otherwise UserControl_Loaded publishes it because isConnect stays
                // set.
                if (parent == rightMainCtrl.TC_StatusChange) //右邊announce
                {
                    if (MsgData.ToString().StartsWith("QuoteConnect"))
                    {
                        isConnect = true;
                        if (isInit)
                        {
                            string quoteReady = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                            rightMainCtrl.PublicTopic(quoteReady, 0, "Ready");
                        }
                    }
                }
                else if (parent == "DockTrader_LastSymbol")
                {
                    // Unregisters before checking the payload, so only the first reply is ever
                    // handled, even when its symbol is empty.
                    Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                    DataObject dataObj = MsgData as DataObject;
                    if (dataObj != null && !string.IsNullOrEmpty(dataObj.Symbol))
                    {
                        Func.SystemLogger(Define.LogStatus.Info, this, new string[] { "DockTrader_LastSymbol=" + dataObj.Symbol });
                        //改成自己的group接收
                        parent = "i3SendTopic";
                        rightContainer.OnFrameworkMessageEx(this, MsgType, MsgData, parent);
                        leftContainer.OnFrameworkMessageEx(this, MsgType, MsgData, parent);
                    }
                }
                // Status and last-symbol handling above run even while hidden. Mouse and symbol
                // messages are dropped, and m_symbol is not updated, so the same symbol is applied
                // later when it arrives again while visible.
                if (!IsVisible)
                    return;
                if (parent == "DAYTRENDMOUSEMOVE")
                {
                    // Turns the mouse x into a bar index: for example x 127, bar width 5 and first
                    // visible bar 40 give 25 + 40 = 65 (the cast truncates). MsgData must be a
                    // boxed double, otherwise the cast throws and is logged.
                    int index = (int)((double)MsgData / leftMainCtrl.TC_BarWidth) + leftMainCtrl.TC_ViewBarIndex;
                    leftMainCtrl.TC_ShowInfo(index);
                }
                else if (parent == "DAYTRENDMOUSEOUT")
                {
                    // On mouse out, both charts show their last visible bar, clamped to the last
                    // existing bar. For example, view index 100, count 60 and total 150 give 159,
                    // which becomes 149.
                    int index = leftMainCtrl.TC_ViewBarIndex + leftMainCtrl.TC_ViewBarCount - 1;
                    if (index >= leftMainCtrl.TC_TotalBarCount)
                        index = leftMainCtrl.TC_TotalBarCount - 1;
                    leftMainCtrl.TC_ShowInfo(index);

                    index = rightMainCtrl.TC_ViewBarIndex + rightMainCtrl.TC_ViewBarCount - 1;
                    if (index >= rightMainCtrl.TC_TotalBarCount)
                        index = rightMainCtrl.TC_TotalBarCount - 1;
                    rightMainCtrl.TC_ShowInfo(index);
                }
                else if (parent == m_GroupName || parent == "i3SendTopic")
                {
                    DataObject dataObj = MsgData as DataObject;
                    if (dataObj != null && !string.IsNullOrEmpty(dataObj.Symbol))
                    {
                        // The early return skips the title update and the combo refill for a
                        // repeated symbol.
                        if (m_symbol == dataObj.Symbol)
                            return;
                        m_symbol = dataObj.Symbol;
                        if (Parent is Window)
                        {
                            string title = (Parent as Window).Title;
                            // Keeps the title up to the dash plus one more character, then adds
                            // the display symbol: "Trend - X" becomes "Trend - " plus the new
                            // symbol. With no dash, IndexOf gives -1, so only the first character
                            // is kept.
                            title = title.Substring(0, title.IndexOf("-") + 2) +
                                MultiMainControl.TC_getShowSymbol(dataObj.Symbol);
                            (Parent as Window).Title = title;
                        }
                        else if (parent == "i3SendTopic")
                        {
                            // Used only for "i3SendTopic" when the parent is not a Window; for
                            // this control's own group in that case, no title changes.
                            string title = Func.GetResource("App.Name", null).ToString() + " - " + 
                                MultiMainControl.TC_getShowSymbol(dataObj.Symbol);
                            (Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label).Content = title;
                        }
                        // The test needs IndexOf > 0, so a symbol that starts with ".O." is not
                        // treated as an option.
                        if (dataObj.Symbol.IndexOf(".O.") > 0)
                        {
                            isOpt = true;
                        }
                        else
                        {
                            isOpt = false;
                        }
                        // Clearing the items and then setting SelectedIndex raise
                        // SelectionChanged, which runs cboSecond_SelectionChanged directly and
                        // queues setFirstInfoItem; both do nothing until isInit is set.
                        cboFirst.Items.Clear();
                        cboSecond.Items.Clear();
                        if (isOpt)
                        {
                            cboFirst.Items.Add(Func.GetResource("InfoItem.k19", "隐波率"));
                            cboSecond.Items.Add(Func.GetResource("InfoItem.k14", "成交量"));
                        }
                        else
                        {
                            // Non-option symbols under GALAXY get two first items, which makes
                            // selIndex 1 reachable in setFirstInfoItem; all others get a single
                            // item.
                            if (m_AppName.Equals("GALAXY"))
                            {
                                string ivTitle = Func.GetResource("InfoItem.k16", "IV").ToString();
                                cboFirst.Items.Add(ivTitle);
                            }
                            cboFirst.Items.Add(Func.GetResource("InfoItem.k23", "IV+HV20"));
                            cboSecond.Items.Add(Func.GetResource("InfoItem.k14", "成交量"));
                        }
                        cboFirst.SelectedIndex = 0;
                        cboSecond.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.StackTrace });
            }
        }

        #endregion


        /// <summary>
        /// The bottom margin lifts cboSecond to one pane height minus 40. At ActualHeight 600 this
        /// is 200 - 40 = 160 for GALAXY or type 0, and 300 - 40 = 260 otherwise. Below a height of
        /// 120 (GALAXY or type 0) or 80 (otherwise), the margin goes negative.
        /// </summary>
        private void UserControl5_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_AppName.Equals("GALAXY") || m_type == 0)
            {
                double paneH = this.ActualHeight / 3;
                cboSecond.Margin = new Thickness(0, 0, 10, paneH - 40);
            }
            else
            {
                double paneH = this.ActualHeight / 2;
                cboSecond.Margin = new Thickness(0, 0, 10, paneH - 40);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Guarded so that later Loaded events do not bind the scroll control or publish
            // "Ready" again.
            if (!isInit)
            {
                // The right controller is set as the scroll control's main control and the left
                // one is added to it, so both scroll together.
                scrollCtrl.setMainControl(rightMainCtrl);
                scrollCtrl.setScrollHeight(10);
                scrollCtrl.addMainControl(leftMainCtrl);

                // These run while isInit is still false, so the selection handlers return early.
                // The layout is applied only at the next selection change, normally when a symbol
                // refills the combos.
                cboFirst.SelectedIndex = 0;
                cboSecond.SelectedIndex = 0;
                isInit = true;
                if (isConnect)
                {
                    string quoteReady = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                    rightMainCtrl.PublicTopic(quoteReady, 0, "Ready");
                }
            }
        }
        /// <summary>
        /// Queued through BeginInvoke at Send priority, so it reads cboFirst.SelectedIndex when the
        /// queued call runs, not when it is requested. It first hides the left container's group 0
        /// and gives its item list to the right container. A selection of -1 leaves that hidden
        /// state.
        /// </summary>
        private void setFirstInfoItem()
        {
            if(!isInit)    return;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
             new System.Threading.ThreadStart(delegate
            {
                try
                {
                    this.leftContainer.showContainer(false, 0, -1);
                    this.rightContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 0, -1);

                    int selIndex = cboFirst.SelectedIndex;
                    if (selIndex >= 0)
                    {
                        // Options use the same sequence as the first GALAXY case, except that the
                        // last argument of the final right-container call is 2 instead of 1.
                        if (isOpt)
                        {
                            this.leftContainer.showContainer(true, 0, 1);
                            this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 0, -1);
                            this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, -1);
                            this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 2, -1);
                            this.rightContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, 2);
                        }
                        else 
                        {
                            if (m_AppName.Equals("GALAXY"))
                            {
                                if (selIndex == 0)
                                {
                                    this.leftContainer.showContainer(true, 0, 1);
                                    this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 0, -1);
                                    this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, -1);
                                    this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 2, -1);
                                    this.rightContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, 1);
                                }
                                else if (selIndex == 1)
                                {
                                    // The GALAXY second item shows both 1 and 3, forces a redraw
                                    // of group 0 with TC_IsReDrawChart, then passes both 1 and 3
                                    // to the right container.
                                    this.leftContainer.showContainer(true, 0, 1);
                                    this.leftContainer.showContainer(true, 0, 3);
                                    this.leftContainer.mainControl.TC_IsReDrawChart(0);
                                    this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 0, -1);
                                    this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, -1);
                                    this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 2, -1);
                                    this.rightContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, 1);
                                    this.rightContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, 3);
                                }
                            }
                            else
                            {
                                // Other non-option setups use the same two-item display, but
                                // reapply the left item list only for 0, not for 1 and 2.
                                this.leftContainer.showContainer(true, 0, 1);
                                this.leftContainer.showContainer(true, 0, 3);
                                this.leftContainer.mainControl.TC_IsReDrawChart(0);
                                this.leftContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 0, -1);

                                this.rightContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, 1);
                                this.rightContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 1, 3);
                            }
                            // Only the non-option paths reset and redraw the left tech control;
                            // the option path ends without it.
                            leftContainer.techControl.mainControl.SetTechData(false);
                            leftContainer.techControl.mainControl.ReDrawChart(0);
                        }
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.StackTrace });
                }
            }));
        }

        private void cboFirst_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setFirstInfoItem();
        }

        /// <summary>
        /// Unlike setFirstInfoItem, this runs synchronously. It first crosses the index-1 item
        /// lists between the two containers, then picks which container shows the second pane.
        /// </summary>
        private void cboSecond_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isInit)    return;
            this.leftContainer.setInfoItemList(1, leftContainer.getInfoItemList(1, -1), 0, -1);
            this.leftContainer.setInfoItemList(1, rightContainer.getInfoItemList(1, -1), 0, -1);
            this.rightContainer.setInfoItemList(1, leftContainer.getInfoItemList(1, -1), 0, -1);
            this.rightContainer.setInfoItemList(1, rightContainer.getInfoItemList(1, -1), 0, -1);
            if (cboSecond.SelectedIndex == 0)
            {
                this.leftContainer.showContainer(false, 1, -1);
                this.rightContainer.showContainer(true, 1, 1);

                this.rightContainer.setInfoItemList(1, rightContainer.getInfoItemList(1, -1), 1, -1);
            }
            else
            {
                this.rightContainer.showContainer(false, 1, 1);
                // Stays 1 for other symbols and becomes 3 for options; it is also the last
                // argument of the right-container call at the end.
                int selIndex = 1;
                if (isOpt)
                {
                    selIndex = 3;
                    this.leftContainer.showContainer(true, 1, selIndex);
                }
                else
                {
                    this.leftContainer.showContainer(true, 1, 1);
                }
                this.rightContainer.setInfoItemList(1, leftContainer.getInfoItemList(1, -1), 1, selIndex);
            }
        }
    }
}
