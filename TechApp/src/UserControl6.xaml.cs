/*
 * Builds a single-pane day-trend view: one right DayTrendControl placed in Right_Grid and styled
 * for a light or dark theme. Its framework-message flow matches the two-pane control:
 * quote-connect status, a one-shot last-symbol reply forwarded to the container, mouse-out cursor
 * resets, and symbol messages that retitle the window, with no combos or left pane.
 * UserControl_Loaded registers the main control with the scroll control and sets isInit.
 * Quote-ready is published once isInit and isConnect are both true, by whichever of the two
 * happens second.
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
using DataObject = TCoreAPI.DataObject;

namespace TechApp
{
     public partial class UserControl6 : UserControl
    {
         #region 變數
        /// <summary>
        /// Cached main control of the only container, used for status topics, bar indexes and
        /// scroll registration.
        /// </summary>
        private MultiMainControl rightMainCtrl;
        private DayTrendControl rightContainer;

        private string m_GroupName = "";
        private string m_AppName = "ALGO";
        private string m_symbol = "";
        /// <summary>
        /// isInit is set by the first Loaded event and isConnect by a QuoteConnect status. The one
        /// set second triggers the quote-ready publish.
        /// </summary>
        private bool isInit = false;
        private bool isConnect = false;

        private int m_type = 0;
        #endregion

        /// <summary>
        /// 建構式
        /// </summary>
        public UserControl6()
        {
            // Uses the fixed group ChangeSymbol, listens on i3SendTopic and the status topic, and
            // subscribes so QuoteConnect status can arrive.
            initCtrl("ChangeSymbol");

            Func.RegisterMessage(this, "i3SendTopic");
            Func.RegisterMessage(this, rightMainCtrl.TC_StatusChange);
            rightMainCtrl.subTopic();
        }

        /// <summary>
        /// 建構式
        /// </summary>
        public UserControl6(string strGroupName, int type = 0)
        {
            // Registers for the one-shot last-symbol reply before requesting it from the
            // framework.
            initCtrl(strGroupName, type);
            Func.RegisterMessage(this, "DockTrader_LastSymbol");
            Func.SendMessage(this, MessageType.FrameWork, null, "DockTrader_RequestLastSymbol");
        }

        private void initCtrl(string strGroupName, int type = 0)
        {
            // InitializeComponent must run before Right_Grid is used below.
            InitializeComponent();

            m_GroupName = strGroupName;
            string strDay = "";
            m_type = type;
            m_AppName = Func.GetAppCommonProperty("TechAppType", "ALGO").ToString();
            // Only GALAXY or type 0 assigns a spec; any other type passes strDay unchanged.
            if (m_AppName.Equals("GALAXY") || type == 0)
            {
                strDay = "0:平均价:平均价:TechLine.Components.Avg:1,Gray,1,1,1;1:TechLine.Components.Volume:Aqua,Aqua,Aqua,0,DeepSkyBlue";
            }

            rightContainer = new DayTrendControl(strDay, "rDayTrend", strGroupName, true, "53,0,0,1,0.5");
            rightContainer.SetBrushCustomProperty("ChartBackground", "Transparent");
            rightContainer.SetBrushCustomProperty("ChartBorderColor", "Black");
            rightContainer.SetBrushCustomProperty("ChartFontColor", "Black");
            rightContainer.SetBrushCustomProperty("GridLineColor", "Transparent");
            rightContainer.SetBrushCustomProperty("ChartParColor", "Black");
            rightContainer.SetBrushCustomProperty("CrossLineColor", "DarkGray");
            Right_Grid.Children.Add(rightContainer);
            rightMainCtrl = rightContainer.mainControl;


            // Mouse broadcasts and the own group are registered for both constructor forms.
            Func.RegisterMessage(this, "DAYTRENDMOUSEMOVE");
            Func.RegisterMessage(this, "DAYTRENDMOUSEOUT");
            Func.RegisterMessage(this, strGroupName);


            // The dark theme replaces the control background and the container's border, font,
            // grid and parameter colours.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF141414"));
                rightContainer.SetBrushCustomProperty("ChartBorderColor", "White");
                rightContainer.SetBrushCustomProperty("ChartFontColor", "Gray");
                rightContainer.SetBrushCustomProperty("GridLineColor", "White");
                rightContainer.SetBrushCustomProperty("ChartParColor", "White");
                rightContainer.SetBrushCustomProperty("CrossLineColor", "DarkGray");
            }

            // Runs after the theme block, so grid lines end up Gray in both themes.
            rightContainer.SetBrushCustomProperty("GridLineColor", "Gray");
        }

        public void TC_Close()
        {
            rightContainer.TC_Close();
        }

        /// <summary>
        /// ChartBackground changes only this control's Background; the container keeps Transparent.
        /// Other keys go to the container. A value that cannot become a SolidColorBrush throws to
        /// the caller.
        /// </summary>
        public void SetViewProperty(string strKey, string strValue)
        {
            if (strKey == "ChartBackground")
            {
                SolidColorBrush color1 = (SolidColorBrush)new BrushConverter().ConvertFrom(strValue);
                this.Background = color1;
                return;
            }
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
            // Any exception is logged with its stack trace and the message is dropped.
            try
            {
                string strGroup = Group as string;
                if (strGroup == rightMainCtrl.TC_StatusChange)
                {
                    // Only status text starting with QuoteConnect counts. It publishes quote-ready
                    // at once if already loaded; otherwise Loaded does it.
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
                    // One-shot: unregistered at once, so later last-symbol broadcasts are ignored.
                    Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                    DataObject dataObject = MsgData as DataObject;
                    if (dataObject != null && !String.IsNullOrEmpty(dataObject.Symbol))
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "DockTrader_LastSymbol=" + dataObject.Symbol);
                        // The group is rewritten so that, after forwarding, the message also
                        // reaches the title update below when the control is visible.
                        strGroup = "i3SendTopic";
                        this.rightContainer.OnFrameworkMessageEx(this, MsgType, MsgData, strGroup);
                    }
                }

                // Status and last-symbol handling above runs even while hidden. Mouse-out and
                // symbol handling need visibility.
                if (!this.IsVisible)
                    return;

                int A = 0;

                if (strGroup == "DAYTRENDMOUSEOUT")
                {
                    // Shows the last visible bar, clamped to the last existing bar. For example,
                    // index 100 and count 60 give 159, which becomes 149 when there are 150 bars.
                    A = this.rightMainCtrl.TC_ViewBarIndex + this.rightMainCtrl.TC_ViewBarCount - 1;
                    if (A >= this.rightMainCtrl.TC_TotalBarCount) A = this.rightMainCtrl.TC_TotalBarCount - 1;
                    this.rightMainCtrl.TC_ShowInfo(A);
                }
                else if (strGroup == m_GroupName || strGroup == "i3SendTopic")
                {
                    DataObject dataObject = MsgData as DataObject;
                    if (dataObject != null && !String.IsNullOrEmpty(dataObject.Symbol))
                    {
                        // Returns early when the symbol equals m_symbol.
                        if (m_symbol == dataObject.Symbol) return;
                        if (this.Parent is Window)
                        {
                            string windowTitle = ((Window)this.Parent).Title;
                            // Keeps the title up to the first "-" plus two characters and appends
                            // the new symbol. Without a "-", only the first character is kept.
                            windowTitle = windowTitle.Substring(0, windowTitle.IndexOf("-") + 2) + MultiMainControl.TC_getShowSymbol(dataObject.Symbol);
                            ((Window)this.Parent).Title = windowTitle;
                        }
                        else if (strGroup == "i3SendTopic")
                        {
                            // When not hosted in a Window, only i3SendTopic updates the main
                            // window's title label.
                            string windowTitle = Func.GetResource("App.Name", null).ToString();
                            windowTitle += " - " + MultiMainControl.TC_getShowSymbol(dataObject.Symbol);
                            ((Label)Prop.MainWindow.FindName("I4F_MainWindowTitle")).Content = windowTitle;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Except, this, ex.StackTrace);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only once; it registers the main control with the scroll control and then marks
            // the control as initialised.
            if (!isInit)
            {
                this.scrollCtrl.setMainControl(rightMainCtrl);
                this.scrollCtrl.setScrollHeight(10);
                isInit = true;
                // Publishes quote-ready here if QuoteConnect arrived before the control loaded.
                if (isConnect)
                {
                    string quoteReady = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                    rightMainCtrl.PublicTopic(quoteReady);
                }
            }
        }
    }
}
