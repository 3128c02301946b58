/*
 * Sends a position-tracker JSON summary through the order service from TradingServices and catches
 * what arrives on the PositionService channel. The test expects the Underly value to be split into
 * host and underlying, and the Subkey to become a summary key.
 */
using System;
using FrontEnd.Tests.RenneTix;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Xunit;
using Service = TCoreOrderService.TCoreOrderService;

namespace FrontEnd.Tests.TCoreOrderService
{
    public class PositionTrackerChannelTests
    {
        // The core's position-tracker summary (TCoreOrderService.PositionTracker.cs, SendPositionTracker) reaches the widgets that
        // listen on PositionService (PositionTracker, PositionMonitor) as (host, underlying, sums).
        [Fact]
        public void ThePositionTrackersGreeksSumsReachThePositionServiceChannel()
        {
            var orders = (Service)TradingServices.Get<IOrderService>();
            object received = null;
            Action<object> listener = o => received = o;
            IEventPlatform channel = TradingServices.Get<IEventPlatformFactory>().FetchEventPlatform(EventPlatformChannelEnum.PositionService);
            // The listener is removed in finally, so a send that throws leaves no subscriber on
            // the shared channel.
            channel.Subscribe(listener);
            try
            {
                // "H1:TXF" is split at the colon into host H1 and underlying TXF.
                orders.SendPositionTracker("{\"Underly\":\"H1:TXF\",\"Subkey\":\"A\"}");
            }
            finally
            {
                channel.Unsubscribe(listener);
            }

            // The channel carries a plain object, so the exact tuple type is checked before its
            // items are read.
            var sums = Assert.IsType<Tuple<string, string, UnderlyingSumPosGreeks>>(received);
            Assert.Equal("H1", sums.Item1);
            Assert.Equal("TXF", sums.Item2);
            Assert.True(sums.Item3.dctSummmary.ContainsKey("A"));
        }
    }
}
