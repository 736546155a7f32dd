/*
 * Ranks expression elements. Values rise in declaration order, from FunctionPrecedence at 0 to
 * ValuePrecedence at 9.
 */
namespace MisaLio.Expression
{
    /// <summary>
    /// Expression Precedences
    /// </summary>
    public enum Precedences
    {
        FunctionPrecedence,
        LogicalNot,
        DivMul,
        PlusMinus,
        GreaterLessEqual,
        LogicalAnd,
        LogicalOr,
        ParenthesisPrecedence,
        CommaPrecedense,
        ValuePrecedence
    }

}
