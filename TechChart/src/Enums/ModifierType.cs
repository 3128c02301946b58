/*
 * Chart mouse interaction modes (none, zoom, pan or creating annotations), each with Description
 * display text.
 */
using System.ComponentModel;

namespace TechChart.Enums
{
    public enum ModifierType
    {
        [Description("游標")]
        None,

        [Description("放大")]
        Zoom,

        [Description("移動")]
        Pan,

        [Description("標記")]
        CreateAnnotation
    }
}
