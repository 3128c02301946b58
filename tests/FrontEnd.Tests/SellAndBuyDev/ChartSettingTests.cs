/*
 * Checks that the settings dialog's clone of trading times is independent of its source, that
 * delete removes the given time, and that a start equal to the end is refused.
 */
using SellAndBuyDev.Models;
using SellAndBuyDev.ViewModels;
using Xunit;

namespace FrontEnd.Tests.SellAndBuyDev
{
    // The chart settings dialog edits a copy of the custom trading times; each time keeps start before end.
    public class ChartSettingTests
    {
        [Fact]
        public void CloneAndDelete_EditACopyAndRemoveTheChosenTime()
        {
            var vm = new ChartSettingViewModel();
            var time = new CustomTradingTime { Title = "Day", EndHour = 13, EndMinute = 45, StartHour = 8, StartMinute = 45 };
            vm.TradingTimes.Add(time);

            // Changing the clone's end hour leaves the original at 13.
            var clone = vm.CloneCustomTradingTimes();
            clone[0].EndHour = 14;
            Assert.Equal(13, time.EndHour);
            Assert.Equal(8, clone[0].StartHour);

            vm.DeleteCommand.Execute(time);
            Assert.Empty(vm.TradingTimes);
        }

        [Fact]
        public void CustomTradingTime_RejectsAStartEqualToTheEnd()
        {
            var time = new CustomTradingTime { EndHour = 10 };
            time.StartHour = 9;
            // Setting start to 10 when end is 10 is refused, so start stays 9.
            time.StartHour = 10;
            Assert.Equal(9, time.StartHour);
        }
    }
}
