/*
 * Minimal INotifyPropertyChanged base: RaisePropertyChanged takes the caller's member name by
 * default, so a property setter that calls it without an argument reports its own name, and
 * nothing happens when no handler is attached.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace M2UIControl.Utilities
{
    /// <summary>
    /// 拿掉 MVVM Light 的簡易版
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// 檢查名稱使用
        /// </summary>
        /// <param name="strPropertyName"></param>
        public void RaisePropertyChanged([CallerMemberName]string strPropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
