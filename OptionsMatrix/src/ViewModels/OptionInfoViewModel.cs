/*
 * Holds the header shown for one expiry: contract month, expiration date, days left, implied
 * volatility and two highlight flags. UpdateInfo fills it from an option symbol. It reads the
 * expiration from the quote service and seeds the shared month-keyed day caches on
 * OptionsMatrixQuoteViewModel when they lack the month. The two day-count setters each rebuild
 * ExpireDaysString from the global LeftDayType, so the text is refreshed whenever either count is
 * set.
 */
using System;
using System.Text;
using System.Windows;
using OptionsMatrix.Interface;
using Prism.Mvvm;
using OptionsMatrix.Views;
using Puzzle.Predefine.Domains;

namespace OptionsMatrix.ViewModels
{
    public class OptionInfoViewModel : BindableBase, IOptionInfo
    {
        private static readonly string ExpireDaysStringFormat = string.Empty;
        static OptionInfoViewModel()
        {
            // Built once per process: the number slot is followed by a localized suffix and the
            // whole is wrapped in parentheses. LanguageSupport must be usable before the first
            // instance is created.
            ExpireDaysStringFormat = "(" + "{0}" + OptionsMatrixModule.LanguageSupport.GetString("OptionsMatrix.ExpireDays") + ")";

        }
        private string month;
        public string Month
        {
            get => this.month;
            set => SetProperty(ref this.month, value);
        }
        private string expireDateString = string.Empty;
        public string ExpireDateString
        {
            get => this.expireDateString;
            set => SetProperty(ref this.expireDateString, value);
        }
        private DateTime expireDate;
        public DateTime ExpireDate
        {
            get => this.expireDate;
            set => SetProperty(ref this.expireDate, value);
        }
        private string expireDaysString = string.Empty;
        public string ExpireDaysString
        {
            get => this.expireDaysString;
            set => SetProperty(ref this.expireDaysString, value);
        }
        private int expireDays =0;
        public int ExpireDays
        {
            get => this.expireDays;
            set
            {
                SetProperty(ref this.expireDays, value);
                // Type 0 shows trading days and type 1 calendar days, each clamped so a negative
                // count shows as 0. Type 2 shows both as trading/calendar without clamping, so 12
                // and 17 give 12/17. Any other type leaves the text unchanged.
                if (OptionsMatrixView.gobalSetting.LeftDayType == 0)
                {
                    this.ExpireDaysString =
                        string.Format(ExpireDaysStringFormat, expireDays_TDate < 0 ? "0" : this.expireDays_TDate.ToString());
                }
                else if (OptionsMatrixView.gobalSetting.LeftDayType == 1)
                {
                    this.ExpireDaysString =
                        string.Format(ExpireDaysStringFormat, expireDays < 0 ? "0" : this.expireDays.ToString());
                }
                else if (OptionsMatrixView.gobalSetting.LeftDayType == 2)
                {
                    this.ExpireDaysString =
                        string.Format(ExpireDaysStringFormat, this.expireDays_TDate.ToString() + "/" + this.expireDays.ToString());
                }
            }
        }

        private int expireDays_TDate = 0;
        public int ExpireDays_TDate
        {
            get => this.expireDays_TDate;
            set
            {
                SetProperty(ref this.expireDays_TDate, value);
                // Same rule as the ExpireDays setter, so the text uses whatever the other count
                // currently holds.
                if (OptionsMatrixView.gobalSetting.LeftDayType == 0)
                {
                    this.ExpireDaysString =
                        string.Format(ExpireDaysStringFormat, expireDays_TDate < 0 ? "0" : this.expireDays_TDate.ToString());
                }
                else if (OptionsMatrixView.gobalSetting.LeftDayType == 1)
                {
                    this.ExpireDaysString =
                        string.Format(ExpireDaysStringFormat, expireDays < 0 ? "0" : this.expireDays.ToString());
                }
                else if (OptionsMatrixView.gobalSetting.LeftDayType == 2)
                {
                    this.ExpireDaysString =
                        string.Format(ExpireDaysStringFormat, this.expireDays_TDate.ToString() + "/" + this.expireDays.ToString());
                }
            }
        }
        private string volume = string.Empty;
        public string Volume
        {
            get => this.volume;
            set => SetProperty(ref this.volume, value);
        }
        private string iv = string.Empty;
        public string IV
        {
            get => this.iv;
            set => SetProperty(ref this.iv, value);
        }
        private System.Windows.Visibility _VisibilityHOT = System.Windows.Visibility.Collapsed;
        public Visibility VisibilityHOT
        {
            get => this._VisibilityHOT;
            set => SetProperty(ref this._VisibilityHOT, value);
        }
        private System.Windows.Visibility _VisibilityHOT2 = System.Windows.Visibility.Collapsed;
        public Visibility VisibilityHOT2
        {
            get => this._VisibilityHOT2;
            set => SetProperty(ref this._VisibilityHOT2, value);
        }
        #region Regex

        private static readonly System.Text.RegularExpressions.Regex symbolCodeRegex = new System.Text.RegularExpressions.Regex(@"TC\.O\.\w+\.\w+");

        #endregion

        #region 方法

        public void UpdateInfo(OptionSymbolInfo optionSymbolInfo)
        {
            // Drops the first two characters of the option's month. The result is the key into
            // both shared day caches and the value CalcLeftDay compares against.
            this.Month = optionSymbolInfo.Month.Substring(2);

            ExpireDateString = OptionsMatrixModule.QuoteService.GetExpirationDate(optionSymbolInfo.Symbol);
            // Only an exactly eight-character value is parsed as yyyyMMdd; otherwise ExpireDate
            // keeps its previous value.
            if (ExpireDateString.Length == 8)
            {
                ExpireDate = Puzzle.Predefine.Utilities.Utility.ToDateTime(ExpireDateString, "yyyyMMdd", DateTimeKind.Local);

            }
            // The calendar cache is filled here only when the month has no entry yet, so a count
            // stored earlier from greeks data is not overwritten.
            if (!OptionsMatrixQuoteViewModel.dict_month_CalendarDays.ContainsKey(month))
            {
                var expire = ExpireDateString;
                if (expire.Length >= 8)
                {
                    // Characters 2 to 7 become yy/MM/dd and 20 is prefixed, so the year is read as
                    // 20yy. Today is taken at midnight, so an expiry three days ahead gives 3
                    // whatever the time of day. A past expiry gives a negative count and is not
                    // cached.
                    expire = expire.Substring(2, 2) + '/' + expire.Substring(4, 2) + '/' + expire.Substring(6, 2);
                    DateTime day = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                    DateTime left = Convert.ToDateTime("20" + expire);
                    int days = left.Subtract(day).Days;
                    if (days >= 0)
                        OptionsMatrixQuoteViewModel.dict_month_CalendarDays[month] = days;
                }
            }
            if (!OptionsMatrixQuoteViewModel.dict_month_TDate.ContainsKey(month))
            {
                // The quote service's trading-day count is reduced by one before caching; a result
                // below zero is not stored.
                var tdate = OptionsMatrixModule.QuoteService.GetTradeingDays(optionSymbolInfo.Symbol) - 1;
                if (tdate >= 0)
                    OptionsMatrixQuoteViewModel.dict_month_TDate[month] = tdate;
            }
            // Trading days are applied before calendar days. When both caches hold the month, the
            // final text is built with both fields already set for it.
            if (OptionsMatrixQuoteViewModel.dict_month_TDate.TryGetValue(month, out int leftDay_TDate))
            {
                this.ExpireDays_TDate = leftDay_TDate;
            }
            if (OptionsMatrixQuoteViewModel.dict_month_CalendarDays.TryGetValue(month, out int leftDay))
            {
                this.ExpireDays = leftDay;
            }

            // The hot-month checks compare the untrimmed option month, not the shortened Month
            // property.
            if (OptionsMatrixView.month_hot == optionSymbolInfo.Month)
            {
                this.VisibilityHOT = Visibility.Visible;
            }
            else
            {
                this.VisibilityHOT = Visibility.Collapsed;
            }
            if (OptionsMatrixView.month_hot2 == optionSymbolInfo.Month)
            {
                this.VisibilityHOT2 = Visibility.Visible;
            }
            else
            {
                this.VisibilityHOT2 = Visibility.Collapsed;
            }
        }

        #endregion
    }
}
