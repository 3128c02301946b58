/*
 * A bindable wrapper around a private ThemeColorMenu model that exposes a menu entry's checked
 * state, header, line colour setting and theme colour. Each setter writes straight into the model
 * and raises a change notification only when the value actually differs, so the model holds the
 * state and bindings follow it. Click runs whatever command has been assigned, passing this view
 * model as the parameter.
 */
using System.Windows.Input;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.Views;
using Prism.Mvvm;
using SciChart.Core.Extensions;

namespace VolatilityTrend2.ViewModels
{
    public class ThemeColorMenuViewModel : BindableBase
    {
        private readonly ThemeColorMenu m_objModel = new ThemeColorMenu();

        private DelegateCommand<ThemeColorMenuViewModel> m_objClickCommand = null;

        public bool IsChecked
        {
            get => m_objModel.IsChecked;
            set
            {
                // Returning early on an equal value avoids duplicate notifications: setting
                // IsChecked to true twice raises PropertyChanged only once.
                if (m_objModel.IsChecked == value) { return; }
                m_objModel.IsChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public string Header
        {
            get => m_objModel.Header;
            set
            {
                if (m_objModel.Header == value) { return; }
                m_objModel.Header = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        public string LineColorSetting
        {
            get => m_objModel.LineColorSetting;
            set
            {
                if (m_objModel.LineColorSetting == value) { return; }
                m_objModel.LineColorSetting = value;
                RaisePropertyChanged(nameof(LineColorSetting));
            }
        }

        public ThemeColor ThemeColorType
        {
            get => m_objModel.ThemeColorType;
            set
            {
                if (m_objModel.ThemeColorType == value) { return; }
                m_objModel.ThemeColorType = value;
                RaisePropertyChanged(nameof(ThemeColorType));
            }
        }

        public ICommand ClickCommand
        {
            get => m_objClickCommand;
            // A command that is not a DelegateCommand of this view model type is stored as null,
            // and Click then does nothing.
            set => m_objClickCommand = value as DelegateCommand<ThemeColorMenuViewModel>;
        }

        public ThemeColorMenuViewModel()
        {
            // デフォルトのテーマはOffにする
            this.IsChecked = false;
        }

        /// <summary>
        /// Because of the null-conditional call, Click does nothing until a matching command has
        /// been assigned.
        /// </summary>
        public void Click() => ClickCommand?.Execute(this);
    }
}
