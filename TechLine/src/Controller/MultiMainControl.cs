/*
 * Part of the chart control that saves its settings when the window closes and keeps per-row
 * lookup tables of chart components, containers, main K-bars and scales. It also shifts row data
 * up when a row is deleted, and reacts to quote API events: connect, disconnect, symbol clear,
 * topic set and symbol lookup update. The flags isCloseing, isQuoteApiConnected and
 * isOnSymbolLookupUpdate are shared by these handlers and decide when requests go out. K data is
 * requested by whichever of the connect event or the first symbol lookup update arrives second.
 */
using I4Framework;
using TCoreAPI;
using System;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows;
using System.Data.Common;
using TechLine.Components.Base;
using TechLine.Components;
using TechLine.Container;
using Define = I4Framework.Define;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        public void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // If another Closing handler has already cancelled the close, nothing is saved and the
            // control stays open.
            if (e != null && e.Cancel == true)
                return;
            // Set before anything else so the topic subscribe, publish and quote event handlers
            // stop issuing requests while shutdown runs.
            isCloseing = true;
            this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "MainWindow_Closing:" + m_symbol });
            if(!string.IsNullOrEmpty(m_symbol))
            {
                // Settings are saved only when a symbol is loaded and either the container type is
                // not 2 or the control is the normal type.
                if (TC_ContainerType != 2 || TC_isNormalType)
                {
                    Func.SetAppProperty("TechLineRowCount", this.TC_TechLineRowCount.ToString());
                    Func.SetAppProperty("View", this.TC_ViewsCount.ToString());
                    Func.SetAppProperty("DefalutType", this.m_type.ToString());
                    Func.SetAppProperty("DefalutMinuteK", this.m_minute_interval.ToString());

                    if(m_symbol != "")
                        Func.SetAppProperty("DefaultSymbol", m_symbol);

                    this.SaveCustSetting();
                    TC_SaveDrawLine();
                }
            }            
            this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "MainWindow_Closing_End" });
        }

        public void AddTimeScale(Grid grid_time, Style style, int irow = 0)
        {
            // The TimeScale is created by reflection from the assembly loaded by the name
            // "TechLine"; the as-cast leaves timeLine null if the created object is not a
            // TimeScale, and then nothing is added.
            Assembly tlassembly = Assembly.Load("TechLine");
            Type tschart = tlassembly.GetType("TechLine.Components.TimeScale");
            timeLine = Activator.CreateInstance(tschart) as TimeScale;            
            if (timeLine != null)
            {
                timeLine.setComponet(this);
                timeLine.Style = style;
                // Binding the background to the global chart background keeps the time scale in
                // step when that setting changes.
                TC_SetGlobalBinding(timeLine, Control.BackgroundProperty, GlobalSettingKey.ChartBackground);                
                Grid.SetColumn(timeLine, 0);
                Grid.SetRow(timeLine, irow);
                grid_time.Children.Add(timeLine);
            }
        }

        public void TC_AddRTcontrol(RealTimeInterface rt)
        {
            // Registered real-time receivers are kept in RTList.
            this.RTList.Add(rt);
        }

        /// <summary>
        /// 新增圖表控制項，用來讀取及存等使用
        /// </summary>
        /// <param name="tech"></param>
        public void TC_AddComponent(BaseControl tech)
        {
            this.techList.Add(tech);
            this.IsNeedGreeksUpdate = false;
            // The flag is rebuilt from the whole list on every add: it is true while at least one
            // OptGreeks, OptMA or OptVol component is present.
            foreach (BaseControl buff in this.techList)
            {
                if (buff is OptGreeks || buff is OptMA || buff is OptVol)
                {
                    this.IsNeedGreeksUpdate = true;
                    break;
                }
            }
        }

        public void TC_RemoveComponent(BaseControl tech)
        {
            // Removing a component that was never added changes nothing, including the Greeks
            // flag.
            if (this.techList.Contains(tech))
            {
                this.techList.Remove(tech);
                this.IsNeedGreeksUpdate = false;
                foreach (BaseControl buff in this.techList)
                {
                    if (buff is OptGreeks || buff is OptMA || buff is OptVol)
                    {
                        this.IsNeedGreeksUpdate = true;
                        break;
                    }
                }
            }
        }

        public void TC_RemoveRow(int irow, int icnt = 2)
        {
            // Map keys are row numbers times icnt, so the visible row index is irow / icnt; the
            // row count drops first and is then compared with those indexes.
            this.TC_TechLineRowCount -= 1;

            // Deleting the last row only drops its container entry; no later rows need to move.
            if (this.TC_TechLineRowCount == irow / icnt) //行數等於要刪除的行數
            {
                this.mapTechContainers.Remove(irow);
            }
            else //刪除後面行數
            {
                // Each later row is moved up one slot. Example with icnt 2: count 3 becomes 2 and
                // irow is 2. On the first pass n is 4; key 4's data is copied to key 2, and since
                // 2 == 4/2 key 4 is removed. The next check, 2 > 4/2, fails and the loop ends.
                int i = 0;
                while (this.TC_TechLineRowCount > (irow + icnt * i) / icnt)
                {
                    i += 1;
                    int n = irow + icnt * i;
                    // Only entries that exist at n are copied, and the scale limits go through
                    // TC_SetScaleMax and TC_SetScaleMin rather than being written to the maps
                    // directly.
                    if (this.mapScaleMaxList.ContainsKey(n))
                        TC_SetScaleMax(n - icnt, TC_GetScaleMax(n));
                    if (this.mapScaleMinList.ContainsKey(n))
                        TC_SetScaleMin(n - icnt, TC_GetScaleMin(n));
                    if (this.mapTechContainers.ContainsKey(n))
                        this.mapTechContainers[n - icnt] = this.mapTechContainers[n]; //上移一行

                    // When n is the old last row, its entries are removed because their data now
                    // sits one slot higher.
                    if (this.TC_TechLineRowCount == n / icnt) //移到最後一行時，刪除相關數據
                    {
                        this.mapScaleMaxList.Remove(n);
                        this.mapScaleMinList.Remove(n);
                        this.mapTechContainers.Remove(n);
                    }
                }
            }
        }

        /// <summary>
        /// 加入TechContainer，用來做存檔、讀檔用
        /// </summary>
        /// <param name="techcontainer"></param>
        public void TC_AddTechContainer(TechLineContainer techcontainer)
        {
            // One container per rowIndex; adding another for the same row replaces the earlier
            // one.
            this.mapTechContainers[techcontainer.rowIndex] = techcontainer;
        }

        public TechLineContainer TC_GetTechContainer(int row)
        {
            // Returns null for a row that has no registered container.
            if (this.mapTechContainers.ContainsKey(row))
                return this.mapTechContainers[row];
            return null;
        }

        public BaseControl TC_GetMainKBar(int row = 0)
        {
            if (this.mapMainKBar.ContainsKey(row))
                return this.mapMainKBar[row];
            else
                return null;
        }

        public void TC_AddMainKBar(BaseControl tech)
        {
            // Keyed by the component's TC_row, so each row keeps only the most recently added main
            // K-bar.
            this.mapMainKBar[tech.TC_row] = tech;
        }

        public void TC_AddMainScale(BaseScale techScale)
        {
            // Keyed by TC_row, so a later scale for the same row replaces the earlier one.
            this.mapScaleList[techScale.TC_row] = techScale;
        }

        public void TC_RemoveMainScale(BaseScale techScale)
        {
            // Removing a row's main scale also discards that row's stored maximum and minimum.
            int irow = techScale.TC_row;
            this.mapScaleList.Remove(irow);
            this.mapScaleMaxList.Remove(irow);
            this.mapScaleMinList.Remove(irow);
        }
        
        public BaseScale TC_GetMainScale(int row)
        {
            if (this.mapScaleList.ContainsKey(row))
                return this.mapScaleList[row];
            return null;
        }

        #region Custom Message
        /// <summary>
        /// Send a message.
        /// </summary>
        /// <param name="tech">The TechInterface object.</param>
        /// <param name="message">The String object.</param>
        public void TC_SendMessage(TechInterface tech, string message)
        {
            // Broadcasts to every message type within this control's group M_GroupName.
            Func.SendMessage(tech, Define.MessageType.All, message, M_GroupName);
        }
        #endregion

        #region Subscribe topic
        public void subTopic()
        {
            this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "QuoteAPI_subTopic" });
            // The topic name comes from the app's common property I3TOPIC/i3_changesymbol, the
            // same name QuoteAPI_OnSetTopic compares against.
            string buff_str = Func.GetAppCommonProperty("I3TOPIC", "i3_changesymbol").ToString();
            // The topic is recorded even when not yet connected, so QuoteAPI_OnSetTopic will
            // accept it once messages arrive.
            quoteSubTopicList.Add(buff_str);
            if (QuoteAPI != null && isQuoteApiConnected && !isCloseing)
            {
                QuoteAPI.TopicSub(buff_str);
            }
        }

        public void PublicTopic(string strTopic, int iParam = 0, string strParam = "Ready")
        {
            if (QuoteAPI != null && isQuoteApiConnected && !isCloseing)
            {
                // Publishing runs on a new thread so the caller does not wait on the quote API;
                // exceptions are caught and logged there. The value returned through buff_op1 is
                // not used.
                Thread thd = new Thread(
                () =>
                {
                    try
                    {
                        this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { m_Name + ":PublicTopic:" + strTopic });
                        object buff_op1 = null;//要傳回來的值
                        QuoteAPI.TopicPublish(strTopic, iParam, strParam, ref buff_op1);//傳送出去有人訂閱，觸發獲取函數
                    }
                    catch (Exception e)
                    {
                        this.SystemLogger(Define.LogStatus.ERROR, this, new string[] { e.StackTrace });
                    }
                }
                );
                thd.Start();
            }
        }
        #endregion

        #region Event
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only command messages are handled; other message types are ignored.
            if (MsgType == (int)TCoreAPI.Define.TopicMsgType.Type_OnCommand)
            {
                switch (MsgCode)
                {
                    case (int)TCoreAPI.Define.TCoreCMD.Connected:
                        {
                            // The subscription level is set at most once per connection: the flag
                            // is raised before the thread starts so a repeated Connected event
                            // does not start a second call. It is cleared again on Disconnected.
                            if (enableSetSubscriptionLevel == "1" && !isSetSubscriptionLevel && !isCloseing)
                            {
                                isSetSubscriptionLevel = true;
                                this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { m_Name + ":QuoteAPI TC Connected Not SetSubscriptionLevel(1) : " + this.M_StatusChange + " Symbol:" + m_symbol });
                                new Thread(
                                () =>
                                {
                                    try
                                    {
                                        this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { m_Name + ":QuoteAPI TC Connected SetSubscriptionLevel(1) : " + this.M_StatusChange + " Symbol:" + m_symbol });
                                        // Runs on a separate thread with AboveNormal priority, so
                                        // the connect handler continues without waiting for it.
                                        QuoteAPI.SetSubscriptionLevel(1);
                                    }
                                    catch (Exception e)
                                    {
                                        this.SystemLogger(Define.LogStatus.ERROR, this, new string[] { e.StackTrace });
                                    }
                                }
                                ) { Priority = ThreadPriority.AboveNormal }.Start();
                            }
                            this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { m_Name + ":QuoteAPI TC Connected : " + this.M_StatusChange + " Symbol:" + m_symbol });
                            // K data is loaded here only on the first Connected after a disconnect
                            // and only if a symbol lookup update has already arrived; otherwise
                            // QuoteAPI_OnSymbolLookupUpdate loads it.
                            if (m_symbol != "" && !isQuoteApiConnected && isOnSymbolLookupUpdate)
                            {
                                // The current symbols are copied into the temp fields before the K
                                // data request, which is made with those copies.
                                m_symbol_temp = m_symbol;
                                m_symbol2_temp = m_symbol2;
                                this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { m_Name + ":QuoteAPI TC Connected GetKData " + m_symbol_temp });
                                TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_symbol2_temp);
                            }
                            isQuoteApiConnected = true;
                        }
                        break;
                    case (int)TCoreAPI.Define.TCoreCMD.Disconnected:
                        this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "TC Disconnected" });
                        if (enableSetSubscriptionLevel == "1")
                        {
                            isSetSubscriptionLevel = false;
                        }
                        isQuoteApiConnected = false;
                        // Both readiness flags are reset, so the next connect and lookup update go
                        // through the first-time paths again.
                        isOnSymbolLookupUpdate = false;
                        break;
                    case (int)TCoreAPI.Define.TCoreCMD.ClearSymbolQuote:
                        this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "PRODUCT Clear:" + MsgString });
                        // MsgString is treated as a symbol prefix; the primary and second symbol
                        // are each refreshed through TC_GetSymbolInfo when they start with it
                        // (IndexOf == 0).
                        String symbol_prefix = MsgString;
                        if (!string.IsNullOrWhiteSpace(symbol_prefix))
                        {
                            if (!string.IsNullOrWhiteSpace(m_symbol) && m_symbol.IndexOf(symbol_prefix) == 0)
                                TC_GetSymbolInfo(m_symbol);
                            if (!string.IsNullOrWhiteSpace(m_symbol2) && m_symbol2.IndexOf(symbol_prefix) == 0)
                                TC_GetSymbolInfo(m_symbol2);
                        }
                        break;
                }
            }
        }

        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            // Topics that were never subscribed through subTopic, and anything arriving while
            // closing, are ignored.
            if (quoteSubTopicList.Contains(strTopic) && !isCloseing)
            {
                this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "QuoteAPI_OnSetTopic:" + strTopic + ", Param:" + strParam });
                if (strTopic == Func.GetAppCommonProperty("I3TOPIC", "i3_changesymbol").ToString())
                {
                    TCoreAPI.DataObject dataobj = new TCoreAPI.DataObject();
                    // strParam carries the new symbol. Its security name is looked up only while
                    // connected, and the first match is used; with no match SecurityName is left
                    // unset.
                    dataobj.Symbol = strParam;
                    if (isQuoteApiConnected)
                    {
                        List<String> loadName = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, strParam);
                        if (loadName != null && loadName.Count > 0)
                        {
                            dataobj.SecurityName = loadName[0];
                        }
                    }
                    // The symbol change is forwarded to the rest of the application under the name
                    // "i3SendTopic".
                    Func.SendMessage(this, Define.MessageType.All, dataobj, "i3SendTopic");
                }
            }
        }

        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            // The previous flag value is kept so K data is requested only on the first lookup
            // update after a (re)connect, not on every later update.
            Boolean preIs = this.isOnSymbolLookupUpdate;
            this.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "QuoteAPI_OnSymbolLookupUpdate Symbol:" + m_symbol + " pre status:" + this.isOnSymbolLookupUpdate.ToString() });
            this.isOnSymbolLookupUpdate = true;
            if (!string.IsNullOrEmpty(m_symbol))
            {
                string name = "";
                string str_Name = ""; //品名
                string str_Name2 = ""; //品名2
                // The display name is built as "Formula Name1 - Name2". For example, formula F and
                // names A and B give "F A - B"; without a formula or second symbol those parts are
                // left out.
                if (!string.IsNullOrEmpty(Formula))
                {
                    name = name + this.Formula + " ";
                }
                str_Name = TC_GetSymbolName(m_symbol);
                name = name + str_Name;
                if (!string.IsNullOrEmpty(m_symbol2))
                {
                    str_Name2 = TC_GetSymbolName(m_symbol2);
                    name = name + " - " + str_Name2;
                }
                this.TC_SymbolName = name;
                try
                {
                    // Writes the name into the first row of today's data table; any exception,
                    // such as a table with no rows, is swallowed.
                    todayData_db.Rows[0]["SYMBOL"] = this.TC_SymbolName;
                }
                catch (Exception ex)
                {

                }

                // Skipped while IsOrderDataIng is set, and when the quote API is not yet
                // connected, in which case the Connected handler loads the data.
                if (isQuoteApiConnected && !IsOrderDataIng && !preIs)
                {
                    m_symbol_temp = m_symbol;
                    m_symbol2_temp = m_symbol2;
                    TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_symbol2_temp);
                }
            }
        }
        #endregion
    }
}
