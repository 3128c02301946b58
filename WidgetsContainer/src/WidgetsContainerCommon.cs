namespace WidgetsContainer
{
    /// <summary>Names the workspace shares with its views.</summary>
    public static class WidgetsContainerCommon
    {
        /// <summary>The region that holds a workspace's MDI container views, one per workspace name.</summary>
        public const string MdiDefineRegionName = "MdiDefineRegion";
    }
}
