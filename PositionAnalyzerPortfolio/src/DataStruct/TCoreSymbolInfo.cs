/*
 * Holds a symbol's month, strike, type, exchange, variety and call/put fields as strings, plus its
 * sim page number.
 */
namespace PositionAnalyzerPortfolio.DataStruct;

public class TCoreSymbolInfo
{
    public string Month { get; set; }

    public string Strike { get; set; }

    public string Type { get; set; }

    public string Exchange { get; set; }

    public string Variety { get; set; }

    public string CallPut { get; set; }

    public int SimPage { get; set; }
}
