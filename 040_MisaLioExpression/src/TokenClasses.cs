/*
 * Classifies each token as a typed constant, variable, function, operator, parenthesis or comma.
 */
namespace MisaLio.Expression
{
    public enum TokenClasses
    {
        StringConstant,
        Int32Constant,
        DoubleConstant,
        BoolConstant,
        Variable,
        Function,
        Operator,
        Parenthesis,
        Comma,
    }
}
