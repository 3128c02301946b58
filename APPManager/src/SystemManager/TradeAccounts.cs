/*
 * Seeds per-account risk rules for one product, starting from the defaults that
 * RiskSetting.dict_account_setting_default keeps under the "ALL" key as one JSON text per product.
 * SetTradeAlertItem and SetOrderSecurityItem follow the same path. Each starts from hard-coded
 * values and overlays whichever JSON fields the version type and the ShowSetting flags allow. It
 * then makes sure the account has a list in the shared dictionary, and under a lock on that
 * dictionary passes each rule the account still lacks for the product to the matching Modify call
 * on self. NewTradeAlertItem separately builds a single alert item with fixed defaults, taking the
 * product type and exchange from the dot-separated symbol, and every method logs exceptions
 * through Func.SystemLogger instead of throwing them.
 */
using System;
using System.Windows.Threading;
using System.Collections.Generic;
using I4Framework;
using System.Windows.Media.Effects;
using System.DirectoryServices.AccountManagement;
using System.Windows;
using CefSharp.Wpf;
using CefSharp;
using Xceed.Wpf.Toolkit;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccount.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccount : System.Windows.Controls.UserControl
    {
        #region 公開函式
        /// <summary>
        /// Builds one alert item for the account and symbol with fixed defaults: buy side, enabled
        /// status, LAST_OR_INSERT action, BTN_GOOD condition, zero interval and trades, and an
        /// empty frequency and user key.
        /// </summary>
        public TCTradeAccountAPILib.TradeAlertItem NewTradeAlertItem(string broker_acc, string symbol)
        {
            // Starts as null, so if the factory call below throws, the catch logs it and the
            // caller receives null and must handle that.
            TCTradeAccountAPILib.TradeAlertItem item = null;
            try
            {
                item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                string prodtype = "";
                string exg = "";
                // The symbol is split on '.', with part 1 as the product type and part 2 as the
                // exchange. "A.B.C" gives SymbolType "B" and Exchange "C", "A.B" gives only
                // SymbolType "B", and "A" leaves both empty; any parts past the third are ignored.
                // A null symbol passes this test, Split then throws, and the item already fetched
                // is returned with none of these fields set.
                if (symbol != "")
                {
                    string[] tmp_arr = symbol.Split('.');
                    if (tmp_arr.Length >= 2)
                    {
                        prodtype = tmp_arr[1];
                    }
                    if (tmp_arr.Length >= 3)
                    {
                        exg = tmp_arr[2];
                    }
                }
                item.Account = broker_acc;
                item.Action = (int)Define.ACTION.LAST_OR_INSERT;
                item.ConditionType = (int)TCTradeAccountAPILib.TradeAlertConditionType.BTN_GOOD;
                item.Exchange = exg;
                item.Frequency = "";
                item.Interval = 0;
                item.Side = (int)Define.SIDE.BUY;
                item.Status = (int)TCTradeAccountAPILib.TradeAlertStatus.ENABLE;
                // Symbol keeps the full dotted text, not just its first part.
                item.Symbol = symbol;
                item.SymbolType = prodtype;
                item.Trades = 0;
                item.UserKey = "";
            }
            catch (Exception ex)
            {
                // Message and stack trace are logged and the method still returns the item
                // variable, which may be null or only partly filled depending on where the failure
                // happened.
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return item;
        }

        /// <summary>
        /// 交易提醒
        /// </summary>
        /// <param name="broker_acc"></param>
        /// <param name="product"></param>
        public void SetTradeAlertItem(string broker_acc, string product)
        {
            // Seeds up to eight alert rules for one account and product: interval, frequency,
            // trades alert, trades block, max quantity, OC interval, place count and cancel count.
            // A rule is sent to ModifyTradeAlertItem only when the account's list has no
            // non-deleted item for the same product and key, so calling this again never
            // overwrites rules that already exist. An exception from parsing or from a Modify call
            // is logged by the outer catch and skips every rule after it.
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetTradeAlertItem] broker_acc=" + broker_acc + " product=" + product);
            try
            {
                // These are the values used when the "ALL" defaults have no entry for this product
                // or lack a field. Every count and value is "0" except PlaceInterval and
                // CancelInterval, which start at "1000" and become the string value of the
                // place-count and cancel-count rules.
                string TradeAlert_Interval = "0";
                string TradeAlert_Frequency = "0";
                string TradeAlert_TradesAlert = "0";
                string TradeAlert_TradesBlock = "0";
                string TradeAlert_MaxQty = "0";
                string TradeAlert_OCInterval = "0";
                string TradeAlert_PlaceCount = "0";
                string TradeAlert_PlaceInterval = "1000";
                string TradeAlert_CancelCount = "0";
                string TradeAlert_CancelInterval = "1000";

                // Enable flags are kept as text; later only the exact string "1" turns a rule on.
                // A JSON boolean true, whose JToken string form is "True", therefore leaves the
                // rule disabled.
                string TradeAlert_Interval_Enable = "0";
                string TradeAlert_Frequency_Enable = "0";
                string TradeAlert_TradesAlert_Enable = "0";
                string TradeAlert_TradesBlock_Enable = "0";
                string TradeAlert_OCInterval_Enable = "0";
                string TradeAlert_PlaceCount_Enable = "0";
                string TradeAlert_CancelCount_Enable = "0";
                string TradeAlert_MaxQty_Enable = "0";

                //全部帳號
                if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") &&
                    RiskSetting.dict_account_setting_default["ALL"].ContainsKey(product))
                {
                    // Each field found in this JSON is copied in its JToken string form, so a
                    // stored number 5 becomes "5" here and is turned back into an int by int.Parse
                    // further down.
                    string new_product_setting = RiskSetting.dict_account_setting_default["ALL"][product];
                    try
                    {
                        // If the text does not deserialize to a JSON object, the as-cast yields
                        // null and the first lookup throws; the empty catch then keeps every
                        // default. A failure part way through keeps the fields already copied and
                        // the defaults for the rest.
                        Newtonsoft.Json.Linq.JObject tmp_product_setting =
                        Newtonsoft.Json.JsonConvert.DeserializeObject(new_product_setting) as Newtonsoft.Json.Linq.JObject;

                        // Interval and frequency fields are read for every version type; the
                        // remaining fields depend on the branch below.
                        if (tmp_product_setting["TradeAlert_Interval_Enable"] != null)
                        {
                            TradeAlert_Interval_Enable = tmp_product_setting["TradeAlert_Interval_Enable"].ToString();
                        }

                        if (tmp_product_setting["TradeAlert_Interval"] != null)
                        {
                            TradeAlert_Interval = tmp_product_setting["TradeAlert_Interval"].ToString();
                        }

                        if (tmp_product_setting["TradeAlert_Frequency_Enable"] != null)
                        {
                            TradeAlert_Frequency_Enable = tmp_product_setting["TradeAlert_Frequency_Enable"].ToString();
                        }

                        if (tmp_product_setting["TradeAlert_Frequency"] != null)
                        {
                            TradeAlert_Frequency = tmp_product_setting["TradeAlert_Frequency"].ToString();
                        }

                        // Outside TW every remaining field is read. In TW only max quantity,
                        // trades alert and trades block are read, each only when its ShowSetting
                        // flag is "1", and the OC interval, place and cancel fields keep their
                        // defaults.
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            if (tmp_product_setting["TradeAlert_MaxQty_Enable"] != null)
                            {
                                TradeAlert_MaxQty_Enable = tmp_product_setting["TradeAlert_MaxQty_Enable"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_MaxQty"] != null)
                            {
                                TradeAlert_MaxQty = tmp_product_setting["TradeAlert_MaxQty"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_OCInterval_Enable"] != null)
                            {
                                TradeAlert_OCInterval_Enable = tmp_product_setting["TradeAlert_OCInterval_Enable"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_OCInterval"] != null)
                            {
                                TradeAlert_OCInterval = tmp_product_setting["TradeAlert_OCInterval"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_PlaceCount_Enable"] != null)
                            {
                                TradeAlert_PlaceCount_Enable = tmp_product_setting["TradeAlert_PlaceCount_Enable"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_PlaceCount"] != null)
                            {
                                TradeAlert_PlaceCount = tmp_product_setting["TradeAlert_PlaceCount"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_PlaceInterval"] != null)
                            {
                                TradeAlert_PlaceInterval = tmp_product_setting["TradeAlert_PlaceInterval"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_CancelCount_Enable"] != null)
                            {
                                TradeAlert_CancelCount_Enable = tmp_product_setting["TradeAlert_CancelCount_Enable"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_CancelCount"] != null)
                            {
                                TradeAlert_CancelCount = tmp_product_setting["TradeAlert_CancelCount"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_CancelInterval"] != null)
                            {
                                TradeAlert_CancelInterval = tmp_product_setting["TradeAlert_CancelInterval"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_TradesAlert_Enable"] != null)
                            {
                                TradeAlert_TradesAlert_Enable = tmp_product_setting["TradeAlert_TradesAlert_Enable"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_TradesAlert"] != null)
                            {
                                TradeAlert_TradesAlert = tmp_product_setting["TradeAlert_TradesAlert"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_TradesBlock_Enable"] != null)
                            {
                                TradeAlert_TradesBlock_Enable = tmp_product_setting["TradeAlert_TradesBlock_Enable"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_TradesBlock"] != null)
                            {
                                TradeAlert_TradesBlock = tmp_product_setting["TradeAlert_TradesBlock"].ToString();
                            }
                        }
                        else
                        {
                            // The same ShowSetting flags decide below whether these rules are
                            // created at all, so in TW a field skipped here is also never sent.
                            if (ShowSetting_TradeAlertMaxQty == "1")
                            {
                                if (tmp_product_setting["TradeAlert_MaxQty_Enable"] != null)
                                {
                                    TradeAlert_MaxQty_Enable = tmp_product_setting["TradeAlert_MaxQty_Enable"].ToString();
                                }

                                if (tmp_product_setting["TradeAlert_MaxQty"] != null)
                                {
                                    TradeAlert_MaxQty = tmp_product_setting["TradeAlert_MaxQty"].ToString();
                                }
                            }

                            if (ShowSetting_TradeAlertTradesAlert == "1")
                            {
                                if (tmp_product_setting["TradeAlert_TradesAlert_Enable"] != null)
                                {
                                    TradeAlert_TradesAlert_Enable = tmp_product_setting["TradeAlert_TradesAlert_Enable"].ToString();
                                }

                                if (tmp_product_setting["TradeAlert_TradesAlert"] != null)
                                {
                                    TradeAlert_TradesAlert = tmp_product_setting["TradeAlert_TradesAlert"].ToString();
                                }
                            }

                            if (ShowSetting_TradeAlertTradesBlock == "1")
                            {
                                if (tmp_product_setting["TradeAlert_TradesBlock_Enable"] != null)
                                {
                                    TradeAlert_TradesBlock_Enable = tmp_product_setting["TradeAlert_TradesBlock_Enable"].ToString();
                                }

                                if (tmp_product_setting["TradeAlert_TradesBlock"] != null)
                                {
                                    TradeAlert_TradesBlock = tmp_product_setting["TradeAlert_TradesBlock"].ToString();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                }

                //全域關閉帳號風控設定
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                {
                    // When the app-wide EnableRiskSetting value (read with default "1") is "0",
                    // the rules are still created but all disabled. The values read above are kept
                    // and only the enable flags are cleared, so turning the switch back on does
                    // not restore lost numbers.
                    TradeAlert_Interval_Enable = "0";
                    TradeAlert_Frequency_Enable = "0";
                    TradeAlert_TradesAlert_Enable = "0";
                    TradeAlert_TradesBlock_Enable = "0";
                    TradeAlert_MaxQty_Enable = "0";
                    TradeAlert_OCInterval_Enable = "0";
                    TradeAlert_PlaceCount_Enable = "0";
                    TradeAlert_CancelCount_Enable = "0";
                }

                // The account's list is created here, before the lock is taken, so the lookups
                // inside the lock find an entry for broker_acc.
                if (!dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TCTradeAccountAPILib.TradeAlertItem> new_list = new List<TCTradeAccountAPILib.TradeAlertItem>();
                    dict_tradeAlertItem[broker_acc] = new_list;
                }
                // Every duplicate scan and Modify call runs while holding a lock on the shared
                // dictionary object, so code that locks the same object cannot change the
                // account's list between a rule's check and its Modify call. Each int.Parse inside
                // throws on non-numeric text such as "1.5"; that ends the method through the outer
                // catch, and rules sent before that point stay sent.
                lock (dict_tradeAlertItem)
                {
                    //間隔時間
                    int tmp_TradeAlert_Interval = int.Parse(TradeAlert_Interval);
                    // The interval rule carries its number in the int argument and sends an empty
                    // string as its value.
                    string tmp_TradeAlert_Frequency = "";
                    int tmp_TradeAlert_Interval_Enable = TradeAlert_Interval_Enable == "1" ? 1 : 0;
                    // The UserKey names the rule; together with Symbol it is what the duplicate
                    // scan matches, and items whose Action is DELETE are ignored.
                    string tmp_TradeAlert_Interval_Key = "TradeAlert_Interval";
                    bool add_Interval = true;
                    if (dict_tradeAlertItem.ContainsKey(broker_acc))
                    {
                        foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[broker_acc])
                        {
                            // A non-deleted item for this product and key means the rule already
                            // exists, so nothing is sent and its stored value stays as it is even
                            // when the defaults now differ.
                            if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_Interval_Key)
                            {
                                add_Interval = false;
                                break;
                            }
                        }
                    }
                    if (add_Interval)
                    {
                        self.ModifyTradeAlertItem(broker_acc, tmp_TradeAlert_Interval, tmp_TradeAlert_Frequency, tmp_TradeAlert_Interval_Enable, tmp_TradeAlert_Interval_Key, product);
                    }

                    //次數
                    int tmp_TradeAlert_Trades = 0;
                    // Frequency is the reverse of interval: the int argument is fixed at 0 and the
                    // frequency text is passed unparsed as the string value.
                    string tmp_TradeAlert_Frequency_Value = TradeAlert_Frequency;
                    int tmp_TradeAlert_Frequency_Enable = TradeAlert_Frequency_Enable == "1" ? 1 : 0;
                    string tmp_TradeAlert_Frequency_Key = "TradeAlert_Frequency";
                    bool add_Frequency = true;
                    if (dict_tradeAlertItem.ContainsKey(broker_acc))
                    {
                        foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[broker_acc])
                        {
                            if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_Frequency_Key)
                            {
                                add_Frequency = false;
                                break;
                            }
                        }
                    }
                    if (add_Frequency)
                    {
                        self.ModifyTradeAlertItem(broker_acc, tmp_TradeAlert_Trades, tmp_TradeAlert_Frequency_Value, tmp_TradeAlert_Frequency_Enable, tmp_TradeAlert_Frequency_Key, product);
                    }

                    // The trades-alert, trades-block and max-quantity rules are created outside
                    // TW, or in TW when their own ShowSetting flag is "1", which matches the
                    // gating used when the defaults were read.
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
                    {
                        //成交提醒
                        int tmp_TradeAlert_TradesAlert = int.Parse(TradeAlert_TradesAlert);
                        // Only the count is meaningful for the trades alert, so the string value
                        // is empty.
                        string tmp_TradeAlert_TradesValue = "";
                        int tmp_TradeAlert_TradesAlert_Enable = TradeAlert_TradesAlert_Enable == "1" ? 1 : 0;
                        string tmp_TradeAlert_TradesAlert_Key = "TradeAlert_TradesAlert";
                        bool add_TradesAlert = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[broker_acc])
                            {
                                if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_TradesAlert_Key)
                                {
                                    add_TradesAlert = false;
                                    break;
                                }
                            }
                        }
                        if (add_TradesAlert)
                        {
                            self.ModifyTradeAlertItem(broker_acc, tmp_TradeAlert_TradesAlert, tmp_TradeAlert_TradesValue, tmp_TradeAlert_TradesAlert_Enable, tmp_TradeAlert_TradesAlert_Key, product);
                        }
                    }

                    // Same gating as the trades alert, controlled by the trades-block flag.
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
                    {
                        //禁止下單
                        int tmp_TradeAlert_TradesBlock = int.Parse(TradeAlert_TradesBlock);
                        string tmp_TradeAlert_TradesBlock_Value_empty = "";
                        int tmp_TradeAlert_TradesBlock_Enable = TradeAlert_TradesBlock_Enable == "1" ? 1 : 0;
                        string tmp_TradeAlert_TradesBlock_Key = "TradeAlert_TradesBlock";
                        bool add_TradesBlock = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[broker_acc])
                            {
                                if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_TradesBlock_Key)
                                {
                                    add_TradesBlock = false;
                                    break;
                                }
                            }
                        }
                        if (add_TradesBlock)
                        {
                            self.ModifyTradeAlertItem(broker_acc, tmp_TradeAlert_TradesBlock, tmp_TradeAlert_TradesBlock_Value_empty, tmp_TradeAlert_TradesBlock_Enable, tmp_TradeAlert_TradesBlock_Key, product);
                        }
                    }

                    // Same gating again, controlled by the max-quantity flag; in TW with that flag
                    // off, no max-quantity rule is sent.
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
                    {
                        //最高口數警示
                        int tmp_TradeAlert_MaxQty = int.Parse(TradeAlert_MaxQty);
                        string tmp_TradeAlert_MaxQty_value = "";
                        int tmp_TradeAlert_MaxQty_Enable = TradeAlert_MaxQty_Enable == "1" ? 1 : 0;
                        string tmp_TradeAlert_MaxQty_Key = "TradeAlert_MaxQty";
                        bool add_MaxQty = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[broker_acc])
                            {
                                if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_MaxQty_Key)
                                {
                                    add_MaxQty = false;
                                    break;
                                }
                            }
                        }
                        if (add_MaxQty)
                        {
                            self.ModifyTradeAlertItem(broker_acc, tmp_TradeAlert_MaxQty, tmp_TradeAlert_MaxQty_value, tmp_TradeAlert_MaxQty_Enable, tmp_TradeAlert_MaxQty_Key, product);
                        }
                    }

                    // The OC interval, place count and cancel count rules exist only outside TW,
                    // just as their fields are only read outside TW.
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        //委託時間
                        int tmp_TradeAlert_OCInterval = int.Parse(TradeAlert_OCInterval);
                        string tmp_TradeAlert_OCInterval_Value_empty = "";
                        int tmp_TradeAlert_OCInterval_Enable = TradeAlert_OCInterval_Enable == "1" ? 1 : 0;
                        string tmp_TradeAlert_OCInterval_Key = "TradeAlert_OCInterval";
                        bool add_OCInterval = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[broker_acc])
                            {
                                if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_OCInterval_Key)
                                {
                                    add_OCInterval = false;
                                    break;
                                }
                            }
                        }
                        if (add_OCInterval)
                        {
                            self.ModifyTradeAlertItem(broker_acc, tmp_TradeAlert_OCInterval, tmp_TradeAlert_OCInterval_Value_empty, tmp_TradeAlert_OCInterval_Enable, tmp_TradeAlert_OCInterval_Key, product);
                        }
                    }

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        //連續下單提示
                        int tmp_TradeAlert_PlaceCount = int.Parse(TradeAlert_PlaceCount);
                        // The place-count rule pairs the count, sent as the int argument, with the
                        // interval text, sent as the string value. With the defaults that is 0 and
                        // "1000"; a stored count of 3 with interval 500 gives 3 and "500".
                        string tmp_TradeAlert_PlaceCount_Value = TradeAlert_PlaceInterval;
                        int tmp_TradeAlert_PlaceCount_Enable = TradeAlert_PlaceCount_Enable == "1" ? 1 : 0;
                        string tmp_TradeAlert_PlaceCount_Key = "TradeAlert_PlaceCount";
                        bool add_PlaceCount = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[broker_acc])
                            {
                                if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_PlaceCount_Key)
                                {
                                    add_PlaceCount = false;
                                    break;
                                }
                            }
                        }
                        if (add_PlaceCount)
                        {
                            self.ModifyTradeAlertItem(broker_acc, tmp_TradeAlert_PlaceCount, tmp_TradeAlert_PlaceCount_Value, tmp_TradeAlert_PlaceCount_Enable, tmp_TradeAlert_PlaceCount_Key, product);
                        }
                    }

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        //連續刪單提示
                        int tmp_TradeAlert_CancelCount = int.Parse(TradeAlert_CancelCount);
                        // Built the same way as the place-count rule: the count goes in the int
                        // argument and the cancel interval text, "1000" by default, goes in the
                        // string value.
                        string tmp_TradeAlert_CancelCount_Value = TradeAlert_CancelInterval;
                        int tmp_TradeAlert_CancelCount_Enable = TradeAlert_CancelCount_Enable == "1" ? 1 : 0;
                        string tmp_TradeAlert_CancelCount_Key = "TradeAlert_CancelCount";
                        bool add_CancelCount = true;
                        if (dict_tradeAlertItem.ContainsKey(broker_acc))
                        {
                            foreach (TCTradeAccountAPILib.TradeAlertItem tmp_item in dict_tradeAlertItem[broker_acc])
                            {
                                if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_CancelCount_Key)
                                {
                                    add_CancelCount = false;
                                    break;
                                }
                            }
                        }
                        if (add_CancelCount)
                        {
                            self.ModifyTradeAlertItem(broker_acc, tmp_TradeAlert_CancelCount, tmp_TradeAlert_CancelCount_Value, tmp_TradeAlert_CancelCount_Enable, tmp_TradeAlert_CancelCount_Key, product);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions from int.Parse or from the Modify calls end up here; rules already
                // passed on before the failure are not undone.
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// 交易適性配置
        /// </summary>
        /// <param name="broker_acc"></param>
        /// <param name="product"></param>
        public void SetOrderSecurityItem(string broker_acc, string product)
        {
            // Seeds up to two order-security rules, open limit and OC delay time, for one account
            // and product. It reads the same "ALL" per-product JSON as SetTradeAlertItem and sends
            // each missing rule to ModifyOrderSecurityItem. The EnableRiskSetting switch is not
            // read here, so the enable flags come only from the defaults.
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetOrderSecurityItem] broker_acc=" + broker_acc + " product=" + product);
            try
            {
                //內部下單限制
                string TradeAlert_OpenLimit = "0";
                //下單與OC時間間隔
                string TradeAlert_OcDelayTime = "0";

                // Both rules default to a value of "0" and disabled; as above, only the exact text
                // "1" enables a rule.
                string TradeAlert_OpenLimit_Enable = "0";
                string TradeAlert_OcDelayTime_Enable = "0";


                //全部帳號
                if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") &&
                    RiskSetting.dict_account_setting_default["ALL"].ContainsKey(product))
                {
                    string new_product_setting = RiskSetting.dict_account_setting_default["ALL"][product];
                    try
                    {
                        // As in SetTradeAlertItem, bad JSON or a result that is not an object
                        // lands in the empty catch, which keeps the defaults and any fields
                        // already copied.
                        Newtonsoft.Json.Linq.JObject tmp_product_setting =
                        Newtonsoft.Json.JsonConvert.DeserializeObject(new_product_setting) as Newtonsoft.Json.Linq.JObject;


                        // Outside TW both fields are read. In TW only the open-limit fields are
                        // read, and only when ShowSetting_TradeAlertOpenLimit is "1", because the
                        // version test in that inner condition is false within the else branch.
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            if (tmp_product_setting["TradeAlert_OpenLimit_Enable"] != null)
                            {
                                TradeAlert_OpenLimit_Enable = tmp_product_setting["TradeAlert_OpenLimit_Enable"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_OpenLimit"] != null)
                            {
                                TradeAlert_OpenLimit = tmp_product_setting["TradeAlert_OpenLimit"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_OcDelayTime_Enable"] != null)
                            {
                                TradeAlert_OcDelayTime_Enable = tmp_product_setting["TradeAlert_OcDelayTime_Enable"].ToString();
                            }

                            if (tmp_product_setting["TradeAlert_OcDelayTime"] != null)
                            {
                                TradeAlert_OcDelayTime = tmp_product_setting["TradeAlert_OcDelayTime"].ToString();
                            }
                        }
                        else
                        {
                            if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
                            {
                                if (tmp_product_setting["TradeAlert_OpenLimit_Enable"] != null)
                                {
                                    TradeAlert_OpenLimit_Enable = tmp_product_setting["TradeAlert_OpenLimit_Enable"].ToString();
                                }

                                if (tmp_product_setting["TradeAlert_OpenLimit"] != null)
                                {
                                    TradeAlert_OpenLimit = tmp_product_setting["TradeAlert_OpenLimit"].ToString();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                // The list is created before the lock, and the loops below index the dictionary
                // directly, so they depend on this entry being present.
                if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<TCTradeAdvAPILib.OrderSecurityItem> new_list = new List<TCTradeAdvAPILib.OrderSecurityItem>();
                    Setting.dict_orderSecurityItem[broker_acc] = new_list;
                }
                lock (Setting.dict_orderSecurityItem)
                {
                    // Open limit is created outside TW, or in TW when its ShowSetting flag is "1";
                    // OC delay time is created only outside TW. Each int.Parse throws on
                    // non-numeric text, which skips the rest through the outer catch.
                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
                    {
                        //內部下單限制
                        int tmp_TradeAlert_OpenLimit = int.Parse(TradeAlert_OpenLimit);
                        string tmp_TradeAlert_OpenLimit_Value = "";
                        int tmp_TradeAlert_OpenLimit_Enable = TradeAlert_OpenLimit_Enable == "1" ? 1 : 0;
                        string tmp_TradeAlert_OpenLimit_Key = "TradeAlert_OpenLimit";
                        bool add_OpenLimit = true;
                        foreach (TCTradeAdvAPILib.OrderSecurityItem tmp_item in Setting.dict_orderSecurityItem[broker_acc])
                        {
                            // A non-deleted item with this product and key means the rule exists
                            // already; it is kept unchanged and nothing is sent.
                            if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_OpenLimit_Key)
                            {
                                add_OpenLimit = false;
                                break;
                            }
                        }
                        if (add_OpenLimit)
                        {
                            self.ModifyOrderSecurityItem(broker_acc, tmp_TradeAlert_OpenLimit, tmp_TradeAlert_OpenLimit_Value, tmp_TradeAlert_OpenLimit_Enable, tmp_TradeAlert_OpenLimit_Key, product);
                        }
                    }

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        //下單與OC時間間隔
                        int tmp_TradeAlert_OcDelayTime = int.Parse(TradeAlert_OcDelayTime);
                        // Only the delay number matters for this rule, so its string value is
                        // empty.
                        string tmp_TradeAlert_OcDelayTime_Value_empty = "";
                        int tmp_TradeAlert_OcDelayTime_Enable = TradeAlert_OcDelayTime_Enable == "1" ? 1 : 0;
                        string tmp_TradeAlert_OcDelayTime_Key = "TradeAlert_OcDelayTime";
                        bool add_OcDelayTime = true;
                        foreach (TCTradeAdvAPILib.OrderSecurityItem tmp_item in Setting.dict_orderSecurityItem[broker_acc])
                        {
                            if (tmp_item.Action != (int)Define.ACTION.DELETE && tmp_item.Symbol == product && tmp_item.UserKey == tmp_TradeAlert_OcDelayTime_Key)
                            {
                                add_OcDelayTime = false;
                                break;
                            }
                        }
                        if (add_OcDelayTime)
                        {
                            self.ModifyOrderSecurityItem(broker_acc, tmp_TradeAlert_OcDelayTime, tmp_TradeAlert_OcDelayTime_Value_empty, tmp_TradeAlert_OcDelayTime_Enable, tmp_TradeAlert_OcDelayTime_Key, product);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Parse and Modify failures are logged here along with their stack trace; a rule
                // sent before the failure stays in place.
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

    }
}
