/*
 * Extensions for SciChart XyDataSeries with DateTime X values that keep X ascending when
 * appending. AppendSafety replaces the overlapping tail before adding a batch, and AppendOrUpdate
 * either appends a newer point or updates the last one.
 */
using SciChart.Charting.Model.DataSeries;
using System.Collections.Generic;
using System;
using System.Linq;

namespace VolatilityTrend2.Utilities
{
    public static class SciExtension
    {
        public static void RemoveRange(this XyDataSeries<DateTime, Double> dataSeries, int index)
        {
            // Removes every point from index through the end.
            dataSeries.RemoveRange(index, dataSeries.Count - index);
        }

        public static void AppendSafety(this XyDataSeries<DateTime, Double> dataSeries, 
            IEnumerable<DateTime> x, IEnumerable<Double> y)
        {
            // 已經發生過 dataSeries.XMax >= x[0] 以避免拋出錯誤

            // 有數值但是數量不合，就別處理了
            if (x.Count() == 0 || y.Count() == 0 || x.Count() != y.Count())
            {
                return;
            }

            if (dataSeries.Count == 0)
            {
                dataSeries.Append(x, y);
                return;
            }

            // When the new data overlaps the series, the existing tail from the matching or
            // first later X is removed first, so the series stays sorted after the append.
            if ((DateTime)dataSeries.XMax >= x.First())
            {
                // Exact match first. Otherwise, scan backward for the last X earlier than the new
                // start. With series X 1, 2, 3, 5 and a batch starting at 4, the scan stops at 3,
                // so index 3 removes only 5. If no X is earlier, index 0 clears the series.
                int index = dataSeries.FindIndex(x.First());

                // 裡面沒有數值的話，反向找較小的數值
                if (index == -1)
                {
                    index = 0;
                    for (int i = dataSeries.Count - 1; i >= 0; i--)
                    {
                        if (dataSeries.XValues[i] < x.First())
                        {
                            index = i + 1;
                            break;
                        }
                    }

                }
                dataSeries.RemoveRange(index);
            }

            dataSeries.Append(x, y);
        }

        public static void AppendOrUpdate(this XyDataSeries<DateTime, Double> dataSeries,
            DateTime x, Double y)
        {
            // 如果可以直接貼可以不用判斷，Append即可: 序列發生以往發生過的時間 或 序列最後一筆小於新的時間
            if (dataSeries.Count == 0 || dataSeries.XValues.Last() < x)
            {
                dataSeries.Append(x, y);
                return;
            }

            if (dataSeries.Count != 0 && dataSeries.XValues.Last() == x)
            {
                // An equal time replaces the last point's Y rather than adding a duplicate X.
                dataSeries.Update(x, y);
            }
        }
    }
}
