namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// How a history subscription is served; QuikVol's adapters subscribe IV and minute
    /// history with OnlySource (the source data only).
    /// </summary>
    public enum SubscribeModeEnum
    {
        OnlySource,
    }
}
