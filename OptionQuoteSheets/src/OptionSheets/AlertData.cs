using Prism.Mvvm;

namespace OptionSheets
{
    /// <summary>
    /// One row of the alert settings: the alert thresholds of one month's calls or puts
    /// (key "month.CP" in MainControl's alert dictionaries).
    /// </summary>
    public class AlertData : BindableBase
    {
        public AlertData(string month, string cp)
        {
            Month = month;
            CP = cp;
        }

        public string Month { get; }
        public string CP { get; }

        private bool isChecked;
        public bool IsChecked { get => isChecked; set => SetProperty(ref isChecked, value); }

        private decimal ivUp;
        public decimal IVUp { get => ivUp; set => SetProperty(ref ivUp, value); }

        private decimal ivDown;
        public decimal IVDown { get => ivDown; set => SetProperty(ref ivDown, value); }

        private int volume;
        public int Volume { get => volume; set => SetProperty(ref volume, value); }

        private int breakPriceTick;
        public int BreakPriceTick { get => breakPriceTick; set => SetProperty(ref breakPriceTick, value); }

        private decimal breakPricePercent;
        public decimal BreakPricePercent { get => breakPricePercent; set => SetProperty(ref breakPricePercent, value); }
    }
}
