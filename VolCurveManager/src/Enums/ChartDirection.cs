/*
 * Chart zoom and pan actions, given explicit values zero through three.
 */
namespace VolCurveManager.Enums
{
    public enum ChartDirection
    {
        ZoomIn = 0,
        ZoomOut = 1,
        PanLeft = 2,
        PanRight = 3
    }
}
