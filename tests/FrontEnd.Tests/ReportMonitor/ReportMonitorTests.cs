using ReportMonitor.ViewModels;
using Xunit;

namespace FrontEnd.Tests.ReportMonitor
{
    public class ReportMonitorTests
    {
        // Account and exchange filters keep the chosen entry across a rebuild of the list: entries
        // are the same when their Tag is, whatever their shown text.
        [Fact]
        public void FilterEntriesMatchByTag()
        {
            var chosen = new ComboBoxViewModel { ComboBoxItem = "Main (123)", Tag = "B-123" };
            Assert.True(new ComboBoxViewModel { ComboBoxItem = "123", Tag = "B-123" }.Equals(chosen));
            Assert.False(new ComboBoxViewModel { ComboBoxItem = "Main (123)", Tag = "B-124" }.Equals(chosen));
        }
    }
}
