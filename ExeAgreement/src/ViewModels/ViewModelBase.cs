/*
 * Base for view models that raise PropertyChanged; the parameterless call reports the name of the
 * calling member.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ExeAgreement.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged([CallerMemberName] string strPropertyName = "")
        {
            OnPropertyChanged(new PropertyChangedEventArgs(strPropertyName));
        }

        /// <summary>
        /// Both overloads pass through here, so overriding it intercepts every change notice raised
        /// by this class.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}
