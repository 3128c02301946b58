/*
 * Fills the order box's order-type drop-down from the order type matrix that the trade API returns
 * for the current broker, account and symbol. GetOrderTypeMatrix asks the API twice, with a last
 * argument of 0 and then 1. It parses each semicolon-separated "NAME:a,b" string into
 * dict_orderTypeMatrix and dict_orderTypeMatrix_synthetic, then posts the rest of the work to the
 * control's dispatcher. On the UI thread the delegate rebuilds combobox_OrderType from those
 * dictionaries, adds price-based and locally handled entries, reselects an entry from
 * m_OrderTypeSelect, and finally calls SetOrderTypeAndTimeInForce. Both dictionaries are filled on
 * the calling thread but read later inside the posted delegate, so they hold whatever the latest
 * call left in them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TCoreAPI;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using I4Framework;
namespace NewOrderBox
{
    /// <summary>
    /// Interaction logic for OrderBox.xaml
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// 取得目前權限表
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            // This outer try only covers work done before the delegate is posted: the API calls
            // and the parsing. Exceptions raised later on the UI thread are handled by the
            // delegate's own try.
            try
            {
                // With no trade API, the method returns before clearing anything, so the previous
                // dictionaries and drop-down items stay as they were.
                if (MutilControl.TradeAPI == null)
                    return;


                // Both dictionaries are cleared before the API is asked. If either call or the
                // parsing throws, they stay empty or partly filled, and the drop-down is not
                // rebuilt because the dispatcher call is never reached.
                dict_orderTypeMatrix.Clear();

                dict_orderTypeMatrix_synthetic.Clear();

                // The result is upper-cased, so the keys match the upper-case case labels in the
                // switch below whatever case the API uses. A null result would throw here, and the
                // outer catch would log it.
                string OrderTypeMatrix_str = MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, orderData.Symbol, 0).ToUpper();
                
                // The raw matrix string is logged along with broker, account and symbol, which is
                // the easiest way to see why a given type is or is not offered.
                Func.SystemLogger(I4Framework.Define.LogStatus.Normal, this, "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + OrderTypeMatrix_str);


                //loop 解析出每一個條件組合
                foreach (string orderType_str in OrderTypeMatrix_str.Split(';'))
                {
                    // Empty pieces are skipped, so a trailing ';' or a doubled ';;' adds nothing.
                    // For example, "MARKET:A,B;LIMIT:C;" splits into "MARKET:A,B", "LIMIT:C" and
                    // "", giving MARKET -> [A, B] and LIMIT -> [C].
                    if (orderType_str != "")
                    {
                        //     條件名稱:order type
                        string[] type = orderType_str.Split(':');
                        // A piece with no ':' has no type[1], so the exception goes to the outer
                        // catch and the remaining pieces are not parsed. Text after a second ':'
                        // is ignored, and "X:" yields a one-element list holding an empty string.
                        List<string> type_list = type[1].Split(',').ToList<string>();

                        // Assigning through the indexer instead of Add means a name repeated in
                        // the string does not throw. The later entry replaces the earlier list.
                        dict_orderTypeMatrix[type[0]] = type_list;

                    }
                }


                //"對方先鋒價,本方先鋒價,最新價  20190108  追加的
                string OrderTypeMatrix_str_synthetic = MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, orderData.Symbol, 1).ToUpper();
                // Second query, made with the last argument set to 1. Its result is logged with a
                // "Synthetic=1" marker so the two answers can be told apart in the log.
                Func.SystemLogger(I4Framework.Define.LogStatus.Normal, this, "[GetOrderTypeMatrix] Synthetic=1 brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + OrderTypeMatrix_str_synthetic);

                // The same parsing rules apply here as in the first loop: empty pieces are
                // skipped, a missing ':' throws, and repeated names overwrite.
                foreach (string orderType_str in OrderTypeMatrix_str_synthetic.Split(';'))
                {
                    if (orderType_str != "")
                    {
                        //     條件名稱:order type
                        string[] type = orderType_str.Split(':');
                        List<string> type_list = type[1].Split(',').ToList<string>();

                        // This dictionary is only filled in this method. The drop-down rebuild
                        // below reads dict_orderTypeMatrix alone.
                        dict_orderTypeMatrix_synthetic[type[0]] = type_list;

                    }
                }

                //"       "MARKET" : Market order, to be executed at the current best available market price
                //   "LIMIT" : Limit order
                //   "STOP" : Stop order
                //   "STPLMT" : Stop-limit order
                //   "TSTOP" : Trailing stop order
                //   "TSTPLMT" : Trailing stop-limit order
                //   "MIT" : Market-if-touched order
                //   "LIT" : Limit-if-touched order
                //   "TLMT" : Trailing-limit-if-touched order
                //   "HIT" : Order to hit the bid price
                //   "JOIN" : Order to join the bid price
                //   "DTS" : Delta trailing stop order
                //   "DTSL" : Delta trailing stop-limit order"

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                             new Action(() =>
                             {
                                 // BeginInvoke queues this delegate without waiting, so
                                 // GetOrderTypeMatrix returns before the drop-down changes.
                                 // Anything that needs the new items must run after the delegate,
                                 // as SetOrderTypeAndTimeInForce does at its end.
                                 try
                                 {
                                     //記下當下的選項
                                     if (combobox_OrderType.SelectedIndex >= 0)
                                     {
                                         ComboBoxItem selected_item_bak = combobox_OrderType.SelectedItem as ComboBoxItem;
                                         if (selected_item_bak != null)
                                         {
                                             string ordertype_bak = selected_item_bak.Tag.ToString();
                                         }

                                     }

                                     bool ImportantForceDisplay = false;

                                     // The price box text is copied into textprice before the
                                     // items are cleared. An empty box leaves the earlier
                                     // textprice value in place.
                                     if (this.textBox_price.Text != "")
                                         textprice = this.textBox_price.Text;
                                     //將OrderBox上的comboboxType清除並補上權限相關
                                     combobox_OrderType.Items.Clear();

                                     // Items follow the dictionary's enumeration order, and each
                                     // LIMIT entry brings its price-based companions right after
                                     // it. The first item, which becomes the fallback selection,
                                     // therefore depends on the order of names in the matrix.
                                     foreach (string ordertype_str in dict_orderTypeMatrix.Keys)
                                     {
                                         //     條件名稱:order type

                                         ComboBoxItem item = new ComboBoxItem();

                                         // Each recognised matrix name gets a numeric string tag,
                                         // for example "STPLMT" -> "4" and "5LVLMKT" -> "22".
                                         // Names not listed here leave Tag null, and the check
                                         // below then keeps them out of the list.
                                         switch (ordertype_str)
                                         {
                                             case "MARKET":
                                                 item.Tag = "1";
                                                 break;
                                             case "LIMIT":
                                                 item.Tag = "2";
                                                 break;
                                             case "STOP":
                                                 item.Tag = "3";
                                                 break;
                                             case "STPLMT":
                                                 item.Tag = "4";
                                                 break;
                                             case "TSTOP":
                                                 item.Tag = "5";
                                                 break;
                                             case "TSTPLMT":
                                                 item.Tag = "6";
                                                 break;
                                             case "MIT":
                                                 item.Tag = "7";
                                                 break;
                                             case "LIT":
                                                 item.Tag = "8";
                                                 break;
                                             case "TLMT":
                                                 item.Tag = "9";
                                                 break;
                                             case "HIT":
                                                 item.Tag = "10";
                                                 break;
                                             case "JOIN":
                                                 item.Tag = "11";
                                                 break;
                                             case "DTS":
                                                 item.Tag = "12";
                                                 break;
                                             case "DTSL":
                                                 item.Tag = "13";
                                                 break;
                                             case "BST":
                                                 item.Tag = "20";
                                                 break;
                                             case "BSTL":
                                                 item.Tag = "21";
                                                 break;
                                             case "5LVLMKT":
                                                 item.Tag = "22";
                                                 break;

                                             case "5LVLMTL":
                                                 item.Tag = "23";
                                                 break;

                                             case "MTL":
                                                 item.Tag = "24";
                                                 break;
                                         }

                                         // Errors in the bond-type check are logged, and the item
                                         // is still considered for adding, because the filter's
                                         // continue is then skipped.
                                         try
                                         {
                                             //如果是期貨的話，非台指期貨就把市價拿掉
                                             if (item.Tag != null)
                                                 if (item.Tag.ToString() == "1" || item.Tag.ToString() == "22" || item.Tag.ToString() == "23")
                                                 {
                                                     // Tags 1, 22 and 23 are dropped only for symbols
                                                     // starting with "TC.S." for which GetBondsType
                                                     // returns a non-empty string. All other symbols keep
                                                     // them.
                                                     if (m_symbol.StartsWith("TC.S."))
                                                     {
                                                         string bond_type_str = TCoreAPI.Util.GetBondsType(m_symbol);
                                                         if (bond_type_str != "")
                                                         {
                                                             //非台指期貨
                                                             continue;//不添加至清單
                                                         }
                                                     }
                                                 }
                                         }

                                         catch (Exception ex)
                                         {
                                             Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                         }

                                         // Items with no tag, meaning names the switch does not
                                         // know, are never added.
                                         if (item.Tag != null)
                                         {
                                             // The label is looked up as "NewOrderBox.k06." plus
                                             // the tag, for example "NewOrderBox.k06.2" for LIMIT,
                                             // with the matrix name passed as the second argument.
                                             item.Content = Func.GetResource("NewOrderBox.k06." + item.Tag.ToString(), ordertype_str).ToString();


                                             //add tooltip
                                             System.Windows.Controls.ToolTip t = new System.Windows.Controls.ToolTip();
                                             // Every exchange-side entry gets the same styled
                                             // tooltip, read from resource "NewOrderBox.k62".
                                             t.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                             t.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                             item.ToolTip = t;

                                             // The matrix item is added before any LIMIT
                                             // companions, so those companions always sit right
                                             // after LIMIT in the list.
                                             combobox_OrderType.Items.Add(item);
                                             // Tag "2" (LIMIT) is the only matrix type that brings
                                             // extra price-based entries: 15, 499, 599 and 699.
                                             if (item.Tag.ToString() == "2")//限價
                                             {
                                                 ComboBoxItem item_price2 = null;
                                                 // Tag 499 is only built when the matrix has no
                                                 // "HIT", so the list does not offer both HIT (tag
                                                 // 10) and 499.
                                                 if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                                                 {
                                                     item_price2 = new ComboBoxItem();
                                                     item_price2.Content = Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                                                     item_price2.Tag = "499";

                                                     //add tooltip
                                                     System.Windows.Controls.ToolTip t1 = new System.Windows.Controls.ToolTip();
                                                     t1.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                                     t1.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                                     item_price2.ToolTip = t1;
                                                 }


                                                 ComboBoxItem item_price1 = null;
                                                 // Likewise, tag 599 is only built when "JOIN" (tag
                                                 // 11) is absent from the matrix.
                                                 if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                                                 {
                                                     item_price1 = new ComboBoxItem();
                                                     item_price1.Content = Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                                                     item_price1.Tag = "599";

                                                     //add tooltip
                                                     System.Windows.Controls.ToolTip t1 = new System.Windows.Controls.ToolTip();
                                                     t1.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                                     t1.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                                     item_price1.ToolTip = t1;
                                                 }

                                                 // Tags 699 and 15 are built whatever the matrix
                                                 // holds. Whether they are added depends only on the
                                                 // checks further down.
                                                 ComboBoxItem item_price3 = new ComboBoxItem();
                                                 item_price3.Content = Func.GetResource("NewOrderBox.k75", "最新价").ToString();
                                                 item_price3.Tag = "699";

                                                 //add tooltip
                                                 System.Windows.Controls.ToolTip t2 = new System.Windows.Controls.ToolTip();
                                                 t2.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                                 t2.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                                 item_price3.ToolTip = t2;

                                                 ComboBoxItem item_price4 = new ComboBoxItem();
                                                 item_price4.Content = Func.GetResource("NewOrderBox.k86", "中间价").ToString();
                                                 item_price4.Tag = "15";

                                                 //add tooltip
                                                 System.Windows.Controls.ToolTip t3 = new System.Windows.Controls.ToolTip();
                                                 t3.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                                 t3.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                                 item_price4.ToolTip = t3;

                                                 // Setting the flag here stops the fallback block
                                                 // after the loop from adding a second set of
                                                 // 15/499/599/699 entries.
                                                 ImportantForceDisplay = true;
                                                 // When NewOrderBox_Jalrelor is "1", tags 15, 499 and
                                                 // 599 are left out. For "TC.F2." symbols they are
                                                 // left out together with 699.
                                                 if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2."))
                                                 {
                                                     // When all are shown, the added order after LIMIT is
                                                     // 15, then 499 if built, then 599 if built, then
                                                     // 699.
                                                     combobox_OrderType.Items.Add(item_price4);

                                                     if (item_price2 != null)
                                                         combobox_OrderType.Items.Add(item_price2);

                                                     if (item_price1 != null)

                                                         combobox_OrderType.Items.Add(item_price1);

                                                 }
                                                 // Tag 699 is added even when NewOrderBox_Jalrelor is
                                                 // "1". Only a "TC.F2." symbol removes it.
                                                 if (!m_symbol.Contains("TC.F2."))
                                                 {
                                                     combobox_OrderType.Items.Add(item_price3);
                                                 }

                                             }
                                         }
                                     }

                                     //檢查若本地先鋒價,但server不支援則顯示
                                     if (ImportantForceDisplay == false)
                                     {
                                         // The fallback runs only when the matrix had no LIMIT. It
                                         // adds 499 and 599 without checking for HIT or JOIN, so
                                         // here 499 can appear next to HIT, and 599 next to JOIN.
                                         ComboBoxItem item_price2 = new ComboBoxItem();
                                         item_price2.Content = Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                                         item_price2.Tag = "499";

                                         //add tooltip
                                         System.Windows.Controls.ToolTip t1 = new System.Windows.Controls.ToolTip();
                                         t1.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                         t1.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                         item_price2.ToolTip = t1;


                                         ComboBoxItem item_price1 = new ComboBoxItem();
                                         item_price1.Content = Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                                         item_price1.Tag = "599";

                                         //add tooltip
                                         System.Windows.Controls.ToolTip t2 = new System.Windows.Controls.ToolTip();
                                         t2.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                         t2.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                         item_price1.ToolTip = t2;

                                         ComboBoxItem item_price3 = new ComboBoxItem();
                                         item_price3.Content = Func.GetResource("NewOrderBox.k75", "最新价").ToString();
                                         item_price3.Tag = "699";

                                         //add tooltip
                                         System.Windows.Controls.ToolTip t3 = new System.Windows.Controls.ToolTip();
                                         t3.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                         t3.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();
                                         item_price3.ToolTip = t3;

                                         ComboBoxItem item_price4 = new ComboBoxItem();
                                         item_price4.Content = Func.GetResource("NewOrderBox.k86", "中间价").ToString();
                                         item_price4.Tag = "15";

                                         //add tooltip
                                         System.Windows.Controls.ToolTip t4 = new System.Windows.Controls.ToolTip();
                                         // Unlike the LIMIT branch, the fallback tag 15 entry uses
                                         // the "NewOrderBox.k63" tooltip, while its 499, 599 and
                                         // 699 entries use "NewOrderBox.k62".
                                         t4.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                         t4.Content = Func.GetResource("NewOrderBox.k63", "local wash").ToString();
                                         item_price4.ToolTip = t4;
                                         ImportantForceDisplay = true;
                                         // The filter is the same as in the LIMIT branch:
                                         // NewOrderBox_Jalrelor "1" or a "TC.F2." symbol keeps 15,
                                         // 499 and 599 out.
                                         if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2."))
                                         {
                                             combobox_OrderType.Items.Add(item_price4);
                                             combobox_OrderType.Items.Add(item_price2);
                                             combobox_OrderType.Items.Add(item_price1);

                                         }
                                         // Tag 699 is hidden only for "TC.F2." symbols, not when
                                         // NewOrderBox_Jalrelor is "1".
                                         if (!m_symbol.Contains("TC.F2."))
                                         {
                                             combobox_OrderType.Items.Add(item_price3);
                                         }
                                     }

                                     // Tag 25 is offered only when NewOrderBox_Jalrelor is "1",
                                     // the same case that hides 15, 499 and 599.
                                     if (NewOrderBox_Jalrelor == "1")
                                     {
                                         // This item has no tooltip, unlike the other added
                                         // entries.
                                         ComboBoxItem Item_MT = new ComboBoxItem();
                                         Item_MT.Content = Func.GetResource("NewOrderBox.MWP", "範圍市價").ToString();
                                         Item_MT.Tag = "25";
                                         combobox_OrderType.Items.Add(Item_MT);
                                     }

                                     //份二版限價停損停損限價停利停利限價在本地流表 20190418

                                     ComboBoxItem item_price5 = new ComboBoxItem();
                                     // Tags 300 and 400 are added after everything else, with no
                                     // matrix or symbol check. Once this point is reached the list
                                     // holds at least these two items.
                                     item_price5.Tag = "300";
                                     // The label reuses the STOP resource key "NewOrderBox.k06.3",
                                     // so the text can match a matrix STOP item. The red
                                     // foreground and tag 300 are what set it apart.
                                     item_price5.Content = Func.GetResource("NewOrderBox.k06.3", "STOP").ToString(); ;
                                     item_price5.Foreground = Brushes.Red;
                                     //add tooltip
                                     System.Windows.Controls.ToolTip t5 = new System.Windows.Controls.ToolTip();
                                     t5.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                     t5.Content = Func.GetResource("NewOrderBox.k63", "local wash").ToString();
                                     item_price5.ToolTip = t5;


                                     // Because these two always come last, they are never the
                                     // index-0 fallback selection unless they are the only items.
                                     combobox_OrderType.Items.Add(item_price5);

                                     ComboBoxItem item_price6 = new ComboBoxItem();
                                     item_price6.Tag = "400";
                                     // The label reuses the STPLMT key "NewOrderBox.k06.4" for the
                                     // same reason. Tag 400 and the red text tell the two apart.
                                     item_price6.Content = Func.GetResource("NewOrderBox.k06.4", "STPLMT").ToString(); ;
                                     item_price6.Foreground = Brushes.Red;
                                     //add tooltip
                                     System.Windows.Controls.ToolTip t6 = new System.Windows.Controls.ToolTip();
                                     t6.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                     t6.Content = Func.GetResource("NewOrderBox.k63", "local wash").ToString();
                                     item_price6.ToolTip = t6;

                                     combobox_OrderType.Items.Add(item_price6);




                                     // The default "2" covers any m_OrderTypeSelect value not
                                     // listed in the switch, as well as case 0.
                                     string strtag = "2";
                                     switch (m_OrderTypeSelect)
                                     {
                                         case 0:
                                             strtag = "2";
                                             break;
                                         case 1:
                                         // Values 1 and 25 both pick JOIN's tag 11 when the matrix
                                         // has JOIN, and 599 otherwise. This matches which of the
                                         // two was added above.
                                         case 25:
                                             if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                                             {
                                                 strtag = "599";
                                             }
                                             else
                                             {
                                                 strtag = "11";
                                             }
                                             break;
                                         case 2:
                                             // For example, m_OrderTypeSelect = 2 with "HIT" in
                                             // the matrix gives strtag "10", the HIT item. Without
                                             // HIT it gives "499", which may itself have been
                                             // filtered out.
                                             if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                                             {
                                                 strtag = "499";
                                             }
                                             else
                                             {
                                                 strtag = "10";
                                             }
                                             break;
                                         case 3:
                                             strtag = "699";
                                             break;
                                         case 4:
                                             strtag = "15";
                                             break;
                                     }
                                     // The chosen target tag is logged, so a wrong default
                                     // selection can be traced against the matrix log lines above.
                                     Func.SystemLogger(I4Framework.Define.LogStatus.Normal, this, "[GetOrderTypeMatrix] strtag=" + strtag);
                                     if (combobox_OrderType.Items.Count > 0)
                                     {
                                         bool matchorder = false;
                                         // The items are copied to a list before the loop. Every
                                         // added item is a ComboBoxItem with a non-null Tag, so
                                         // Cast and Tag.ToString do not fail here.
                                         foreach (ComboBoxItem item in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList<ComboBoxItem>())
                                         {
                                             // Only the first item with a matching tag is
                                             // selected. Tag values are unique within one rebuild,
                                             // so at most one can match.
                                             if (item.Tag.ToString() == strtag)
                                             {
                                                 combobox_OrderType.SelectedItem = item;
                                                 matchorder = true;
                                                 break;
                                             }

                                         }

                                         // The wanted tag may have been filtered out. For example,
                                         // "599" is hidden when NewOrderBox_Jalrelor is "1". In
                                         // that case the first item is selected instead.
                                         if (!matchorder)
                                         {
                                             // Example: m_OrderTypeSelect = 3 on a "TC.F2." symbol
                                             // targets "699", which was not added, so the first
                                             // item is selected.
                                             combobox_OrderType.SelectedIndex = 0;
                                         }
                                     }
                                 }//try
                                 catch (Exception ex)
                                 {
                                     // A failure anywhere in the rebuild is logged here. The list
                                     // may then be partly filled, and the selection may not be
                                     // restored.
                                     Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                 }
                                 // This runs after the try/catch, so it is called even when the
                                 // rebuild failed. It sees whatever items and selection the
                                 // combobox ended up with.
                                 SetOrderTypeAndTimeInForce();

                             }));  
            }//try
            catch (Exception ex)
            {
                // Errors from the API calls or the matrix parsing end up here. In that case the
                // delegate is never posted, and SetOrderTypeAndTimeInForce is not called.
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


    }
}
