using Prism.Mvvm;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// One close-percent preset of ClosePercentPositionsViewModel; checking it sets the view model's Percent.
    /// </summary>
    public class PercentItem : BindableBase
    {
        private int percent;
        private bool isChecked;

        public int Percent
        {
            get { return percent; }
            set { SetProperty(ref percent, value); }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set { SetProperty(ref isChecked, value); }
        }
    }
}
