/*
 * Holds the two number-setter modes; Set is the zero default value.
 */
namespace SpreadTrade.DataModels
{
    public enum NumberSetterOperatingTypeEnum
    {
        Set,
        Add
    }
}
