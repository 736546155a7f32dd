/*
 * Lists the operator kinds an expression can contain, from logical negation through comparisons to
 * bitwise operations.
 */
namespace MisaLio.Expression
{
    public enum Operators
    {
        Not,
        Multiplication, Division, 
        Plus, Minus,
        And,
        Or,
        Greater,
        Less,
        GreaterEqual,
        LessEqual,
        Equal,
        NotEqual,
        BitAnd,
        BitOr
    }
}
