namespace I4Framework.Enums
{
    /// <summary>How a quoted value moved against the previous one.</summary>
    public enum ContentChange
    {
        Default,
        Up,
        Down,
        UpperLimit,
        LowerLimit
    }
}
