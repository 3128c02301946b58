using System;
using System.Windows.Media;
using Prism.Mvvm;

namespace VolatilityTrend
{
    /// <summary>One row of the single-month grid: IV and the call/put skew (CallD, PutD over IV) with their cell colours.</summary>
    public class MonthData : BindableBase
    {
        private string _strIV = "-", _strCalld = "-", _strPutd = "-";
        private bool _isHot;
        private SolidColorBrush _callBack, _callFore, _putBack, _putFore;

        public string strMonth { get; set; }
        /// <summary>The month without its century, as the month picker shows it ("202505" -> "2505").</summary>
        public string strShowMonth => strMonth != null && strMonth.Length > 2 ? strMonth.Remove(0, 2) : strMonth;
        public bool IsHot { get => _isHot; set => SetProperty(ref _isHot, value); }
        public string StrIV { get => _strIV; set => SetProperty(ref _strIV, value); }
        public decimal decIV { get; set; } = long.MinValue;
        public string strCalld { get => _strCalld; set => SetProperty(ref _strCalld, value); }
        public string strPutd { get => _strPutd; set => SetProperty(ref _strPutd, value); }
        public decimal decCalld { get; set; } = long.MinValue;
        public decimal decPutd { get; set; } = long.MinValue;
        public SolidColorBrush SGBCallBackGround { get => _callBack; set => SetProperty(ref _callBack, value); }
        public SolidColorBrush SGBCallForeGround { get => _callFore; set => SetProperty(ref _callFore, value); }
        public SolidColorBrush SGBPutBackGround { get => _putBack; set => SetProperty(ref _putBack, value); }
        public SolidColorBrush SGBPutForeGround { get => _putFore; set => SetProperty(ref _putFore, value); }
    }

    /// <summary>One row of the cross-month grid: the calendar spread's IV and the suggested strategy.</summary>
    public class CrossMonthData : BindableBase
    {
        private string _strIV = "-", _strStrategy = "-";
        private SolidColorBrush _ivBack, _ivFore, _strategyBack, _strategyFore;

        public string strForntMonth { get; set; }
        public string strBehindMonth { get; set; }
        public string strCrossMonth { get; set; }
        public string StrIV { get => _strIV; set => SetProperty(ref _strIV, value); }
        public decimal decIV { get; set; } = long.MinValue;
        public string strStrategy { get => _strStrategy; set => SetProperty(ref _strStrategy, value); }
        public SolidColorBrush SGBIVBackGround { get => _ivBack; set => SetProperty(ref _ivBack, value); }
        public SolidColorBrush SGBIVForeGround { get => _ivFore; set => SetProperty(ref _ivFore, value); }
        public SolidColorBrush SGBStrategyBackGround { get => _strategyBack; set => SetProperty(ref _strategyBack, value); }
        public SolidColorBrush SGBStrategyForeGround { get => _strategyFore; set => SetProperty(ref _strategyFore, value); }
    }

    /// <summary>A month's colouring thresholds in percent (CallD/IV and PutD/IV above Up: green, below Down: red).</summary>
    public class MonthSettingData : BindableBase
    {
        public string strMonth { get; set; }
        public string strCalldUp { get; set; } = "";
        public string strCalldDown { get; set; } = "";
        public string strPutdUp { get; set; } = "";
        public string strPutdDown { get; set; } = "";
    }

    /// <summary>A month pair's IV thresholds (above Up: red, below Down: green).</summary>
    public class CrossMonthSettingData : BindableBase
    {
        public string strForntMonth { get; set; }
        public string strBehindMonth { get; set; }
        public string strCrossMonth { get; set; }
        public string strIVUp { get; set; } = "";
        public string strIVDown { get; set; } = "";
    }
}

namespace VolatilityTrend.DataStruct
{
    /// <summary>A row of the target quote grid: yesterday's and today's IV and the 20-day HV text.</summary>
    public class TargetData : BindableBase
    {
        private decimal _decPreIV, _decIV;
        private string _strHV20 = "-";

        public string strSymbol { get; set; }
        public decimal decPreIV { get => _decPreIV; set => SetProperty(ref _decPreIV, value); }
        public decimal decIV { get => _decIV; set => SetProperty(ref _decIV, value); }
        public string strHV20 { get => _strHV20; set => SetProperty(ref _strHV20, value); }
    }

    /// <summary>A chart point held back while its line is not ready (value and, for CallD/PutD, the raw figure).</summary>
    public class DataType
    {
        public DateTime DatetimeValue { get; set; }
        public double DoubleValue { get; set; }
        public double DoubleValue1 { get; set; }
    }

    /// <summary>
    /// Drawing state of one month's lines: whether each line is ready (else points are buffered), its last value,
    /// and the minute last drawn (gaps up to the next point are filled with the last value).
    /// </summary>
    public class UnderLyingIV
    {
        public bool bUnderLyingCall { get; set; }
        public bool bUnderLyingPut { get; set; }
        public bool bUnderLyingIV { get; set; }
        public double dbUnderLyingCall { get; set; } = double.NaN;
        public double dbUnderLyingPut { get; set; } = double.NaN;
        public double dbUnderLyingIV { get; set; } = double.NaN;
        public DateTime UnderLyingIVdateTime { get; set; }
    }
}
