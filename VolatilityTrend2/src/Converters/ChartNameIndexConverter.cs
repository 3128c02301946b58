/*
 * WPF value converter that turns an integer chart index into display text by looking up a resource
 * key through the static language support object on VolatilityTrend2Module. That shared object
 * must already exist when a binding first calls Convert, since every matched case dereferences it.
 * Conversion runs one way; nothing flows back to the bound source.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VolatilityTrend2.Enums;

namespace VolatilityTrend2.Converters
{
    /// <summary>
    /// Maps a Chart enum value, passed as an int, to its localized chart title. Any other value
    /// gives "Unknown".
    /// </summary>
    class ChartNameIndexConverter : IValueConverter
    {
        /// <summary>
        /// The targetType, parameter and culture arguments are not used, so the lookup never sees
        /// the binding's culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int. A Chart enum value does not match this pattern and so
            // would give "Unknown".
            if (value is int titleIndex)
            {
                // Cases compare against the enum constants' integer values, so reordering Chart
                // members shifts the numbers but keeps each member's title, provided the bound
                // ints come from the same enum.
                switch (titleIndex)
                {
                    // Each case traces the same way: a value equal to
                    // (int)Chart.CalculateUnderlying returns
                    // GetString("VolatilityTrend2.CalculateUnderlying").
                    case (int)Chart.CalculateUnderlying:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CalculateUnderlying");
                    case (int)Chart.Underlying:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Underlying");
                    case (int)Chart.ATMSTD:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ATMSTD");
                    case (int)Chart.IV:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.IV");
                    case (int)Chart.ATMSTDTV:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ATMSTDTV");
                    // Note that the resource keys do not always follow the enum names; CPSkew, for
                    // example, uses CallAndPutSkew.
                    case (int)Chart.CPSkew:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CallAndPutSkew");
                    case (int)Chart.Spread:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Spread");
                    case (int)Chart.FIV:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.FIV");
                    case (int)Chart.Tail:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Tail");
                    case (int)Chart.D25STD:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.D25STD");
                    case (int)Chart.D25STDTV:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.D25STDTV");
                    case (int)Chart.CPSkewDifference:
                        // CPSkewDifference uses the DifferenceBetweenCallAndPut key rather than
                        // its own name.
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.DifferenceBetweenCallAndPut");
                    case (int)Chart.CC:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CC");
                    // CPIV25 uses the CallAndPutIV25 key.
                    case (int)Chart.CPIV25:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CallAndPutIV25");
                    case (int)Chart.CPSkewPercentile:
                        // The percentile charts for CPSkew also use the CallAndPut prefix in their
                        // key.
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.CallAndPutSkewPercentile");
                    case (int)Chart.IVPercentile:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.IVPercentile");
                    case (int)Chart.SpreadPercentile:
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.SpreadPercentile");
                    case (int)Chart.CPSkewDifference2:
                        // CPSkewDifference2 reuses the DifferenceBetweenCallAndPut key with a
                        // trailing 2.
                        return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.DifferenceBetweenCallAndPut2");
                }
            }

            // Reached for null, for any non-int value and for an int matching no case; this
            // fallback text is not localized.
            return "Unknown";
        }

        /// <summary>
        /// This is one-way only; any write-back is ignored.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning Binding.DoNothing makes the binding engine leave the source value
            // untouched, so even a TwoWay binding writes nothing back.
            return Binding.DoNothing;
        }
    }
}
