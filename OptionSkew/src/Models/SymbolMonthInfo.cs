/*
 * Bindable entry for one selectable month of a symbol. Only IsChecked raises change notifications;
 * DisplayName, Symbol and ChangeMonthCommand are plain properties.
 */
using Prism.Mvvm;
using System.ComponentModel;
using System.Windows.Input;

namespace OptionSkew.Models
{
    public class SymbolMonthInfo : BindableBase
    {
        private bool _isChecked;
        public string DisplayName { get; set; }
        public string Symbol { get; set; }
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }
        public ICommand ChangeMonthCommand { get; set; }

        /// <summary>
        /// The copy gets DisplayName, Symbol and IsChecked but leaves ChangeMonthCommand null.
        /// </summary>
        public SymbolMonthInfo Clone()
        {
            return new SymbolMonthInfo()
            {
                DisplayName = this.DisplayName,
                Symbol = this.Symbol,
                IsChecked = this.IsChecked
            };
        }
    }
}
