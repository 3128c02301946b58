/*
 * Serves daily quote history (smile strings, daily K bars, implied-volatility series, put/call
 * ratios and Greeks) to callers of the quote service, keyed by symbol and a start/end time range.
 * Each daily getter locks its own dictionary, looks up the series by the key
 * "Symbol,StartTime,EndTime", and reads one point by Index. The series other than smiles fill a
 * TechanicalAnalysisItem obtained from a shared pool, copy its fields into a DayKData or VolData,
 * and hand the item back to the pool. The pool is filled by ReleaseTechanicalAnalysisItem; when it
 * is empty, GetTechanicalAnalysisItem locates the TCore installation and creates a new item
 * through LoadApi.
 */
using I4Framework;
using Microsoft.Win32;
using Prism.Ioc;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using TCQuoteWrapperAPILib;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Returns a reusable TechanicalAnalysisItem for the caller to fill, pooled in
        /// queueTechanicalAnalysisItem. A pooled item is reused first. If the pool is empty, a
        /// worker thread finds TCore.exe or TCore64.exe and creates the item through LoadApi from
        /// that install folder. If that also fails, a plain new TechanicalAnalysisItem() is
        /// returned, so the result is never null. Callers are expected to pass the item back to
        /// ReleaseTechanicalAnalysisItem when done.
        /// </summary>
        public TechanicalAnalysisItem GetTechanicalAnalysisItem()
        {
            TechanicalAnalysisItem ret = null;
            // The IsEmpty test and TryDequeue run under the same lock that
            // ReleaseTechanicalAnalysisItem takes for Enqueue, so the check and the dequeue act as
            // one step against other users of the pool. TryDequeue can still return false, in
            // which case ret stays null and a new item is created below.
            lock (queueTechanicalAnalysisItem)
            {
                if (!queueTechanicalAnalysisItem.IsEmpty)
                {
                    TechanicalAnalysisItem item;
                    if (queueTechanicalAnalysisItem.TryDequeue(out item))
                    {
                        ret = item;
                    }
                }
            }

            if (ret == null)
            {
                // The lookup and creation run on a separate thread that is started and then joined
                // straight away, so the caller still blocks until it ends. ret is captured by the
                // lambda and assigned inside it; the value is read only after Join.
                Thread thr = new Thread(() =>
                {
                    try
                    {
                        string sSessionType = Func.GetAppGlobalPermanentData("SessionType", "").ToString();
                        string sSystemName = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "");
                        // In a SIM session, the registry key name gets a "_SIM" suffix unless the
                        // system name already ends with "SIM". For example, "ABC" becomes
                        // "ABC_SIM", while "ABCSIM" is left unchanged.
                        if (sSessionType == "SIM" && !sSystemName.EndsWith("SIM"))
                        {
                            sSystemName = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "") + "_SIM";
                        }
                        // Registry.GetValue returns null when the key does not exist. It returns
                        // the given default "" when the key exists but has no TCore value. Either
                        // way sPath can end up empty.
                        object objKey = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + sSystemName, "TCore", "");
                        string sPath = "";
                        if (objKey != null)
                        {
                            sPath = objKey.ToString();
                        }
                        else
                        {
                            // This second lookup reads the same key under the 32-bit registry
                            // view, WOW6432Node. It runs only when the first key is missing.
                            objKey = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + sSystemName, "TCore", "");
                            if (objKey != null)
                            {
                                sPath = objKey.ToString();
                            }
                        }
                        // If the registered path does not exist, the 64-bit executable name is
                        // tried in the same folder. On an empty sPath, File.Exists is false and
                        // Replace leaves the string unchanged, so the empty case falls through to
                        // the check below.
                        if (!File.Exists(sPath))
                        {
                            sPath = sPath.Replace("TCore.exe", "TCore64.exe");
                        }
                        // With no registry entry at all, the path defaults to TCoreRelease under
                        // the application's global root folder.
                        if (string.IsNullOrEmpty(sPath))
                        {
                            sPath = Prop.AppGlobalRootPath + @"TCoreRelease\TCore.exe";
                        }
                        // This also catches a registry path that still does not exist after the
                        // 64-bit rename. In that case the registry path is dropped in favour of
                        // TCoreRelease\TCore64.exe under the root.
                        if (!File.Exists(sPath))
                        {
                            sPath = Prop.AppGlobalRootPath + @"TCoreRelease\TCore64.exe";
                        }
                        if (File.Exists(sPath))
                        {
                            FileInfo finfo = new FileInfo(sPath);
                            // Only the executable's folder is used from here on. The item is
                            // created only when Components\ApiLoader64.dll sits beside it;
                            // otherwise ret stays null and the caller receives a new
                            // TechanicalAnalysisItem().
                            if (File.Exists(finfo.DirectoryName + @"\Components\ApiLoader64.dll"))
                            {
                                // SetDllDirectory adds Components to the DLL search path before
                                // LoadApi runs. This lets libraries that are loaded afterwards by
                                // name be found there. The IDispatch object that LoadApi returns
                                // is then cast to TechanicalAnalysisItem.
                                SetDllDirectory(finfo.DirectoryName + @"\Components");
                                IDispatch dispatch = LoadApi(finfo.DirectoryName, "TCore.QuoteDataTechanicalAnalysisItem.1");
                                ret = (TechanicalAnalysisItem)dispatch;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading the registry or loading is logged at DEBUG
                        // with its stack trace and not rethrown. The method then falls back to a
                        // new instance.
                        Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, "Common", new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                });
                thr.Start();
                thr.Join();
            }
            if (ret == null)
            {
                // This final fallback is used both when the loader was not found and when loading
                // threw.
                ret = new TechanicalAnalysisItem();
            }
            return ret;
        }

        /// <summary>
        /// Returns an item to the pool under the same lock used by GetTechanicalAnalysisItem.
        /// Nothing here checks for duplicates, so an item released twice would be handed to two
        /// later callers. Each item should be released once, after its last use.
        /// </summary>
        public void ReleaseTechanicalAnalysisItem(TechanicalAnalysisItem item)
        {
            lock (queueTechanicalAnalysisItem)
            {
                queueTechanicalAnalysisItem.Enqueue(item);
            }
        }

        #region Daily Greeks

        #region IQuoteService members

        /// <summary>
        /// Returns the smile string at position Index in the series stored for this symbol and time
        /// range. It returns null when the key is missing or Index is not below the count. An
        /// exception, such as one from a negative Index, which passes the count check, is logged
        /// and also gives null.
        /// </summary>
        public string GetSmileData(string Symbol, long StartTime, long EndTime, int Index)
        {
            try
            {
                lock (dict_smile)
                {
                    // Keys join the three values with commas. For example, Symbol "TXO", StartTime
                    // 100, EndTime 200 gives "TXO,100,200". The start and end times must match the
                    // values the series was stored under exactly.
                    if (dict_smile.ContainsKey(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()))
                    {
                        var tmpList = dict_smile[Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()];
                        // Count() is the LINQ extension. Index 3 on a list of 3 entries fails this
                        // test and returns null instead of throwing.
                        if (tmpList.Count() > Index)
                        {
                            return tmpList[Index];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Works the same way as GetSmileData but reads dict_daySmile under its own lock. A missing
        /// key, an index past the end, or an exception gives null.
        /// </summary>
        public string GetDaySmileData(string Symbol, long StartTime, long EndTime, int Index)
        {
            try
            {
                lock (dict_daySmile)
                {
                    if (dict_daySmile.ContainsKey(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()))
                    {
                        var tmpList = dict_daySmile[Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()];
                        if (tmpList.Count() > Index)
                        {
                            return tmpList[Index];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Builds one daily bar from the stored series. It fills a pooled TechanicalAnalysisItem
        /// through GetItem(Index, ...), copies its price, volume and tick fields into a DayKData,
        /// and adds display strings for open, high, low and close. It returns null when the key is
        /// missing or any step throws; the error is logged.
        /// </summary>
        public DayKData GetDayKData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_dayK)
                {
                    if (dict_dayK.ContainsKey(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()))
                    {
                        var tmpItem = dict_dayK[Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()];
                        // The dict_dayK lock stays held while the pooled item is fetched. When the
                        // pool is empty, that fetch can wait for the loader thread to finish.
                        TechanicalAnalysisItem itemTmp = GetTechanicalAnalysisItem();
                        // GetItem writes the bar at Index into itemTmp, so the fields read below
                        // all come from that one call.
                        tmpItem.GetItem(Index, itemTmp);

                        DayKData retItem = new DayKData(tmpItem.Symbol, itemTmp.Close, itemTmp.Date, itemTmp.DownTick, itemTmp.DownVolume, itemTmp.High, itemTmp.ItemIndex, itemTmp.Low, itemTmp.Open, itemTmp.Time, itemTmp.UnchVolume, itemTmp.UpTick, itemTmp.UpVolume, itemTmp.Volume);
                        retItem.CloseString = TCoreConvertToDisplay(tmpItem.Symbol, itemTmp.Close);
                        retItem.HighString = TCoreConvertToDisplay(tmpItem.Symbol, itemTmp.High);
                        retItem.LowString = TCoreConvertToDisplay(tmpItem.Symbol, itemTmp.Low);
                        retItem.OpenString = TCoreConvertToDisplay(tmpItem.Symbol, itemTmp.Open);
                        // IsLast marks the final bar of the series. With ItemCount 10, only Index
                        // 9 sets it, which lets the caller stop stepping through indexes.
                        if (Index == tmpItem.ItemCount - 1)
                        {
                            retItem.IsLast = true;
                        }
                        // The item is returned to the pool only after every field has been copied
                        // out. The DayKData keeps no reference to it.
                        ReleaseTechanicalAnalysisItem(itemTmp);
                        return retItem;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Builds one point of the daily implied-volatility series. It reads IV, IVOut, the
        /// delta-based call/put IVs, MIV/BIV/SIV and the CRIV/CIIV/PRIV/PIIV values as named option
        /// fields of the bar at Index. It returns null when the key is missing or a step throws;
        /// the error is logged.
        /// </summary>
        public VolData GetDayIvData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                string sKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                lock (dict_dayIv)
                {
                    if (dict_dayIv.ContainsKey(sKey))
                    {
                        var tmpItem = dict_dayIv[sKey];
                        TechanicalAnalysisItem itemTmp = GetTechanicalAnalysisItem();
                        tmpItem.GetItem(Index, itemTmp);

                        // GetOptValue yields long.MinValue when a field has no value. Each
                        // conversion below checks for that marker.
                        long iv = itemTmp.GetOptValue("IV");
                        long ivOut = itemTmp.GetOptValue("IVOut");

                        decimal dIV, dOutIV;
                        string strIV, strOutIV;
                        VolData retItem = new VolData();
                        // Raw IV is fixed-point with a scale of 10,000,000,000. A missing value
                        // becomes 0. For example, iv 2,500,000,000 gives 0.25, and when
                        // IVDisplayType is 0 it becomes 25.
                        dIV = (iv == long.MinValue ? 0 : ((decimal)iv / 10000000000));
                        if (_gobalSetting.IVDisplayType == 0)
                        {
                            dIV = dIV * 100;
                        }
                        // The display string is built from the raw long, not from dIV. Its form is
                        // left to IVConvertToDisplay with the frac_IV decimal places.
                        strIV = IVConvertToDisplay(1, iv, frac_IV, 0);
                        dOutIV = (ivOut == long.MinValue ? 0 : ((decimal)ivOut / 10000000000));
                        if (_gobalSetting.IVDisplayType == 0)
                        {
                            dOutIV = dOutIV * 100;
                        }
                        strOutIV = IVConvertToDisplay(1, ivOut, frac_IV, 0);
                        retItem.CloseString = TCoreConvertToDisplay(tmpItem.Symbol, itemTmp.Close);
                        retItem.Symbol = tmpItem.Symbol;
                        retItem.Close = itemTmp.Close;
                        retItem.Date = itemTmp.Date;
                        retItem.Time = itemTmp.Time;
                        retItem.ItemIndex = itemTmp.ItemIndex;
                        retItem.IV = dIV;
                        retItem.IVOut = dOutIV;
                        retItem.IVString = strIV;
                        retItem.IVOutString = strOutIV;

                        // These delta-based IVs are stored raw and unscaled on VolData. Only their
                        // strings go through IVConvertToDisplay, so a missing value stays
                        // long.MinValue in the numeric property.
                        long civ25d = itemTmp.GetOptValue("25DCIV");
                        long piv25d = itemTmp.GetOptValue("25DPIV");
                        long civ10d = itemTmp.GetOptValue("10DCIV");
                        long piv10d = itemTmp.GetOptValue("10DPIV");

                        string strCiv25d = IVConvertToDisplay(1, civ25d, frac_IV, 0);
                        string strPiv25d = IVConvertToDisplay(1, piv25d, frac_IV, 0);
                        string strCiv10d = IVConvertToDisplay(1, civ10d, frac_IV, 0);
                        string strPiv10d = IVConvertToDisplay(1, piv10d, frac_IV, 0);
                        retItem.CIV25D = civ25d;
                        retItem.PIV25D = piv25d;
                        retItem.CIV10D = civ10d;
                        retItem.PIV10D = piv10d;

                        retItem.CIV25DString = strCiv25d;
                        retItem.PIV25DString = strPiv25d;
                        retItem.CIV10DString = strCiv10d;
                        retItem.PIV10DString = strPiv10d;

                        // MIV, BIV and SIV follow the same pattern: the raw long is stored and a
                        // formatted string is added.
                        long miv = itemTmp.GetOptValue("MIV");
                        long biv = itemTmp.GetOptValue("BIV");
                        long siv = itemTmp.GetOptValue("SIV");

                        retItem.MIV = miv;
                        retItem.BIV = biv;
                        retItem.SIV = siv;

                        retItem.MIVString = IVConvertToDisplay(1, miv, frac_IV, 0);
                        retItem.BIVString = IVConvertToDisplay(1, biv, frac_IV, 0);
                        retItem.SIVString = IVConvertToDisplay(1, siv, frac_IV, 0);

                        // The CRIV, CIIV, PRIV and PIIV values are likewise stored raw, with
                        // strings formatted below.
                        long criv1 = itemTmp.GetOptValue("CRIV1");
                        long criv2 = itemTmp.GetOptValue("CRIV2");

                        long ciiv1 = itemTmp.GetOptValue("CIIV1");
                        long ciiv2 = itemTmp.GetOptValue("CIIV2");
                        long ciiv3 = itemTmp.GetOptValue("CIIV3");

                        long priv1 = itemTmp.GetOptValue("PRIV1");
                        long priv2 = itemTmp.GetOptValue("PRIV2");

                        long piiv1 = itemTmp.GetOptValue("PIIV1");
                        long piiv2 = itemTmp.GetOptValue("PIIV2");
                        long piiv3 = itemTmp.GetOptValue("PIIV3");

                        retItem.CRIV1 = criv1;
                        retItem.CRIV2 = criv2;

                        retItem.CIIV1 = ciiv1;
                        retItem.CIIV2 = ciiv2;
                        retItem.CIIV3 = ciiv3;

                        retItem.PRIV1 = priv1;
                        retItem.PRIV2 = priv2;

                        retItem.PIIV1 = piiv1;
                        retItem.PIIV2 = piiv2;
                        retItem.PIIV3 = piiv3;




                        retItem.CRIV1String = IVConvertToDisplay(1, criv1, frac_IV, 0);
                        retItem.CRIV2String = IVConvertToDisplay(1, criv2, frac_IV, 0);

                        retItem.CIIV1String = IVConvertToDisplay(1, ciiv1, frac_IV, 0);
                        retItem.CIIV2String = IVConvertToDisplay(1, ciiv2, frac_IV, 0);
                        retItem.CIIV3String = IVConvertToDisplay(1, ciiv3, frac_IV, 0);

                        retItem.PRIV1String = IVConvertToDisplay(1, priv1, frac_IV, 0);
                        retItem.PRIV2String = IVConvertToDisplay(1, priv2, frac_IV, 0);

                        retItem.PIIV1String = IVConvertToDisplay(1, piiv1, frac_IV, 0);
                        retItem.PIIV2String = IVConvertToDisplay(1, piiv2, frac_IV, 0);
                        retItem.PIIV3String = IVConvertToDisplay(1, piiv3, frac_IV, 0);



                        // This sets the same last-point flag as in GetDayKData before the pooled
                        // item is released.
                        if (Index == tmpItem.ItemCount - 1)
                        {
                            retItem.IsLast = true;
                        }
                        ReleaseTechanicalAnalysisItem(itemTmp);
                        return retItem;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Builds one point of the daily put/call ratio series from the CallVol, PutVol, CallOI and
        /// PutOI option fields of the bar at Index. It returns null when the key is missing or a
        /// step throws; the error is logged.
        /// </summary>
        public VolData GetDayPCRatioData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                string sKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                lock (dict_dayPCRatio)
                {
                    if (dict_dayPCRatio.ContainsKey(sKey))
                    {
                        var tmpItem = dict_dayPCRatio[sKey];
                        TechanicalAnalysisItem itemTmp = GetTechanicalAnalysisItem();
                        tmpItem.GetItem(Index, itemTmp);
                        long callvol = itemTmp.GetOptValue("CallVol");
                        long putvol = itemTmp.GetOptValue("PutVol");
                        long calloi = itemTmp.GetOptValue("CallOI");
                        long putoi = itemTmp.GetOptValue("PutOI");
                        long ncallvol, nputvol, ncalloi, nputoi;
                        // Missing values (long.MinValue) are counted as 0, both for the stored
                        // properties and for the ratios.
                        ncallvol = (callvol == long.MinValue ? 0 : callvol);
                        nputvol = (putvol == long.MinValue ? 0 : putvol);
                        ncalloi = (calloi == long.MinValue ? 0 : calloi);
                        nputoi = (putoi == long.MinValue ? 0 : putoi);
                        decimal pcvolratio = 0;
                        // The ratio is put over call as a percentage. It stays 0 when call volume
                        // is zero or missing, which avoids dividing by zero. For example, put
                        // volume 300 and call volume 200 give 150. The open-interest ratio below
                        // works the same way.
                        if (ncallvol > 0)
                        {
                            pcvolratio = ((decimal)nputvol / (decimal)ncallvol * 100);
                        }
                        decimal pcoiratio = 0;
                        if (ncalloi > 0)
                        {
                            pcoiratio = ((decimal)nputoi / (decimal)ncalloi * 100);
                        }
                        VolData retItem = new VolData();
                        retItem.CloseString = TCoreConvertToDisplay(tmpItem.Symbol, itemTmp.Close);
                        retItem.Symbol = tmpItem.Symbol;
                        retItem.Close = itemTmp.Close;
                        retItem.Date = itemTmp.Date;
                        retItem.Time = itemTmp.Time;
                        retItem.ItemIndex = itemTmp.ItemIndex;
                        retItem.CallVol = ncallvol;
                        retItem.PutVol = nputvol;
                        retItem.CallOI = ncalloi;
                        retItem.PutOI = nputoi;
                        retItem.PCVolRatio = pcvolratio;
                        retItem.PCOIRatio = pcoiratio;
                        if (Index == tmpItem.ItemCount - 1)
                        {
                            retItem.IsLast = true;
                        }
                        ReleaseTechanicalAnalysisItem(itemTmp);
                        return retItem;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Builds one point of the daily Greeks series. It reads many named option fields for the
        /// bar at Index, scales some of them, and keeps others raw. It adds display strings, dollar
        /// values for straddle and ATV, and call/put skew from CPIVToCPSkew. It returns null when
        /// the key is missing or a step throws; the error is logged.
        /// </summary>
        public VolData GetDayGreeksData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                string sKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                lock (dict_dayGreeks)
                {
                    if (dict_dayGreeks.ContainsKey(sKey))
                    {
                        var tmpItem = dict_dayGreeks[sKey];
                        TechanicalAnalysisItem itemTmp = GetTechanicalAnalysisItem();
                        tmpItem.GetItem(Index, itemTmp);
                        long calld, putd, iv, ivOut, ctr, ptr, rctr, rptr, fiv, civ25f, piv25f, ds25d, dp25d, ds10d, dp10d, tv25d, pv25d, tv10d, pv10d, stdlvl, atv, straddleweight;
                        decimal dCallD, dPutD, dIV, dOutIV;
                        calld = itemTmp.GetOptValue("Calld");
                        putd = itemTmp.GetOptValue("Putd");
                        iv = itemTmp.GetOptValue("IV");
                        ivOut = itemTmp.GetOptValue("IVOut");
                        rctr = itemTmp.GetOptValue("RCTR");
                        rptr = itemTmp.GetOptValue("RPTR");
                        ctr = itemTmp.GetOptValue("CTR");
                        ptr = itemTmp.GetOptValue("PTR");
                        fiv = itemTmp.GetOptValue("FIV");
                        civ25f = itemTmp.GetOptValue("25FCIV");
                        piv25f = itemTmp.GetOptValue("25FPIV");
                        ds25d = itemTmp.GetOptValue("25DCStraddle");
                        dp25d = itemTmp.GetOptValue("25DPStraddle");
                        ds10d = itemTmp.GetOptValue("10DCStraddle");
                        dp10d = itemTmp.GetOptValue("10DPStraddle");
                        tv25d = itemTmp.GetOptValue("25DCTV");
                        pv25d = itemTmp.GetOptValue("25DPTV");
                        tv10d = itemTmp.GetOptValue("10DCTV");
                        pv10d = itemTmp.GetOptValue("10DPTV");
                        stdlvl = itemTmp.GetOptValue("Straddle");
                        atv = itemTmp.GetOptValue("ATV");
                        straddleweight = itemTmp.GetOptValue("StraddleWeight");
                        // CallD and PutD stay 0 unless the IV guard below passes.
                        dCallD = dPutD = dIV = dOutIV = 0;
                        // This uses the same fixed-point scaling and IVDisplayType percentage step
                        // as GetDayIvData.
                        dIV = (iv == long.MinValue ? 0 : ((decimal)iv / 10000000000));
                        if (_gobalSetting.IVDisplayType == 0)
                        {
                            dIV = dIV * 100;
                        }
                        // dIV is nonzero only when iv is neither 0 nor long.MinValue, so this
                        // guard keeps the raw division below from dividing by zero.
                        if (dIV != 0)
                        {
                            // CallD and PutD are the raw values divided by the raw IV, so the
                            // scale cancels. For example, calld 500,000,000 with iv 2,500,000,000
                            // gives 0.2. A missing calld gives decimal.MinValue, not 0.
                            dCallD = (calld == long.MinValue ? decimal.MinValue : (decimal)calld / iv);
                            dPutD = (putd == long.MinValue ? decimal.MinValue : (decimal)putd / iv);
                        }
                        dOutIV = (ivOut == long.MinValue ? 0 : ((decimal)ivOut / 10000000000));
                        if (_gobalSetting.IVDisplayType == 0)
                        {
                            dOutIV = dOutIV * 100;
                        }
                        string strCallD, strPutD, strIV, strCTR, strPTR, strRCTR, strRPTR, strFIV, str25fCiv, str25fPiv, tmp, strds25d, strdp25d, strds10d, strdp10d, strtv25d, strpv25d, strtv10d, strpv10d, strStraddle, strATV;
                        // Strings of this form scale by 10,000,000,000, multiply by 100, round to
                        // frac_IV places and format with that many decimals; a missing value shows
                        // "-". For example, calld 500,000,000 gives 5, shown as "5.00" when
                        // frac_IV is 2.
                        strCallD = calld == long.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round(((decimal)calld / 10000000000 * 100), frac_IV));
                        strPutD = putd == long.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round(((decimal)putd / 10000000000 * 100), frac_IV));
                        strIV = IVConvertToDisplay(1, iv, frac_IV, 0);
                        tmp = IVConvertToDisplay(1, ivOut, frac_IV, 0);
                        strCTR = ctr == long.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round(((decimal)ctr / 10000000000 * 100), frac_IV));
                        strPTR = ptr == long.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round(((decimal)ptr / 10000000000 * 100), frac_IV));
                        strRCTR = rctr == long.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round(((decimal)rctr / 10000000000 * 100), frac_IV));
                        strRPTR = rptr == long.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round(((decimal)rptr / 10000000000 * 100), frac_IV));
                        // FIV and the 25FCIV/25FPIV values use the shared IV formatter instead of
                        // the inline formatting.
                        strFIV = IVConvertToDisplay(1, fiv, frac_IV, 0);
                        str25fCiv = IVConvertToDisplay(1, civ25f, frac_IV, 0);
                        str25fPiv = IVConvertToDisplay(1, piv25f, frac_IV, 0);


                        var ticksize = GetTickSizeDigit(Symbol);
                        // The straddle values are formatted with the symbol's price formatter
                        // TCoreConvertToDisplay2, not as volatilities.
                        strds25d = TCoreConvertToDisplay2(Symbol, ds25d);
                        strdp25d = TCoreConvertToDisplay2(Symbol, dp25d);
                        strds10d = TCoreConvertToDisplay2(Symbol, ds10d);
                        strdp10d = TCoreConvertToDisplay2(Symbol, dp10d);

                        // The TV strings use the same scale-and-percent form as above but round to
                        // frac_TV places.
                        strtv25d = tv25d == long.MinValue ? "-" : string.Format("{0:F" + frac_TV + "}", Math.Round(((decimal)tv25d / 10000000000 * 100), frac_TV));
                        strpv25d = pv25d == long.MinValue ? "-" : string.Format("{0:F" + frac_TV + "}", Math.Round(((decimal)pv25d / 10000000000 * 100), frac_TV));
                        strtv10d = tv10d == long.MinValue ? "-" : string.Format("{0:F" + frac_TV + "}", Math.Round(((decimal)tv10d / 10000000000 * 100), frac_TV));
                        strpv10d = pv10d == long.MinValue ? "-" : string.Format("{0:F" + frac_TV + "}", Math.Round(((decimal)pv10d / 10000000000 * 100), frac_TV));

                        strStraddle = TCoreConvertToDisplay2(Symbol, stdlvl);
                        // Unlike the TV strings, ATV is not multiplied by 100. For example, atv
                        // 12,000,000,000 shows as "1.20" when frac_TV is 2.
                        strATV = atv == long.MinValue ? "-" : string.Format("{0:F" + frac_TV + "}", Math.Round(((decimal)atv / 10000000000), frac_TV));

                        VolData retItem = new VolData();
                        // The numeric properties from here to ATV are stored raw and unscaled, as
                        // read from GetOptValue. The scaled forms exist only in the strings.
                        retItem.CloseString = TCoreConvertToDisplay(tmpItem.Symbol, itemTmp.Close);
                        retItem.Symbol = tmpItem.Symbol;
                        retItem.Close = itemTmp.Close;
                        retItem.Date = itemTmp.Date;
                        retItem.Time = itemTmp.Time;
                        retItem.ItemIndex = itemTmp.ItemIndex;
                        retItem.CallD = dCallD;
                        retItem.PutD = dPutD;
                        retItem.IV = dIV;
                        retItem.IVOut = dOutIV;
                        retItem.CTR = ctr;
                        retItem.PTR = ptr;
                        retItem.RCTR = rctr;
                        retItem.RPTR = rptr;
                        retItem.FIV = fiv;
                        retItem.D25FCIV = civ25f;
                        retItem.D25FPIV = piv25f;
                        retItem.D25CStraddle = ds25d;
                        retItem.D25PStraddle = dp25d;
                        retItem.D10CStraddle = ds10d;
                        retItem.D10PStraddle = dp10d;
                        retItem.D25CTV = tv25d;
                        retItem.D25PTV = pv25d;
                        retItem.D10CTV = tv10d;
                        retItem.D10PTV = pv10d;
                        retItem.Straddle = stdlvl;
                        retItem.ATV = atv;
                        retItem.CallDString = strCallD;
                        retItem.PutDString = strPutD;
                        retItem.IVString = strIV;
                        retItem.CTRString = strCTR;
                        retItem.PTRString = strPTR;
                        retItem.RCTRString = strRCTR;
                        retItem.RPTRString = strRPTR;
                        retItem.FIVString = strFIV;
                        retItem.D25FCIVString = str25fCiv;
                        retItem.D25FPIVString = str25fPiv;
                        retItem.D25CStraddleString = strds25d;
                        retItem.D25PStraddleString = strdp25d;
                        retItem.D10CStraddleString = strds10d;
                        retItem.D10PStraddleString = strdp10d;
                        retItem.D25CTVString = strtv25d;
                        retItem.D25PTVString = strpv25d;
                        retItem.D10CTVString = strtv10d;
                        retItem.D10PTVString = strpv10d;
                        retItem.StraddleString = strStraddle;
                        retItem.ATVString = strATV;
                        // The dollar value is the scaled level times the raw weight. For example,
                        // stdlvl 12,000,000,000 gives 1.2, and with weight 50 the product is 60.
                        // It shows "-" if either input is missing.
                        retItem.StraddleDollarString = (stdlvl == long.MinValue || straddleweight == long.MinValue ? "-" : GreeksConvertToDisplay(7, 0, 0, ((decimal)stdlvl / 10000000000) * straddleweight));
                        retItem.ATVDollarString = (atv == long.MinValue || straddleweight == long.MinValue ? "-" : GreeksConvertToDisplay(7, 0, 0, ((decimal)atv / 10000000000) * straddleweight));
                        long skew;
                        string strSkew;
                        // Skew is derived from the raw call value and raw IV, and then from the
                        // put value and raw IV. The same out variables are reused for both, so
                        // each result is copied to retItem before the second call.
                        CPIVToCPSkew(calld, iv, out strSkew, out skew);
                        retItem.CSkew = skew;
                        retItem.CSkewString = strSkew;
                        CPIVToCPSkew(putd, iv, out strSkew, out skew);
                        retItem.PSkew = skew;
                        retItem.PSkewString = strSkew;

                        // These IV fields follow the same raw-plus-string pattern as in
                        // GetDayIvData.
                        long miv = itemTmp.GetOptValue("MIV");
                        long biv = itemTmp.GetOptValue("BIV");
                        long siv = itemTmp.GetOptValue("SIV");
                        retItem.MIV = miv;
                        retItem.BIV = biv;
                        retItem.SIV = siv;
                        retItem.MIVString = IVConvertToDisplay(1, miv, frac_IV, 0);
                        retItem.BIVString = IVConvertToDisplay(1, biv, frac_IV, 0);
                        retItem.SIVString = IVConvertToDisplay(1, siv, frac_IV, 0);

                        long criv1 = itemTmp.GetOptValue("CRIV1");
                        long criv2 = itemTmp.GetOptValue("CRIV2");

                        long ciiv1 = itemTmp.GetOptValue("CIIV1");
                        long ciiv2 = itemTmp.GetOptValue("CIIV2");
                        long ciiv3 = itemTmp.GetOptValue("CIIV3");

                        long priv1 = itemTmp.GetOptValue("PRIV1");
                        long priv2 = itemTmp.GetOptValue("PRIV2");

                        long piiv1 = itemTmp.GetOptValue("PIIV1");
                        long piiv2 = itemTmp.GetOptValue("PIIV2");
                        long piiv3 = itemTmp.GetOptValue("PIIV3");

                        retItem.CRIV1 = criv1;
                        retItem.CRIV2 = criv2;

                        retItem.CIIV1 = ciiv1;
                        retItem.CIIV2 = ciiv2;
                        retItem.CIIV3 = ciiv3;

                        retItem.PRIV1 = priv1;
                        retItem.PRIV2 = priv2;

                        retItem.PIIV1 = piiv1;
                        retItem.PIIV2 = piiv2;
                        retItem.PIIV3 = piiv3;




                        retItem.CRIV1String = IVConvertToDisplay(1, criv1, frac_IV, 0);
                        retItem.CRIV2String = IVConvertToDisplay(1, criv2, frac_IV, 0);

                        retItem.CIIV1String = IVConvertToDisplay(1, ciiv1, frac_IV, 0);
                        retItem.CIIV2String = IVConvertToDisplay(1, ciiv2, frac_IV, 0);
                        retItem.CIIV3String = IVConvertToDisplay(1, ciiv3, frac_IV, 0);

                        retItem.PRIV1String = IVConvertToDisplay(1, priv1, frac_IV, 0);
                        retItem.PRIV2String = IVConvertToDisplay(1, priv2, frac_IV, 0);

                        retItem.PIIV1String = IVConvertToDisplay(1, piiv1, frac_IV, 0);
                        retItem.PIIV2String = IVConvertToDisplay(1, piiv2, frac_IV, 0);
                        retItem.PIIV3String = IVConvertToDisplay(1, piiv3, frac_IV, 0);




                        // The last-point flag is set as in the other daily getters. The pooled
                        // item is released only after every field has been read from it.
                        if (Index == tmpItem.ItemCount - 1)
                        {
                            retItem.IsLast = true;
                        }
                        ReleaseTechanicalAnalysisItem(itemTmp);
                        return retItem;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
        #endregion IQuoteService members
        #endregion Daily Greeks
    }

}
