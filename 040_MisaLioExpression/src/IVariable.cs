/*
 * Exposes a named, typed value that an expression can read.
 */
using MisaLio.Common;

namespace MisaLio.Expression
{
    public interface IVariable
    {
        string VariableName { get; }
        TypedValue VariableValue { get; }
    }
}
