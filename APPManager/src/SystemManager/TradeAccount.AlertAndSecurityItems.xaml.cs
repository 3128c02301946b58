/*
 * Applies alert and order-security settings for one account and symbol. It keeps the local
 * per-account cache in step with the items held by TradeAccountAPI and TradeAdvAPI.
 * ModifyTradeAlertItem and ModifyOrderSecurityItem scan the cached list for live items whose
 * UserKey matches the setting kind. They delete any match that carries another kind's data and any
 * duplicate, then edit the first clean match or build a new item. A new item, or one with no
 * AlertID, goes through the Add methods, which first call the DeleteUnnecessary helpers to drop
 * API-held items with the same UserKey. Items that already have an AlertID are resent through the
 * Update method. Deletion marks items with the DELETE action and sends them rather than removing
 * them from the cache, and every method logs and swallows its exceptions.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TCTradeAccountAPILib;
using Microsoft.Win32;
using I4Framework;
using static I4Framework.Define;
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Principal;
using TCTradeAdvAPILib;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;
using System.Windows.Threading;
using static APPManager.MainContent;
using static APPManager.Common;
using System.Runtime.CompilerServices;
using System.Windows.Resources;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccount.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccount : UserControl
    {
        /// <summary>
        /// Applies one alert setting, named by valueType, to the account's item for this symbol.
        /// value1 carries Interval, Trades or the Extend count, while value2 carries Frequency or,
        /// as text, the PlaceInterval or CancelInterval. An unrecognised valueType never selects a
        /// cached item, so each call builds and sends a fresh item that holds only Status and
        /// UserKey.
        /// </summary>
        public void ModifyTradeAlertItem(string broker_acc, int value1, string value2, int enable, string valueType, string symbol)
        {
            // Logs the raw inputs before any of them is checked, so rejected or gated settings
            // still appear in the debug log.
            Logger.Debug(this, "[UpdateTradeAlertItem] broker_acc=" + broker_acc + " value1=" + value1 + " value2=" + value2 + " enable=" + enable.ToString() +
                " valueType=" + valueType + " symbol=" + symbol);
            try
            {
                // 取得已存在目前帳號的TradeAlert項目
                if (!dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    // An account's first setting gets an empty list, so the scan below always has
                    // a list to walk.
                    List<TradeAlertItem> list = new List<TradeAlertItem>();
                    dict_tradeAlertItem[broker_acc] = list;
                }

                // 檢查這個帳號是否有正在設定的商品, 若沒有產生一個新的Setting ; 若沒有將其他與此商品相同的類型刪除同時記下來.
                TradeAlertItem OldTradeAlertItem = null;
                // The scan, the choice of item and the create-or-update step all run under one
                // lock on the cache dictionary. Other code that takes the same lock never sees a
                // half-applied setting.
                lock (dict_tradeAlertItem)
                {
                    // Walks the account's cached items, which span every symbol and kind. The
                    // filters below narrow them to this symbol and this valueType.
                    foreach (TradeAlertItem alertItem in dict_tradeAlertItem[broker_acc])
                    {
                        // Deleted items stay in the cache with the DELETE action, so they must be
                        // skipped here or they could be picked as the item to edit.
                        if (alertItem.Action == (int)Define.ACTION.DELETE)
                        {
                            continue;
                        }

                        if (alertItem.Symbol != symbol)
                        {
                            continue;
                        }

                        // Only items already tagged with this setting kind are examined. Items of
                        // other kinds on the same symbol are left alone.
                        if (alertItem.UserKey == valueType)
                        {
                            // Inside this switch, break only leaves the switch. The switch is the
                            // last statement of the loop body, so break and the continue used by
                            // some cases both move to the next item.
                            switch (valueType)
                            {
                                case "TradeAlert_Interval":
                                    // An Interval item must hold no frequency ("" and "/" both
                                    // count as none), no trade count and no Extend text. Otherwise
                                    // it holds another kind's data and is deleted instead of
                                    // edited.
                                    if ((alertItem.Frequency != "" && alertItem.Frequency != "/") || alertItem.Trades != 0 || alertItem.Extend != "")
                                    {
                                        DeleteTradeAlertItem(alertItem);
                                        break;
                                    }

                                    // Every item reaching here already shares the symbol, so this
                                    // deletes a later item whenever its SymbolType equals that of
                                    // the item kept earlier. The first clean match wins.
                                    if (OldTradeAlertItem != null && OldTradeAlertItem.Symbol == alertItem.Symbol && OldTradeAlertItem.SymbolType == alertItem.SymbolType)
                                    {
                                        this.DeleteTradeAlertItem(alertItem);
                                        break;
                                    }

                                    // The first clean match becomes the item to edit, and later
                                    // matches are judged against it.
                                    OldTradeAlertItem = alertItem;
                                    break;
                                case "TradeAlert_Frequency":
                                    // A Frequency item must have zero Interval and Trades and
                                    // empty Extend; any other value marks it as mixed, so it is
                                    // deleted.
                                    if (alertItem.Interval != 0 || alertItem.Trades != 0 || alertItem.Extend != "")
                                    {
                                        DeleteTradeAlertItem(alertItem);
                                        break;
                                    }

                                    if (OldTradeAlertItem != null && OldTradeAlertItem.Symbol == alertItem.Symbol && OldTradeAlertItem.SymbolType == alertItem.SymbolType)
                                    {
                                        this.DeleteTradeAlertItem(alertItem);
                                        break;
                                    }

                                    OldTradeAlertItem = alertItem;
                                    break;
                                case "TradeAlert_TradesAlert":
                                    // In the TW build this kind applies only when its ShowSetting
                                    // flag is "1". Otherwise no cached item is selected, so the
                                    // code below builds a new item.
                                    if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesAlert != "1")
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // TradesAlert items may hold only a trade count. A nonzero
                                        // Interval, a real frequency or any Extend text gets them
                                        // deleted.
                                        if (alertItem.Interval != 0 || ((alertItem.Frequency != "" && alertItem.Frequency != "/") || alertItem.Extend != ""))
                                        {
                                            DeleteTradeAlertItem(alertItem);
                                            break;
                                        }

                                        if (OldTradeAlertItem != null && OldTradeAlertItem.Symbol == alertItem.Symbol && OldTradeAlertItem.SymbolType == alertItem.SymbolType)
                                        {
                                            this.DeleteTradeAlertItem(alertItem);
                                            break;
                                        }

                                        OldTradeAlertItem = alertItem;
                                    }
                                    // Same effect as break here, because the switch ends the loop
                                    // body.
                                    continue;
                                case "TradeAlert_TradesBlock":
                                    if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesBlock != "1")
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // TradesBlock uses the same purity rule as TradesAlert.
                                        // The two kinds differ later only in the ConditionType
                                        // they are created with.
                                        if (alertItem.Interval != 0 || ((alertItem.Frequency != "" && alertItem.Frequency != "/") || alertItem.Extend != ""))
                                        {
                                            DeleteTradeAlertItem(alertItem);
                                            break;
                                        }

                                        if (OldTradeAlertItem != null && OldTradeAlertItem.Symbol == alertItem.Symbol && OldTradeAlertItem.SymbolType == alertItem.SymbolType)
                                        {
                                            this.DeleteTradeAlertItem(alertItem);
                                            break;
                                        }

                                        OldTradeAlertItem = alertItem;
                                    }
                                    continue;
                                case "TradeAlert_MaxQty":
                                    // MaxQty is gated in the TW build by its own ShowSetting flag,
                                    // the same way as the trade kinds.
                                    if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertMaxQty != "1")
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // Extend-based kinds must have no frequency, trades or
                                        // interval, and their Extend text must contain the kind's
                                        // key as a substring. For example, Extend
                                        // "{\"MaxQty\":50}" passes, while "{\"OCInterval\":5}"
                                        // gets the item deleted.
                                        if ((alertItem.Frequency != "" && alertItem.Frequency != "/") || alertItem.Trades != 0 || alertItem.Interval != 0 || (alertItem.Extend.Contains("MaxQty") == false))
                                        {
                                            DeleteTradeAlertItem(alertItem);
                                            break;
                                        }

                                        if (OldTradeAlertItem != null && OldTradeAlertItem.Symbol == alertItem.Symbol && OldTradeAlertItem.SymbolType == alertItem.SymbolType)
                                        {
                                            this.DeleteTradeAlertItem(alertItem);
                                            break;
                                        }

                                        OldTradeAlertItem = alertItem;
                                    }
                                    continue;
                                case "TradeAlert_OCInterval":
                                    // OCInterval is never handled in the TW build, so nothing is
                                    // selected or deleted for it there.
                                    if (Common.version_type == Common.VersionType.TW)
                                    {
                                        break;
                                    }

                                    // Same purity test as MaxQty, keyed on the text "OCInterval"
                                    // in Extend.
                                    if ((alertItem.Frequency != "" && alertItem.Frequency != "/") || alertItem.Trades != 0 || alertItem.Interval != 0 || (alertItem.Extend.Contains("OCInterval") == false))
                                    {
                                        DeleteTradeAlertItem(alertItem);
                                        break;
                                    }

                                    if (OldTradeAlertItem != null && OldTradeAlertItem.Symbol == alertItem.Symbol && OldTradeAlertItem.SymbolType == alertItem.SymbolType)
                                    {
                                        this.DeleteTradeAlertItem(alertItem);
                                        break;
                                    }

                                    OldTradeAlertItem = alertItem;
                                    break;

                                case "TradeAlert_PlaceCount":
                                    // PlaceCount is skipped entirely in the TW build.
                                    if (Common.version_type == Common.VersionType.TW)
                                    {
                                        break;
                                    }

                                    // Requires "PlaceCount" in Extend. The PlaceInterval key is
                                    // not checked here and is compared only when the value is
                                    // updated.
                                    if ((alertItem.Frequency != "" && alertItem.Frequency != "/") || alertItem.Trades != 0 || alertItem.Interval != 0 || (alertItem.Extend.Contains("PlaceCount") == false))
                                    {
                                        DeleteTradeAlertItem(alertItem);
                                        break;
                                    }

                                    if (OldTradeAlertItem != null && OldTradeAlertItem.Symbol == alertItem.Symbol && OldTradeAlertItem.SymbolType == alertItem.SymbolType)
                                    {
                                        this.DeleteTradeAlertItem(alertItem);
                                        break;
                                    }

                                    OldTradeAlertItem = alertItem;
                                    break;
                                case "TradeAlert_CancelCount":
                                    // CancelCount is skipped entirely in the TW build, like the
                                    // other Extend kinds except MaxQty.
                                    if (Common.version_type == Common.VersionType.TW)
                                    {
                                        break;
                                    }

                                    // Requires "CancelCount" in Extend. The else branch below
                                    // holds the same duplicate and keep logic as the other cases.
                                    if ((alertItem.Frequency != "" && alertItem.Frequency != "/") || alertItem.Trades != 0 || alertItem.Interval != 0 || (alertItem.Extend.Contains("CancelCount") == false))
                                    {
                                        DeleteTradeAlertItem(alertItem);
                                        break;
                                    }
                                    else
                                    {
                                        if (OldTradeAlertItem != null && OldTradeAlertItem.Symbol == alertItem.Symbol && OldTradeAlertItem.SymbolType == alertItem.SymbolType)
                                        {
                                            this.DeleteTradeAlertItem(alertItem);
                                            break;
                                        }

                                        OldTradeAlertItem = alertItem;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // No clean item of this kind exists for the symbol, so one is built from
                    // NewTradeAlertItem and filled from the inputs.
                    if (OldTradeAlertItem == null)
                    {
                        OldTradeAlertItem = this.NewTradeAlertItem(broker_acc, symbol);
                        switch (valueType)
                        {
                            case "TradeAlert_Interval":
                                // Interval and Frequency items are created with ConditionType 1,
                                // as are all kinds except TradesAlert.
                                OldTradeAlertItem.Interval = value1;
                                OldTradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_Frequency":
                                OldTradeAlertItem.Frequency = value2;
                                OldTradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_TradesAlert":
                                // When the kind is gated off, the switch sets no value, but the
                                // item is still given Status and UserKey and is cached and sent.
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesAlert != "1")
                                {
                                    break;
                                }
                                OldTradeAlertItem.Trades = value1;
                                // TradesAlert is the only kind created with ConditionType 0, while
                                // TradesBlock stores the same Trades value with ConditionType 1.
                                OldTradeAlertItem.ConditionType = 0;
                                break;
                            case "TradeAlert_TradesBlock":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesBlock != "1")
                                {
                                    break;
                                }
                                OldTradeAlertItem.Trades = value1;
                                OldTradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_MaxQty":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertMaxQty != "1")
                                {
                                    break;
                                }
                                // Extend is written as compact JSON. For example, value1 200 gives
                                // {"MaxQty":200}.
                                var jsonMaxQty_Ini = new JObject();
                                jsonMaxQty_Ini["MaxQty"] = value1;
                                OldTradeAlertItem.Extend = jsonMaxQty_Ini.ToString(Newtonsoft.Json.Formatting.None);
                                OldTradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_OCInterval":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                // With value1 3, Extend becomes {"OCInterval":3}.
                                var jsonOCInterval_Ini = new JObject();
                                jsonOCInterval_Ini["OCInterval"] = value1;
                                OldTradeAlertItem.Extend = jsonOCInterval_Ini.ToString(Newtonsoft.Json.Formatting.None);
                                OldTradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_PlaceCount":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                var jsonPlace_Ini = new JObject();
                                jsonPlace_Ini["PlaceCount"] = value1;
                                // The interval comes from value2 and is raised to at least 1000.
                                // int.TryParse writes 0 on failure, so the starting 1 never
                                // survives a bad string. For example, "500" gives 1000, "abc"
                                // gives 1000 and "2500" stays 2500, so value1 5 with "2500" yields
                                // {"PlaceCount":5,"PlaceInterval":2500}.
                                int value = 1;
                                int.TryParse(value2, out value);
                                if (value < 1000)
                                    value = 1000;
                                jsonPlace_Ini["PlaceInterval"] = value;
                                OldTradeAlertItem.Extend = jsonPlace_Ini.ToString(Newtonsoft.Json.Formatting.None);
                                OldTradeAlertItem.ConditionType = 1;
                                break;
                            case "TradeAlert_CancelCount":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                var jsonCancel_Ini = new JObject();
                                jsonCancel_Ini["CancelCount"] = value1;
                                int valueCancel_Ini = 1;
                                // Same rule for cancels: value2 "800" becomes CancelInterval 1000.
                                int.TryParse(value2, out valueCancel_Ini);
                                if (valueCancel_Ini < 1000)
                                    valueCancel_Ini = 1000;
                                jsonCancel_Ini["CancelInterval"] = valueCancel_Ini;
                                OldTradeAlertItem.Extend = jsonCancel_Ini.ToString(Newtonsoft.Json.Formatting.None);
                                OldTradeAlertItem.ConditionType = 1;
                                break;
                            default:
                                break;
                        }
                        // Status and UserKey are set after the switch, so every new item carries
                        // them whatever the kind. UserKey is what later scans and the
                        // DeleteUnnecessary helpers match on.
                        OldTradeAlertItem.Status = enable;
                        OldTradeAlertItem.UserKey = valueType;

                        // Save in local.
                        dict_tradeAlertItem[broker_acc].Add(OldTradeAlertItem);

                        // The item is cached before it is sent. AddTradeAlertItem then removes
                        // API-held items with the same UserKey and sends this one as an insert.
                        this.AddTradeAlertItem(OldTradeAlertItem);
                    }
                    else
                    {
                        // IsFix records whether any field changed. Only then is the item sent
                        // again, so repeating an identical setting causes no API traffic.
                        bool IsFix = false;
                        switch (valueType)
                        {
                            case "TradeAlert_Interval":
                                // An unchanged value leaves IsFix false. A status change can still
                                // trigger a resend further down.
                                if (OldTradeAlertItem.Interval == value1)
                                {
                                    break;
                                }
                                OldTradeAlertItem.Interval = value1;
                                IsFix = true;
                                break;
                            case "TradeAlert_Frequency":
                                // Frequency is compared as text, so "/" and "" count as different
                                // values here even though the scan treats both as empty.
                                if (OldTradeAlertItem.Frequency == value2)
                                {
                                    break;
                                }
                                OldTradeAlertItem.Frequency = value2;
                                IsFix = true;
                                break;
                            case "TradeAlert_TradesAlert":
                                // A gated-off kind changes no value on the existing item; only its
                                // status can still be updated below.
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesAlert != "1")
                                {
                                    break;
                                }
                                if (OldTradeAlertItem.Trades == value1)
                                {
                                    break;
                                }
                                OldTradeAlertItem.Trades = value1;
                                IsFix = true;
                                break;
                            case "TradeAlert_TradesBlock":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertTradesBlock != "1")
                                {
                                    break;
                                }
                                // TradesBlock shares the Trades field with TradesAlert, so the
                                // comparison and update look the same.
                                if (OldTradeAlertItem.Trades == value1)
                                {
                                    break;
                                }
                                OldTradeAlertItem.Trades = value1;
                                IsFix = true;
                                break;
                            case "TradeAlert_MaxQty":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertMaxQty != "1")
                                {
                                    break;
                                }
                                // With no Extend text there is nothing to compare or rewrite, so
                                // only a status change can cause a resend.
                                if (OldTradeAlertItem.Extend == null)
                                {
                                    break;
                                }
                                try
                                {
                                    // Any doubt about the stored value counts as a change: a
                                    // missing key, a non-numeric value, or text that fails to
                                    // parse as a JSON object (caught below). For example, stored
                                    // {"MaxQty":50} with value1 50 leaves IsFix false, while
                                    // value1 80 sets it.
                                    JObject MaxQty_obj = JsonConvert.DeserializeObject(OldTradeAlertItem.Extend) as JObject;
                                    if (MaxQty_obj["MaxQty"] != null)
                                    {
                                        string MaxQty_str = MaxQty_obj["MaxQty"].ToString();
                                        int MaxQty_Value = 0;
                                        if (int.TryParse(MaxQty_str, out MaxQty_Value))
                                        {
                                            if (MaxQty_Value != value1)
                                            {
                                                IsFix = true;
                                            }
                                        }
                                        else
                                        {
                                            IsFix = true;
                                        }
                                    }
                                    else
                                    {
                                        IsFix = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    IsFix = true;
                                }
                                if (IsFix == false)
                                {
                                    break;
                                }
                                // Extend is rebuilt from scratch, so any other keys in the old
                                // JSON are dropped.
                                var jsonMaxQty_Update = new JObject();
                                jsonMaxQty_Update["MaxQty"] = value1;
                                OldTradeAlertItem.Extend = jsonMaxQty_Update.ToString(Newtonsoft.Json.Formatting.None);
                                break;
                            case "TradeAlert_OCInterval":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                if (OldTradeAlertItem.Extend == null)
                                {
                                    break;
                                }
                                try
                                {
                                    // OCInterval uses the same read, compare and rewrite sequence
                                    // as MaxQty, under its own key.
                                    JObject MaxQty_obj = JsonConvert.DeserializeObject(OldTradeAlertItem.Extend) as JObject;
                                    if (MaxQty_obj["OCInterval"] != null)
                                    {
                                        string str = MaxQty_obj["OCInterval"].ToString();
                                        int _Value = 0;
                                        if (int.TryParse(str, out _Value))
                                        {
                                            if (_Value != value1)
                                            {
                                                IsFix = true;
                                            }
                                        }
                                        else
                                        {
                                            IsFix = true;
                                        }
                                    }
                                    else
                                    {
                                        IsFix = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    IsFix = true;
                                }
                                if (IsFix == false)
                                {
                                    break;
                                }
                                var jsonOCInterval_Update = new JObject();
                                jsonOCInterval_Update["OCInterval"] = value1;
                                OldTradeAlertItem.Extend = jsonOCInterval_Update.ToString(Newtonsoft.Json.Formatting.None);
                                break;

                            case "TradeAlert_PlaceCount":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                if (OldTradeAlertItem.Extend == null)
                                {
                                    break;
                                }
                                try
                                {
                                    // PlaceCount checks two keys, and either one differing sets
                                    // IsFix. PlaceCount is compared as a number against value1.
                                    JObject _obj = JsonConvert.DeserializeObject(OldTradeAlertItem.Extend) as JObject;
                                    if (_obj["PlaceCount"] != null)
                                    {
                                        string PlaceCount_str = _obj["PlaceCount"].ToString();
                                        int PlaceCount_Value = 0;
                                        if (int.TryParse(PlaceCount_str, out PlaceCount_Value))
                                        {
                                            if (PlaceCount_Value != value1)
                                            {
                                                IsFix = true;
                                            }
                                        }
                                        else
                                        {
                                            IsFix = true;
                                        }
                                    }
                                    else
                                    {
                                        IsFix = true;
                                    }
                                    // PlaceInterval is compared as text against value2 exactly as
                                    // given. Stored 2000 with value2 "2000" matches, while value2
                                    // "02000" counts as a change.
                                    if (_obj["PlaceInterval"] != null)
                                    {
                                        string PlaceCount_str = _obj["PlaceInterval"].ToString();
                                        int PlaceCount_Value = 0;
                                        if (int.TryParse(PlaceCount_str, out PlaceCount_Value))
                                        {
                                            if (PlaceCount_Value.ToString() != value2)
                                            {
                                                IsFix = true;
                                            }
                                        }
                                        else
                                        {
                                            IsFix = true;
                                        }
                                    }
                                    else
                                    {
                                        IsFix = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    IsFix = true;
                                }
                                if (IsFix == false)
                                {
                                    break;
                                }
                                // When anything differs, both keys are rewritten together. The
                                // interval is re-clamped to at least 1000, so value2 "" stores
                                // 1000.
                                var jsonPlaceCount_Update = new JObject();
                                jsonPlaceCount_Update["PlaceCount"] = value1;
                                // The 1000 start value does not act as a default, because TryParse
                                // overwrites it with 0 on failure. The clamp below is what yields
                                // 1000.
                                int jsonValue = 1000;
                                int.TryParse(value2, out jsonValue);
                                if (jsonValue < 1000)
                                    jsonValue = 1000;
                                jsonPlaceCount_Update["PlaceInterval"] = jsonValue;
                                OldTradeAlertItem.Extend = jsonPlaceCount_Update.ToString(Newtonsoft.Json.Formatting.None);
                                break;
                            case "TradeAlert_CancelCount":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                if (OldTradeAlertItem.Extend == null)
                                {
                                    break;
                                }
                                try
                                {
                                    JObject _obj = JsonConvert.DeserializeObject(OldTradeAlertItem.Extend) as JObject;
                                    // CancelCount mirrors PlaceCount: the count is compared with
                                    // value1 and CancelInterval is compared as text with value2.
                                    if (_obj["CancelCount"] != null)
                                    {
                                        string PlaceCount_str = _obj["CancelCount"].ToString();
                                        int PlaceCount_Value = 0;
                                        if (int.TryParse(PlaceCount_str, out PlaceCount_Value))
                                        {
                                            if (PlaceCount_Value != value1)
                                            {
                                                IsFix = true;
                                            }
                                        }
                                        else
                                        {
                                            IsFix = true;
                                        }
                                    }
                                    else
                                    {
                                        IsFix = true;
                                    }
                                    if (_obj["CancelInterval"] != null)
                                    {
                                        string PlaceCount_str = _obj["CancelInterval"].ToString();
                                        int CancelCount_Value = 0;
                                        if (int.TryParse(PlaceCount_str, out CancelCount_Value))
                                        {
                                            if (CancelCount_Value.ToString() != value2)
                                            {
                                                IsFix = true;
                                            }
                                        }
                                        else
                                        {
                                            IsFix = true;
                                        }
                                    }
                                    else
                                    {
                                        IsFix = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    IsFix = true;
                                }

                                if (IsFix == false)
                                {
                                    break;
                                }
                                // Rebuilds both cancel keys. value1 4 with value2 "1500" gives
                                // {"CancelCount":4,"CancelInterval":1500}.
                                var jsonCancelCount_Update = new JObject();
                                jsonCancelCount_Update["CancelCount"] = value1;
                                int jsonCancelValue = 1000;
                                int.TryParse(value2, out jsonCancelValue);
                                if (jsonCancelValue < 1000)
                                    jsonCancelValue = 1000;
                                jsonCancelCount_Update["CancelInterval"] = jsonCancelValue;
                                OldTradeAlertItem.Extend = jsonCancelCount_Update.ToString(Newtonsoft.Json.Formatting.None);
                                break;

                            default:
                                break;
                        }

                        // Status is checked separately from the value, so enabling or disabling an
                        // otherwise unchanged item still resends it.
                        if (OldTradeAlertItem.Status != enable)
                        {
                            OldTradeAlertItem.Status = enable;
                            IsFix = true;
                        }
                        // An item without an AlertID is sent as a new insert; one with an AlertID
                        // is sent as an update of the existing entry.
                        if (IsFix)
                        {
                            // 有值改變為新建或更新
                            if (String.IsNullOrEmpty(OldTradeAlertItem.AlertID))
                            {
                                this.AddTradeAlertItem(OldTradeAlertItem);
                            }
                            else
                            {
                                this.UpdateTradeAlertItem(OldTradeAlertItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace and swallowed. Cache changes made
                // before the failure, including DELETE marks, remain.
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Applies an order-security setting through the same scan, create or update sequence as
        /// ModifyTradeAlertItem. It works on the Setting cache and handles only the OpenLimit and
        /// OcDelayTime kinds, both taking their value from value1.
        /// </summary>
        public void ModifyOrderSecurityItem(string broker_acc, int value1, string value2, int enable, string valueType, string symbol)
        {
            try
            {
                // 取得已存在目前帳號的OrderSecurity項目
                if (!Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<OrderSecurityItem> list = new List<OrderSecurityItem>();
                    Setting.dict_orderSecurityItem[broker_acc] = list;
                }

                // 檢查這個帳號是否有正在設定的商品, 若沒有產生一個新的Setting ; 若沒有將其他與此商品相同的類型刪除同時記下來.
                OrderSecurityItem OldOrderSecurityItem = null;
                // The scan, the choice of item and the create-or-update step all run under one
                // lock on the shared Setting dictionary.
                lock (Setting.dict_orderSecurityItem)
                {
                    foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        // Items already marked DELETE stay in the cache and are skipped so they
                        // cannot be chosen for editing.
                        if (item.Action == (int)Define.ACTION.DELETE)
                        {
                            continue;
                        }

                        if (item.Symbol != symbol)
                        {
                            continue;
                        }

                        // Only items whose UserKey equals this kind are considered; other kinds on
                        // the same symbol are untouched.
                        if (item.UserKey == valueType)
                        {
                            switch (valueType)
                            {
                                case "TradeAlert_OpenLimit":
                                    // In the TW build OpenLimit applies only when its ShowSetting
                                    // flag is "1". Otherwise nothing is selected and a new item is
                                    // built below.
                                    if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertOpenLimit != "1")
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // An OpenLimit item that also holds an OcDelayTime is
                                        // treated as mixed and deleted. The numbers 1 to 4 in
                                        // these log lines tell which rule deleted the item.
                                        if (item.OcDelayTime != 0)
                                        {
                                            Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[ModifyOrderSecurityItem] 1 DeleteOrderSecurity AlertID=" + item.AlertID });
                                            this.DeleteOrderSecurity(item);
                                            break;
                                        }

                                        // Only Symbol is compared here, and every scanned item
                                        // already shares it, so any second OpenLimit match is
                                        // deleted.
                                        if (OldOrderSecurityItem != null && OldOrderSecurityItem.Symbol == item.Symbol)
                                        {
                                            Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[ModifyOrderSecurityItem] 2 DeleteOrderSecurity AlertID=" + item.AlertID });
                                            this.DeleteOrderSecurity(item);
                                            break;
                                        }

                                        OldOrderSecurityItem = item;
                                    }
                                    // Same effect as break, since the switch ends the loop body.
                                    continue;
                                case "TradeAlert_OcDelayTime":
                                    // OcDelayTime is never handled in the TW build.
                                    if (Common.version_type == Common.VersionType.TW)
                                    {
                                        break;
                                    }
                                    // An OcDelayTime item carrying a nonzero OpenLimit is mixed
                                    // and gets deleted.
                                    if (item.OpenLimit != 0)
                                    {
                                        Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[ModifyOrderSecurityItem] 3 DeleteOrderSecurity AlertID=" + item.AlertID });
                                        this.DeleteOrderSecurity(item);
                                        break;
                                    }

                                    // A second OcDelayTime match for the symbol is deleted, and
                                    // the first one found is kept for editing.
                                    if (OldOrderSecurityItem != null && OldOrderSecurityItem.Symbol == item.Symbol)
                                    {
                                        Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[ModifyOrderSecurityItem] 4 DeleteOrderSecurity AlertID=" + item.AlertID });
                                        this.DeleteOrderSecurity(item);
                                    }
                                    else
                                    {
                                        OldOrderSecurityItem = item;
                                    }
                                    break;
                            }
                        }
                    }
                    // No clean item exists, so one is built from Setting.NewOrderSecurityItem for
                    // this account and symbol.
                    if (OldOrderSecurityItem == null)
                    {
                        OldOrderSecurityItem = Setting.NewOrderSecurityItem(broker_acc, symbol);
                        switch (valueType)
                        {
                            case "TradeAlert_OpenLimit":
                                // A gated-off kind leaves the new item without a limit value, but
                                // it is still stored and sent with its status and key.
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertOpenLimit != "1")
                                {
                                    break;
                                }
                                OldOrderSecurityItem.OpenLimit = value1;
                                break;
                            case "TradeAlert_OcDelayTime":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                OldOrderSecurityItem.OcDelayTime = value1;
                                break;
                            default:
                                break;
                        }
                        // Status and UserKey are set for every kind; UserKey is what
                        // DeleteUnnecessaryOrderSecurity later matches on.
                        OldOrderSecurityItem.Status = enable;
                        OldOrderSecurityItem.UserKey = valueType;

                        // Save in local.
                        Setting.dict_orderSecurityItem[broker_acc].Add(OldOrderSecurityItem);

                        // Sent through self.AddOrderSecurity after it is cached, which first
                        // clears API-held items with the same UserKey.
                        self.AddOrderSecurity(OldOrderSecurityItem);
                    }
                    else
                    {
                        // IsFix gates the resend, so an identical repeated setting sends nothing.
                        bool IsFix = false;
                        switch (valueType)
                        {
                            case "TradeAlert_OpenLimit":
                                if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertOpenLimit != "1")
                                {
                                    break;
                                }
                                // An unchanged OpenLimit leaves IsFix false.
                                if (OldOrderSecurityItem.OpenLimit == value1)
                                {
                                    break;
                                }
                                OldOrderSecurityItem.OpenLimit = value1;
                                IsFix = true;
                                break;
                            case "TradeAlert_OcDelayTime":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                // Only a differing delay is written and marked as a change.
                                if (OldOrderSecurityItem.OcDelayTime != value1)
                                {
                                    OldOrderSecurityItem.OcDelayTime = value1;
                                    IsFix = true;
                                }
                                break;
                            default:
                                break;
                        }

                        // A status change alone is enough to resend the item.
                        if (OldOrderSecurityItem.Status != enable)
                        {
                            OldOrderSecurityItem.Status = enable;
                            IsFix = true;
                        }
                        // An item without an AlertID is sent as an insert through
                        // AddOrderSecurity, otherwise as an update through UpdateOrderSecurity.
                        if (IsFix)
                        {
                            // 有值改變為新建或更新
                            if (String.IsNullOrEmpty(OldOrderSecurityItem.AlertID))
                            {
                                self.AddOrderSecurity(OldOrderSecurityItem);
                            }
                            else
                            {
                                self.UpdateOrderSecurity(OldOrderSecurityItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; cache edits made before the failure remain.
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Sends an order-security item as a new entry. It first records the symbol under the
        /// account, then clears API-held items of the same kind, then sends the item and indexes it
        /// by AlertID.
        /// </summary>
        public void AddOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                // The symbol list is updated before the API check, so the symbol is recorded even
                // when TradeAdvAPI is null. A repeated symbol is not added twice.
                if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                {
                    dict_tradeAlertSymbolList[item.Account] = new List<string>();
                }

                if (!dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol))
                {
                    dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                }

                // The insert action is set on the caller's item, so the change stays visible to
                // the cache that holds it.
                item.Action = (int)Define.ACTION.LAST_OR_INSERT;
                if (MainContent.TradeAdvAPI != null)
                {
                    // This must run before SetOrderSecurity. Otherwise the sweep would also find
                    // and delete the item just sent, since it shares the same UserKey.
                    DeleteUnnecessaryOrderSecurity(item.Account, item.Symbol, item.UserKey);

                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    // Indexed by the AlertID the item holds once SetOrderSecurity returns. The
                    // DeleteUnnecessary and Delete methods remove entries from this index.
                    dict_orderSecurityID[item.AlertID] = item;

                    string account = item.Account;
                    // In TW mode the account is masked with Util.MaskID before it reaches the log.
                    if (Common.IsTW)
                    {
                        account = Util.MaskID(item.Account);
                    }
                    Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[AddOrderSecurity] Account=" + account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID +
                        " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status.ToString() + " UserKey=" + item.UserKey });
                }
                else
                {
                    // Without TradeAdvAPI nothing is sent, but the symbol list and Action changes
                    // above remain.
                    Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[AddOrderSecurity] TradeAdvAPI is null" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Deletes every live API-held order-security item for this account and symbol whose
        /// UserKey equals userkey. Callers run it before inserting a replacement of the same kind.
        /// </summary>
        public void DeleteUnnecessaryOrderSecurity(string account, string symbol, string userkey)
        {
            try
            {
                if (MainContent.TradeAdvAPI != null)
                {
                    // The count is read once, and items are then fetched one by one by index from
                    // 0 to count minus 1.
                    var count = MainContent.TradeAdvAPI.GetSecurityItemCount(account, symbol);
                    for (int i = 0; i < count; i++)
                    {
                        // A fresh item object is filled for each index, so each one passed to
                        // DeleteOrderSecurity is separate from the next fetch.
                        var orderSecurity = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                        MainContent.TradeAdvAPI.GetOrderSecurity(account, symbol, i, orderSecurity);
                        // Entries the API still reports with the DELETE action are skipped so they
                        // are not deleted twice.
                        if (orderSecurity.Action == (int)Define.ACTION.DELETE) continue;
                        // Only UserKey is compared, within the account and symbol already chosen
                        // by the fetch.
                        if (orderSecurity.UserKey == userkey)
                        {
                            // The ID index entry is dropped before deletion. DeleteOrderSecurity
                            // also removes it if present, so the order does not matter for the
                            // index.
                            dict_orderSecurityID.Remove(orderSecurity.AlertID);
                            if (Common.IsTW)
                            {
                                Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[DeleteUnnecessaryOrderSecurity] delete AlertID=" + orderSecurity.AlertID +
                                    " Account=" + Util.MaskID(orderSecurity.Account) + " Symbol=" + orderSecurity.Symbol + " UserKey=" + orderSecurity.UserKey });
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[DeleteUnnecessaryOrderSecurity] delete AlertID=" + orderSecurity.AlertID +
                                    " Account=" + orderSecurity.Account + " Symbol=" + orderSecurity.Symbol + " UserKey=" + orderSecurity.UserKey });
                            }
                            // Deletion goes through self.DeleteOrderSecurity, which also marks
                            // matching cached items as DELETE.
                            self.DeleteOrderSecurity(orderSecurity);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here go to Logger.Exception rather than the system log used elsewhere;
                // the sweep stops at the first failure.
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Trade-alert counterpart of DeleteUnnecessaryOrderSecurity. It walks the API-held alerts
        /// for this account and symbol and deletes the live ones whose UserKey matches.
        /// </summary>
        public void DeleteUnnecessaryTradeAlert(string account, string symbol, string userkey)
        {
            try
            {
                if (MainContent.TradeAccountAPI != null)
                {
                    // The count is read once and items are fetched by index.
                    var count = MainContent.TradeAccountAPI.GetTradeAlertItemCount(account, symbol);
                    for (int i = 0; i < count; i++)
                    {
                        var TradeAlert = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                        MainContent.TradeAccountAPI.GetTradeAlert(account, symbol, i, TradeAlert);
                        // Entries already marked DELETE are skipped.
                        if (TradeAlert.Action == (int)Define.ACTION.DELETE) continue;
                        if (TradeAlert.UserKey == userkey)
                        {
                            // The ID index entry is removed before deletion, and the account is
                            // masked in TW mode for the log line.
                            dict_tradeAlertID.Remove(TradeAlert.AlertID);
                            if (Common.IsTW)
                            {
                                Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[DeleteUnnecessaryTradeAlert] delete AlertID=" + TradeAlert.AlertID +
                                    " Account=" + Util.MaskID(TradeAlert.Account) + " Symbol=" + TradeAlert.Symbol + " UserKey=" + TradeAlert.UserKey });
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[DeleteUnnecessaryTradeAlert] delete AlertID=" + TradeAlert.AlertID +
                                    " Account=" + TradeAlert.Account + " Symbol=" + TradeAlert.Symbol + " UserKey=" + TradeAlert.UserKey });
                            }
                            // Each matching alert is handed to DeleteTradeAlertItem.
                            DeleteTradeAlertItem(TradeAlert);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure ends the sweep; alerts deleted before it stay deleted.
                Logger.Exception(this, ex);
            }
        }
        /// <summary>
        /// Resends an existing order-security item with changed values. An item with no AlertID has
        /// no entry to update, so it is routed to AddOrderSecurity instead.
        /// </summary>
        public void UpdateOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                if (string.IsNullOrEmpty(item.AlertID))
                {
                    this.AddOrderSecurity(item);
                    return;
                }
                // The update path uses the literal Action 2, where Add uses LAST_OR_INSERT and
                // Delete uses DELETE. Unlike Add, this path neither sweeps same-key items nor
                // touches the ID index.
                item.Action = 2;
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    string account = item.Account;
                    if (Common.IsTW)
                    {
                        account = Util.MaskID(item.Account);
                    }
                    Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[UpdateOrderSecurity] Account=" + account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID +
                        " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status.ToString() + " UserKey=" + item.UserKey });
                }
                else
                {
                    // With no TradeAdvAPI the item keeps Action 2 but nothing is sent.
                    Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[UpdateOrderSecurity] TradeAdvAPI is null" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Deletes an order-security item. It marks the item and every cached copy with the same
        /// AlertID as DELETE, drops it from the ID index, then sends it with the DELETE action.
        /// </summary>
        public void DeleteOrderSecurity(OrderSecurityItem item)
        {
            try
            {
                // Marking instead of removing keeps the item in the cache. The Modify methods then
                // skip it because of this action value.
                item.Action = (int)Define.ACTION.DELETE;

                if (Setting.dict_orderSecurityItem.ContainsKey(item.Account))
                {
                    // Cached copies are matched by AlertID, so a fetched API item passed in from
                    // the sweep also marks its cached counterpart.
                    foreach (OrderSecurityItem storedItem in Setting.dict_orderSecurityItem[item.Account])
                    {
                        if (storedItem.AlertID == item.AlertID)
                        {
                            storedItem.Action = (int)Define.ACTION.DELETE;
                        }
                    }
                }

                // The ContainsKey check makes a repeat delete harmless for the index.
                if (dict_orderSecurityID.ContainsKey(item.AlertID))
                {
                    dict_orderSecurityID.Remove(item.AlertID);
                }

                // The cache and index changes above happen even when TradeAdvAPI is null; only the
                // send depends on it.
                if (MainContent.TradeAdvAPI != null)
                {
                    MainContent.TradeAdvAPI.SetOrderSecurity(item);
                    string account = item.Account;
                    if (Common.IsTW)
                    {
                        account = Util.MaskID(item.Account);
                    }
                    Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[DeleteOrderSecurity] Account=" + account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID +
                        " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status.ToString() + " UserKey=" + item.UserKey });
                }
                else
                {
                    Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[DeleteOrderSecurity] TradeAdvAPI is null" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sends a trade alert as a new entry. It clears API-held alerts of the same UserKey,
        /// records the symbol under the account, sends the alert and indexes it by AlertID.
        /// </summary>
        public void AddTradeAlertItem(TradeAlertItem item)
        {
            try
            {
                // The insert action is set before the API check, so the item keeps it even when
                // nothing is sent.
                item.Action = (int)Define.ACTION.LAST_OR_INSERT;

                if (MainContent.TradeAccountAPI != null)
                {
                    // Runs before SetTradeAlert so the sweep cannot catch the alert being added,
                    // which shares the same UserKey.
                    DeleteUnnecessaryTradeAlert(item.Account, item.Symbol, item.UserKey);

                    // Unlike AddOrderSecurity, the symbol is recorded only when TradeAccountAPI is
                    // present.
                    if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                    {
                        dict_tradeAlertSymbolList[item.Account] = new List<string>();
                    }
                    if (!dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol))
                    {
                        dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                    }

                    // The item's fields, including the JSON built in ModifyTradeAlertItem, are
                    // sent as they stand.
                    MainContent.TradeAccountAPI.SetTradeAlert(item);
                    // Indexed by the AlertID the item holds after the send;
                    // DeleteUnnecessaryTradeAlert removes entries from this index.
                    dict_tradeAlertID[item.AlertID] = item;

                    string account = item.Account;
                    if (Common.IsTW)
                    {
                        account = Util.MaskID(item.Account);
                    }

                    // Logs every field that defines the alert, including Extend, with the account
                    // masked in TW mode.
                    Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[AddTradeAlertItem] Account=" + account + " Symbol=" + item.Symbol + " Action=" + item.Action + " AlertID=" + item.AlertID +
                        " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval +
                        " Side=" + item.Side + " Status=" + item.Status.ToString() + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey +
                        " Extend=" + item.Extend});
                }
                else
                {
                    // Without TradeAccountAPI the item stays cached with the insert action but is
                    // never sent.
                    Func.SystemLogger(LogStatus.Verbose, this, new string[] { "[AddTradeAlertItem] TradeAccountAPI is null" });
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace and not rethrown, so callers cannot
                // tell whether the send happened.
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
