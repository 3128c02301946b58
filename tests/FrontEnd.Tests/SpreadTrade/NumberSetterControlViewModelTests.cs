/*
 * Drives the keypad view model through its commands and checks the quantity and the key captions
 * in Set and Add modes.
 */
using System.Threading;
using SpreadTrade.DataModels;
using SpreadTrade.ViewModels;
using Xunit;

namespace FrontEnd.Tests.SpreadTrade
{
    /// <summary>
    /// The quantity keypad of the spread ladder: a key press goes through NumberClickCommand to
    /// CurrentNumber, the quantity of the next ladder click.
    /// </summary>
    public class NumberSetterControlViewModelTests
    {
        private static NumberSetterControlViewModel NewViewModel()
        {
            // The view model is built on the UI thread, which has a synchronization context.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // The context must be set before construction, or the view model is built without one.
            return new NumberSetterControlViewModel();
        }

        [Fact]
        public void KeypadSetsOrAddsTheQuantityAndThePositionKeyTakesThePositionSize()
        {
            var viewModel = NewViewModel();

            viewModel.NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Set;
            viewModel.NumberClickCommand.Execute("10");
            viewModel.NumberClickCommand.Execute("5");
            // In Set mode each key replaces the quantity: 10 then 5 leaves 5.
            Assert.Equal(5, viewModel.CurrentNumber);

            viewModel.NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Add;
            viewModel.NumberClickCommand.Execute("10");
            // In Add mode the key adds to it: 5 + 10 = 15.
            Assert.Equal(15, viewModel.CurrentNumber);
            viewModel.NumberClickCommand.Execute(viewModel.SetToZero);
            // The zero key resets the quantity to 1, not 0.
            Assert.Equal(1, viewModel.CurrentNumber);

            // Before a position size is set the position key can't run.
            Assert.False(viewModel.PositionQtyClickCommand.CanExecute(null));
            viewModel.PositionQty = -3;
            viewModel.PositionQtyClickCommand.Execute(null);
            // A short position of -3 gives a quantity of 3.
            Assert.Equal(3, viewModel.CurrentNumber);
        }

        [Fact]
        public void KeyCaptionsShowThousandsAsKAndAPlusInAddMode()
        {
            var viewModel = NewViewModel();
            viewModel.NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Set;
            viewModel.Button1Value = 1500;
            // 1500 shows as "1K", so the hundreds part isn't shown.
            Assert.Equal("1K", viewModel.Button1Content);

            viewModel.NumberSetterOperatingType = NumberSetterOperatingTypeEnum.Add;
            // The same value in Add mode gains a leading "+".
            Assert.Equal("+1K", viewModel.Button1Content);
        }
    }
}
