using System.Collections.Generic;

namespace PositionAnalyzer.Utilities
{
    /// <summary>
    /// Colours ("#RRGGBB") and thicknesses that the chart's lines take in turn by their index, saved with the layout.
    /// </summary>
    public class LineStyleManager
    {
        public List<string> Colors { get; set; } = new List<string>();
        public List<int> Thicknesses { get; set; } = new List<int>();

        /// <summary>Fills the default styles where none were set.</summary>
        public void Initial()
        {
            if (Colors.Count == 0)
            {
                Colors.AddRange(new[] { "#E48701", "#A5BC4E", "#1B95D9", "#CACA9E", "#6693B0", "#D3626B", "#8400FF" });
            }

            if (Thicknesses.Count == 0)
            {
                Thicknesses.AddRange(new[] { 2, 2, 2, 2, 2, 2, 2 });
            }
        }

        /// <summary>The colour ("#RRGGBB") of the index-th line; lines past the last style start over.</summary>
        public string GetColor(int index)
        {
            return Colors[index % Colors.Count];
        }

        public int GetThickness(int index)
        {
            return Thicknesses[index % Thicknesses.Count];
        }
    }
}
