/*
 * Turns a YAxisType into a localized axis title. Each named member has its own resource key,
 * looked up through PositionAnalyzerModule.m_objLanguageSupport. Any value outside the named
 * members, such as an integer cast to YAxisType beyond Speed, gets the title stored under
 * PositionAnalyzer.PL. ConvertBack returns Binding.DoNothing, so the title is display-only and
 * never flows back to the source.
 */
using PositionAnalyzer.DataStruct;
using System;
using System.Windows.Data;

namespace PositionAnalyzer.Converter
{
    /// <summary>
    /// Y轴类型转化为标题
    /// </summary>
    internal class YAxisTypeTitleConverter : IValueConverter
    {
        /// <summary>
        /// 正向转换
        /// </summary>
        /// <param name="value">属性值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">全球化，本地化</param>
        /// <returns>数据或字符串</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This unboxes the value directly, so a null value throws NullReferenceException
            // instead of reaching the default case.
            YAxisType yAxisType = (YAxisType)value;
            switch (yAxisType)
            {
                case YAxisType.PnLFloatProfitByDay:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.PnLFloatProfitByDay");
                case YAxisType.PnLFloatProfitByTrade:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.PnLFloatProfitByTrade");
                case YAxisType.Delta:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Delta");
                case YAxisType.Gamma:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Gamma");
                case YAxisType.Theta:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Theta");
                case YAxisType.Vega:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Vega");
                case YAxisType.Rho:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Rho");
                case YAxisType.Vanna:
                    // Unlike the other keys, this one does not simply repeat the member name. A
                    // resource file must contain this exact key string for Vanna to get its title.
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.1%$Vanna");
                case YAxisType.Speed:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Speed");
                // This branch catches undefined values, for example the -1 that
                // YAxisTypeToSelectedIndexConverter.ConvertBack can produce when nothing is
                // selected.
                default:
                    return PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.PL");
            }
        }

        /// <summary>
        /// 反向转换
        /// </summary>
        /// <param name="value">属性值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">全球化，本地化</param>
        /// <returns>数据或字符串</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing tells WPF to leave the source property untouched, whereas
            // returning null would try to write null into it.
            return Binding.DoNothing;
        }
    }
}
