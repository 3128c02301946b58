/*
 * Bindable state for one TimeItem row. Each property setter stores the value and raises
 * PropertyChanged only when the value differs. It holds two times as hour, minute and second
 * fields with suffixes 1 and 2, and no range check is made on them. Index also drives two computed
 * button visibilities: the row at index 0 shows only the add button, and every other row shows
 * only the delete button.
 */
using System.ComponentModel;
using System.Windows;

namespace ChartSetting
{
    public class TimeItemData : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor points this back at the instance itself.
        /// </summary>
        object _dataobj;
        bool _IsChecked = true;
        string _Symbol = "";
        string _Name = "";
        string _Guid = "";
        /// <summary>
        /// Index starts at -1, so a new row shows delete and hides add until an index is assigned;
        /// setting Index to 0 reverses both.
        /// </summary>
        int _Index = -1;
        /// <summary>
        /// These backing fields are public, so writing them directly raises no notification;
        /// DoNotify can announce such a change afterwards.
        /// </summary>
        public int _Hour1 = 0;
        public int _Min1 = 0;
        public int _Sec1 = 0;

        public int _Hour2 = 0;
        public int _Min2 = 0;
        public int _Sec2 = 0;
        ///INotifyPropertyChanged成員
        /// <summary>
        /// 實作 INotifyPropertyChanged 的事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 實作通知介面的 Notify 方法
        /// </summary>
        /// <param name="propName">欄位屬性的名稱，以字串表示。必須傳入長度至少 1 字的名稱。</param>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// 以 public 方法包旋 Notify 方法，對外提供表態的觸發「跟隨屬性發生異動」之事件。
        /// </summary>
        /// <param name="propName">用字串表達「具業務涵義的欄位名稱」</param>
        public void DoNotify(string propName) {
            Notify(propName); }
        public TimeItemData() {
            dataobj = this; }
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                // The equality check keeps a repeated assignment from raising PropertyChanged.
                if (_IsChecked == value) return;
                _IsChecked = value;
                Notify(nameof(IsChecked));
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify(nameof(Symbol));
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value) return;
                _Name = value;
                Notify(nameof(Name));
            }
        }

        public string Guid
        {
            get { return _Guid; }
            set
            {
                if (_Guid == value) return;
                _Guid = value;
                Notify(nameof(Guid));
            }
        }

        public int Index
        {
            get { return _Index; }
            set
            {
                if (_Index == value) return;
                _Index = value;
                Notify(nameof(Index));
                // The two visibility properties are computed from Index, so they are announced
                // here; without these calls the buttons would keep their old state.
                Notify("DeleteButtonVisibility");
                Notify("AddButtonVisibility");
            }
        }
        public int Hour1
        {
            get { return _Hour1; }
            set
            {
                if (_Hour1 == value) return;
                _Hour1 = value;
                Notify(nameof(Hour1));
            }
        }

        public int Hour2
        {
            get { return _Hour2; }
            set
            {
                if (_Hour2 == value) return;
                _Hour2 = value;
                Notify(nameof(Hour2));
            }
        }

        public int Min1
        {
            get { return _Min1; }
            set
            {
                if (_Min1 == value) return;
                _Min1 = value;
                Notify(nameof(Min1));
            }
        }

        public int Min2
        {
            get { return _Min2; }
            set
            {
                if (_Min2 == value) return;
                _Min2 = value;
                Notify(nameof(Min2));
            }
        }

        public int Sec1
        {
            get { return _Sec1; }
            set
            {
                if (_Sec1 == value) return;
                _Sec1 = value;
                Notify(nameof(Sec1));
            }
        }

        public int Sec2
        {
            get { return _Sec2; }
            set
            {
                if (_Sec2 == value) return;
                _Sec2 = value;
                Notify(nameof(Sec2));
            }
        }

        public Visibility DeleteButtonVisibility
        {
            get
            {
                // Hidden, unlike Collapsed, keeps the button's layout space, so rows line up
                // whichever button they show.
                if (this.Index == 0)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            // The empty setter accepts writes from a binding and ignores them.
            set
            {
            }
        }

        public Visibility AddButtonVisibility
        {
            get
            {
                // This is the exact opposite of DeleteButtonVisibility, so each row shows exactly
                // one of the two buttons.
                if (this.Index == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
            set
            {
            }
        }
    }
}
