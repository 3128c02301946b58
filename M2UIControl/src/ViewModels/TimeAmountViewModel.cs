/*
 * Exposes a private TimeAmount model to bindings: Amount and IsChecked read and write through to
 * it and raise PropertyChanged only when the value actually changes, while ClickCommand is
 * assigned from outside.
 */
using M2UIControl.Models;
using M2UIControl.Utilities;
using System.Windows.Input;

namespace M2UIControl.ViewModels
{
    /// <summary>
    /// 快速切換時間軸長度用的按鈕ViewModel
    /// </summary>
    public class TimeAmountViewModel : ViewModelBase
    {
        /// <summary>
        /// 時間
        /// </summary>
        public int Amount
        {
            get => m_objModel.Amount;
            set
            {
                // The equality check avoids redundant notifications, so setting the same value
                // again raises nothing.
                if (m_objModel.Amount == value)
                    return;
                m_objModel.Amount = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 是否勾選
        /// </summary>
        public bool IsChecked
        {
            get => m_objModel.IsChecked;
            set
            {
                if (m_objModel.IsChecked == value)
                    return;
                m_objModel.IsChecked = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 點擊事件
        /// </summary>
        public ICommand ClickCommand { get; set; }

        #region Private Fields
        /// <summary>
        /// Created with the view model and never replaced, so Amount starts at 0 and IsChecked at
        /// false.
        /// </summary>
        private readonly TimeAmount m_objModel = new TimeAmount();
        #endregion Private Fields

    }
}
