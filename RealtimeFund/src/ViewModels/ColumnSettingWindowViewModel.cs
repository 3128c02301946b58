/*
 * A Prism view model class with no properties, commands or logic.
 */
using Prism.Mvvm;
namespace RealtimeFund.ViewModels
{
    public class ColumnSettingWindowViewModel: BindableBase
    {
        public ColumnSettingWindowViewModel()
        {
            
        }
    }
}
