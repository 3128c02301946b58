/*
 * Assigns colors to chart series from color groups read from GlobalSeriesColor.ini beside the
 * entry assembly. The constructor reads the groups, then DistributeColor maps each month, its
 * -Call and -Put keys and Target to colors of the selected group; SetGroup and SetMonths rebuild
 * that map under a lock. GetColor first tries a fixed IV-type slot for an AdapterForIV, then
 * parses the month from the symbol and looks it up, falling back to the target color or red.
 */
using QuikVol.Adapters;
using QuikVol.Interfaces;
using QuikVol.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TCoreAPI;

namespace QuikVol.Utilities
{
  internal class SeriesColorManager
  {
    private readonly string _seriesColorPath;

    public string SelectedColorGroup => _selectedColorGroup;
    /// <summary>
    /// Null when no group was read; the series then take the target colour or red.
    /// </summary>
    public List<Color> CurrentGroupColors => _colorsByGroup.ContainsKey(_selectedColorGroup) ? _colorsByGroup[_selectedColorGroup] : null;
    /// <summary>
    /// 獲取當前組的目標線顏色，如果沒有則返回紅色
    /// </summary>
    public Color CurrentTargetColor => _targetColorByGroup.ContainsKey(_selectedColorGroup) ? _targetColorByGroup[_selectedColorGroup] : Colors.Red;
    /// <summary>
    /// Symbol+Month與顏色對應，每個合約月份會自動分配顏色。
    /// </summary>
    private readonly Dictionary<string, Color> _colorByMonth = new();
    /// <summary>
    /// 每組顏色方案的顏色列表，會根據月份順序自動分配。
    /// </summary>
    private readonly Dictionary<string, List<Color>> _colorsByGroup = new();
    /// <summary>
    /// 每組顏色方案的目標線顏色
    /// </summary>
    private readonly Dictionary<string, Color> _targetColorByGroup = new();
    private readonly object _lock = new();
    private string _selectedColorGroup = string.Empty;
    /// <summary>
    /// Month order kept so a group change can redistribute colors in the same order.
    /// </summary>
    private List<string> _months;
    private readonly AdapterBase _adapter;
    public SeriesColorManager(AdapterBase adapter, List<string> months)
    {
      _adapter = adapter;
      _months = [.. months];
      var currentPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
      _seriesColorPath = currentPath + "\\GlobalSeriesColor.ini";
      // Groups must be read first, since DistributeColor takes its colors from the selected group.
      CreateGroupColors();
      DistributeColor(months);
    }
    public void SetGroup(string group)
    {
      lock (_lock)
      {
        // Unknown groups and reselecting the current group change nothing.
        if (group != _selectedColorGroup && _colorsByGroup.ContainsKey(group))
        {
          _selectedColorGroup = group;
          DistributeColor(_months);
        }
      }
    }
    public void SetMonths(IEnumerable<string> months)
    {
      lock (_lock)
      {
        _months = [.. months];
        DistributeColor(months);
      }
    }
    /// <summary>
    /// For an AdapterForIV the first _months.Count group colors belong to months and each IV type
    /// takes a fixed slot after them; e.g. with 3 months PIV10D uses index 3 and CIIV3 index 16. A
    /// group too short for the slot, or an unlisted type such as ATM, falls through to the symbol
    /// lookup.
    /// </summary>
    public Color GetColor(string symbol, string seriesName)
    {
      if (_adapter is AdapterForIV && CurrentGroupColors != null)
      {
        var ivType = GlobalFunctions.GetIVTypeByLineName(seriesName);
        switch (ivType)
        {
          case Enums.IVType.PIV10D:
            if (_months.Count < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count];
            break;
          case Enums.IVType.PIV25D:
            if (_months.Count + 1 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 1];
            break;
          case Enums.IVType.CIV25D:
            if (_months.Count + 2 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 2];
            break;
          case Enums.IVType.CIV10D:
            if (_months.Count + 3 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 3];
            break;
          case Enums.IVType.PIIV3:
            if (_months.Count + 4 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 4];
            break;
          case Enums.IVType.PIIV2:
            if (_months.Count + 5 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 5];
            break;
          case Enums.IVType.PIIV1:
            if (_months.Count + 6 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 6];
            break;
          case Enums.IVType.PRIV1:
            if (_months.Count + 7 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 7];
            break;
          case Enums.IVType.PRIV2:
            if (_months.Count + 8 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 8];
            break;
          case Enums.IVType.CRIV2:
            if (_months.Count + 9 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 9];
            break;
          case Enums.IVType.CRIV1:
            if (_months.Count + 10 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 10];
            break;
          case Enums.IVType.CIIV1:
            if (_months.Count + 11 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 11];
            break;
          case Enums.IVType.CIIV2:
            if (_months.Count + 12 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 12];
            break;
          case Enums.IVType.CIIV3:
            if (_months.Count + 13 < CurrentGroupColors.Count)
              return CurrentGroupColors[_months.Count + 13];
            break;
        }
      }
      else if (_adapter is IATMChart)
      {
        // Removes the spread prefix before parsing, so dot parts are counted from the text that
        // follows it.
        symbol = symbol.Replace(GlobalDefine.SPREAD_HEADER, "");
      }


      var symbolInfo = ParseTCoreSymbol(symbol);
      // Target is added by every DistributeColor run, so this key is present once the constructor
      // has finished.
      if (string.IsNullOrEmpty(symbolInfo.Month) || symbolInfo.Month == "000000")
      {
        // 當前區塊設定的目標線顏色
        return _colorByMonth["Target"];
      }
      else if (_colorByMonth.ContainsKey(symbolInfo.Month))
      {
        // 合約月份對應的顏色
        return _colorByMonth[symbolInfo.Month];
      }
      return Colors.Red;
    }
    /// <summary>
    /// 讀取 GlobalSeriesColor.ini 檔案，建立顏色設定檔
    /// </summary>
    private void CreateGroupColors()
    {
      _colorsByGroup.Clear();
      // Groups is a comma-separated list of section names; when it is empty nothing is read and
      // the selection stays empty.
      string strGroups = TCoreAPI.Util.ReadString("MonthSeriesColor", "Groups", "", _seriesColorPath, "utf-8", 1024);
      if (string.IsNullOrEmpty(strGroups))
        return;

      _selectedColorGroup = Util.ReadString("MonthSeriesColor", "SelectedGroup", "", _seriesColorPath, "utf-8", 1024);

      // RED,ORANGE,GREEN,BLUE,PINK,PURPLE,BROWN,ROYALBLUE,CRIMSON,BLACK...
      var setMonths = strGroups.Split(',');
      foreach (var group in setMonths)
      {
        _colorsByGroup.Add(group, []);
        // StandardMonth,...
        var strColorMonths = TCoreAPI.Util.ReadString(group, "Names", "", _seriesColorPath, "utf-8", 1024);
        // A group without Names is dropped and skipped. Later groups and the selection fallback
        // below are still reached.
        if (string.IsNullOrEmpty(strColorMonths))
        {
          _colorsByGroup.Remove(group);
          continue;
        }

        foreach (var month in strColorMonths.Split(','))
        {
          // Each name in Names is a key of the group's section; a missing key or bad color text
          // gives red, and colors keep the order of Names.
          Color c = ConvertStringToColor(TCoreAPI.Util.ReadString(group, month, "#FF0000", _seriesColorPath, "utf-8", 1024));
          _colorsByGroup[group].Add(c);
        }

        Color targetColor = ConvertStringToColor(TCoreAPI.Util.ReadString(group, "Target", "#FF0000", _seriesColorPath, "utf-8", 1024));
        _targetColorByGroup.Add(group, targetColor);
      }
      // A selected group that is missing or was dropped falls back to the first remaining group,
      // or to empty when none remain.
      if (!_colorsByGroup.ContainsKey(_selectedColorGroup))
        _selectedColorGroup = _colorsByGroup.Keys.Count > 0 ? _colorsByGroup.Keys.First() : string.Empty;
    }
    /// <summary>
    /// 指定所有系列的顏色，依照月份順序分配
    /// </summary>
    private void DistributeColor(IEnumerable<string> months)
    {
      _colorByMonth.Clear();
      // Without group colors only Target is set, so GetColor gives the target color for month-less
      // symbols and red for the rest.
      if (CurrentGroupColors == null || CurrentGroupColors.Count == 0)
      {
        _colorByMonth.Add("Target", CurrentTargetColor);
        return;
      }
      int colorStepIndex = 0;
      // Months cycle through the group colors; e.g. with colors A,B,C and months m1 to m4, m4
      // wraps to A. A repeated month keeps its first color and uses no slot.
      foreach (var month in months)
      {
        if (!_colorByMonth.ContainsKey(month))
        {
          if (colorStepIndex >= CurrentGroupColors.Count)
            colorStepIndex = 0;
          _colorByMonth.Add(month, CurrentGroupColors[colorStepIndex++]);
        }
      }
      // Call keys follow the same forward order, so each month's call gets the month's own color.
      colorStepIndex = 0;
      foreach (var month in months)
      {
        var call = $"{month}-Call";
        if (!_colorByMonth.ContainsKey(call))
        {
          if (colorStepIndex >= CurrentGroupColors.Count)
            colorStepIndex = 0;
          _colorByMonth.Add(call, CurrentGroupColors[colorStepIndex++]);
        }
      }
      // Put keys walk backwards from the last color and stop at the first instead of wrapping;
      // e.g. colors A,B,C and four months give puts C,B,A,A.
      colorStepIndex = CurrentGroupColors.Count - 1;
      foreach (var month in months)
      {
        var put = $"{month}-Put";
        if (!_colorByMonth.ContainsKey(put))
        {
          if (colorStepIndex < 0)
            colorStepIndex = 0;
          _colorByMonth.Add(put, CurrentGroupColors[colorStepIndex--]);
        }
      }
      _colorByMonth.Add("Target", CurrentTargetColor);
    }

    private static Color ConvertStringToColor(string c)
    {
      try
      {
        return (Color)ColorConverter.ConvertFromString(c);
      }
      catch
      {
        return Colors.Red;
      }
    }
    /// <summary>
    /// Fills fields by dot position, skipping the first part, and leaves missing parts unset; e.g.
    /// TC.O.TAIFEX.TXO.202209.C.15400 gives type O, exchange TAIFEX, variety TXO, month 202209,
    /// call/put C and strike 15400. Null or empty input returns null.
    /// </summary>
    private static TCoreSymbolInfo ParseTCoreSymbol(string strSymbol)
    {
      /* symbol format
       * "TC.F.TAIFEX.TX.202209"						-> 類型.商品代號.交易所.商品類型.合約月份
       * "TC.O.TAIFEX.TXO.202209.C.15400"	-> 類型.商品代號.交易所.商品類型.合約月份.買賣權.履約價
       * "TC.S.TAIFEX.ZMX.NCPC"			      -> 類型.商品代號.交易所.商品類型.(NC:近月, PC:遠月)
       */
      if (string.IsNullOrEmpty(strSymbol))
        return null;
      TCoreSymbolInfo objReturn = new TCoreSymbolInfo();
      string[] strSplits = strSymbol.Split('.');
      if (strSplits.Length > 1)
        objReturn.Type = strSplits[1];
      if (strSplits.Length > 2)
        objReturn.Exchange = strSplits[2];
      if (strSplits.Length > 3)
        objReturn.Variety = strSplits[3];
      if (strSplits.Length > 4)
        objReturn.Month = strSplits[4];    //期貨的 Month 會是日期(代號=ALL)，選擇權則與商品代號連動(代號=$$$$)
      if (strSplits.Length > 5)
        objReturn.CallPut = strSplits[5];
      if (strSplits.Length > 6)
      {
        // The strike is everything from the seventh part on, found by searching for '.C.' or '.P.'
        // before it, so later dot parts stay in the strike text; e.g. a trailing C.15400.5 gives
        // 15400.5.
        int index = strSymbol.IndexOf(".C." + strSplits[6]);
        if (index == -1)
          index = strSymbol.IndexOf(".P." + strSplits[6]);
        index += 3;
        objReturn.Strike = strSymbol.Substring(index);
      }
      return objReturn;
    }
  }
}
