/*
 * Binds a SkewTypeEnum property to a checked state, with the member's name given as the binding
 * parameter.
 */
using System.Windows.Data;

using PositionAnalyzerPortfolio.DataStruct;

namespace PositionAnalyzerPortfolio.Converter
{
    [ValueConversion(typeof(SkewTypeEnum), typeof(bool), ParameterType = typeof(string))]
    internal class BooleanSkewTypeTypeEnumConverter : BoolEnumConverterBase<SkewTypeEnum>
    {
    }
}
