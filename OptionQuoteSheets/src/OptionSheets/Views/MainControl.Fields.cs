using System.Collections.Generic;

namespace OptionSheets.Views
{
    public partial class MainControl
    {
        /// <summary>The session half the break-price alert compares in (nothing sets it: the first half).</summary>
        private Enum.OPERATION_TYPE operation_type;

        /// <summary>The last traded price per option (scaled long) the break-price alert compares with.</summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, long> dict_opt_tradeingPrice_long_last = new System.Collections.Concurrent.ConcurrentDictionary<string, long>();
    }
}
