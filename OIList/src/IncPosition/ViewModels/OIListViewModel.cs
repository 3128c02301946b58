/*
 * Holds a bindable Title string, initialised to fixed text, whose setter raises change
 * notification through Prism's SetProperty.
 */
using Prism.Mvvm;

namespace IncPosition.ViewModels
{
    public class OIListViewModel : BindableBase
    {
        private string _title = "TEST ABC 123";
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
    }
}
