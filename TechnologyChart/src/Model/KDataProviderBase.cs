/*
 * Holds the symbol of a data provider and converts integer or string date and time forms into
 * DateTime. The string overload checks both parts with regular expressions before parsing and
 * falls back to default(DateTime) when the date cannot be read.
 */
namespace TechnologyChart.Model
{
    using Interface;
    using System;
    using System.Text.RegularExpressions;

    using Puzzle.Predefine.Domains;

    internal abstract class KDataProviderBase : IKDataProviderBase, IDisposable
    {
        /// <summary>
        /// 时间格式正则表达式。
        /// </summary>
        private static Regex datePattern = new Regex(@"^[0-9]{4}[0-1]{1}((?<=0)[1-9]|(?<=1)[0-2]){1}((?<=02)[0-2]|[0-3]){1}((?<=0)[1-9]|(?<=[1-2])[0-9]|(?<=3)[0-1]){1}");

        /// <summary>
        /// 时间格式正则表达式。
        /// </summary>
        private static Regex timePattern = new Regex(@"^[0-2]{1}((?<=2)[0-3]|(?<=0|1)[0-9]){1}:[0-5]{1}[0-9]{1}:[0-5]{1}[0-9]{1}$");

        public string Symbol
        {
            get { return this.SymbolInfo.Symbol; }
        }

        public SymbolInfoBase SymbolInfo { get; private set; }

        public KDataProviderBase(SymbolInfoBase symbolInfo)
        {
            this.SymbolInfo = symbolInfo;
        }

        public abstract void Dispose();

        /// <summary>
        /// 转换为整数日期。
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        protected int GetIntDate(DateTime dateTime)
        {
            if (dateTime == default(DateTime))
            {
                return 0;
            }

            // Packs the value as yyyyMMddHH: year times 1,000,000 plus month times 10,000, day
            // times 100 and hour; minutes and seconds are dropped, and default(DateTime) maps to
            // 0.
            return dateTime.Year * 1000000 + dateTime.Month * 10000 + dateTime.Day * 100 + dateTime.Hour;
        }

        protected DateTime GetDateTime(int yyyyMMdd, int hhmmss)
        {
            // Splits the digits by division, so 93005 gives 9, 30 and 5; the result is marked Utc,
            // while the string overload marks Local.
            return new DateTime(yyyyMMdd / 10000, (yyyyMMdd % 10000) / 100, yyyyMMdd % 100, hhmmss / 10000, (hhmmss % 10000) / 100, hhmmss % 100, DateTimeKind.Utc);
        }

        protected DateTime GetDateTime(string yyyyMMdd, string hhmmss)
        {
            int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
            bool isException = false;
            // A time that fails the pattern leaves hour, minute and second at 0 without flagging
            // an error, so only the date decides success.
            if (timePattern.IsMatch(hhmmss))
            {
                var times = hhmmss.Split(':');
                hour = int.Parse(times[0]);
                minute = int.Parse(times[1]);
                second = int.Parse(times[2]);
            }

            if (datePattern.IsMatch(yyyyMMdd))
            {
                year = int.Parse(yyyyMMdd.Substring(0, 4));
                month = int.Parse(yyyyMMdd.Substring(4, 2));
                day = int.Parse(yyyyMMdd.Substring(6, 2));
            }
            else if (yyyyMMdd.Contains("/") || yyyyMMdd.Contains("-"))
            {
                try
                {
                    char spliter = yyyyMMdd.Contains("/") ? '/' : '-';
                    var dates = yyyyMMdd.Split(spliter);
                    year = int.Parse(dates[0]);
                    month = int.Parse(dates[1]);
                    day = int.Parse(dates[2]);
                }
                catch
                {
                    isException = true;
                }
            }
            else
            {
                isException = true;
            }

            if (!isException)
            {
                return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
            }
            else
            {
                // The warning is written only when a logger exists, and the caller receives
                // default(DateTime) as the failure value.
                if (TechnologyChartModule.Logger != null)
                {
                    TechnologyChartModule.Logger.Warn("DateTime format error. " + yyyyMMdd + "_" + hhmmss);
                }

                // 格式不合要求返回默认时间。
                return new DateTime();
            }
        }
    }
}
