/*
 * Enumerations used by formula editing: operator kinds, the data mode, and the kinds of item a
 * formula is built from.
 */
namespace IntercommoditySpread.Enums
{
    public enum OperatorType
    {
        Plus,
        Sub,
        Mul,
        Divide,
        Delete
    }

    public enum Mode
    {
        Iv,
        Underlying
    }
    
    public enum FormulaItemType
    {
        Operator,
        Operand,
        Parentheses,
        Multiplier
    }
}
