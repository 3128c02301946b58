/*
 * Plain field holder for one position row: quantities, price strings, call/put side and strike,
 * symbols and an integer ColorTrade; PositionDataViewModel wraps it in change-notifying
 * properties.
 */
namespace ExeAgreement.Model
{
    public class PositionData
    {
        public string Product;
        public string LeftDay;
        public int SumLongQty;
        public int LongAvailable;
        public string ExerciseValueString;
        public string OpenPriceString;
        //平均成交價
        public string AvgPriceString;
        public string TradingPrice;
        public string Exchange;
        public string CallPut;
        public string StrikePrice;
        public string FutureTradingPrice;
        public string Symbol;
        public string FutureSymbol;
        public int ColorTrade;
    }
}
