/*
 * Builds a two-pane day-trend view. A right DayTrendControl is created first, then a left one
 * whose settings string carries the right main control's TC_HashCode; both are styled for a light
 * or dark theme and placed in their grids. OnFrameworkMessageEx handles framework messages:
 * quote-connect status, a one-shot last-symbol reply, mouse move and mouse out events that move
 * the info cursor, and symbol changes that retitle the window and refill both combo boxes.
 * UserControl_Loaded registers both main controls with the scroll control and sets isInit.
 * Quote-ready is published only once isInit and isConnect are both true, by whichever of the two
 * happens second. After load, the combo selections decide which info items and sub-containers each
 * pane shows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using TechLine;
using TCoreAPI;
using TechLine.Controller;
using System.Threading;
using DataObject = TCoreAPI.DataObject;

namespace TechApp
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        #region 變數
        /// <summary>
        /// Main controls of the two containers, cached so message handlers can read bar indexes and
        /// topics without going through the containers.
        /// </summary>
        private MultiMainControl rightMainCtrl;
        private MultiMainControl leftMainCtrl;
        /// <summary>
        /// The right container is built first because the left one's settings string embeds the
        /// right main control's TC_HashCode.
        /// </summary>
        private DayTrendControl rightContainer;
        private DayTrendControl leftContainer;

        /// <summary>
        /// Group name passed to the constructor. A symbol message on this group is handled the same
        /// way as one on i3SendTopic.
        /// </summary>
        private string m_GroupName = "";
        private string m_AppName = "ALGO";
        /// <summary>
        /// Last symbol applied. A message repeating the same symbol returns early, so titles and
        /// combos are not rebuilt.
        /// </summary>
        private string m_symbol = "";
        /// <summary>
        /// isInit is set by the first Loaded event and isConnect by a QuoteConnect status.
        /// Whichever of the two is set second triggers the quote-ready publish.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// True when the current symbol contains ".O." after its first character. It selects the
        /// combo items and which sub-containers the selection handlers show.
        /// </summary>
        private bool isOpt = false;
        private bool isConnect = false;

        /// <summary>
        /// Layout variant from the constructor. Type 0, or the GALAXY app type, uses the two-entry
        /// right spec and a combo margin based on one third of the height.
        /// </summary>
        private int m_type = 0;
        #endregion

        /// <summary>
        /// 建構式
        /// </summary>
        public UserControl4()
        {
            // The parameterless form uses the fixed group ChangeSymbol, also listens on
            // i3SendTopic and the right control's status topic, and subscribes that topic so
            // QuoteConnect status can arrive.
            initCtrl("ChangeSymbol");

            Func.RegisterMessage(this, "i3SendTopic");
            Func.RegisterMessage(this, rightMainCtrl.TC_StatusChange);
            rightMainCtrl.subTopic();
        }

        /// <summary>
        /// 建構式
        /// </summary>
        public UserControl4(string strGroupName, int type = 0)
        {
            // The grouped form skips the status subscription and asks the framework for the last
            // docked symbol. It registers for the reply before sending the request, and
            // OnFrameworkMessageEx unregisters it after the first reply.
            initCtrl(strGroupName, type);
            Func.RegisterMessage(this, "DockTrader_LastSymbol");
            Func.SendMessage(this, MessageType.FrameWork, null, "DockTrader_RequestLastSymbol");
        }

        private void initCtrl(string strGroupName, int type = 0)
        {
            // InitializeComponent must run first, because Right_Grid, Left_Grid and the combo
            // boxes used below come from the XAML.
            InitializeComponent();
            
            m_GroupName = strGroupName;
            string strDay = "";
            m_type = type;
            // App type is read from common properties and defaults to ALGO.
            m_AppName = Func.GetAppCommonProperty("TechAppType", "ALGO").ToString();
            if (m_AppName.Equals("GALAXY") || type == 0)
            {
                // The right-pane spec separates entries with ';'. The else branch adds a third
                // entry that uses the OptGreeks component.
                strDay = "0:平均价:平均价:TechLine.Components.Avg:1,Gray,1,1,1;1:TechLine.Components.Volume:Aqua,Aqua,Aqua,0,DeepSkyBlue";
            }
            else
            {
                strDay = "0:平均价:平均价:TechLine.Components.Avg:1,Gray,1,1,1;1:TechLine.Components.Volume:Aqua,Aqua,Aqua,0,DeepSkyBlue;2:IV:IV指标:TechLine.Components.OptGreeks:#FF0000,75,0";
            }

            // Light-theme brushes are set first. The dark-theme block further down overrides some
            // of them.
            rightContainer = new DayTrendControl(strDay, "rDayTrend", strGroupName, true, "53,0,0,1,0.5");
            rightContainer.SetBrushCustomProperty("ChartBackground", "Transparent");
            rightContainer.SetBrushCustomProperty("ChartBorderColor", "Black");
            rightContainer.SetBrushCustomProperty("ChartFontColor", "Black");
            rightContainer.SetBrushCustomProperty("GridLineColor", "Transparent");
            rightContainer.SetBrushCustomProperty("ChartParColor", "Black");
            rightContainer.SetBrushCustomProperty("CrossLineColor", "DarkGray");
            Right_Grid.Children.Add(rightContainer);
            rightMainCtrl = rightContainer.mainControl;

            string strsecond = "";
            // Resource label used as the display name of the first IV entry in each left-pane
            // spec.
            string InfoName = Func.GetResource("InfoItem.k16", null).ToString();
            // Left-pane specs. GALAXY adds an HV entry to the first group. Other non-zero types
            // append a further IV entry at the end, and one of their P/C Volume entries uses a
            // different first colour.
            if (m_AppName.Equals("GALAXY"))
            {
                strsecond = "2:IV:" + InfoName + ":TechLine.Components.OptGreeks:#990000,75,0`2:IV:IV指标:TechLine.Components.OptGreeks:#990000,75,0`2:HV:HV20:TechLine.Components.HV:#0000FF,20,0;2:P/C OI:P/C OI:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,2`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#0000FF,#FF00FF,#990000,0,3`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,1";
            }
            else if (type == 0)
            {
                strsecond = "2:IV:" + InfoName + ":TechLine.Components.OptGreeks:#990000,75,0`2:IV:IV指标:TechLine.Components.OptGreeks:#990000,75,0;2:P/C OI:P/C OI:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,2`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#0000FF,#FF00FF,#990000,0,3`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,1";
            }
            else
            {
                strsecond = "2:IV:" + InfoName + ":TechLine.Components.OptGreeks:#990000,75,0`2:IV:IV指标:TechLine.Components.OptGreeks:#990000,75,0;2:P/C OI:P/C OI:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,2`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,3`2:P/C Volume:P/C Volume:TechLine.Components.OptVol:#FFFFFF,#FF00FF,#990000,0,1;2:IV:IV指标:TechLine.Components.OptGreeks:#990000,75,0";
            }
            
            // The right main control's TC_HashCode is appended to the left container's settings,
            // which is why the right container must exist at this point.
            leftContainer = new DayTrendControl(strsecond, "lDayTrend", strGroupName, true, "53,1,1,1,0.5," + rightContainer.mainControl.TC_HashCode);
            leftContainer.SetBrushCustomProperty("ChartBackground", "Transparent");
            leftContainer.SetBrushCustomProperty("ChartBorderColor", "Black");
            leftContainer.SetBrushCustomProperty("ChartFontColor", "Black");
            leftContainer.SetBrushCustomProperty("GridLineColor", "Transparent");
            leftContainer.SetBrushCustomProperty("ChartParColor", "Black");
            leftContainer.SetBrushCustomProperty("CrossLineColor", "DarkGray");
            leftMainCtrl = leftContainer.mainControl;
            // Only the left pane has TC_MOUSEIN and m_hide set.
            leftMainCtrl.TC_MOUSEIN = true;
            leftContainer.m_hide = true;

            this.Background = Brushes.White;
            // Mouse broadcasts and this instance's own group are registered for both constructor
            // forms.
            Func.RegisterMessage(this, "DAYTRENDMOUSEMOVE");
            Func.RegisterMessage(this, "DAYTRENDMOUSEOUT");
            Func.RegisterMessage(this, strGroupName);

            this.SizeChanged += new SizeChangedEventHandler(UserControl4_SizeChanged);

            // The dark theme replaces the control background and the border, font, grid and
            // parameter colours of both panes.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF141414"));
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
            
            // The left container is added to its grid only after its brushes are final.
            Left_Grid.Children.Add(leftContainer);
            // Runs after the theme block, so the right pane's grid lines end up Gray in both
            // themes, replacing Transparent or White.
            rightContainer.SetBrushCustomProperty("GridLineColor", "Gray");
        }

        public void TC_Close()
        {
            rightContainer.TC_Close();
            leftContainer.TC_Close();
        }

        /// <summary>
        /// ChartBackground goes only to the left container and this control's Background; the right
        /// pane keeps its Transparent setting. Any other key goes to both containers. A value that
        /// BrushConverter cannot turn into a SolidColorBrush throws to the caller.
        /// </summary>
        public void SetViewProperty(string strKey, string strValue)
        {
            if (strKey == "ChartBackground")
            {
                leftContainer.SetBrushCustomProperty(strKey, strValue);
                SolidColorBrush color1 = (SolidColorBrush)new BrushConverter().ConvertFrom(strValue);
                this.Background = color1;
                return;
            }
            leftContainer.SetBrushCustomProperty(strKey, strValue);
            rightContainer.SetBrushCustomProperty(strKey, strValue);
        }

        /// <summary>
        /// FrameWork Message事件接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Any exception in handling is logged with its stack trace and the message is dropped.
            try
            {
                string strGroup = Group as string;
                // Only status text starting with QuoteConnect counts. It publishes quote-ready at
                // once if the control is already loaded; otherwise Loaded publishes it later.
                if (strGroup == rightMainCtrl.TC_StatusChange)
                {
                    if (MsgData.ToString().StartsWith("QuoteConnect"))
                    {
                        isConnect = true;
                        if (isInit)
                        {
                            string quoteReady = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                            rightMainCtrl.PublicTopic(quoteReady);
                        }
                    }
                }
                else if (strGroup == "DockTrader_LastSymbol")
                {
                    // One-shot reply: the control unregisters at once, so later last-symbol
                    // broadcasts are ignored.
                    Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                    DataObject dataObject = MsgData as DataObject;
                    if (dataObject != null && !String.IsNullOrEmpty(dataObject.Symbol))
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "DockTrader_LastSymbol=" + dataObject.Symbol);
                        // Rewriting strGroup makes the same message fall into the symbol branch
                        // below after it has been forwarded to both containers, provided the
                        // control is visible.
                        strGroup = "i3SendTopic";
                        this.rightContainer.OnFrameworkMessageEx(this, MsgType, MsgData, strGroup);
                        this.leftContainer.OnFrameworkMessageEx(this, MsgType, MsgData, strGroup);
                    }
                }

                // Status and last-symbol messages are processed above even while the control is
                // hidden. Mouse and symbol handling below needs visibility.
                if (!this.IsVisible)
                    return;

                if (strGroup == "DAYTRENDMOUSEMOVE")
                {
                    // MsgData is unboxed as a double x offset. For example, x 125 with bar width 5
                    // and first visible bar 40 gives 25 + 40 = 65, with the fraction truncated by
                    // the int cast. A non-double payload throws and is logged by the catch.
                    int A = (int)(((double)MsgData) / this.leftMainCtrl.TC_BarWidth) + this.leftMainCtrl.TC_ViewBarIndex;
                    this.leftMainCtrl.TC_ShowInfo(A);
                }
                else if (strGroup == "DAYTRENDMOUSEOUT")
                {
                    // On mouse out, both panes show the last visible bar, clamped to the last
                    // existing bar. For example, index 100 and count 60 give 159; with 150 bars
                    // total this becomes 149.
                    int A = this.leftMainCtrl.TC_ViewBarIndex + this.leftMainCtrl.TC_ViewBarCount - 1;
                    if (A >= this.leftMainCtrl.TC_TotalBarCount) A = this.leftMainCtrl.TC_TotalBarCount - 1;
                    this.leftMainCtrl.TC_ShowInfo(A);

                    A = this.rightMainCtrl.TC_ViewBarIndex + this.rightMainCtrl.TC_ViewBarCount - 1;
                    if (A >= this.rightMainCtrl.TC_TotalBarCount) A = this.rightMainCtrl.TC_TotalBarCount - 1;
                    this.rightMainCtrl.TC_ShowInfo(A);
                }
                else if (strGroup == m_GroupName || strGroup == "i3SendTopic")
                {
                    // Only a DataObject with a non-empty Symbol is acted on. Anything else on
                    // these groups is ignored.
                    DataObject dataObject = MsgData as DataObject;
                    if (dataObject != null && !String.IsNullOrEmpty(dataObject.Symbol))
                    {
                        if (m_symbol == dataObject.Symbol) return;
                        m_symbol = dataObject.Symbol;
                        if (this.Parent is Window)
                        {
                            string windowTitle = ((Window)this.Parent).Title;
                            // The title keeps everything up to the first "-" plus two more
                            // characters, then appends the new symbol. For example, "App - X"
                            // becomes "App - " followed by the symbol. With no "-", IndexOf
                            // returns -1 and only the first character is kept.
                            windowTitle = windowTitle.Substring(0, windowTitle.IndexOf("-") + 2) + MultiMainControl.TC_getShowSymbol(dataObject.Symbol);
                            ((Window)this.Parent).Title = windowTitle;
                        }
                        else if (strGroup == "i3SendTopic")
                        {
                            // When not hosted directly in a Window, only i3SendTopic updates the
                            // main window's title label; a message on the own group does not.
                            string windowTitle = Func.GetResource("App.Name", null).ToString();
                            windowTitle += " - " + MultiMainControl.TC_getShowSymbol(dataObject.Symbol);
                            ((Label)Prop.MainWindow.FindName("I4F_MainWindowTitle")).Content = windowTitle;
                        }
                        // A match at index 0 counts as not an option, because the test is > 0
                        // rather than >= 0.
                        if (dataObject.Symbol.IndexOf(".O.") > 0)
                        {
                            isOpt = true;
                        }
                        else
                        {
                            isOpt = false;
                        }
                        // Combos are emptied and refilled for the new symbol. Setting
                        // SelectedIndex to 0 afterwards raises the selection handlers, which
                        // rebuild the panes once the control is loaded.
                        cboFirst.Items.Clear();
                        cboSecond.Items.Clear();
                        if (isOpt)
                        {
                            cboFirst.Items.Add(Func.GetResource("InfoItem.k19", "隐波率"));
                            cboSecond.Items.Add(Func.GetResource("InfoItem.k14", "成交量"));
                            cboSecond.Items.Add(Func.GetResource("InfoItem.k11", "未平仓量"));
                        }
                        else
                        {
                            // For non-option symbols, GALAXY gets an extra IV item at index 0, so
                            // IV+HV20 is index 1. This matches the index tests in
                            // setFirstInfoItem.
                            if (m_AppName.Equals("GALAXY"))
                            {
                                string IVString = Func.GetResource("InfoItem.k16", "IV").ToString();
                                cboFirst.Items.Add(IVString);
                            }
                            cboFirst.Items.Add(Func.GetResource("InfoItem.k23", "IV+HV20"));
                            cboSecond.Items.Add(Func.GetResource("InfoItem.k14", "成交量"));
                            cboSecond.Items.Add(Func.GetResource("InfoItem.k12", "P/C Ratio"));
                        }
                        cboFirst.SelectedIndex = 0;
                        cboSecond.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Except, this, ex.StackTrace);
            }
        }

        private void UserControl4_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The bottom margin of cboSecond is one third of the height minus 40 for the two-entry
            // layout, and one half minus 40 otherwise. For example, a height of 600 gives 160 or
            // 260. Heights under 80 or 120 make it negative.
            if (m_AppName.Equals("GALAXY") || m_type == 0)
            {
                double dWidth = this.ActualHeight / 3;
                cboSecond.Margin = new Thickness(0, 0, 10, dWidth - 40);
            }
            else
            {
                double dWidth = this.ActualHeight / 2;
                cboSecond.Margin = new Thickness(0, 0, 10, dWidth - 40);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only once, even if the control is loaded again.
            if (!isInit)
            {
                // The right main control is the scroll control's primary control, and the left one
                // is added to it so both scroll together.
                this.scrollCtrl.setMainControl(rightMainCtrl);
                this.scrollCtrl.setScrollHeight(10);
                this.scrollCtrl.addMainControl(leftMainCtrl);
                // Selections are set while isInit is still false, so the handlers they raise
                // return without changing the panes.
                cboFirst.SelectedIndex = 0;
                cboSecond.SelectedIndex = 0;
                isInit = true;
                // Publishes quote-ready here if QuoteConnect arrived before the control loaded.
                if (isConnect)
                {
                    string quoteReady = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                    rightMainCtrl.PublicTopic(quoteReady);
                }
            }
        }

        /// <summary>
        /// Before load this does nothing. The pane update is queued on the dispatcher at Send
        /// priority, so it runs after the current selection handler returns.
        /// </summary>
        private void setFirstInfoItem()
        {
            if (!isInit) return;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate()
            {
                try
                {
                    // Starts from a reset state: the left group 0 is hidden and its info list is
                    // copied to the right pane before the selected mode is applied.
                    this.leftContainer.showContainer(false, 0, -1);
                    this.rightContainer.setInfoItemList(0, leftContainer.getInfoItemList(0, -1), 0, -1);
                    int selectIndex = this.cboFirst.SelectedIndex;
                    // A cleared combo gives -1, which leaves only the reset above.
                    if (selectIndex >= 0)
                    {
                        // For option symbols the selected index is not checked, since that combo
                        // holds a single item.
                        if (isOpt)
                        {
                            this.leftContainer.showContainer(true, 0, 1);
                            this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 0, -1);
                            this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, -1);
                            this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 2, -1);
                            this.rightContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, 2);
                        }
                        else
                        {
                            // Under GALAXY, index 0 (IV) and index 1 (IV+HV20) differ: index 1
                            // also shows sub-container 3, redraws the chart and copies a second
                            // list to the right pane.
                            if (m_AppName.Equals("GALAXY"))
                            {
                                if (selectIndex == 0)
                                {
                                    this.leftContainer.showContainer(true, 0, 1);
                                    this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 0, -1);
                                    this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, -1);
                                    this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 2, -1);
                                    this.rightContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, 1);
                                }
                                else if (selectIndex == 1)
                                {
                                    this.leftContainer.showContainer(true, 0, 1);
                                    this.leftContainer.showContainer(true, 0, 3);
                                    this.leftContainer.mainControl.TC_IsReDrawChart(0);
                                    this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 0, -1);
                                    this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, -1);
                                    this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 2, -1);
                                    this.rightContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, 1);
                                    this.rightContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, 3);
                                }
                            }
                            else
                            {
                                // Other app types have only the IV+HV20 item, so they take the
                                // index-1 path with fewer list copies.
                                this.leftContainer.showContainer(true, 0, 1);
                                this.leftContainer.showContainer(true, 0, 3);
                                this.leftContainer.mainControl.TC_IsReDrawChart(0);
                                this.leftContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 0, -1);
                                this.rightContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, 1);
                                this.rightContainer.setInfoItemList(0, this.leftContainer.getInfoItemList(0, -1), 1, 3);
                            }
                            
                            // Both non-option paths refresh tech data and redraw after the info
                            // lists change. The option path does not.
                            this.leftContainer.techControl.mainControl.SetTechData(false);
                            this.leftContainer.techControl.mainControl.ReDrawChart(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Except, this, ex.StackTrace);
                }
            }));
        }

        private void cboFirst_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setFirstInfoItem();
        }

        /// <summary>
        /// Unlike the first combo, this runs synchronously. Before load it does nothing.
        /// </summary>
        private void cboSecond_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isInit) return;
            // The group 1 info lists are first copied between and within both containers, before
            // deciding which pane shows the second indicator.
            this.leftContainer.setInfoItemList(1, this.leftContainer.getInfoItemList(1, -1), 0, -1);
            this.leftContainer.setInfoItemList(1, this.rightContainer.getInfoItemList(1, -1), 0, -1);
            this.rightContainer.setInfoItemList(1, this.leftContainer.getInfoItemList(1, -1), 0, -1);
            this.rightContainer.setInfoItemList(1, this.rightContainer.getInfoItemList(1, -1), 0, -1);
            // Index 0 is the volume item in both combo variants and is shown in the right pane.
            // Any other index moves the indicator to the left pane.
            if (cboSecond.SelectedIndex == 0)
            {
                this.leftContainer.showContainer(false, 1, -1);
                this.rightContainer.showContainer(true, 1, 1);
                this.rightContainer.setInfoItemList(1, this.rightContainer.getInfoItemList(1, -1), 1, -1);
            }
            else
            {
                this.rightContainer.showContainer(false, 1, 1);
                int setAtX = 1;
                if (isOpt)
                {
                    // Option symbols place it at position 3 instead of 1, and setAtX passes the
                    // same position to the right pane's list update.
                    setAtX = 3;
                    this.leftContainer.showContainer(true, 1, setAtX);
                }
                else
                {
                    this.leftContainer.showContainer(true, 1, 1);
                }
                this.rightContainer.setInfoItemList(1, this.leftContainer.getInfoItemList(1, -1), 1, setAtX);
            }
        }
    }
}
