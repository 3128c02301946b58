using System.Threading;
using ClosedPosition;
using ClosedPosition.ViewModels;
using Xunit;

namespace FrontEnd.Tests.ClosedPosition
{
    public class ClosedPositionTests
    {
        // Background update threads: the row worker runs at start and once per Resume, the sum worker
        // the same after its 200 ms pause, and Stop ends both.
        [Fact]
        public void WorkersRunAtStartAndOncePerResumeUntilStopped()
        {
            int rows = 0, sums = 0;
            global::ClosedPosition.ViewModels.Worker worker = new global::ClosedPosition.ViewModels.Worker();
            SumWorker sumWorker = new SumWorker();
            worker.Start(() => Interlocked.Increment(ref rows));
            sumWorker.Start(() => Interlocked.Increment(ref sums));
            Thread.Sleep(400);
            Assert.Equal(1, rows);
            Assert.Equal(1, sums);

            worker.Resume();
            sumWorker.Resume();
            Thread.Sleep(400);
            Assert.Equal(2, rows);
            Assert.Equal(2, sums);

            worker.Stop();
            sumWorker.Stop();
            int afterStop = rows;
            worker.Resume();
            Thread.Sleep(100);
            Assert.Equal(afterStop, rows);
        }

        // Spread rows name their legs: an option/future spread gets an option and a future leg, other
        // spreads two legs of the same kind; legs already known are kept.
        [Fact]
        public void SpreadSymbolsSplitIntoTheirLegs()
        {
            string a = "", b = "";
            ClosedPositionModule.GetSymbolAB("TC.FO.ABC.201912.C.100^201912", ref a, ref b);
            Assert.Equal("TC.O.ABC.201912.C.100", a);
            Assert.Equal("TC.F.ABC.201912", b);

            a = ""; b = "";
            ClosedPositionModule.GetSymbolAB("TC.FO.ABC.201912^201912.C.100", ref a, ref b);
            Assert.Equal("TC.F.ABC.201912", a);
            Assert.Equal("TC.O.ABC.201912.C.100", b);

            a = ""; b = "";
            ClosedPositionModule.GetSymbolAB("TC.F2.ABC.201912^202001", ref a, ref b);
            Assert.Equal("TC.F.ABC.201912", a);
            Assert.Equal("TC.F.ABC.202001", b);

            a = "X"; b = "";
            ClosedPositionModule.GetSymbolAB("TC.F2.ABC.201912^202001", ref a, ref b);
            Assert.Equal("X", a);
            Assert.Equal("", b);

            a = ""; b = "";
            ClosedPositionModule.GetSymbolAB("TC.F.ABC.201912", ref a, ref b);
            Assert.Equal("", a);
        }
    }
}
