/*
 * Holds four values for a quote view, two display strings and the call and put selection counts,
 * and raises Prism change notifications when they change. Each setter returns early on an equal
 * value, so a repeated assignment raises no event.
 */
using Prism.Mvvm;

namespace TQuoteOrderBox.ViewModels
{
    public class TQuoteViewModel : BindableBase
    {
        private string _EndDateString;
        private string _LeftDayString;
        private int _SelectCount_Call;
        private int _SelectCount_Put;

        public TQuoteViewModel()
        {
        }
        
        public string EndDateString
        {
            get { return _EndDateString; }
            set
            {
                if (_EndDateString == value)
                    return;
                // SetProperty stores the value and raises PropertyChanged under this property's
                // name, so bound views refresh.
                SetProperty(ref _EndDateString, value);
            }
        }
        
        public string LeftDayString
        {
            get { return _LeftDayString; }
            set
            {
                if (_LeftDayString == value)
                    return;
                SetProperty(ref _LeftDayString, value);
            }
        }
        
        public int SelectCount_Call
        {
            get { return _SelectCount_Call; }
            set
            {
                if (_SelectCount_Call == value)
                    return;
                SetProperty(ref _SelectCount_Call, value);
            }
        }
        
        public int SelectCount_Put
        {
            get { return _SelectCount_Put; }
            set
            {
                if (_SelectCount_Put == value)
                    return;
                SetProperty(ref _SelectCount_Put, value);
            }
        }

        /// <summary>
        /// Resets through the setters rather than the fields, so every value that actually changes
        /// notifies bound views, while values already empty or zero raise nothing.
        /// </summary>
        public void ClearData()
        {
            EndDateString = "";
            LeftDayString = "";
            SelectCount_Call = 0;
            SelectCount_Put = 0;
        }
    }
}
