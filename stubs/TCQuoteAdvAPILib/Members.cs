// Stand-in for the trading core's COM API (interop library TCQuoteAdvAPILib): the broker's servers behind it can't be had, so
// these members keep in memory what the program sets and sends, and give back only that.
using System;
using System.Collections.Generic;

namespace TCQuoteAdvAPILib
{
    public partial class QuoteAdvAPI
    {
        public void Disconnect() { Store.Call(this, "Disconnect"); }
        public void GetGreeksOptions(object a0, object a1, object a2) { Store.Call(this, "GetGreeksOptions", a0, a1, a2); }
        public void SetCustomGreeksSetting(object a0) { Store.Call(this, "SetCustomGreeksSetting", a0); }
        public void SetGreeksOptions(object a0, object a1, object a2) { Store.Call(this, "SetGreeksOptions", a0, a1, a2); }
    }

    public partial class GreeksParameters
    {
        public int AveragedVolatility { get; set; }
        public string ExtCommands { get; set; }
        public string GreeksName { get; set; }
        public dynamic InterestRate { get; set; }
        public int Model { get; set; }
        public int UnderlyingType { get; set; }
        public int VolatilityForCalculation { get; set; }
    }
}
