/*
 * Treats two PositionData records as equal when their Symbol strings match, and hashes by Symbol,
 * so hash-based collections group positions per symbol.
 */
using System.Collections.Generic;
using System.Windows;

namespace Order
{
    class MyComparer2 : IEqualityComparer<PositionData>
    {
        public bool Equals(PositionData x, PositionData y)
        {
            return (x.Symbol == y.Symbol);
        }

        public int GetHashCode(PositionData report)
        {
            if (report == null) return 0;

            return (object)report.Symbol == null ? 0 : report.Symbol.GetHashCode();
        }
    }
}
