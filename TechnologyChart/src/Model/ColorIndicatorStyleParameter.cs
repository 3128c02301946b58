using System.Windows.Media;

namespace TechnologyChart.Model
{
    /// <summary>
    /// The colour of one line of a multi-line indicator (by its index), named by the line's series.
    /// </summary>
    public class ColorIndicatorStyleParameter
    {
        public ColorIndicatorStyleParameter(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get; }

        public string Name { get; }

        public Color Color { get; set; }
    }
}
