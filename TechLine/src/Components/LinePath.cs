using System.Windows.Shapes;

namespace TechLine.Components.Base
{
    /// <summary>A line the user drew on an indicator: its path and the text it is saved as (LineList / line.ini).</summary>
    public class LinePath
    {
        public BaseControl TC_parent;
        public Path drawPath = new Path();
        public string status = "";

        public void reDrawPath()
        {
            drawPath.InvalidateVisual();
        }

        public string saveStatus()
        {
            return status;
        }
    }
}

namespace TechLine.DrawLine
{
    /// <summary>A kind of draw-line registered by type (TC_AddLineClass).</summary>
    public class BaseDrawLine { }
}
