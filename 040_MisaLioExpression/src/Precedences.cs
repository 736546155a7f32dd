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
        ParenthesisPrecedence,
        CommaPrecedense,
        ValuePrecedence
    }

}
