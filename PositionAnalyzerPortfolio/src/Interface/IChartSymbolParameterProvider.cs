/*
 * Contract for a source of chart symbols. It exposes class types, display type, sim page, session
 * and tick-size data, and raises events when its items or checks change. It also builds query
 * parameters, grouped by string key, for a chosen skew type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Puzzle.Predefine.Domains;

using PositionAnalyzerPortfolio.DataStruct;

namespace PositionAnalyzerPortfolio.Interface;

public interface IChartSymbolParameterProvider
{
    public List<ClassTypeInfo> ClassTypeInfoList
    {
        get;
    }

    public DisplayTypeEnum DisplayType { get; set; }
    public int SimPage { get; set; }

    /// <summary>
    /// Both events pass the provider itself, so one handler can serve several providers.
    /// </summary>
    event Action<IChartSymbolParameterProvider> ItemsSourceUpdate;

    event Action<IChartSymbolParameterProvider> CheckedUpdate;

    Task<Dictionary<string, List<QuerySymbolParameters>>> GetSymbolParameterAsync(SkewTypeEnum skewType);

    void SetClassTypeInfo(List<ClassTypeInfo> list_classTypeInfo);

    bool IsInSession
    {
        get;
    }

    decimal TickSize
    {
        get;
    }
    byte TickSizeDecimals
    {
        get;
    }
}
