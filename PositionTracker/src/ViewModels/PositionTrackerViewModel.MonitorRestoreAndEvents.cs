/*
 * Restores the saved settings of two monitors, the per-contract monitor (CTMonitor) and the detail
 * ranking monitor. Each setting is read from a per-session INI file, and the application-wide
 * common property is used when the INI value is empty. Incoming positions are filtered against the
 * selected product keys and merged into the shared _mapPositionData dictionary under its lock. The
 * background data-update and grouping-summary workers are then queued and resumed. Selection
 * matches on certain Futures/Options groups rebuild the month sub-title rows, and quote-service
 * topics either refresh summary rows or recompute the remaining-day captions on the month Greek
 * rows.
 */
using I4Framework;
using static I4Framework.Define;
using PositionTracker.DataModels;
using PositionTracker.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Position = Puzzle.Predefine.Domains.Services.Order.Position;
using SymbolType = Puzzle.Predefine.Domains.Services.Quote.SymbolType;

namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel : BindableBase
    {
        /// <summary>
        /// Reads five comma-separated lists: enable flags, upper limits, colours, sound flags and
        /// lower limits. A list is applied only when it has at least 9 entries; entries 9 to 14 are
        /// optional and applied one by one when present. A list with 8 or fewer entries is ignored
        /// as a whole, so the matching CTMonitor fields keep whatever they held before the call.
        /// </summary>
        void RestoreCTMonitor()
        {
            try
            {
                // Plain string concatenation, so this path is only correct if AppRootPath already
                // ends with a directory separator.
                string file = Prop.AppRootPath + "UserSetting.ini";
                // The INI value is read under the view's session with an empty default and a
                // 1024-character buffer. The same read-then-fall-back pattern is repeated for each
                // of the five keys.
                string checkSetting = TCoreAPI.Util.ReadString(view.Session, "PositionTracker_CTModifyCheck", string.Empty, file, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(checkSetting))
                {
                    // Fallback to the application-wide property, used when the session INI holds
                    // nothing for this key.
                    checkSetting = Func.GetAppCommonProperty("PositionTracker_CTModifyCheck", string.Empty).ToString();
                }
                string upperLimitSetting = TCoreAPI.Util.ReadString(view.Session, "PositionTracker_CTModifySetting", string.Empty, file, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(upperLimitSetting))
                {
                    upperLimitSetting = Func.GetAppCommonProperty("PositionTracker_CTModifySetting", string.Empty).ToString();
                }
                string colorSetting = TCoreAPI.Util.ReadString(view.Session, "PositionTracker_CTModifyColor", string.Empty, file, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(colorSetting))
                {
                    colorSetting = Func.GetAppCommonProperty("PositionTracker_CTModifyColor", string.Empty).ToString();
                }
                string soundSetting = TCoreAPI.Util.ReadString(view.Session, "PositionTracker_CTModifySCheck", string.Empty, file, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(soundSetting))
                {
                    soundSetting = Func.GetAppCommonProperty("PositionTracker_CTModifySCheck", string.Empty).ToString();
                }
                string lowerLimitSetting = TCoreAPI.Util.ReadString(view.Session, "PositionTracker_CTModifyDown", string.Empty, file, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(lowerLimitSetting))
                {
                    lowerLimitSetting = Func.GetAppCommonProperty("PositionTracker_CTModifyDown", string.Empty).ToString();
                }
                // If both sources were empty the string stays empty, and this whole block is
                // skipped without clearing anything.
                if (checkSetting != "")
                {
                    // A flag counts as enabled for any entry other than exactly "0", so "1",
                    // "true" or " 0" (with a space) all enable it. Example: "1,0,1,1,1,1,1,1,1"
                    // sets CDDelta true and CDGamma false.
                    string[] pb1s = checkSetting.Split(',');

                    if (pb1s.Length > 8)
                    {
                        CTMonitor.CDDelta = pb1s[0] != "0";
                        CTMonitor.CDGamma = pb1s[1] != "0";
                        CTMonitor.CDTheta = pb1s[2] != "0";
                        CTMonitor.CDVega = pb1s[3] != "0";
                        CTMonitor.CDRho = pb1s[4] != "0";
                        CTMonitor.COpenPL = pb1s[5] != "0";
                        CTMonitor.CTimeValue = pb1s[6] != "0";
                        CTMonitor.CLongTimeValue = pb1s[7] != "0";
                        CTMonitor.CShortTimeValue = pb1s[8] != "0";
                        // The extra check flags at indices 9 to 14 are read only when the global
                        // BDMode equals 1. The sound flags and colours below apply those indices
                        // without this condition.
                        if (PositionTrackerModule.GobalSetting.BDMode == 1)
                        { 
                            // Each extra index is guarded on its own, so a list of 10 to 15
                            // entries applies just the entries it actually has.
                            if (pb1s.Length > 9)
                            {
                                CTMonitor.CFloatProfitByDate = pb1s[9] != "0";
                            }
                            if (pb1s.Length > 10)
                            {
                                CTMonitor.CTodayProfit = pb1s[10] != "0";
                            }
                            if (pb1s.Length > 11)
                            {
                                CTMonitor.CCloseProfitByTrade = pb1s[11] != "0";
                            }
                            if (pb1s.Length > 12)
                            {
                                CTMonitor.CTdBSPnL = pb1s[12] != "0";
                            }
                            if (pb1s.Length > 13)
                            {
                                CTMonitor.CTheoyPNL = pb1s[13] != "0";
                            }
                            if (pb1s.Length > 14)
                            {
                                CTMonitor.CYdOrgPnL = pb1s[14] != "0";
                            }
                        }
                    }
                }
                // Sound flags use the same index layout as the check flags, with any value other
                // than "0" meaning on.
                if (soundSetting != "")
                {
                    string[] pb2s = soundSetting.Split(',');

                    if (pb2s.Length > 8)
                    {
                        CTMonitor.SDDelta = pb2s[0] != "0";
                        CTMonitor.SDGamma = pb2s[1] != "0";
                        CTMonitor.SDTheta = pb2s[2] != "0";
                        CTMonitor.SDVega = pb2s[3] != "0";
                        CTMonitor.SDRho = pb2s[4] != "0";
                        CTMonitor.SOpenPL = pb2s[5] != "0";
                        CTMonitor.STimeValue = pb2s[6] != "0";
                        CTMonitor.SLongTimeValue = pb2s[7] != "0";
                        CTMonitor.SShortTimeValue = pb2s[8] != "0";
                        if (pb2s.Length > 9)
                        {
                            CTMonitor.SFloatProfitByDate = pb2s[9] != "0";
                        }
                        if (pb2s.Length > 10)
                        {
                            CTMonitor.STodayProfit = pb2s[10] != "0";
                        }
                        if (pb2s.Length > 11)
                        {
                            CTMonitor.SCloseProfitByTrade = pb2s[11] != "0";
                        }
                        if (pb2s.Length > 12)
                        {
                            CTMonitor.STdBSPnL = pb2s[12] != "0";
                        }
                        if (pb2s.Length > 13)
                        {
                            CTMonitor.STheoyPNL = pb2s[13] != "0";
                        }
                        if (pb2s.Length > 14)
                        {
                            CTMonitor.SYdOrgPnL = pb2s[14] != "0";
                        }
                    }
                }
                // Colours use the same index layout, and each entry is parsed by WPF's
                // BrushConverter, which accepts colour names and hex forms such as "#FFFF0000".
                if (colorSetting != "")
                {
                    string[] s1s = colorSetting.Split(',');

                    if (s1s.Length > 8)
                    {
                        // The brushes are created and assigned on the UI thread. If any entry
                        // cannot be converted, the exception is rethrown from Invoke to this
                        // thread and lands in the outer catch. In that case the upper and lower
                        // limits and the change message below are never applied.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // A plain colour string converts to a SolidColorBrush, which is why
                            // the cast holds for valid colour text.
                            CTMonitor.DDeltaC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[0]));
                            CTMonitor.DGammaC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[1]));
                            CTMonitor.DThetaC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[2]));
                            CTMonitor.DVegaC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[3]));
                            CTMonitor.DRhoC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[4]));
                            CTMonitor.OpenPLC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[5]));
                            CTMonitor.TimeValueC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[6]));
                            CTMonitor.LongTimeValueC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[7]));
                            CTMonitor.ShortTimeValueC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[8]));

                            if (s1s.Length > 9)
                            {
                                CTMonitor.FloatProfitByDateC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[9]));
                            }
                            if (s1s.Length > 10)
                            {
                                CTMonitor.TodayProfitC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[10]));
                            }
                            if (s1s.Length > 11)
                            {
                                CTMonitor.CloseProfitByTradeC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[11]));
                            }
                            if (s1s.Length > 12)
                            {
                                CTMonitor.TdBSPnLC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[12]));
                            }
                            if (s1s.Length > 13)
                            {
                                CTMonitor.TheoyPNLC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[13]));
                            }
                            if (s1s.Length > 14)
                            {
                                CTMonitor.YdOrgPnLC = (System.Windows.Media.SolidColorBrush)(new BrushConverter().ConvertFrom(s1s[14]));
                            }
                        });
                    }
                }
                // Upper limits are parsed with Convert.ToDecimal using the current culture. A
                // non-numeric entry throws; fields assigned before it keep their new values, and
                // the lower limits are then skipped.
                if (upperLimitSetting != "")
                {
                    string[] s1s = upperLimitSetting.Split(',');
                    if (s1s.Length > 8)
                    {
                        // Indices 0 to 4 hold the Greek limits and 5 to 8 the P&L and time-value
                        // limits, matching the order used in the flag and colour lists.
                        CTMonitor.DDelta = Convert.ToDecimal(s1s[0]);
                        CTMonitor.DGamma = Convert.ToDecimal(s1s[1]);
                        CTMonitor.DTheta = Convert.ToDecimal(s1s[2]);
                        CTMonitor.DVega = Convert.ToDecimal(s1s[3]);
                        CTMonitor.DRho = Convert.ToDecimal(s1s[4]);

                        CTMonitor.OpenPL = Convert.ToDecimal(s1s[5]);
                        CTMonitor.TimeValue = Convert.ToDecimal(s1s[6]);
                        CTMonitor.LongTimeValue = Convert.ToDecimal(s1s[7]);
                        CTMonitor.ShortTimeValue = Convert.ToDecimal(s1s[8]);

                        if (s1s.Length > 9)
                        {
                            CTMonitor.FloatProfitByDate = Convert.ToDecimal(s1s[9]);
                        }
                        if (s1s.Length > 10)
                        {
                            CTMonitor.TodayProfit = Convert.ToDecimal(s1s[10]);
                        }
                        if (s1s.Length > 11)
                        {
                            CTMonitor.CloseProfitByTrade = Convert.ToDecimal(s1s[11]);
                        }
                        if (s1s.Length > 12)
                        {
                            CTMonitor.TdBSPnL = Convert.ToDecimal(s1s[12]);
                        }
                        if (s1s.Length > 13)
                        {
                            CTMonitor.TheoyPNL = Convert.ToDecimal(s1s[13]);
                        }
                        if (s1s.Length > 14)
                        {
                            CTMonitor.YdOrgPnL = Convert.ToDecimal(s1s[14]);
                        }

                    }
                }
                // Lower limits mirror the upper-limit layout exactly, stored in the L-prefixed
                // fields.
                if (lowerLimitSetting != "")
                {
                    string[] s1s = lowerLimitSetting.Split(',');
                    if (s1s.Length > 8)
                    {
                        CTMonitor.LDDelta = Convert.ToDecimal(s1s[0]);
                        CTMonitor.LDGamma = Convert.ToDecimal(s1s[1]);
                        CTMonitor.LDTheta = Convert.ToDecimal(s1s[2]);
                        CTMonitor.LDVega = Convert.ToDecimal(s1s[3]);
                        CTMonitor.LDRho = Convert.ToDecimal(s1s[4]);

                        CTMonitor.LOpenPL = Convert.ToDecimal(s1s[5]);
                        CTMonitor.LTimeValue = Convert.ToDecimal(s1s[6]);
                        CTMonitor.LLongTimeValue = Convert.ToDecimal(s1s[7]);
                        CTMonitor.LShortTimeValue = Convert.ToDecimal(s1s[8]);
                        if (s1s.Length > 9)
                        {
                            CTMonitor.LFloatProfitByDate = Convert.ToDecimal(s1s[9]);
                        }
                        if (s1s.Length > 10)
                        {
                            CTMonitor.LTodayProfit = Convert.ToDecimal(s1s[10]);
                        }
                        if (s1s.Length > 11)
                        {
                            CTMonitor.LCloseProfitByTrade = Convert.ToDecimal(s1s[11]);
                        }
                        if (s1s.Length > 12)
                        {
                            CTMonitor.LTdBSPnL = Convert.ToDecimal(s1s[12]);
                        }
                        if (s1s.Length > 13)
                        {
                            CTMonitor.LTheoyPNL = Convert.ToDecimal(s1s[13]);
                        }
                        if (s1s.Length > 14)
                        {
                            CTMonitor.LYdOrgPnL = Convert.ToDecimal(s1s[14]);
                        }
                    }
                }
                // The session message is sent only after every list parsed without an exception.
                // Only the first per-contract summary receives RestoreStatus, and only when at
                // least one summary exists.
                Func.SendMessage(this, MessageType.Session, null, "PositionTracker_ChangeClassifiMonitor");
                if (_positionSummariesByContract.Count > 0)
                    _positionSummariesByContract[0].RestoreStatus(CTMonitor);

            }
            catch (Exception ex)
            {
                // Failures are logged at Info level, and CTMonitor is left partly updated up to
                // the point of failure.
                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Restores the detail monitor from three keys: a rank count, a list of classification
        /// codes and a list of colours. It then marks every tracked position for re-ranking and
        /// resumes the ranking worker.
        /// </summary>
        void RestoreDetailMonitor()
        {
            try
            {
                string file = Prop.AppRootPath + "UserSetting.ini";
                string rankSetting = TCoreAPI.Util.ReadString(view.Session, "PositionTracker_DetailModifyCheck", string.Empty, file, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(rankSetting))
                {
                    rankSetting = Func.GetAppCommonProperty("PositionTracker_DetailModifyCheck", string.Empty).ToString();
                }
                string classificationSetting = TCoreAPI.Util.ReadString(view.Session, "PositionTracker_DetailModifySetting", string.Empty, file, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(classificationSetting))
                {
                    classificationSetting = Func.GetAppCommonProperty("PositionTracker_DetailModifySetting", string.Empty).ToString();
                }
                string colorSetting = TCoreAPI.Util.ReadString(view.Session, "PositionTracker_DetailModifyColor", string.Empty, file, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(colorSetting))
                {
                    colorSetting = Func.GetAppCommonProperty("PositionTracker_DetailModifyColor", string.Empty).ToString();
                }
                // TryParse writes 0 into Rankend when the text is empty or not an integer.
                // OriRankend keeps a copy of the value loaded here.
                Int32.TryParse(rankSetting, out Rankend);
                OriRankend = Rankend;

                if (classificationSetting != "")
                {
                    // Codes "0" to "6" map to ranking classifications. cp is declared outside the
                    // loop, so an unknown code keeps the previous item's value and adds nothing
                    // new. If the unknown code is the first item, an entry with classification Non
                    // is added.
                    string[] s1s = classificationSetting.Split(',');
                    DetailMonitorClassification cp = DetailMonitorClassification.Non;
                    foreach (var item in s1s)
                    {
                        switch (item)
                        {
                            case "0": cp = DetailMonitorClassification.PositionDataRank; break;
                            case "1": cp = DetailMonitorClassification.DDetlaRank; break;
                            case "2": cp = DetailMonitorClassification.DGammaRank; break;
                            case "3": cp = DetailMonitorClassification.DThetaRank; break;
                            case "4": cp = DetailMonitorClassification.DVegaRank; break;
                            case "5": cp = DetailMonitorClassification.DTimeValueRank; break;
                            case "6": cp = DetailMonitorClassification.TheoryPLRank; break;
                        
                        }
                        // At most one entry is added per classification, and nothing is ever
                        // removed here. Repeated restores therefore only grow DetailRankingList.
                        lock(DetailRankingList)
                        {
                            if (!DetailRankingList.Any(x => x.Classification == cp))
                            {
                                DetailMonitor cpp = new DetailMonitor() { Classification = cp };
                                DetailRankingList.Add(cpp);
                            }
                        }
                    }
                }
                if (colorSetting != "")
                {
                    string[] s1s = colorSetting.Split(',');
                    // The colour list is replaced wholesale under its lock. The raw strings are
                    // stored as-is, without validation at this point.
                    lock (DetailColorList)
                    {
                        DetailColorList.Clear();
                        foreach (var item in s1s)
                        {
                            DetailColorList.Add(item);
                        }
                    }
                }
                Func.SendMessage(this, MessageType.Session, null, "PositionTracker_ChangeDetailMonitor");
                // When PositionLists exists and at least one ranking is configured, each tracked
                // position key is queued into _mapCalRank before the rank worker is resumed. The
                // ToList snapshot lets the loop run even if _postrackList changes meanwhile.
                if (PositionLists != null)
                {
                    if (DetailRankingList.Count > 0)
                    {
                        foreach (var _pos in _postrackList.ToList())
                        {
                            lock (_mapCalRank)
                            {
                                if (!_mapCalRank.ContainsKey(_pos.PositionKey))
                                {
                                    _mapCalRank[_pos.PositionKey] = _pos.PositionKey;
                                }
                            }
                        }
                        _RankUpdate.Resume();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Rebuilds AccountList from the order service's trading accounts. AccountUpdate runs only
        /// once PositionLists exists. The month-list cache is filled from the _mapDefault keys only
        /// while it is empty, so a later call does not refresh existing entries.
        /// </summary>
        public void OnAccountUpdate()
        {
            AccountList.Clear();
            List<TradingAccount> tradingAccounts = PositionTrackerModule.OrderService.GetTradingAccount(false);
            PositionTrackerModule.WriteLog($"[PositionTrack-OnAccountUpdate] [{GetHashCode()}] AccCount=" + tradingAccounts.Count, (int)LogStatus.Info);

            foreach (var account in tradingAccounts)
            {
                AccountList.Add(account);
            }

            if (PositionLists != null)
            {
                AccountUpdate();
            }

            if (_mapMonList.Count == 0)
            {
                lock (_mapDefault)
                {
                    foreach (var pair in _mapDefault)
                    {
                        // Keys whose month list is empty get no cache entry, so SetLeftDay later
                        // finds nothing for them.
                        List<string> monthList = PositionTrackerModule.getSymbolMonthList(pair.Key, false);
                        if (monthList.Count > 0)
                        {
                            _mapMonList[pair.Key] = monthList;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Position callback. Positions with an empty ShowAccount are ignored. While an initial
        /// query is running (_isQuery), positions are only stored. The isLast item clears the flag
        /// first, so it alone triggers the data-update enqueue below, giving one refresh for the
        /// whole batch.
        /// </summary>
        private void OrderService_OnPosition(Position position, string arg2, bool isLast)
        {
            try
            {
                if (!string.IsNullOrEmpty(position.ShowAccount))
                {
                    if (_isQuery)
                    {
                        if (isLast)
                        {
                            _isQuery = false;
                        }
                        if (position == null)
                        {
                            return;
                        }
                    }
                    // When a selection exists, only positions whose derived key is in _mapSelect
                    // are processed. The key uses the security with its SetPRIADJ suffix removed.
                    if (this._mapSelect.Count > 0)
                    {
                        string adj = "";
                        if (position.SymbolType == SymbolType.Options)
                        {
                            // The SetPRIADJ suffix is looked up only for options, so for other
                            // symbol types adj stays empty and the security is used unchanged.
                            adj = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).SetPRIADJ;
                        }
                        string mapstr = "";
                        if (Utility.IsNullOrEmpty(adj))
                            mapstr = position.Security;
                        else
                        {
                            // For example, Security "XYZ_K" with adj "K" gives "XYZ". Without the
                            // underscore form, the last adj.Length characters are cut whether or
                            // not they match adj.
                            if (position.Security.EndsWith("_" + adj))
                                mapstr = position.Security.Substring(0, position.Security.Length - (adj.Length + 1));
                            else
                                mapstr = position.Security.Substring(0, position.Security.Length - (adj.Length));


                        }
                        // The key has the form "SymbolType.Exchange.base", for example
                        // "Options.TWF." followed by the base security.
                        string keystr = position.SymbolType.ToString() + "." + position.Exchange + "." + mapstr;
                        // When both Options and Futures are in m_strType, every key containing
                        // these prefixes collapses onto the single "Options.TWF.TXO" or
                        // "Futures.TWF.MXF" selection key.
                        if (keystr.Contains("Options.TWF.TX") && this.m_strType.Contains("Options") && this.m_strType.Contains("Futures"))
                        { keystr = "Options.TWF.TXO"; }
                        if (keystr.Contains("Futures.TWF.MX") && this.m_strType.Contains("Options") && this.m_strType.Contains("Futures"))
                        { keystr = "Futures.TWF.MXF"; }
                        // When only one of the two types is selected and the key is selected, the
                        // sub-title rows are rebuilt. This runs again on every matching position
                        // callback.
                        if (keystr.Contains("Options.TWF.TX") && this._mapSelect.ContainsKey(keystr) && this.m_strType.Contains("Options") && !this.m_strType.Contains("Futures"))
                        { SetTXTitle(); }
                        if (keystr.Contains("Futures.TWF.MX") && this._mapSelect.ContainsKey(keystr) && !this.m_strType.Contains("Options") && this.m_strType.Contains("Futures"))
                        { SetMXTitle(); }
                        // Unselected positions are dropped. If such a position is the last of a
                        // batch and data already exists, a refresh is still queued so the batch
                        // end is not lost.
                        if (!this._mapSelect.ContainsKey(keystr))
                        {
                            if (isLast && _mapPositionData.Count > 0)
                            {
                                DataUpdateQueue.Enqueue(txid);
                                _DataUpdate.Resume();
                            }
                            return;
                        }
                    }
                    else
                    {
                        // With no selection, positions are not filtered at all. A log line is
                        // written only when the view is not in All mode.
                        if (this.view.m_PositionType != PositionTrackerView.PositionType.All)
                        {
                            PositionTrackerModule.WriteLog($"[PositionTrack] [{GetHashCode()}] NoSelects", (int)LogStatus.Info);
                        }
                    }

                    PositionData positionData = null;
                    var positionKey = position.ToPositionKey();

                    // Every lookup, insert and field change of _mapPositionData in this method
                    // happens inside this lock.
                    lock (_mapPositionData)
                    {
                        if (_mapPositionData.ContainsKey(positionKey))
                        {

                            positionData = _mapPositionData[positionKey];
                            // GroupName and SortString are rebuilt from the entry's stored fields
                            // before Update. Options sort by
                            // "{GroupName}.{Month}.{Strike}.{CallPut}", and other types by
                            // "{GroupName}.{Month}".
                            positionData.GroupName = $"{positionData.SymbolType.ToString()}.{positionData.Exchange}.{positionData.Product}";
                            if (positionData.SymbolType == SymbolType.Options)
                            {
                                positionData.SortString = string.Format("{0}.{1}.{2}.{3}", positionData.GroupName, positionData.Month, positionData.Strike.ToString(), positionData.CallPut);

                            }
                            else
                            {
                                positionData.SortString = string.Format("{0}.{1}", positionData.GroupName, positionData.Month);
                            }
                            // The existing entry is refreshed in place with the new position and
                            // the account premium map, so its identity in the dictionary is kept.
                            positionData.Update(position, m_dicAccountMarketPremium);
                        }
                        else
                        {
                            // A new entry is stored first, so if the month formatting below
                            // throws, the entry stays in the map with an unformatted Month.
                            positionData = new PositionData(position, m_dicAccountMarketPremium, this);
                            _mapPositionData[positionKey] = positionData;
                            // For weekly-style groups the month becomes its first six characters
                            // plus " W" and the product from index 2. For example, Month
                            // "20240612" with Product "TX4" gives "202406 W4". A Month shorter
                            // than 6 characters throws and ends in the catch.
                            if (positionData.GroupName.Contains("Options.TWF.TX") && positionData.GroupName != "Options.TWF.TXO")
                            {
                                positionData.Month = positionData.Month.Substring(0, 6) + " W" + positionData.Product.Substring(2);
                            }
                            else if (positionData.GroupName.Contains("Futures.TWF.MX") && positionData.GroupName != "Futures.TWF.MXF")
                            {
                                positionData.Month = positionData.Month.Substring(0, 6) + " W" + positionData.Product.Substring(2);
                            }
                            else
                            {
                                // Other groups keep six month characters. The SetPRIADJ suffix is
                                // then appended once, except for the SSE and SZSE exchanges.
                                if (!string.IsNullOrEmpty(positionData.Month))
                                {
                                    positionData.Month = positionData.Month.Substring(0, 6);
                                    string strWaysign = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", positionData.Symbol);
                                    if (!string.IsNullOrEmpty(strWaysign))
                                    {

                                        if (positionData.Exchange != "SSE" && positionData.Exchange != "SZSE")
                                        {
                                            if (!positionData.Month.EndsWith(strWaysign))
                                                positionData.Month += strWaysign;
                                        }
                                    }
                                }
                            }
                            // EndDate is set only when the entry is created, not on later updates.
                            positionData.EndDate = PositionTrackerModule.GetExpirationDate(position.Symbol);
                        }
                    }
                    // Outside query mode every position queues one txid and wakes the data-update
                    // worker.
                    if (!_isQuery)
                    {
                        DataUpdateQueue.Enqueue(txid);
                        _DataUpdate.Resume();
                    }
                    // The grouping-summary worker is created and started on first use, and later
                    // calls only resume it. Each position adds one "update" item to its queue.
                    if (PositionLists.Count > 0)
                    {
                        UpdateGroupingSummaryQueue.Enqueue("update");
                        if (groupingSummary_Update == null)
                        {
                            groupingSummary_Update = new GroupingSummary_Update(this);
                            groupingSummary_Update.Start();
                        }
                        else
                        {
                            groupingSummary_Update.Resume();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at Error level. Map changes made before the exception remain.
                PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)LogStatus.Error);
            }

        }
        /// <summary>
        /// Clears the month-list cache, reinitialises the UI and retitles the ALL row. It then adds
        /// one sub-title summary per non-empty month of each selected key, titled with the month
        /// minus its first two characters, so "202406" becomes "2406".
        /// </summary>
        public void SetTXTitle()
        {
            try
            {
                // Clearing the cache lets OnAccountUpdate refill it the next time it runs. Until
                // then SetLeftDay finds no months to caption.
                _mapMonList.Clear();

                InitUI();


                foreach (var pair in _mapSelect)
                {
                    List<string> monthList = null;
                    monthList = PositionTrackerModule.getSymbolMonthList(pair.Key, false);
                    if (monthList != null)
                    {
                        // _isSingle becomes true as soon as any selected key returns a non-null
                        // month list, even an empty one.
                        _isSingle = true;
                        PositionSummary all = SubTitleSummary.FirstOrDefault(p => p.Security == "ALL");
                        if (all != null)
                        {
                            all.Title = "臺指選擇權";
                        }
                        foreach (var month in monthList)
                        {
                            if (!string.IsNullOrEmpty(month))
                            {
                                // month.Substring(2) throws for months shorter than two
                                // characters, which aborts the remaining keys through the catch.
                                PositionSummary sub = new PositionSummary(new PositionData(), 1, month.Substring(2));
                                sub.Security = pair.Value;
                                sub.Section = month;
                                sub.GroupName = pair.Key;
                                // Contains relies on PositionSummary equality, because each sub is
                                // a newly created object.
                                if (!PositionSummariesByContract.Contains(sub))
                                {
                                    PositionSummariesByContract.Add(sub);
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)LogStatus.Error);
            }
        }
        /// <summary>
        /// Same rebuild as SetTXTitle; only the caption written to the ALL row differs.
        /// </summary>
        public void SetMXTitle()
        {
            try
            {
                _mapMonList.Clear();

                InitUI();
                foreach (var pair in _mapSelect)
                {
                    List<string> monthList = null;
                    monthList = PositionTrackerModule.getSymbolMonthList(pair.Key, false);
                    if (monthList != null)
                    {
                        _isSingle = true;
                        PositionSummary all = SubTitleSummary.FirstOrDefault(p => p.Security == "ALL");
                        if (all != null)
                        {
                            // The ALL row's caption is replaced by a fixed string, overwriting any
                            // previous title.
                            all.Title = "小臺";
                        }

                        foreach (var month in monthList)
                        {
                            if (!string.IsNullOrEmpty(month))
                            {
                                PositionSummary sub = new PositionSummary(new PositionData(), 1, month.Substring(2));
                                sub.Security = pair.Value;
                                sub.Section = month;
                                sub.GroupName = pair.Key;
                                if (!PositionSummariesByContract.Contains(sub))
                                {
                                    PositionSummariesByContract.Add(sub);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)LogStatus.Error);
            }
        }
        /// <summary>
        /// setsubtitlefilter runs after SetProperty on every set, so SubTitleSummary change is
        /// raised even when the index did not change.
        /// </summary>
        public int SelctedSubTitle { get { return _selctedSubTitle; } set { SetProperty(ref _selctedSubTitle, value); setsubtitlefilter(); } }
        public int SelctedAccList { get { return _selectAccList; } set { SetProperty(ref _selectAccList, value); } }

        /// <summary>
        /// Margin or short-dollar Greek topic changes re-notify every month and sub-title summary
        /// row. A LeftDayType change recomputes the remaining-day captions instead.
        /// </summary>
        void QuoteService_OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            if (strTopic == "App_MarginIsInteger" || strTopic == "App_ShortDollarGreeks")
            {
                MonthGreekSummaries.ForEach(x => x.NotifyUpdate(this));
                SubTitleSummary.ForEach(x => x.NotifyUpdate(this));
                SubTitleSummary2.ForEach(x => x.NotifyUpdate(this));
            }
            else if (strTopic == "App_UpdateGreeksSetting2" && strParam == "LeftDayType")
            {
                SetLeftDay();
            }
        }

        /// <summary>
        /// Captions each cached month of the selected sub-title as "month (N unit)". The unit is a
        /// resource string. The count depends on LeftDayType: 0 uses trading days, 1 uses calendar
        /// days and 2 shows "trading/calendar". Any exception silently abandons the remaining
        /// months.
        /// </summary>
        void SetLeftDay()
        {
            try
            {
                if (SubTitleSelectedSummary == null)
                    return;

                // Without a cached month list for the selected section, no caption is changed.
                if (_mapMonList.ContainsKey(SubTitleSelectedSummary.Section))
                {
                    List<string> MonList = _mapMonList[SubTitleSelectedSummary.Section];
                    foreach (var mon in MonList)
                    {
                        // Both the symbol and expiration lookups use the key "Section.month".
                        string section = string.Format("{0}.{1}", SubTitleSelectedSummary.Section, mon);
                        string templetetitle = mon.Substring(2);
                        int tradagedays = 0;
                        string leftday = "";
                        if (PositionTrackerModule.GobalSetting.LeftDayType == 0)
                        {
                            if (PositionTrackerModule._mapMonthSymbol.ContainsKey(section))
                            {
                                string symbolcode = PositionTrackerModule._mapMonthSymbol[section];
                                // One is subtracted from the trading-day count and negatives are
                                // clamped, so a count of 1 or 0 both show 0.
                                tradagedays = PositionTrackerModule.QuoteService.GetTradeingDays(symbolcode) - 1;
                                if (tradagedays < 0)
                                    tradagedays = 0;
                                leftday = tradagedays.ToString();
                            }
                        }
                        else if (PositionTrackerModule.GobalSetting.LeftDayType == 1)
                        {
                            if (PositionTrackerModule._mapExpirationDate.ContainsKey(section))
                            {
                                string lastdate = PositionTrackerModule._mapExpirationDate[section];
                                // A yyyyMMdd value drops its century digits and is rebuilt as
                                // "20yy/MM/dd" for parsing with the current culture. The
                                // difference from today's midnight is in whole days and is not
                                // clamped, so past expirations give negative numbers.
                                lastdate = lastdate.Substring(2, 2) + "/" + lastdate.Substring(4, 2) + "/" + lastdate.Substring(6, 2);
                                DateTime d1 = Convert.ToDateTime("20" + lastdate); //存取到期日資訊
                                DateTime d2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                                var days = d1.Subtract(d2).Days;
                                tradagedays = days;
                            }
                            // Without an expiration date the caption shows 0.
                            leftday = tradagedays.ToString();
                        }
                        else if (PositionTrackerModule.GobalSetting.LeftDayType == 2)
                        {
                            int tradagedays1 = 0;
                            int tradagedays2 = 0;
                            if (PositionTrackerModule._mapMonthSymbol.ContainsKey(section))
                            {
                                string symbolcode = PositionTrackerModule._mapMonthSymbol[section];
                                tradagedays1 = PositionTrackerModule.QuoteService.GetTradeingDays(symbolcode) - 1;
                                if (tradagedays1 < 0)
                                    tradagedays1 = 0;
                            }
                            if (PositionTrackerModule._mapExpirationDate.ContainsKey(section))
                            {
                                string lastdate = PositionTrackerModule._mapExpirationDate[section];
                                lastdate = lastdate.Substring(2, 2) + "/" + lastdate.Substring(4, 2) + "/" + lastdate.Substring(6, 2);
                                DateTime d1 = Convert.ToDateTime("20" + lastdate); //存取到期日資訊
                                DateTime d2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                                var days = d1.Subtract(d2).Days;
                                tradagedays2 = days;
                            }
                            // Mode 2 shows the clamped trading-day count, a slash, then the
                            // calendar-day difference; either part stays 0 when its lookup is
                            // missing.
                            leftday = tradagedays1.ToString() + "/" + tradagedays2.ToString();

                        }
                        templetetitle = mon.Substring(2) + $"  ({leftday}" + $"{Func.GetResource("OptionChains.column.47", "天")})";
                        // Month rows sit every fourth entry starting at index 3, so the second
                        // month writes row 7. Indexes beyond the list are skipped.
                        int start = 3 + MonList.IndexOf(mon) * 4;
                        if (MonthGreekSummaries.Count > start)
                        {
                            MonthGreekSummaries[start].Title = templetetitle;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Raising the change for SubTitleSummary makes bound views re-read it after a sub-title
        /// selection.
        /// </summary>
        private void setsubtitlefilter()
        {
            RaisePropertyChanged(nameof(SubTitleSummary));
        }
        /// <summary>
        /// Only writes the topic and its parameters to the Debug log; nothing else reacts here.
        /// </summary>
        private void OnSetTopic(string strTopic, int nParam, string sParam, object vObj)
        {
            PositionTrackerModule.WriteLog($"[OnSetTopic] " + strTopic + ", " + nParam + ", " + sParam, (int)LogStatus.Debug);
        }
    }
}
