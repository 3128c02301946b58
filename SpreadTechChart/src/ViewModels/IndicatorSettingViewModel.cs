// TechChart's class of the same name, in SpreadTechChart's namespace.
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using System;
using System.Windows.Input;
using SpreadTechChart.Managers;

namespace SpreadTechChart.ViewModels
{
    /// <summary>
    /// 指标设置界面显示
    /// 点击设置按钮 弹出框
    /// 里面有多选框 能选择参数设置和样式设置显示哪个，默认显示参数设置
    /// 也有第二个按钮 切换当前显示哪个设置界面
    /// </summary>
    class IndicatorSettingViewModel:BindableBase,IDisposable
    {
        #region Properties
        public ICommand SettingTypeChangedCommand { get; set; }

        #region ResetCommand
        /// <summary>
        /// 设置界面的重置按钮
        /// </summary>
        private ICommand _resetCommand;
        /// <summary>
        /// Holds the reset command of the tab that was last made active, so the one reset button
        /// acts on that tab.
        /// </summary>
        public ICommand ResetCommand
        {
            get { return _resetCommand; }
            set
            {
                SetProperty(ref _resetCommand, value);
            }
        }
        #endregion

        #region Title
        /// <summary>
        /// 指标Title
        /// </summary>
        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        #endregion

        #region ParamSetting
        private bool _showParamSettingButton;
        /// <summary>
        /// 指标参数设置显示按钮
        /// </summary>
        public bool ShowParamSettingButton
        {
            get { return _showParamSettingButton; }
            set
            {
                // false enables only the style tab and takes the style manager's reset command;
                // true does the same for the parameter tab. These side effects run on every set,
                // even when the value does not change.
                if (value==false)
                {
                    IsParamSettingEnable = false;
                    IsStyleSettingEnable = true;
                    ResetCommand = StyleSettingManager?.ResetCommand;
                }
                else
                {
                    IsParamSettingEnable = true;
                    IsStyleSettingEnable = false;
                    ResetCommand = ParamSettingManager?.ResetCommand;
                }
                SetProperty(ref _showParamSettingButton, value);
            }
        }
        #endregion

        #region StyleSetting
        private bool _showStyleSettingButton;
        /// <summary>
        /// 指标样式设置显示按钮
        /// </summary>
        public bool ShowStyleSettingButton
        {
            get { return _showStyleSettingButton; }
            set
            {
                SetProperty(ref _showStyleSettingButton, value);
            }
        }
        #endregion

        #region IsParamSettingEnable
        private bool _isParamSettingEnable;
        /// <summary>
        /// 参数设置是否可用（tab是否可用）
        /// </summary>
        public bool IsParamSettingEnable
        {
            get { return _isParamSettingEnable; }
            set
            {
                SetProperty(ref _isParamSettingEnable, value);
            }
        }
        #endregion

        #region IsStyleSettingEnable
        private bool _isStyleSettingEnable;
        /// <summary>
        /// 样式设置是否可用（tab是否可用）
        /// </summary>
        public bool IsStyleSettingEnable
        {
            get { return _isStyleSettingEnable; }
            set
            {
                SetProperty(ref _isStyleSettingEnable, value);
            }
        }
        #endregion
        /// <summary>
        /// 样式
        /// </summary>
        private IndicatorSettingManager _styleSettingManager;
        public IndicatorSettingManager StyleSettingManager
        {
            get { return _styleSettingManager; }
            set { SetProperty(ref _styleSettingManager, value); }
        }

        /// <summary>
        /// 参数
        /// </summary>
        private IndicatorSettingManager _paramSettingManager;
        public IndicatorSettingManager ParamSettingManager
        {
            get { return _paramSettingManager; }
            set { SetProperty(ref _paramSettingManager, value); }
        }

        #endregion
        public IndicatorSettingViewModel()
        {
            // The command parameter names the tab to show, as "Param" or "Style".
            SettingTypeChangedCommand = new RelayCommand<string>(OnSettingTypeChanged);
        }

        /// <summary>
        /// ResetCommand is read from a manager only when the tab switches, so managers set here
        /// reach ResetCommand at the next switch and not before.
        /// </summary>
        public void SetSettingManager(IndicatorSettingManager paramSettingManager, IndicatorSettingManager styleSettingManager)
        {
            ParamSettingManager = paramSettingManager;
            StyleSettingManager = styleSettingManager;
        }


        /// <summary>
        /// Only "Param" and "Style" switch tabs; any other value, null included, leaves the enabled
        /// tab and ResetCommand as they were.
        /// </summary>
        private void OnSettingTypeChanged(string obj)
        {
            if (obj == "Param")
            {
                IsParamSettingEnable = true;
                IsStyleSettingEnable = false;
                // ResetCommand becomes null when no parameter manager has been set.
                ResetCommand = ParamSettingManager?.ResetCommand;
            }       
            else if (obj == "Style")
            {
                IsStyleSettingEnable = true;
                IsParamSettingEnable = false;
                // ResetCommand becomes null when no style manager has been set.
                ResetCommand = StyleSettingManager?.ResetCommand;
            }
        }

        public void Dispose()
        {
            
        }

    }
}
