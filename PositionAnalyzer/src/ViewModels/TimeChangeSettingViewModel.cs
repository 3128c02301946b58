/*
 * Bindable settings for one time-change line, an enable flag and a day count, each raising
 * PropertyChanged only when its value really changes; WhatIfSettingViewModel keeps a list of these
 * and copies them field by field when cloning.
 */
using Prism.Mvvm;

namespace PositionAnalyzer.ViewModels
{
    public class TimeChangeSettingViewModel : BindableBase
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

        private int _Days = 0;
        public int Days
        {
            get { return _Days; }
            set
            {
                if (_Days != value)
                {
                    _Days = value;
                    RaisePropertyChanged("Days");
                }
            }
        }
    }
}
