/*
 * Holds only a widget ID string for a toolbar.
 */
namespace VolatilityTrend2.Models
{
    class VTToolbar
    {
        public string WidgetID { get; set; }
    }
}
