/*
 * Bindable settings for one volatility-shift line, an enable flag and a decimal shift, each
 * raising PropertyChanged only when its value really changes; WhatIfSettingViewModel keeps a list
 * of these and copies them field by field when cloning.
 */
using Prism.Mvvm;

namespace PositionAnalyzer.ViewModels
{
    public class VolatilityShiftSettingViewModel : BindableBase
    {
        private bool _IsEnable = false;
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (_IsEnable != value)
                {
                    _IsEnable = value;
                    RaisePropertyChanged("IsEnable");
                }
            }
        }

        private decimal _Shift = 0;
        public decimal Shift
        {
            get { return _Shift; }
            set
            {
                if (_Shift != value)
                {
                    _Shift = value;
                    RaisePropertyChanged("Shift");
                }
            }
        }
    }
}
