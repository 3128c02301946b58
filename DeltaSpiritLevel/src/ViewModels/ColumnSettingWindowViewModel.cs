/*
 * Holds an empty bindable view model with no state or behaviour.
 */
namespace DeltaSpiritLevel.ViewModels
{
    public class ColumnSettingWindowViewModel : Prism.Mvvm.BindableBase
    {
        public ColumnSettingWindowViewModel()
        {
        }
    }
}
