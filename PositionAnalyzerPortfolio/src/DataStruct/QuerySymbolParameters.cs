/*
 * Carries the inputs for one symbol query: symbol, vol shock, quantity, sims flag, side and
 * average price. Equality is built from all six.
 */
using System.Collections.Generic;

namespace PositionAnalyzerPortfolio.DataStruct;

public class QuerySymbolParameters
{
    public string Symbol { get; set; } = string.Empty;

    public int VolShock { get; set; }

    public int Quantity { get; set; }
    public bool IsSims { get; set; }

    public int Side { get; set; }
    public decimal AvgPrice { get; set; }

    /// <summary>
    /// Equality rests on GetHashCode alone: any object whose hash matches this one counts as equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj != null && this.GetHashCode() == obj.GetHashCode();
    }
    public override int GetHashCode()
    {
        // Each property is folded in by multiply-and-add. Overflow wraps, and a null Symbol
        // contributes 0.
        int hashCode = 1346085504;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Symbol);
        hashCode = hashCode * -1521134295 + VolShock.GetHashCode();
        hashCode = hashCode * -1521134295 + Quantity.GetHashCode();
        hashCode = hashCode * -1521134295 + IsSims.GetHashCode();
        hashCode = hashCode * -1521134295 + Side.GetHashCode();
        hashCode = hashCode * -1521134295 + AvgPrice.GetHashCode();
        return hashCode;
    }
}
