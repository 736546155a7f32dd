/*
 * Tells opening and closing parentheses apart within tokenized expressions.
 */
namespace MisaLio.Expression
{
    public enum Parenthesis
    {
        Open,
        Close,
    }
}
