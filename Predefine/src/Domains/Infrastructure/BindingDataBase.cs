using System.ComponentModel;

namespace Puzzle.Predefine.Domains.Infrastructure
{
    /// <summary>
    /// Base of a bindable object that raises PropertyChanged by name through FirePropertyChanged
    /// (the quantity-button view models of FlashOrderBox and SpreadTrade derive from it).
    /// </summary>
    public abstract class BindingDataBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
