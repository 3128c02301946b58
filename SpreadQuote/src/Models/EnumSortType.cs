namespace SpreadQuote.Models
{
    /// <summary>
    /// The sort choices of the quote grid, by their index in the view's sort combo box
    /// (SpreadQuoteView.comboSortBox): the first keeps the rows in symbol order, the others sort by
    /// the highest bid or the lowest ask.
    /// </summary>
    public enum EnumSortType
    {
        Symbol = 0,
        Bid = 1,
        Ask = 2
    }
}
