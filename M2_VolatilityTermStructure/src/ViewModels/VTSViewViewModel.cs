/*
 * Bindable view model exposing one Message string that raises change notification through
 * SetProperty and starts with a fixed placeholder text.
 */
using Prism.Mvvm;

namespace M2_VolatilityTermStructure.ViewModels
{
    public class VTSViewViewModel : BindableBase
    {
        private string _message;

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                SetProperty(ref _message, value);
            }
        }

        public VTSViewViewModel()
        {
            Message = "View A from your Prism Module";
        }
    }
}
