/*
 * Holds the saved settings of one chart layout: its symbol parameters, command tag, selected
 * exchange, class type and symbol type, color and line-thickness lists, and auto-refresh options.
 */
using Predefine.Domains.Infrastructure.ConfigData;

using PositionAnalyzerPortfolio.ViewModels;

namespace PositionAnalyzerPortfolio.DataStruct;

internal class LayoutSetting : ConfigJsonData
{
    public ChartParameters ChartParameters { get; set; }      //布局的symbol 参数

    //Command parameter
    public string Tag { get; set; }                                     //是标的 期权

    //CmbExchanges CmbClassTypes Combbox 选择的项
    public string ExchangeCode { get; set; }
    public string ClassTypeCode { get; set; }
    public string SymbolType { get; set; }

    /// <summary>
    /// Kept as one string, the same form that ILineStatus exposes through GetColorList and
    /// SetColorList.
    /// </summary>
    public string ColorList { get; set; }                               //颜色数列表

    public string LineThicknessList { get; set; }                       //线条宽度列表

    public bool IsAutoRefresh { get; set; }                             //自动刷新开关    
    public int AutoRefreshSecond { get; set; }                          //自动刷新间隔 
}
