/*
 * Binds a ShowTypeEnum property to a checked state, with the member's name given as the binding
 * parameter.
 */
using System.Windows.Data;

using PositionAnalyzerPortfolio.DataStruct;

namespace PositionAnalyzerPortfolio.Converter
{
    [ValueConversion(typeof(ShowTypeEnum), typeof(bool), ParameterType = typeof(string))]
    internal class BooleanShowTypeEnumConverter: BoolEnumConverterBase<ShowTypeEnum>
    {
    }
}
