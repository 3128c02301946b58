/*
 * Wraps a CustomTradingTimeSetting model so WPF bindings can edit one custom trading time window.
 * Each property reads and writes the model field directly and raises PropertyChanged only when the
 * value actually changes. A window can be built empty, or filled from a TradingTimeInfo's open and
 * close times, which also enables it. DeepClone, Equals and ToString all work on the same eight
 * fields: title, enabled flag and the six start/end time parts. As a result a clone compares equal
 * to its source, while Index, the button visibilities and the border opacity play no part in
 * copying or comparing.
 */
using Prism.Mvvm;
using System;
using VolatilityTrend2.Models;
using System.Windows;

namespace VolatilityTrend2.ViewModels
{
    /// <summary>
    /// 自訂時間指定的資料模型: Volatility_Trend.VolatilityTrend2.Models.CustomTradingTimeSetting>
    /// </summary>
    public class CustomTradingTimeSettingViewModel : BindableBase, IEquatable<CustomTradingTimeSettingViewModel>
    {
        #region Variable

        /// <summary>
        /// 指定的資料模型: Volatility_Trend.VolatilityTrend2.Models.CustomTradingTimeSetting>
        /// </summary>
        private readonly CustomTradingTimeSetting m_objModel =
            new CustomTradingTimeSetting();

        #endregion

        #region Property

        /// <summary>
        /// 取得/設定 是否啟用(Checkbox)
        /// </summary>
        public bool IsEnable
        {
            get => m_objModel.IsEnable;
            set
            {
                // Returning early on an equal value means a binding that writes back an unchanged
                // value raises no notification, so handlers listening for changes do not re-run;
                // every setter below follows the same pattern.
                if (m_objModel.IsEnable == value)
                {
                    return;
                }

                m_objModel.IsEnable = value;
                RaisePropertyChanged(nameof(IsEnable));
            }
        }

        /// <summary>
        /// 標題(表格另使用)
        /// </summary>
        public string Title
        {
            get => m_objModel.Title;
            set
            {
                // Title is compared with string ==, which is ordinal and case-sensitive, so "Day"
                // and "day" count as a change and raise a notification.
                if (m_objModel.Title == value)
                {
                    return;
                }

                m_objModel.Title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// 開始時間 Hour
        /// </summary>
        public int StartHour
        {
            get => m_objModel.StartHour;
            set
            {
                if (m_objModel.StartHour == value)
                {
                    return;
                }

                m_objModel.StartHour = value;
                RaisePropertyChanged(nameof(StartHour));
            }
        }

        /// <summary>
        /// 開始時間 Minute
        /// </summary>
        public int StartMinute
        {
            get => m_objModel.StartMinute;
            set
            {
                if (m_objModel.StartMinute == value)
                {
                    return;
                }

                m_objModel.StartMinute = value;
                RaisePropertyChanged(nameof(StartMinute));
            }
        }

        /// <summary>
        /// 開始時間 Second
        /// </summary>
        public int StartSecond
        {
            get => m_objModel.StartSecond;
            set
            {
                if (m_objModel.StartSecond == value)
                {
                    return;
                }

                m_objModel.StartSecond = value;
                RaisePropertyChanged(nameof(StartSecond));
            }
        }

        /// <summary>
        /// 結束時間 Hour
        /// </summary>
        public int EndHour
        {
            get => m_objModel.EndHour;
            set
            {
                if (m_objModel.EndHour == value)
                {
                    return;
                }

                m_objModel.EndHour = value;
                RaisePropertyChanged(nameof(EndHour));
            }
        }

        /// <summary>
        /// 結束時間 Minute
        /// </summary>
        public int EndMinute
        {
            get => m_objModel.EndMinute;
            set
            {
                if (m_objModel.EndMinute == value)
                {
                    return;
                }

                m_objModel.EndMinute = value;
                RaisePropertyChanged(nameof(EndMinute));
            }
        }

        /// <summary>
        /// 結束時間 Second
        /// </summary>
        public int EndSecond
        {
            get => m_objModel.EndSecond;
            set
            {
                if (m_objModel.EndSecond == value)
                {
                    return;
                }

                m_objModel.EndSecond = value;
                RaisePropertyChanged(nameof(EndSecond));
            }
        }

        /// <summary>
        /// 取得/設定 刪除按鈕顯示
        /// </summary>
        public Visibility DeleteButtonVisibility
        {
            get => m_objModel.DeleteButtonVisibility;
            set
            {
                if (m_objModel.DeleteButtonVisibility == value)
                {
                    return;
                }

                m_objModel.DeleteButtonVisibility = value;
                RaisePropertyChanged(nameof(DeleteButtonVisibility));
            }
        }

        /// <summary>
        /// 取得/設定 新增按鈕顯示
        /// </summary>
        public Visibility AddButtonVisibility
        {
            get => m_objModel.AddButtonVisibility;
            set
            {
                if (m_objModel.AddButtonVisibility == value)
                {
                    return;
                }

                m_objModel.AddButtonVisibility = value;
                RaisePropertyChanged(nameof(AddButtonVisibility));
            }
        }

        /// <summary>
        /// 取得/設定 邊框高亮度
        /// </summary>
        public double BorderHightLightOpacity
        {
            // Opacity is compared with exact double equality, so only an identical value skips the
            // notification; 0.5 and 0.50000001 are treated as different.
            get => m_objModel.BorderHightLightOpacity;
            set
            {
                if (m_objModel.BorderHightLightOpacity == value)
                {
                    return;
                }

                m_objModel.BorderHightLightOpacity = value;
                RaisePropertyChanged(nameof(BorderHightLightOpacity));
            }
        }

        /// <summary>
        /// 取得/設定 索引值
        /// </summary>
        public int Index { get; set; }

        #endregion Property

        /// <summary>
        /// 自訂時間指定的資料模型: Volatility_Trend.VolatilityTrend2.Models.CustomTradingTimeSetting>
        /// </summary>
        public CustomTradingTimeSettingViewModel()
        {

        }


        /// <summary>
        /// Copies the hour, minute and second of the open time into the start fields, and those of
        /// the close time into the end fields. For example, an open time of 08:45:00 and a close of
        /// 13:45:00 give StartHour 8, StartMinute 45, StartSecond 0, EndHour 13, EndMinute 45 and
        /// EndSecond 0. A null argument leaves every field at the model's defaults, including
        /// IsEnable.
        /// </summary>
        public CustomTradingTimeSettingViewModel(TradingTimeInfo objTradingTimeInfo) : this()
        {
            if (objTradingTimeInfo != null)
            {
                this.StartHour = objTradingTimeInfo.OpenTime.Hour;
                this.StartMinute = objTradingTimeInfo.OpenTime.Minute;
                this.StartSecond = objTradingTimeInfo.OpenTime.Second;
                this.EndHour = objTradingTimeInfo.CloseTime.Hour;
                this.EndMinute = objTradingTimeInfo.CloseTime.Minute;
                this.EndSecond = objTradingTimeInfo.CloseTime.Second;
                // Only a window filled from trading time info starts out enabled; the
                // parameterless constructor leaves the flag at its default.
                this.IsEnable = true;
            }
        }

        /// <summary>
        /// 進行深層複製複製
        /// </summary>
        /// <returns></returns>
        public CustomTradingTimeSettingViewModel DeepClone()
        {
            // Builds a new instance through the property setters, copying the eight fields that
            // Equals compares. Index, the two button visibilities and BorderHightLightOpacity are
            // not copied, so they take the new model's defaults. Each instance owns its own model
            // object, so later edits to either the clone or the source do not reach the other.
            return new CustomTradingTimeSettingViewModel()
            {
                Title = this.Title,
                IsEnable = this.IsEnable,
                StartHour = this.StartHour,
                StartMinute = this.StartMinute,
                StartSecond = this.StartSecond,
                EndHour = this.EndHour,
                EndMinute = this.EndMinute,
                EndSecond = this.EndSecond,
            };
        }


        /// <summary>
        /// 是否相等
        /// </summary>
        /// <param name="other">比較的模型</param>
        /// <returns>回傳是否相等</returns>
        public bool Equals(CustomTradingTimeSettingViewModel other)
        {
            // A null argument is never equal, so comparing against a missing entry returns false
            // instead of throwing.
            if (other is null)
            {
                return false;
            }

            // Only the title, the enabled flag and the six time parts decide equality. Two windows
            // that differ only in Index, button visibility or highlight opacity count as equal.
            return (this.Title == other.Title) &&
                   (this.IsEnable == other.IsEnable) &&
                   (this.StartHour == other.StartHour) &&
                   (this.StartMinute == other.StartMinute) &&
                   (this.StartSecond == other.StartSecond) &&
                   (this.EndHour == other.EndHour) &&
                   (this.EndMinute == other.EndMinute) &&
                   (this.EndSecond == other.EndSecond);
        }

        public override bool Equals(object obj)
        {
            // The as cast turns null, or an object of any other type, into null, which the typed
            // Equals then reports as not equal.
            return this.Equals(obj as CustomTradingTimeSettingViewModel);
        }

        public override int GetHashCode()
        {
            // XORs the six time parts. Leaving out Title and IsEnable still gives equal objects
            // equal hashes, because Equals compares these six parts as well. Example: start
            // 9:00:00 and end 13:30:00 give 9^0^0^30^13^0 = 26.
            return this.StartHour ^ this.StartMinute ^ this.StartSecond ^ this.EndMinute ^ this.EndHour ^  this.EndSecond;
        }

        public override string ToString()
        {
            // Prints the same eight fields that Equals compares, so logged output shows exactly
            // the values that decide equality.
            return $"Title:{this.Title}, IsEnable:{this.IsEnable}, StartHour:{this.StartHour}, StartMinute:{this.StartMinute}, StartSecond:{this.StartSecond}, EndHour:{this.EndHour}, EndMinute:{this.EndMinute}, EndSecond:{this.EndSecond}";
        }
    }
}
