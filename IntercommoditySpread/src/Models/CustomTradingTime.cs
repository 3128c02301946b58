/*
 * A bindable time segment holding an enable flag, a title, start and end hour, minute and second,
 * and UI state for its add and delete buttons and border highlight. Each constructor that is given
 * times sets IsEnable to true, while the parameterless one leaves every field at its default.
 * DeepClone and Equals both cover the same eight fields: title, enable flag and the six time
 * parts. The button visibilities, the border opacity and Index are excluded from cloning and
 * equality.
 */
using System;
using System.Windows;
using M2UIControl.Models;
using Prism.Mvvm;

namespace IntercommoditySpread.Models
{
    /// <summary>
    /// 自定义时间段
    /// </summary>
    public class CustomTradingTime : BindableBase, IEquatable<CustomTradingTime>
    {
        /// <summary>
        /// 是否启用
        /// </summary>
        private bool _isEnable;

        /// <summary>
        /// 段标题
        /// </summary>
        private string _title;

        /// <summary>
        /// 时间段开始时间（时）
        /// </summary>
        private int _startHour;

        /// <summary>
        /// 时间段开始时间（分）
        /// </summary>
        private int _startMinute;

        /// <summary>
        /// 时间段开始时间（秒）
        /// </summary>
        private int _startSecond;

        /// <summary>
        /// 时间段结束时间（时）
        /// </summary>
        private int _endHour;

        /// <summary>
        /// 时间段结束时间（分）
        /// </summary>
        private int _endMinute;

        /// <summary>
        /// 时间段结束时间（秒）
        /// </summary>
        private int _endSecond;

        /// <summary>
        /// 删除按钮的可见性
        /// </summary>
        private Visibility _deleteButtonVisibility;

        /// <summary>
        /// 增加按钮的可见性
        /// </summary>
        private Visibility _addButtonVisibility;

        /// <summary>
        /// 边框强调的透明度
        /// </summary>
        private double _borderHightLightOpacity;

        #region 属性

        /// <summary>是否启用</summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one; the same holds for every setter below.
            set { SetProperty(ref _isEnable, value); }
        }

        /// <summary>段标题</summary>
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>时间段开始时间（时）</summary>
        public int StartHour
        {
            get { return _startHour; }
            set { SetProperty(ref _startHour, value); }
        }

        /// <summary>时间段开始时间（分）</summary>
        public int StartMinute
        {
            get { return _startMinute; }
            set { SetProperty(ref _startMinute, value); }
        }

        /// <summary>时间段开始时间（秒）</summary>
        public int StartSecond
        {
            get { return _startSecond; }
            set { SetProperty(ref _startSecond, value); }
        }

        /// <summary>时间段结束时间（时）</summary>
        public int EndHour
        {
            get { return _endHour; }
            set { SetProperty(ref _endHour, value); }
        }

        /// <summary>时间段结束时间（分）</summary>
        public int EndMinute
        {
            get { return _endMinute; }
            set { SetProperty(ref _endMinute, value); }
        }

        /// <summary>时间段结束时间（秒）</summary>
        public int EndSecond
        {
            get { return _endSecond; }
            set { SetProperty(ref _endSecond, value); }
        }

        /// <summary>删除按钮的可见性</summary>
        public Visibility DeleteButtonVisibility
        {
            get { return _deleteButtonVisibility; }
            set { SetProperty(ref _deleteButtonVisibility, value); }
        }

        /// <summary>增加按钮的可见性</summary>
        public Visibility AddButtonVisibility
        {
            get { return _addButtonVisibility; }
            set { SetProperty(ref _addButtonVisibility, value); }
        }

        /// <summary>边框强调的透明度</summary>
        public double BorderHightLightOpacity
        {
            get { return _borderHightLightOpacity; }
            set { SetProperty(ref _borderHightLightOpacity, value); }
        }

        /// <summary>
        /// 列表初始化用的属性，列表不能使用get，set的路径去修改数据，所以只能用Index
        /// </summary>
        public int Index { get; set; }

        public CustomTradingTime()
        {

        }

        public CustomTradingTime(int startHour, int startMinute, int startSecond, int endHour, int endMinute, int endSecond)
        {
            // Fields are written directly, so no change notifications fire during construction.
            _startHour = startHour;
            _startMinute = startMinute;
            _startSecond = startSecond;
            _endHour = endHour;
            _endMinute = endMinute;
            _endSecond = endSecond;
            _isEnable = true;
        }

        /// <summary>
        /// 自定义交易段是根据合约所支持的交易段来进行初始化，不代表用户选择的交易段
        /// </summary>
        public CustomTradingTime(TradingTimeInfo tradingTimeInfo)
        {
            // A null argument leaves all times at zero, IsEnable false and Title null.
            if (tradingTimeInfo != null)
            {
                // Only the hour, minute and second of OpenTime and CloseTime are kept.
                _startHour = tradingTimeInfo.OpenTime.Hour;
                _startMinute = tradingTimeInfo.OpenTime.Minute;
                _startSecond = tradingTimeInfo.OpenTime.Second;
                _endHour = tradingTimeInfo.CloseTime.Hour;
                _endMinute = tradingTimeInfo.CloseTime.Minute;
                _endSecond = tradingTimeInfo.CloseTime.Second;
                _isEnable = true;
            }
        }

        public CustomTradingTime DeepClone()
        {
            // Visibilities, border opacity and Index are not copied and stay at their type
            // defaults in the clone.
            var c = new CustomTradingTime()
            {
                Title = this.Title,
                IsEnable = this.IsEnable,
                StartHour = this.StartHour,
                StartMinute = this.StartMinute,
                StartSecond = this.StartSecond,
                EndHour = this.EndHour,
                EndMinute = this.EndMinute,
                EndSecond = this.EndSecond
            };
            return c;
        }
        #endregion

        #region 方法
        public bool Equals(CustomTradingTime other)
        {
            if (other == null) return false;
            // The fields compared here are exactly those DeepClone copies, so a clone equals its
            // original. Title uses ordinal string equality.
            return (this.Title == other.Title
                && this.IsEnable == other.IsEnable
                && this.StartHour == other.StartHour
                && this.StartMinute == other.StartMinute
                && this.StartSecond == other.StartSecond
                && this.EndHour == other.EndHour
                && this.EndMinute == other.EndMinute
                && this.EndSecond == other.EndSecond);
        }

        /// <summary>
        /// A null or differently typed object compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as CustomTradingTime);
        /// <summary>
        /// XORs the six time parts; Title and IsEnable are left out, which still agrees with
        /// Equals. For example, 9:30:00 to 11:30:00 gives 9^30^0^30^11^0 = 2. Swapping start and
        /// end gives the same hash.
        /// </summary>
        public override int GetHashCode() => (StartHour ^ StartMinute ^ StartSecond ^ EndMinute ^ EndHour ^ EndSecond);
        #endregion
    }
}
