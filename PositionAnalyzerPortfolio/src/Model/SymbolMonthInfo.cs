/*
 * Bindable entry for a symbol month choice, with a check flag that raises a notification only when
 * its value actually changes.
 */
using System.Windows.Input;
using Prism.Mvvm;

namespace PositionAnalyzerPortfolio.Model
{
    internal class SymbolMonthInfo : BindableBase
    {
        public string DisplayName { get; set; }
        public string Symbol { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        public ICommand ChangeMonthCommand { get; set; }

        /// <summary>
        /// Copies only the three data values; the clone has no ChangeMonthCommand and no event
        /// subscribers.
        /// </summary>
        public SymbolMonthInfo Clone()
        {
            return new SymbolMonthInfo
            {
                DisplayName = DisplayName,
                Symbol = Symbol,
                IsChecked = IsChecked
            };
        }
    }
}
