namespace QuikVol.Interfaces
{
    /// <summary>
    /// An adapter whose menu also builds call/put spread lines at a strike (AdapterForStraddleTimeValue,
    /// AdapterForFreeATM): QuikVolViewModel looks up the legs and names and registers the spread.
    /// </summary>
    interface IATMChart : ISelectionMenu, ISpread
    {
    }
}
