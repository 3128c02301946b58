/*
 * Drives the order box's quantity view model as the popup's buttons would. Each press passes the
 * button's text to NumberClickCommand, which replaces or adds to CurrentNumber depending on
 * NumberSetterOperatingType. The captions and the position button follow the same mode and
 * quantity. Every test builds a fresh view model after installing a synchronization context on the
 * test thread.
 */
using System.Threading;
using System.Windows.Input;
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;
using Xunit;

namespace FrontEnd.Tests.FlashOrderBox
{
    /// <summary>
    /// The quick-quantity buttons of the order box: a button press goes through NumberClickCommand
    /// (the buttons' Command in the ladder's quantity popup) to CurrentNumber, the order quantity.
    /// </summary>
    public class NumberSetterControlViewModelTests
    {
        private static NumberSetterControlViewModel NewViewModel()
        {
            // The view model is built on the UI thread, which has a synchronization context.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            return new NumberSetterControlViewModel();
        }

        [Fact]
        public void SetModeButtonSetsTheQuantityAndAddModeAddsToIt()
        {
            var viewModel = NewViewModel();
            ICommand click = viewModel.NumberClickCommand;

            viewModel.NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Set;
            click.Execute("10");
            // In Set mode the last press wins: 10 then 5 leaves 5.
            click.Execute("5");
            Assert.Equal(5, viewModel.CurrentNumber);

            viewModel.NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Add;
            // Add mode sums onto the current value, so 5 + 10 = 15.
            click.Execute("10");
            Assert.Equal(15, viewModel.CurrentNumber);

            click.Execute(viewModel.SetToZero);
            // The reset button leaves a quantity of 1, not 0.
            Assert.Equal(1, viewModel.CurrentNumber);

            // Text that does not parse as a number leaves the quantity as it was.
            click.Execute("not a number");
            Assert.Equal(1, viewModel.CurrentNumber);
        }

        [Fact]
        public void CaptionsShowThousandsAsKAndAPlusInAddMode()
        {
            var viewModel = NewViewModel();
            viewModel.NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Set;
            viewModel.Button1Value = 1000;
            viewModel.Button2Value = 5000;
            // The expected captions keep 1000 written in full while 5000 becomes 5K.
            Assert.Equal("1000", viewModel.Button1Content);
            Assert.Equal("5K", viewModel.Button2Content);

            viewModel.NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Add;
            Assert.Equal("+5K", viewModel.Button2Content);
        }

        [Fact]
        public void PositionButtonTakesThePositionSizeAndIsOffWithoutAPosition()
        {
            var viewModel = NewViewModel();
            // A new view model has no position, so the button cannot run.
            Assert.False(viewModel.PositionQtyClickCommand.CanExecute(null));

            viewModel.PositionQty = -7;
            Assert.True(viewModel.PositionQtyClickCommand.CanExecute(null));
            viewModel.PositionQtyClickCommand.Execute(null);
            // A short position of -7 sets the quantity to its size, 7.
            Assert.Equal(7, viewModel.CurrentNumber);
        }
    }
}
