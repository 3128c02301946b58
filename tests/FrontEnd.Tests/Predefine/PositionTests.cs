/*
 * Checks how Position.update merges a pushed position into a stored one, and the key strings a
 * position builds. Pushed makes one update with fixed identity and quantity fields. Its update
 * type and real-time flag decide which fields a merge copies.
 */
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Xunit;

namespace FrontEnd.Tests.Predefine
{
    // The order service (TCoreOrderService) keeps one Position per key and merges each pushed update into it.
    public class PositionTests
    {
        private static Position Pushed(int updateType, bool rtUpdate)
        {
            // Every call returns the same Key, identity and quantities, so tests change only the
            // fields they care about.
            return new Position
            {
                Key = "K1", iUpdateType = updateType, bRtUpdate = rtUpdate,
                Exchange = "TWF", BrokerID = "B1", AccountID = "A1", ShowAccount = "A1-show", Symbol = "TC.F.TWF.FITX.HOT",
                Quantity = 7, PosDelta = 1.5m, OpenVolume = 3,
            };
        }

        [Fact]
        public void A_fill_update_from_the_core_brings_identity_and_quantities()
        {
            var stored = new Position();
            // A real-time Fill update copies the key, symbol and volumes, and its ShowAccount
            // becomes AccountName.
            stored.update(Pushed((int)PositionUpdateType.Fill, true));

            Assert.Equal("K1", stored.ToPositionKey());
            Assert.Equal("TC.F.TWF.FITX.HOT", stored.Symbol);
            Assert.Equal("A1-show", stored.AccountName);
            Assert.Equal(3, stored.OpenVolume);
            // The account key is exchange, broker and account (TWF-B1-A1); the channel key drops
            // the exchange (B1-A1).
            Assert.Equal("TWF-B1-A1", stored.ToAccountKey());
            Assert.Equal("B1-A1", stored.ToChannelKey());
        }

        [Fact]
        public void A_greeks_update_leaves_identity_and_fills_alone()
        {
            var stored = new Position();
            stored.update(Pushed((int)PositionUpdateType.Fill, true));
            // A non-real-time TBPnlUpdate carrying a new Symbol, PosDelta and OpenVolume is
            // merged, but only PosDelta is taken from it.
            var greeks = Pushed((int)PositionUpdateType.TBPnlUpdate, false);
            greeks.Symbol = "other";
            greeks.PosDelta = 9m;
            greeks.OpenVolume = 99;

            stored.update(greeks);

            Assert.Equal("TC.F.TWF.FITX.HOT", stored.Symbol);
            Assert.Equal(9m, stored.PosDelta);
            Assert.Equal(3, stored.OpenVolume);
        }

        [Fact]
        public void An_update_from_the_stored_position_itself_keeps_its_detail_rows()
        {
            var stored = Pushed((int)PositionUpdateType.Fill, true);
            stored.DetailData.Add(Pushed((int)PositionUpdateType.Fill, true));

            // Merging a position into itself must not duplicate its DetailData, which stays at one
            // row.
            stored.update(stored);

            Assert.Single(stored.DetailData);
        }

        [Fact]
        public void Six_part_position_key_names_side_and_open_close()
        {
            var p = Pushed(0, true);
            // Exchange, symbol, broker and account come first, then the side and open/close names,
            // all joined by hyphens.
            Assert.Equal("TWF-TC.F.TWF.FITX.HOT-B1-A1-Sell-Close", p.ToPositionKey(BSType.Sell, OpenCloseType.Close));
        }
    }
}
