namespace OptionSkew.ViewModels
{
    /// <summary>Where a volume series moves (attached property of the move buttons).</summary>
    public enum MoveDirection
    {
        None,
        Top,
        Bottom,
        NewTop,
        NewBottom
    }
}
