using Prism.Mvvm;

namespace DeltaSpiritLevel.ViewModels
{
    /// <summary>
    /// The detail popup's filter ticks (All clears Buy, Sell and Underlying in the window) and the main view model
    /// the window was opened over.
    /// </summary>
    public class DetailWindowViewModel : BindableBase
    {
        public DeltaSpiritLevelViewModel vm;

        private bool _All;
        public bool All
        {
            get { return _All; }
            set { SetProperty(ref _All, value); }
        }

        private bool _Buy;
        public bool Buy
        {
            get { return _Buy; }
            set { SetProperty(ref _Buy, value); }
        }

        private bool _Sell;
        public bool Sell
        {
            get { return _Sell; }
            set { SetProperty(ref _Sell, value); }
        }

        private bool _Underlying;
        public bool Underlying
        {
            get { return _Underlying; }
            set { SetProperty(ref _Underlying, value); }
        }
    }
}
