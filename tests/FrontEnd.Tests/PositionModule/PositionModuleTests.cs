using System.Threading;
using Xunit;

namespace FrontEnd.Tests.PositionModule
{
    public class PositionModuleTests
    {
        // Live positions: the queue worker runs its job at start and once per Resume, and Stop ends it.
        [Fact]
        public void PositionWorkerRunsAtStartAndOncePerResumeUntilStopped()
        {
            int runs = 0;
            global::PositionModule.DataStruct.Worker worker = new global::PositionModule.DataStruct.Worker();
            worker.Start(() => Interlocked.Increment(ref runs));
            Thread.Sleep(300);
            Assert.Equal(1, runs);

            worker.Resume();
            Thread.Sleep(1200);
            Assert.Equal(2, runs);

            worker.Stop();
            worker.Resume();
            Thread.Sleep(300);
            Assert.Equal(2, runs);
        }
    }
}
