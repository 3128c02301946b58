// The region and model names the CombReport module registers its view and menu entry under.
namespace Puzzle.Predefine.Enum.Menu
{
    /// <summary>
    /// Widget model names; the text of a value is the region and window name of its view.
    /// </summary>
    public enum PuzzleModels
    {
        CombReportView,
    }

    /// <summary>
    /// Region names of the workspace's content regions.
    /// </summary>
    public enum RegionNames
    {
        ContentRegionCombReport,
    }
}
