/*
 * One trading time slot as a bindable model: a title, an enable flag, an index, and start and end
 * hour, minute and second, plus visibility and opacity values for display. Setters go through
 * SetProperty, so bound views are notified of changes. A slot can be built from six numbers or
 * from a TradingTimeInfo's open and close times. It supports copying and value comparison over the
 * title, the flag and the six time fields.
 */
using M2UIControl.Models;
using System;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using M2UIControl.Enums;
using System.Windows;

namespace QuikVol.Models
{
    public class CustomTradingTime : BindableBase, IEquatable<CustomTradingTime>
    {
        private bool _isEnable;
        /// <summary>
        /// 是否啟用
        /// </summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            set { SetProperty(ref _isEnable, value); }
        }
        private string _title;
        /// <summary>
        /// 交易時間段名稱
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        /// <summary>
        /// 這個區間是第幾個交易時間段
        /// </summary>
        public int Index { get; set; }
        #region 時間段小時、分鐘、秒數

        private int _startHour;
        public int StartHour
        {
            get { return _startHour; }
            set { SetProperty(ref _startHour, value); }
        }
        private int _startMinute;
        public int StartMinute
        {
            get { return _startMinute; }
            set { SetProperty(ref _startMinute, value); }
        }
        private int _startSecond;
        public int StartSecond
        {
            get { return _startSecond; }
            set { SetProperty(ref _startSecond, value); }
        }
        private int _endHour;
        public int EndHour
        {
            get { return _endHour; }
            set { SetProperty(ref _endHour, value); }
        }
        private int _endMinute;
        public int EndMinute
        {
            get { return _endMinute; }
            set { SetProperty(ref _endMinute, value); }
        }
        private int _endSecond;
        public int EndSecond
        {
            get { return _endSecond; }
            set { SetProperty(ref _endSecond, value); }
        }
        #endregion

        #region UI顯示    
        private Visibility _deleteButtonVisibility;
        public Visibility DeleteButtonVisibility
        {
            get { return _deleteButtonVisibility; }
            set { SetProperty(ref _deleteButtonVisibility, value); }
        }
        private Visibility _addButtonVisibility;
        public Visibility AddButtonVisibility
        {
            get { return _addButtonVisibility; }
            set { SetProperty(ref _addButtonVisibility, value); }
        }
        private double _borderHightLightOpacity;
        public double BorderHightLightOpacity
        {
            get { return _borderHightLightOpacity; }
            set { SetProperty(ref _borderHightLightOpacity, value); }
        }
        #endregion
        public CustomTradingTime() { }

        /// <summary>
        /// Writes the backing fields directly, so no change notifications fire, and marks the slot
        /// enabled.
        /// </summary>
        public CustomTradingTime(int startHour, int startMinute, int startSecond, int endHour, int endMinute, int endSecond)
        {
            _startHour = startHour;
            _startMinute = startMinute;
            _startSecond = startSecond;
            _endHour = endHour;
            _endMinute = endMinute;
            _endSecond = endSecond;

            _isEnable = true;
        }

        /// <summary>
        /// A null info leaves all times at zero and IsEnable false, the same as the parameterless
        /// constructor; only the hour, minute and second of OpenTime and CloseTime are kept.
        /// </summary>
        public CustomTradingTime(TradingTimeInfo tradingTimeInfo)
        {
            if (tradingTimeInfo != null)
            {
                _startHour = tradingTimeInfo.OpenTime.Hour;
                _startMinute = tradingTimeInfo.OpenTime.Minute;
                _startSecond = tradingTimeInfo.OpenTime.Second;
                _endHour = tradingTimeInfo.CloseTime.Hour;
                _endMinute = tradingTimeInfo.CloseTime.Minute;
                _endSecond = tradingTimeInfo.CloseTime.Second;

                _isEnable = true;
            }
        }

        /// <summary>
        /// Copies Title, IsEnable and the six time fields; Index, the two visibilities and the
        /// opacity keep their defaults in the copy.
        /// </summary>
        public CustomTradingTime DeepClone()
        {
            CustomTradingTime target = new()
            {
                Title = Title,
                IsEnable = IsEnable,
                StartHour = StartHour,
                StartMinute = StartMinute,
                StartSecond = StartSecond,
                EndHour = EndHour,
                EndMinute = EndMinute,
                EndSecond = EndSecond,
            };
            return target;
        }

        /// <summary>
        /// Compares the same eight properties that DeepClone copies, so a fresh clone equals its
        /// source; Index and the display properties do not affect equality.
        /// </summary>
        public bool Equals(CustomTradingTime other)
        {
            if (other == null)
            {
                return false;
            }
            return this.Title == other.Title &&
                this.IsEnable == other.IsEnable &&
                this.StartHour == other.StartHour &&
                this.StartMinute == other.StartMinute &&
                this.StartSecond == other.StartSecond &&
                this.EndHour == other.EndHour &&
                this.EndMinute == other.EndMinute &&
                this.EndSecond == other.EndSecond;
        }

        /// <summary>
        /// Any object that is not a CustomTradingTime becomes null through the as cast and so
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as CustomTradingTime);
        }

        public override int GetHashCode()
        {
            // XORs only the six time fields, so objects that are equal under Equals share those
            // fields and therefore share a hash. Example: 9:00:00 to 13:30:00 gives 9^0^0^30^13^0
            // = 26.
            return (StartHour ^ StartMinute ^ StartSecond ^ EndMinute ^ EndHour ^ EndSecond);
        }
    }
}
