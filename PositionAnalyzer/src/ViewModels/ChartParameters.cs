using PositionAnalyzer.DataStruct;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>
    /// The analyzer's chart parameters: the portfolio analyzer's (PositionAnalyzerPortfolio) range, step and centre price, plus this view's
    /// axis types, what-if and overlay settings. DisplayType is this view's own choice (positions merged with or set
    /// against the sims), which its positions filters read; it hides PositionAnalyzerPortfolio's four-way one.
    /// </summary>
    public class ChartParameters : PositionAnalyzerPortfolio.ViewModels.ChartParameters
    {
        private DisplayTypeEnum _displayType;
        public new DisplayTypeEnum DisplayType
        {
            get => _displayType;
            set => SetProperty(ref _displayType, value);
        }

        private XAxisType _xAxisType;
        public XAxisType XAxisType
        {
            get => _xAxisType;
            set => SetProperty(ref _xAxisType, value);
        }

        private YAxisType _yAxisType;
        public YAxisType YAxisType
        {
            get => _yAxisType;
            set => SetProperty(ref _yAxisType, value);
        }

        /// <summary>Replaced whole when the what-if dialog is confirmed, which then asks for a query itself.</summary>
        public WhatIfSettingViewModel WhatIfSetting { get; set; } = new WhatIfSettingViewModel();

        /// <summary>Replaced whole when the overlay dialog is confirmed.</summary>
        public OverlaySettingViewModel OverlaySetting { get; set; } = new OverlaySettingViewModel();

        /// <summary>
        /// A snapshot for one query: the values PositionAnalyzerPortfolio's Clone copies (tick size first, so the centre price is floored
        /// the same way), and this view's own; the what-if and overlay settings are shared, since their dialogs
        /// replace them rather than edit them.
        /// </summary>
        public new object Clone()
        {
            return new ChartParameters
            {
                TickSize = TickSize,
                ShowType = ShowType,
                Percent = Percent,
                GapPercent = GapPercent,
                Date = Date,
                CenterPriceString = CenterPriceString,
                CenterPrice = CenterPrice,
                DisplayType = DisplayType,
                XAxisType = XAxisType,
                YAxisType = YAxisType,
                WhatIfSetting = WhatIfSetting,
                OverlaySetting = OverlaySetting
            };
        }
    }
}
