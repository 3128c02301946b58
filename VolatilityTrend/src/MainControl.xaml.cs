/*
 * Part of the MainControl widget. When a symbol classification is chosen, it rebuilds one row per
 * month and one row per adjacent month pair, restores their thresholds from a '|'-separated config
 * string, and subscribes Volatility greeks for each month's underlying and each pair's F2 spread
 * symbol. MonthSettingDataUpdate and CrossMonthSettingDataUpdate then recolor those rows against
 * the thresholds and call WriteUserSetting. Month rows and their settings share the month text as
 * key. Pair rows use front month concatenated with behind month, which is also what GetSymbolMonth
 * yields for an F2 symbol. The symbol helpers split on '.' and cache each result in their own
 * dictionary.
 */
using I4Framework;
using static I4Framework.Define;
using Prism.Events;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;

namespace VolatilityTrend
{
  /// <summary>
  /// MainControl.xaml 的互動邏輯
  /// </summary>
  public partial class MainControl : Puzzle.Predefine.Domains.Widget, INotifyPropertyChanged
  {
    /// <summary>
    /// Recolors the Call and Put cells of every month row by comparing d/IV ratios with the month's
    /// stored up and down percentages. Green means above up, red means below down, and anything
    /// else is neutral. Rows with no entry in dic_Month2MonthSettingData are reset to neutral.
    /// </summary>
    public void MonthSettingDataUpdate()
    {
      try
      {
        foreach (MonthData oXMonthData in this.monthAnalysisGrid.Collection_MonthData)
        {
          string strMonth = oXMonthData.strMonth;
          if (dic_Month2MonthSettingData.ContainsKey(strMonth))
          {
            decimal decIV = oXMonthData.decIV;
            decimal _decCallD = oXMonthData.decCalld;
            decimal _decPutD = oXMonthData.decPutd;

            decimal _decCallFormular = 0.0m;
            decimal _decPutFormular = 0.0m;
            // long.MinValue marks a missing value. With a zero or missing IV the ratios stay 0 and
            // the division is skipped.
            if (decIV != 0.0m && decIV != long.MinValue)
            {
              _decCallFormular = _decCallD / decIV;
              _decPutFormular = _decPutD / decIV;
            }

            double douCallFormular = 0;
            // The decimal ratio reaches double through its text form; if parsing fails, the value
            // stays 0.
            double.TryParse(_decCallFormular.ToString(), out douCallFormular);
            double douPutFormular = 0;
            double.TryParse(_decPutFormular.ToString(), out douPutFormular);

            #region Call_比較列

            double douUpCallFormular;
            double.TryParse(dic_Month2MonthSettingData[strMonth].strCalldUp, out douUpCallFormular);
            // Thresholds are stored as percentages. For example, strCalldUp "8" becomes 0.08, and
            // decCalld 2 over decIV 20 gives 0.1, which is greater, so the cell turns green.
            // Threshold text that fails to parse gives 0.
            douUpCallFormular = douUpCallFormular / 100;
            double douDownCallFormular;
            double.TryParse(dic_Month2MonthSettingData[strMonth].strCalldDown, out douDownCallFormular);
            douDownCallFormular = douDownCallFormular / 100;

            // The sentinel test must come first. A missing IV leaves the ratio at 0, which would
            // otherwise fall below a positive down threshold and show red.
            if (oXMonthData.decIV == long.MinValue || oXMonthData.decCalld == long.MinValue)
            {
              oXMonthData.SGBCallBackGround = BackTrensolidColorBrush;
              oXMonthData.SGBCallForeGround = ForeNormalsolidColorBrush;
            }
            else if (douCallFormular > douUpCallFormular)
            {
              oXMonthData.SGBCallBackGround = BackGreensolidColorBrush;
              oXMonthData.SGBCallForeGround = ForeWhitesolidColorBrush;
            }
            else if (douCallFormular < douDownCallFormular)
            {
              oXMonthData.SGBCallBackGround = BackRedsolidColorBrush;
              oXMonthData.SGBCallForeGround = ForeWhitesolidColorBrush;
            }
            else
            {
              oXMonthData.SGBCallBackGround = BackTrensolidColorBrush;
              oXMonthData.SGBCallForeGround = ForeNormalsolidColorBrush;
            }

            #endregion

            #region Put_比較列

            // The call threshold variables are reused here to hold the Put up and down values,
            // again divided by 100.
            double.TryParse(dic_Month2MonthSettingData[strMonth].strPutdUp, out douUpCallFormular);
            douUpCallFormular = douUpCallFormular / 100;
            double.TryParse(dic_Month2MonthSettingData[strMonth].strPutdDown, out douDownCallFormular);
            douDownCallFormular = douDownCallFormular / 100;
            if (oXMonthData.decIV == long.MinValue || oXMonthData.decPutd == long.MinValue)
            {
              oXMonthData.SGBPutBackGround = BackTrensolidColorBrush;
              oXMonthData.SGBPutForeGround = ForeNormalsolidColorBrush;
            }
            else if (douPutFormular > douUpCallFormular)
            {
              oXMonthData.SGBPutBackGround = BackGreensolidColorBrush;
              oXMonthData.SGBPutForeGround = ForeWhitesolidColorBrush;
            }
            else if (douPutFormular < douDownCallFormular)
            {
              oXMonthData.SGBPutBackGround = BackRedsolidColorBrush;
              oXMonthData.SGBPutForeGround = ForeWhitesolidColorBrush;
            }
            else
            {
              oXMonthData.SGBPutBackGround = BackTrensolidColorBrush;
              oXMonthData.SGBPutForeGround = ForeNormalsolidColorBrush;
            }

            #endregion
          }
          else
          {
            oXMonthData.SGBCallBackGround = BackTrensolidColorBrush;
            oXMonthData.SGBCallForeGround = ForeNormalsolidColorBrush;

            oXMonthData.SGBPutBackGround = BackTrensolidColorBrush;
            oXMonthData.SGBPutForeGround = ForeNormalsolidColorBrush;
          }
        }
         // Reached only when the whole loop finishes without throwing; an exception skips it and
         // is logged.
         WriteUserSetting();
      }
      catch (Exception ex)
      {
        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }

    }
      
   

    /// <summary>
    /// Re-enables the month button on the cross-month grid once the cross-month settings window
    /// becomes hidden.
    /// </summary>
    private void crossMonthSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      try
      {
        if (crossMonthSettingWindow.Visibility == Visibility.Hidden)
        {
          xMonthAnalysisGrid.SetbtnMonthEnable(true);
        }
      }
      catch (Exception ex)
      {
        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// 跨月設置值
    /// </summary>
    public void CrossMonthSettingDataUpdate()
    {
      try
      {
        // Recolors each adjacent-month pair row and sets its strategy text from the pair's IV
        // up/down thresholds. Unlike the month thresholds, these are compared as entered, without
        // dividing by 100.
        foreach (CrossMonthData oCrossMonthData in this.xMonthAnalysisGrid.Collection_CrossMonthData)
        {
          // Same front+behind concatenation used as the key when the pairs are built in
          // GetSymbolClassifications.
          string _Month = oCrossMonthData.strForntMonth + oCrossMonthData.strBehindMonth;
          if (dic_Month2CrossMonthSettingData.ContainsKey(_Month))
          {
            double decIV = 0;
            double.TryParse(oCrossMonthData.decIV.ToString(), out decIV);
           

            double dbbdIVValue = 0;
            double.TryParse(dic_Month2CrossMonthSettingData[_Month].strIVUp, out dbbdIVValue);

            double dbssIVValue = 0;
            double.TryParse(dic_Month2CrossMonthSettingData[_Month].strIVDown, out dbssIVValue);
            // A missing pair IV shows neutral with strategy "-", whatever the thresholds are.
            if (oCrossMonthData.decIV == long.MinValue)
            {
              oCrossMonthData.SGBIVBackGround = BackTrensolidColorBrush;
              oCrossMonthData.SGBIVForeGround = ForeNormalsolidColorBrush;

              oCrossMonthData.SGBStrategyBackGround = BackTrensolidColorBrush;
              oCrossMonthData.SGBStrategyForeGround = ForeWhitesolidColorBrush;
              oCrossMonthData.strStrategy = "-";
            }
            else if (decIV > dbbdIVValue)
            {
              oCrossMonthData.SGBIVBackGround = BackRedsolidColorBrush;
              oCrossMonthData.SGBIVForeGround = ForeWhitesolidColorBrush;

              oCrossMonthData.SGBStrategyBackGround = BackRedsolidColorBrush;
              oCrossMonthData.SGBStrategyForeGround = ForeWhitesolidColorBrush;
              oCrossMonthData.strStrategy = strBuy + oCrossMonthData.strForntMonth + "，" + strSell + oCrossMonthData.strBehindMonth;
            }
            else if (decIV < dbssIVValue)
            {
              oCrossMonthData.SGBIVBackGround = BackGreensolidColorBrush;
              oCrossMonthData.SGBIVForeGround = ForeWhitesolidColorBrush;

              oCrossMonthData.SGBStrategyBackGround = BackGreensolidColorBrush;
              oCrossMonthData.SGBStrategyForeGround = ForeWhitesolidColorBrush;
              oCrossMonthData.strStrategy = strBuy + oCrossMonthData.strBehindMonth + "，" + strSell + oCrossMonthData.strForntMonth;
            }
            else
            {
              oCrossMonthData.SGBIVBackGround = BackTrensolidColorBrush;
              oCrossMonthData.SGBIVForeGround = ForeNormalsolidColorBrush;

              oCrossMonthData.SGBStrategyBackGround = BackTrensolidColorBrush;
              // The strategy foreground is white in every branch, including the neutral ones.
              oCrossMonthData.SGBStrategyForeGround = ForeWhitesolidColorBrush;
              oCrossMonthData.strStrategy = "-";
            }

          }
          else
          {
            oCrossMonthData.SGBIVBackGround = BackTrensolidColorBrush;
            oCrossMonthData.SGBIVForeGround = ForeNormalsolidColorBrush;
            oCrossMonthData.SGBStrategyBackGround = BackTrensolidColorBrush;
            oCrossMonthData.SGBStrategyForeGround = ForeWhitesolidColorBrush;
            oCrossMonthData.strStrategy = "-";
          }
        }
        WriteUserSetting();
      }
      catch (Exception ex)
      {
        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// Swallows mouse presses on a toggle that is already checked, so a click cannot uncheck it. A
    /// sender that is not a ToggleButton throws, and the exception is logged.
    /// </summary>
    private void TBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if ((sender as ToggleButton).IsChecked == true)
        {
          e.Handled = true;
        }
      }
      catch (Exception ex)
      {
        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// 流程開始
    /// </summary>
    /// <param name="classTypeInfo"></param>
    public void GetSymbolClassifications(ClassTypeInfo classTypeInfo)
    {

      try
      {
        // Stops the month-change timer and drops queued changes so nothing from the old
        // classification is applied during the rebuild.
        if (ChamgeMonthDataTimer.IsEnabled)
        {
          ChamgeMonthDataTimer.Stop();
        }
        Stack_ChangeMonthData.Clear();


        // Builds the key into dic_Param2Param as "exchangeCode,classificationCode". classTypeInfo
        // and its ExchangeInfo must cast to ClassificationsGroupInfo; otherwise this block logs
        // and the rest of its cleanup is skipped.
        query_key = ((ClassificationsGroupInfo)classTypeInfo.ExchangeInfo).Code + "," + ((ClassificationsGroupInfo)classTypeInfo).Code;
        // Drops every Volatility subscription from the previous classification before any new ones
        // are made.
        foreach (string strSymbol in list_SubVolatility)
        {
          _quoteServices.UnSubGreeks(strSymbol, "Volatility");
        }
        list_SubVolatility.Clear();


        UnSubnInit();
        InitLine();
        InitLineLast(100);

        // Clears the rows, settings collections and lookup dictionaries so they can be rebuilt
        // from the new month list.
        this.monthAnalysisGrid.Collection_MonthData.Clear();
        this.xMonthAnalysisGrid.Collection_CrossMonthData.Clear();
        dic_Month2CrossMonthSettingData.Clear();
        crossMonthSettingWindow.Collection_CrossMonthSettingData.Clear(); 
        monthSettingWindow.Collection_MonthSettingData.Clear();
        dic_Month2MonthSettingData.Clear();



      }
      catch (Exception ex)
      {
        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }

      // A separate try, so the rebuild still runs even if the cleanup above failed.
      try
      {
        int idx = 0;
        list_tmpMonth = new List<string>();
        foreach (string strMonth in classTypeInfo.MonthList)
        {
          // Months whose text starts with "HOT", in any case, are excluded from rows and pairs.
          if (!strMonth.ToUpper().StartsWith("HOT"))
          {
            list_tmpMonth.Add(strMonth);
            list_month.Add(strMonth);
            // Symbols are assigned to a month by substring match, and to a bag by containing ".C."
            // or ".P.". The subscription steps below read only dic_Month2PutSymbolList.
            IEnumerable<SymbolInfoBase> IE = classTypeInfo.SymbolInfoHashSet.Where(p => p.Symbol.Contains(strMonth));
            ConcurrentBag<string> cbag_PutSymbols = new ConcurrentBag<string>();
            ConcurrentBag<string> cbag_CallSymbols = new ConcurrentBag<string>();
            foreach (SymbolInfoBase oX in IE)
            {
              if (oX.Symbol.Contains(".C."))
              {
                cbag_CallSymbols.Add(oX.Symbol);
              }
              if (oX.Symbol.Contains(".P."))
              {
                cbag_PutSymbols.Add(oX.Symbol);
              }
            }
            dic_Month2CallSymbolList[strMonth] = cbag_PutSymbols;
            dic_Month2PutSymbolList[strMonth] = cbag_CallSymbols;
          }
        }
        // Takes the underlyings from the first symbol, in hash-set enumeration order, that
        // contains the HOT code between dots.
        foreach (SymbolInfoBase oX in classTypeInfo.SymbolInfoHashSet)
        {
          if (oX.Symbol.Contains("." + classTypeInfo.HOT + "."))
          {
            m_strHotUnderlyingSymbol_F = TCoreAPI.Util.GetUnderlying_F(oX.Symbol);
            m_strUnderlyingSymbol = TCoreAPI.Util.GetUnderlying(oX.Symbol);
            I4Framework.Func.SystemLogger(LogStatus.Info, this, "HotUnderlyingSymbol_F:" + m_strHotUnderlyingSymbol_F + ", UnderlyingSymbol:" + m_strUnderlyingSymbol);
            break;
          }
        }

        // Creates one grid row and one settings entry per month, in MonthList order, with the
        // settings keyed by the month text.
        foreach (string strXMonth in list_tmpMonth.ToList())
        {
          MonthData oXMonthData = new MonthData();
          oXMonthData.strMonth = strXMonth;
          this.monthAnalysisGrid.Collection_MonthData.Add(oXMonthData);

          MonthSettingData oXMonthSettingData = new MonthSettingData();
          oXMonthSettingData.strMonth = strXMonth;
          dic_Month2MonthSettingData[strXMonth] = oXMonthSettingData;
          monthSettingWindow.Collection_MonthSettingData.Add(oXMonthSettingData);
        }

        // Marks the first row whose month text occurs in classTypeInfo.HOT. idx stays 0 when no
        // row matches.
        for (int j = 0; j < this.monthAnalysisGrid.Collection_MonthData.Count; j++)
        {
          if (classTypeInfo.HOT.Contains(this.monthAnalysisGrid.Collection_MonthData[j].strMonth))
          {
            this.monthAnalysisGrid.Collection_MonthData[j].IsHot = true;
            idx = j;
            break;
          }
        }

        // Restores the previously selected show-month when it still exists; otherwise selects the
        // hot row, or row 0 if no row is hot.
        int index = this.monthAnalysisGrid.Collection_MonthData.IndexOf(monthAnalysisGrid.Collection_MonthData.Where(X => X.strShowMonth == _SelectionMonth).FirstOrDefault());
        if (index == -1)
        {
          index = idx;
        }
        this.monthAnalysisGrid.Month_DataGrid.SelectedIndex = index;

        // With n months, this makes n-1 pairs of neighbours in list order.
        for (int j = 0; j < list_tmpMonth.Count - 1; j++)
        {
          int _index = j + 1;
          CrossMonthData oXCrossMonthData = new CrossMonthData();
          oXCrossMonthData.strForntMonth = list_tmpMonth[j];
          oXCrossMonthData.strBehindMonth = list_tmpMonth[_index];
          // Label uses characters 5–6 of each month text. For example, "202406" and "202407" give
          // "F(06月/07月)". Month text shorter than six characters throws here and abandons the rest
          // of the rebuild.
          oXCrossMonthData.strCrossMonth = "F(" + list_tmpMonth[j].Substring(4, 2) + "月/" + list_tmpMonth[_index].Substring(4, 2) + "月)";

          CrossMonthSettingData oXCrossMonthSettingData = new CrossMonthSettingData();
          oXCrossMonthSettingData.strForntMonth = list_tmpMonth[j];
          oXCrossMonthSettingData.strBehindMonth = list_tmpMonth[_index];
          oXCrossMonthSettingData.strCrossMonth = "F(" + list_tmpMonth[j].Substring(4, 2) + "月/" + list_tmpMonth[_index].Substring(4, 2) + "月)";
          dic_Month2CrossMonthSettingData[list_tmpMonth[j] + list_tmpMonth[_index]] = oXCrossMonthSettingData;
          crossMonthSettingWindow.Collection_CrossMonthSettingData.Add(oXCrossMonthSettingData);
          this.xMonthAnalysisGrid.Collection_CrossMonthData.Add(oXCrossMonthData);
        }


        #region Time
        // Stored config layout is IV thresholds|Call defaults|Put defaults. Parts that are absent
        // leave strIVThreshold, strCallDefault and strPutDefault holding their earlier values.
        if (dic_Param2Param.ContainsKey(query_key))
        {
          try
          {
            string sConfigSetting = dic_Param2Param[query_key];
            // Split always returns at least one element, so the IV part is always assigned.
            if (sConfigSetting.Split('|').Length >= 1)
            {
              strIVThreshold = sConfigSetting.Split('|')[0];
            }
            if (sConfigSetting.Split('|').Length >= 2)
            {
              strCallDefault = sConfigSetting.Split('|')[1];
            }
            if (sConfigSetting.Split('|').Length >= 3)
            {
              strPutDefault = sConfigSetting.Split('|')[2];
            }
            #region 月份設置相關

            string strCallValue = strCallDefault.Replace("Call:", "");
            string strPutValue = strPutDefault.Replace("Put:", "");

            // Entries look like month@up#down separated by ';'. The Put entry at the same index as
            // the Call entry is applied to that Call entry's month.
            string[] strArrCallDefault = strCallValue.Split(';');
            string[] strArrPutDefault = strPutValue.Split(';');
            for (int j = 0; j < strArrCallDefault.Length; j++)
            {
              if (strArrCallDefault[j] != "")
              {
                try
                {
                  foreach (MonthSettingData oXMonthSettingData in monthSettingWindow.Collection_MonthSettingData)
                  {
                    // Applies the entry to the first settings row with that month. Entries for
                    // months not in the list change nothing.
                    if (oXMonthSettingData.strMonth == strArrCallDefault[j].Split('@')[0])
                    {
                      if (strArrCallDefault[j].Split('@')[1] != "")
                      {
                        oXMonthSettingData.strCalldUp = strArrCallDefault[j].Split('@')[1].Split('#')[0];
                        oXMonthSettingData.strCalldDown = strArrCallDefault[j].Split('@')[1].Split('#')[1];
                      }
                      // A missing Put entry at this index, or an entry without '@' or '#', throws.
                      // The inner catch logs it and moves on to the next entry.
                      if (strArrPutDefault[j].Split('@')[1] != "")
                      {
                        oXMonthSettingData.strPutdUp = strArrPutDefault[j].Split('@')[1].Split('#')[0];
                        oXMonthSettingData.strPutdDown = strArrPutDefault[j].Split('@')[1].Split('#')[1];
                      }
                      break;
                    }
                  }
                }
                catch (Exception ex)
                {
                  I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
              }
            }


            #endregion

            #region IV相關

            // IV entries look like frontbehind@up#down. The key before '@' must equal the
            // concatenated pair key built above.
            string[] strArrIVThreshold = strIVThreshold.Replace("IV:", "").Split(';');
            for (int j = 0; j < strArrIVThreshold.Length; j++)
            {
              if (strArrIVThreshold[j] != "")
              {
                try
                {
                  string strCrossMonth = strArrIVThreshold[j].Split('@')[0];
                  if (strArrIVThreshold[j].Split('@')[1] != "")
                  {
                    string strIVbd = strArrIVThreshold[j].Split('@')[1].Split('#')[0];
                    string strIVss = strArrIVThreshold[j].Split('@')[1].Split('#')[1];

                    // IV entries for pairs not in the current month list are ignored.
                    if (dic_Month2CrossMonthSettingData.ContainsKey(strCrossMonth))
                    {
                      dic_Month2CrossMonthSettingData[strCrossMonth].strIVUp = strIVbd;
                      dic_Month2CrossMonthSettingData[strCrossMonth].strIVDown = strIVss;
                    }
                  }
                }
                catch (Exception ex)
                {
                  I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
              }
            }


            #endregion
          }
          catch (Exception ex)
          {
            // WriteUserSetting is called whether the config was missing or failed part-way through
            // parsing.
            WriteUserSetting();
            I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
          }
        }
        else
        {
          WriteUserSetting();
        }


        #endregion



        #region 設置訂閱數值

        // Subscribes one F2 spread symbol per adjacent pair. It is built from the front month's
        // underlying, taken from the first symbol in its bag; "TC.S." underlyings use the _F form
        // instead.
        for (int j = 0; j < list_tmpMonth.Count - 1; j++)
        {
          int _index = j + 1;
          string strSymbol = "";
          if (dic_Month2PutSymbolList.ContainsKey(list_tmpMonth[j]))
          {
            foreach (string strpsymbol in dic_Month2PutSymbolList[list_tmpMonth[j]].ToList())
            {
              strSymbol = TCoreAPI.Util.GetUnderlying(strpsymbol);
              if (!strSymbol.StartsWith("TC.S."))
              {
                break;
              }
              else
              {
                strSymbol = TCoreAPI.Util.GetUnderlying_F(strpsymbol);
                break;
              }

            }
          }


          // When the front month has no bag, strSymbol stays empty and GetF2Symbol returns an
          // empty string.
          string strF2Symbol = GetF2Symbol(strSymbol, list_tmpMonth[j], list_tmpMonth[_index]);
          if (!list_SubVolatility.Contains(strF2Symbol))
          {
            _quoteServices.SubGreeks(strF2Symbol, "Volatility");
            list_SubVolatility.Add(strF2Symbol);
          }
        }
        // For each month, only the first symbol in its bag is used. Both branches below end the
        // inner loop after that symbol.
        foreach (string strXMonth in list_tmpMonth.ToList())
        {
          if (dic_Month2PutSymbolList.ContainsKey(strXMonth))
          {
            foreach (string strpsymbol in dic_Month2PutSymbolList[strXMonth].ToList())
            {
              string Underlying = TCoreAPI.Util.GetUnderlying(strpsymbol);
              string strEditSymbol;

              if (!Underlying.StartsWith("TC.S."))
              {
                strEditSymbol = "";
                if (Underlying != "")
                {
                  string[] strUnderlying = Underlying.Split('.');
                  string strOldUnderlying;
                  string strNewUnderlying;
                  // Underlyings with more than three dot-parts get "U_" put before the third part;
                  // Replace affects every occurrence of that text. For example, "A.B.C.D" becomes
                  // "A.B.U_C.D".
                  if (strUnderlying.Length > 3)
                  {
                    strOldUnderlying = strUnderlying[2];
                    strNewUnderlying = "U_" + strOldUnderlying;
                    strEditSymbol = Underlying.Replace(strOldUnderlying, strNewUnderlying);
                  }
                }
                EditSpread(strEditSymbol, Underlying);
                // list_SubVolatility stops the same underlying from being subscribed twice when
                // several months share it.
                if (list_SubVolatility.Contains(Underlying))
                {
                  break;
                }
                else
                {
                  _quoteServices.SubGreeks(Underlying, "Volatility");
                  list_SubVolatility.Add(Underlying);
                }
              }
              else
              {
                // For "TC.S." underlyings, the _F form is both passed to EditSpread and
                // subscribed.
                string Underlying_F = TCoreAPI.Util.GetUnderlying_F(strpsymbol);
                EditSpread(Underlying_F, Underlying);
                if (list_SubVolatility.Contains(Underlying_F))
                {
                  break;
                }
                else
                {
                  _quoteServices.SubGreeks(Underlying_F, "Volatility");
                  list_SubVolatility.Add(Underlying_F);
                }
              }
              break;

            }
          }
        }
        #endregion
      }
      catch (Exception ex)
      {
        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }

    }

    /// <summary>
    /// 根據檔次顯示月份
    /// </summary>
    /// <param name="strSymbol"></param>
    /// <returns></returns>
    private string GetSymbolMonth(string strSymbol)
    {
      // Returns the month part of a symbol and caches it in dic_Symbol2Month. Plain symbols give
      // their fifth dot-part; a symbol containing "F2" anywhere gives both months joined.
      string strRtn = "";
      if (dic_Symbol2Month.ContainsKey(strSymbol))
      {
        strRtn = dic_Symbol2Month[strSymbol];
      }
      else
      {
        try
        {
          if (!strSymbol.Contains("F2"))
          {
            string[] result = strSymbol.Split('.');
            if (result.Length > 4)
            {
              strRtn = result[4];
            }
          }
          else
          {
            string[] result = strSymbol.Split('.');
            if (result.Length > 4)
            {
              // For example, "TC.F2.C.D.M1^D.M2" splits into six parts and gives "M1M2", the same
              // front+behind key used for pair rows. An F2 symbol with only five parts throws
              // here.
              strRtn = result[4].Split('^')[0] + result[5];
            }
          }

          // Cached only when no exception occurs, so a symbol that failed is parsed again on its
          // next call and returns "".
          dic_Symbol2Month[strSymbol] = strRtn;
        }
        catch (Exception ex)
        {
          I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
        }
      }
      return strRtn;
    }
    /// <summary>
    /// 根據來換算顯示到UI用
    /// </summary>
    /// <param name="strSymbol"></param>
    /// <returns></returns>
    private string GetSymbolShowMonth(string strSymbol)
    {
      // Display form of the month, cached in dic_Symbol2ShowMonth. Symbols containing "F2" cache
      // "".
      string strRtn = "";
      if (dic_Symbol2ShowMonth.ContainsKey(strSymbol))
      {
        strRtn = dic_Symbol2ShowMonth[strSymbol];
      }
      else
      {
        try
        {
          if (!strSymbol.Contains("F2"))
          {
            string[] result = strSymbol.Split('.');
            if (result.Length > 4)
            {
              // Drops the first two characters of the fifth part; for example, "202406" becomes
              // "2406". A part shorter than two characters throws and is not cached.
              strRtn = result[4].Remove(0, 2);
            }
          }

          dic_Symbol2ShowMonth[strSymbol] = strRtn;
        }
        catch (Exception ex)
        {
          I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
        }
      }
      return strRtn;
    }


    private string GetSymbolExchange(string strSymbol)
    {
      // Third dot-part of the symbol, or "" when it has fewer than three parts; both results are
      // cached.
      string strRtn = "";
      if (dic_Symbol2Exchange.ContainsKey(strSymbol))
      {
        strRtn = dic_Symbol2Exchange[strSymbol];
      }
      else
      {
        try
        {
          string[] result = strSymbol.Split('.');
          if (result.Length >= 3)
          {
            strRtn = result[2];
          }

          dic_Symbol2Exchange[strSymbol] = strRtn;
        }
        catch (Exception ex)
        {
          I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
        }
      }
      return strRtn;
    }

    /// <summary>
    /// Builds the F2 spread symbol for a pair of months from an underlying with at least five
    /// dot-parts, and caches it by underlying+month+month2.
    /// </summary>
    private string GetF2Symbol(string strSymbol, string month, string month2)
    {
      string strRtn = "";
      if (dic_UnderlyingNMonth2F2Symbol.ContainsKey(strSymbol + month + month2))
      {
        strRtn = dic_UnderlyingNMonth2F2Symbol[strSymbol + month + month2];
      }
      else
      {
        try
        {
          string[] strSymbolParts = strSymbol.Split('.');
          if (strSymbolParts.Length > 4)
          {
            // For example, "A.B.C.D.E" with months m1 and m2 gives "TC.F2.C.D.m1^D.m2".
            strRtn = "TC.F2." + strSymbolParts[2] + "." + strSymbolParts[3] + "." + month + "^" + strSymbolParts[3] + "." + month2;
          }

          // Too-short input caches "" as well, so later calls with the same arguments return "" at
          // once.
          dic_UnderlyingNMonth2F2Symbol[strSymbol + month + month2] = strRtn;
        }
        catch (Exception ex)
        {
          I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
        }
      }
      return strRtn;
    }
  }
}
