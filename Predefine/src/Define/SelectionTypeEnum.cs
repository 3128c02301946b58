namespace Puzzle.Predefine.Define
{
    /// <summary>
    /// How many symbols a picker's selection must hold (SymbolPicker's SelectionType, an int).
    /// Square is the two-leg synthetic-future pick that WidgetsContainer's ProductSelectorWindow opens with 3.
    /// </summary>
    public static class SelectionTypeEnum
    {
        public const int Multiple = 2;
        public const int Square = 3;
    }
}
