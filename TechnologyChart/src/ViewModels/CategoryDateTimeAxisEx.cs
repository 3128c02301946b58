/*
 * Converts a pixel position on a category date-time axis into a date, falling back to
 * DateTime.MinValue rather than letting the conversion throw.
 */
using System;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Extensions;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// 分类日期轴
    /// </summary>
    public class CategoryDateTimeAxisEx:CategoryDateTimeAxis
    {
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="pixelCoordinate"></param>
        /// <returns></returns>
        public override IComparable GetDataValue(double pixelCoordinate)
        {
            // Stays DateTime.MinValue when no calculator is available or the conversion throws.
            var result = DateTime.MinValue;
            var coordinateCalculator = this.GetCurrentCoordinateCalculator();
            if (coordinateCalculator != null)
            {
                double doubleValue = coordinateCalculator.GetDataValue(pixelCoordinate);
                // A category calculator yields a bar index, which is mapped to that bar's date;
                // any other calculator's value is read directly as a date.
                var categoryCalc = coordinateCalculator as ICategoryCoordinateCalculator<DateTime>;
                try
                {
                    // The cast truncates toward zero, so 3.7 selects bar 3.
                    result = categoryCalc != null ? categoryCalc.TransformIndexToData((int) doubleValue) : doubleValue.ToDateTime();
                }
                catch (Exception) //超出范围抛出异常
                {
                }
            }

            return result;
        }
    }
}
