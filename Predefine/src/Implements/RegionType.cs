namespace Puzzle.Predefine.Implements.Commons
{
    /// <summary>
    /// Region-type groups of the workspace; report widgets share ReportGroup.
    /// </summary>
    public enum RegionType
    {
        ReportGroup,
    }
}
