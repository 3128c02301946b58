/*
 * Caches one position row: account, broker, key and symbol, BSType value, quantities, average
 * price, and whether it is a simulated entry, with its sim page.
 */
using Puzzle.Predefine.Domains.Services.Order;

namespace PositionAnalyzerPortfolio.DataStruct;

internal class PositionCache
{
    public string AccountID { get; set; }

    public string BrokerID { get; set; }
    public string Key { get; set; }
    public string Symbol { get; set; }
    public int Quantity { get; set; }

    public BSType BSType { get; set; }

    public decimal AvgPrice { get; set; }

    public int LongQuantity { get; set; }

    public int ShortQuantity { get; set; }

    public int SimPage { get; set; }

    public bool IsSim { get; set; }
}
