/*
 * Template item level: None, Global, Chart or Indicator, numbered 0 to 3.
 */
namespace VolatilityTrend2.Enums
{
    public enum TemplateItemType
    {
        None = 0,
        Global = 1,
        Chart = 2,
        Indicator = 3
    }
}
