/*
 * Common.file and Common.file_history are static paths, and the constructor points them at ini
 * files in a fresh temporary folder that Dispose deletes. The strategy's Name is written to
 * OrderStrategy.ini first. UpdateHistoryName reads it and copies it into the Name key of every
 * history section named with the strategy id and '_'.
 */
using System;
using System.IO;
using StrategySetting;
using Xunit;

namespace FrontEnd.Tests.StrategySetting
{
    /// <summary>
    /// Persisting a renamed strategy: its name in OrderStrategy.ini is carried into every history
    /// section of that strategy ("guid_orderGuid"), the sections StrategyOrder and StrategyMonitor list sent orders under.
    /// </summary>
    public class StrategySettingCommonTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "StrategySettingTests-" + Guid.NewGuid().ToString("N"));

        public StrategySettingCommonTests()
        {
            Directory.CreateDirectory(folder);
            Common.file = Path.Combine(folder, "OrderStrategy.ini");
            Common.file_history = Path.Combine(folder, "OrderStrategyHistory.ini");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UpdateHistoryName_RenamesEveryHistorySectionOfTheStrategy()
        {
            // The strategy section S1 is the source of the name that is copied.
            global::TCoreAPI.Util.WriteString("S1", "Name", "Iron condor", Common.file, "utf-8");
            global::TCoreAPI.Util.WriteString("S1_A", "Name", "old", Common.file_history, "utf-8");
            global::TCoreAPI.Util.WriteString("S1_B", "Name", "old", Common.file_history, "utf-8");
            // This section belongs to S2, so its Name must stay "other".
            global::TCoreAPI.Util.WriteString("S2_A", "Name", "other", Common.file_history, "utf-8");

            Common.UpdateHistoryName("S1");

            Assert.Equal("Iron condor", global::TCoreAPI.Util.ReadString("S1_A", "Name", "", Common.file_history, "utf-8"));
            Assert.Equal("Iron condor", global::TCoreAPI.Util.ReadString("S1_B", "Name", "", Common.file_history, "utf-8"));
            Assert.Equal("other", global::TCoreAPI.Util.ReadString("S2_A", "Name", "", Common.file_history, "utf-8"));
        }

        [Fact]
        public void UpdateHistoryName_WritesNothingBeforeAnyOrderWasSent()
        {
            // Only the strategy section exists, and with no history sections the history file is
            // never created.
            global::TCoreAPI.Util.WriteString("S1", "Name", "Iron condor", Common.file, "utf-8");

            Common.UpdateHistoryName("S1");

            Assert.False(File.Exists(Common.file_history));
        }
    }
}
