using System;
using ExeAgreement.ViewModels;
using Puzzle.Predefine.Domains.Services.Order;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.ExeAgreement
{
    /// <summary>
    /// The positions grid's row (PositionDataViewModel) as ExeAgreementViewModel fills it from the order service's
    /// positions and the underlying's quotes; expiry dates and point values come from the core's reference data
    /// (COM stand-in, fed here). ExeAgreementViewModel itself (the general queries, the result file, cancel) holds
    /// its view and ComboBoxItem lists, so it doesn't load under Mono; nor do the Brush converters.
    /// </summary>
    public class PositionRowTests
    {
        private static Position Option(string symbol, string callPut, string strike, int qty)
        {
            return new Position { Symbol = symbol, CallPut = callPut, StrikeString = strike, SumLongQty = qty, LongAvailable = qty - 1, Exchange = "SSE", Underlying = "TC.S.SSE.510050" };
        }

        [Fact]
        public void Update_CopiesThePosition_DaysToExpiry_ExerciseValueFromTheUnderlyingsPrice()
        {
            string expiry = DateTime.Now.AddDays(10).ToString("yyyyMMdd");
            TCQuoteAPIEx.FeedReferenceData("GetExpirationDate", expiry, "TC.O.SSE.510050.202612.C.2.5");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "10000", "6", "TC.O.SSE.510050.202612.C.2.5");
            var row = new PositionDataViewModel();
            row.Update(Option("TC.O.SSE.510050.202612.C.2.5", "C", "2.5", 3));
            row.FutureTradingPrice = "2.6";

            Assert.Equal("10", row.LeftDay);
            Assert.Equal(3, row.SumLongQty);
            Assert.Equal(2, row.LongAvailable);
            Assert.Equal("TC.S.SSE.510050", row.FutureSymbol);
            Assert.Equal(3000m.ToString("N"), row.ExerciseValueString);
        }

        [Fact]
        public void ExerciseValue_PutIsStrikeLessUnderlying_UnknownExpiryShowsZero_NoValueShowsDash()
        {
            TCQuoteAPIEx.FeedReferenceData("GetExpirationDate", DateTime.Now.AddDays(3).ToString("yyyyMMdd"), "TC.O.SSE.510050.202612.P.2.5");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "10000", "6", "TC.O.SSE.510050.202612.P.2.5");
            var put = new PositionDataViewModel();
            put.Update(Option("TC.O.SSE.510050.202612.P.2.5", "P", "2.5", 1));
            put.FutureTradingPrice = "2.6";
            Assert.Equal((-1000m).ToString("N"), put.ExerciseValueString);

            var noExpiry = new PositionDataViewModel();
            noExpiry.Update(Option("TC.O.SSE.510050.209912.C.9", "C", "1", 1));
            noExpiry.FutureTradingPrice = "2.6";
            Assert.Equal("0", noExpiry.LeftDay);
            Assert.Equal("0", noExpiry.ExerciseValueString);

            Assert.Equal("-", put.DecimalConverttoString(long.MinValue));
            Assert.Equal("-", put.DecimalConverttoString(int.MinValue));
        }
    }
}
