/*
 * Holds a named daily trading window as bindable start and end hour, minute and second values,
 * plus an enabled flag and a title. Each time setter first rebuilds both times with the new value
 * and passes them to CheckTimeValid. A rejected value is dropped with no change notification, so a
 * bound field can show input that the object did not keep. The six-argument constructor writes the
 * fields directly, so its values are never checked.
 */
using System;
using M2UIControl.Enums;
using Prism.Mvvm;

namespace SellAndBuyDev.Models
{
    /// <summary>自訂交易時間物件</summary>
    class CustomTradingTime : BindableBase
    {
        private bool _isEnable;

        /// <summary>此交易時間是否可用</summary>
        public bool IsEnable { get => _isEnable; set => SetProperty(ref _isEnable, value); }

        private string _title;

        /// <summary>此交易時間的名稱</summary>
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private int _startHour;

        /// <summary>開始時間 時</summary>
        public int StartHour
        {
            get => _startHour;
            set
            {
                // The same pattern repeats in all six setters: only the field being changed is
                // replaced by `value`. For example, with the end at 13:45:00 and the start at
                // 09:45:00, setting StartHour to 13 is refused because the start would equal the
                // end.
                if (!CheckTimeValid(value, _startMinute, _startSecond, _endHour, _endMinute, _endSecond))
                {
                    return;
                }
                SetProperty(ref _startHour, value);
            }
        }

        private int _startMinute;

        /// <summary>開始時間 分</summary>
        public int StartMinute
        {
            get => _startMinute;
            set
            {
                if (!CheckTimeValid(_startHour, value, _startSecond, _endHour, _endMinute, _endSecond))
                {
                    return;
                }
                SetProperty(ref _startMinute, value);
            }
        }

        private int _startSecond;

        /// <summary>開始時間 秒</summary>
        public int StartSecond
        {
            get => _startSecond;
            set
            {
                if (!CheckTimeValid(_startHour, _startMinute, value, _endHour, _endMinute, _endSecond))
                {
                    return;
                }
                SetProperty(ref _startSecond, value);
            }
        }

        private int _endHour;

        /// <summary>結束時間 時</summary>
        public int EndHour
        {
            get => _endHour;
            set
            {
                if (!CheckTimeValid(_startHour, _startMinute, _startSecond, value, _endMinute, _endSecond))
                {
                    return;
                }
                SetProperty(ref _endHour, value);
            }
        }

        private int _endMinute;

        /// <summary>結束時間 分</summary>
        public int EndMinute
        {
            get => _endMinute;
            set
            {
                if (!CheckTimeValid(_startHour, _startMinute, _startSecond, _endHour, value, _endSecond))
                {
                    return;
                }
                SetProperty(ref _endMinute, value);
            }
        }

        private int _endSecond;

        /// <summary>結束時間 秒</summary>
        public int EndSecond
        {
            get => _endSecond;
            set
            {
                if (!CheckTimeValid(_startHour, _startMinute, _startSecond, _endHour, _endMinute, value))
                {
                    return;
                }
                SetProperty(ref _endSecond, value);
            }
        }

        /// <summary>檢查時間是否可用</summary>
        private bool CheckTimeValid(int sh, int sm, int ss, int eh, int em, int es)
        {
            // Builds both times on today's date, so only the time of day matters. Any value that
            // stops DateTime.Parse from reading the text, such as hour 25 or minute 60, throws and
            // lands in the empty catch.
            try
            {
                DateTime today = DateTime.Now;
                DateTime start = DateTime.Parse($"{today:yyyy/MM/dd} {sh}:{sm}:{ss}");
                DateTime end = DateTime.Parse($"{today:yyyy/MM/dd} {eh}:{em}:{es}");

                // Only an empty window is refused. A start later than the end still passes.
                if (start == end)
                {
                    return false;
                }

                return true;
            }
            catch
            {
            }
            // Reached only when parsing failed, so a parse error counts as invalid.
            return false;
        }

        public CustomTradingTime()
        {
        }

        public CustomTradingTime(int startHour, int startMinute, int startSecond, int endHour, int endMinute, int endSecond)
        {
            // These assignments skip SetProperty and raise no PropertyChanged events.
            _startHour = startHour;
            _startMinute = startMinute;
            _startSecond = startSecond;
            _endHour = endHour;
            _endMinute = endMinute;
            _endSecond = endSecond;
        }
    }
}
