/*
 * Evaluates a parsed expression, held as a stack of tokens, into a TypedValue, reading variable
 * values from an optional name-to-IVariable dictionary. Evaluate copies the stack into a list in
 * pop order, so the root operator or function comes first and its operands follow from last to
 * first. EvaluateToken walks that list recursively and deletes each token it consumes, so every
 * operand of a parent starts at the index just after the parent. Each operator and function goes
 * to its own routine, which picks behaviour by operand storage type, widens mixed integer and
 * double operands, and turns type, overflow, zero-divisor and parse failures into
 * ExpressionException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MisaLio.Common;

namespace MisaLio.Expression
{
    /// <summary>
    /// The fields are assigned only in the constructor. Every ExpressionException thrown here
    /// carries _expression together with a token's position and length, which lets the error point
    /// at the offending part of the text.
    /// </summary>
    public class ParsedExpression
    {
        /// <summary>
        /// Source text of the expression, used here only to build error reports.
        /// </summary>
        private string _expression;
        /// <summary>
        /// Popping yields the root operator or function first, then its operands from right to
        /// left. Evaluate depends on this order and copies the stack instead of popping it.
        /// </summary>
        private Stack<Token> _tokens;
        /// <summary>
        /// Result type supplied at construction; the evaluation code does not compare the computed
        /// value against it.
        /// </summary>
        private TypeCode _returnType;
        /// <summary>
        /// Variable names supplied at construction; EvaluateToken does not read this list and looks
        /// each name up in the dictionary passed to Evaluate.
        /// </summary>
        private List<string> _dependencyVariables;

        public string Expression { get { return _expression; } }
        /// <summary>
        /// Returns the stored stack itself, so changes made through this property affect every
        /// later Evaluate call.
        /// </summary>
        public Stack<Token> Tokens { get { return _tokens; } }
        public TypeCode ReturnType { get { return _returnType; } }
        public List<string> DependencyVariables { get { return _dependencyVariables; } }

        /// <summary>
        /// Internal, so instances can only be created inside this assembly; the arguments are
        /// stored as given, with no validation and no copying.
        /// </summary>
        internal ParsedExpression(string expression, Stack<Token> tokens, TypeCode returnType, List<string> dependencyVariables)
        {
            _expression = expression;
            _tokens = tokens;
            _returnType = returnType;
            _dependencyVariables = dependencyVariables;
        }

        /// <summary>
        /// With no dictionary, any variable token in the expression makes evaluation throw the "not
        /// provided" ExpressionException. Only expressions built from constants, operators and
        /// functions can succeed.
        /// </summary>
        public TypedValue Evaluate()
        {
            return Evaluate(null);
        }

        /// <summary>
        /// Variable lookups happen as each token is reached. A missing or null variable therefore
        /// throws partway through, after other operands have already been computed.
        /// </summary>
        public TypedValue Evaluate(Dictionary<string, IVariable> variableValues)
        {
            // Stack.ToArray returns items in pop order, so index 0 holds the root of the
            // expression. Working on a list copy lets EvaluateToken delete consumed tokens while
            // _tokens stays intact, so the same object can be evaluated again.
            List<Token> l = new List<Token>();
            l.InsertRange(0, _tokens.ToArray());
            // For a - b the list is [-, b, a]. The minus reads index 1 (b) and deletes it, reads
            // index 1 again (now a) and deletes it, then deletes itself and returns a - b.
            return EvaluateToken(l, 0, variableValues);
        }

        /// <summary>
        /// Evaluates the subexpression whose root is at tokenPosition and removes all of that
        /// subexpression's tokens before returning. Because each operand call deletes what it used,
        /// a parent reads each operand at tokenPosition + 1 in turn. The parent's own token stays
        /// at tokenPosition until it is removed last.
        /// </summary>
        private TypedValue EvaluateToken(List<Token> postfixList, int tokenPosition, Dictionary<string, IVariable> variableValues)
        {
            // Reached when an operator or function needs more operand tokens than the list still
            // holds. The error covers the whole expression because no single token is at fault.
            if (tokenPosition >= postfixList.Count)
            {
                throw new ExpressionException(string.Format("Internal error, no token {0} found in the token list of {1} items",
                    tokenPosition, postfixList.Count), _expression, 0, _expression.Length);
            }

            Token p = postfixList[tokenPosition];
            if (p.Definition is ConstantTokenDefinition)
            {
                // Deleting the leaf moves the next sibling operand into this index. The parent's
                // next call at the same position relies on that.
                postfixList.RemoveAt(tokenPosition);
                return (p as ValueToken).Value;
            }
            else if (p.Definition is VariableTokenDefinition)
            {
                VariableToken v = p as VariableToken;
                // A null dictionary and a name missing from it both end in the "not provided"
                // error below.
                if (variableValues != null && variableValues.ContainsKey(v.Name))
                {
                    // Here the name is present but its value is null, which raises a different
                    // exception type from a missing name.
                    if (variableValues[v.Name].VariableValue == null)
                    {
                        throw new UninitializedVariableException(string.Format("Variable {0} is not initialized, cannot evaluate token", v.Name));
                    }
                    postfixList.RemoveAt(tokenPosition);
                    return variableValues[v.Name].VariableValue;
                }
                else
                {
                    // The error covers only this variable token's span in the source text.
                    throw new ExpressionException(string.Format("Variable value for {0} not provided", v.Name), 
                        _expression, v.Position, v.Length);
                }
            }
            else if (p.Definition is FunctionTokenDefinition)
            {
                FunctionTokenDefinition fd = p.Definition as FunctionTokenDefinition;
                // There is one slot per declared parameter, so the definition fixes how many
                // operand subtrees are consumed.
                TypedValue[] operands = new TypedValue[fd.ParameterTypes.Length];
                // Filled from the last index down because the first subtree after the function
                // token is its last argument. For f(x, y) the list reads f, y, x, so operands[1]
                // gets y and operands[0] gets x.
                for (int i = operands.Length - 1; i >= 0; i--)
                {
                    operands[i] = EvaluateToken(postfixList, tokenPosition + 1, variableValues);
                    // Each argument is checked as soon as it is evaluated, so a mismatch stops
                    // evaluation before the arguments with lower indices are computed.
                    if (operands[i].TypeCode != fd.ParameterTypes[i])
                    {
                        // try to Cast only from Int to Double
                        if (operands[i].TypeCode == TypeCode.Int32 && fd.ParameterTypes[i] == TypeCode.Double)
                        {
                            // Only Int32 is widened, to Double; for example 3 becomes 3.0 for a
                            // Double parameter. Every other difference, such as Double to Int32,
                            // fails with the parameter index in the message.
                            operands[i] = new TypedValue((double)operands[i].Int32Value);
                        }
                        else
                        {
                            throw new ExpressionException(string.Format("Cannot perform function call, parameter {0} type mismatch", i),
                                _expression, p.Position, p.Length);
                        }
                    }
                }

                TypedValue functionResult;
                // Builtins are dispatched on an enum and custom functions run a delegate. Both
                // receive the arguments already checked and widened above.
                if (p is BuiltinFunctionToken)
                {
                    functionResult = EvaluateBuiltinFunction(p as BuiltinFunctionToken, operands);
                }
                else if (p is CustomFunctionToken)
                {
                    functionResult = EvaluateCustomFunction(p as CustomFunctionToken, operands);
                }
                else
                {
                    throw new ExpressionException(string.Format("Internal error, unknown function token"), _expression, p.Position, p.Length);
                }

                // The function token is removed only after all of its arguments are gone, so it is
                // still at tokenPosition here.
                postfixList.RemoveAt(tokenPosition);
                return functionResult;
            }
            else if (p.Definition is OperatorTokenDefinition)
            {
                OperatorTokenDefinition od = (OperatorTokenDefinition)p.Definition;
                // A unary operator consumes one operand subtree; Not is the only unary operator
                // handled.
                if (od is UnaryOperatorTokenDefinition)
                {
                    OperatorToken uo = p as OperatorToken;
                    // The single operand's subtree starts right after the operator token.
                    TypedValue o1 = EvaluateToken(postfixList, tokenPosition + 1, variableValues);
                    TypedValue res;
                    switch (od.Operator)
                    {
                        case Operators.Not:
                            res = EvaluateNot(o1, uo);
                            break;
                        default:
                            throw new ExpressionException(string.Format("Internal error, unknown unary operator"),
                                _expression, p.Position, p.Length);
                    }
                    // The operand has already removed its own tokens, so this leaves no trace of
                    // the subexpression in the list.
                    postfixList.RemoveAt(tokenPosition);
                    return res;
                }
                else if (od is BinaryOperatorTokenDefinition)
                {
                    OperatorToken bo = p as OperatorToken;
                    // The right operand comes first in the list. The first call therefore yields
                    // operand2, and the second call, reading the same shifted index, yields
                    // operand1. Swapping the two calls would reverse -, /, and the ordering
                    // comparisons.
                    TypedValue operand2 = EvaluateToken(postfixList, tokenPosition + 1, variableValues);
                    TypedValue operand1 = EvaluateToken(postfixList, tokenPosition + 1, variableValues);
                    TypedValue res;
                    switch (od.Operator)
                    {
                        case Operators.Plus:
                            res = EvaluatePlus(operand1, operand2, bo);
                            break;
                        case Operators.Minus:
                            res = EvaluateMinus(operand1, operand2, bo);
                            break;
                        case Operators.Multiplication:
                            res = EvaluateMultiplication(operand1, operand2, bo);
                            break;
                        case Operators.Division:
                            res = EvaluateDivision(operand1, operand2, bo);
                            break;
                        case Operators.And:
                            res = EvaluateAnd(operand1, operand2, bo);
                            break;
                        case Operators.Or:
                            res = EvaluateOr(operand1, operand2, bo);
                            break;
                        case Operators.BitAnd:
                            res = EvaluateBitAnd(operand1, operand2, bo);
                            break;
                        case Operators.BitOr:
                            res = EvaluateBitOr(operand1, operand2, bo);
                            break;
                        // All six comparisons share one routine, which chooses an int, uint,
                        // double or bool comparison from the operand storage types.
                        case Operators.Greater:
                        case Operators.Less:
                        case Operators.GreaterEqual:
                        case Operators.LessEqual:
                        case Operators.Equal:
                        case Operators.NotEqual:
                            res = EvaluateGreaterLessEqual(od.Operator, operand1, operand2, bo);
                            break;
                        default:
                            throw new ExpressionException(string.Format("Internal error, unknown binary operator"), 
                                _expression, bo.Position, bo.Length);
                    }
                    // Both operands have already been removed, so the operator token is still at
                    // tokenPosition.
                    postfixList.RemoveAt(tokenPosition);
                    return res;
                }
                else
                {
                    throw new ExpressionException(string.Format("Internal error, unknown operator"), 
                        _expression, p.Position, p.Length);
                }
            }
            else
            {
                // Only constant, variable, function and operator definitions are recognised; any
                // other token definition is rejected.
                throw new ExpressionException("Internal error, unknown token class", _expression, p.Position, p.Length);
            }
        }

        #region Evaluation routines
        /// <summary>
        /// The Int32, UInt32 and Double helpers implement the six comparisons the same way for
        /// their type. Their default branch is reached only if a non-comparison operator is passed
        /// in.
        /// </summary>
        private bool EvaluateGreaterLessEqualInt32(Operators op, int x, int y, OperatorToken opToken)
        {
            switch (op)
            {
                case Operators.Greater: return x > y;
                case Operators.GreaterEqual: return x >= y;
                case Operators.Less: return x < y;
                case Operators.LessEqual: return x <= y;
                case Operators.Equal: return x == y;
                case Operators.NotEqual: return x != y;
                default:
                    throw new ExpressionException(string.Format("Internal error, Int32 comparison operation unknown"), _expression, opToken.Position, opToken.Length);
            }
        }
        private bool EvaluateGreaterLessEqualUInt32(Operators op, uint x, uint y, OperatorToken opToken)
        {
            switch (op)
            {
                case Operators.Greater: return x > y;
                case Operators.GreaterEqual: return x >= y;
                case Operators.Less: return x < y;
                case Operators.LessEqual: return x <= y;
                case Operators.Equal: return x == y;
                case Operators.NotEqual: return x != y;
                default:
                    throw new ExpressionException(string.Format("Internal error, UInt32 comparison operation unknown"), _expression, opToken.Position, opToken.Length);
            }
        }
        private bool EvaluateGreaterLessEqualDouble(Operators op, double x, double y, OperatorToken opToken)
        {
            switch (op)
            {
                case Operators.Greater: return x > y;
                case Operators.GreaterEqual: return x >= y;
                case Operators.Less: return x < y;
                case Operators.LessEqual: return x <= y;
                case Operators.Equal: return x == y;
                case Operators.NotEqual: return x != y;
                default:
                    throw new ExpressionException(string.Format("Internal error, double comparison operation unknown"), _expression, opToken.Position, opToken.Length);
            }
        }
        /// <summary>
        /// Booleans support only Equal and NotEqual. Greater and the other ordering comparisons on
        /// two booleans end in the default throw.
        /// </summary>
        private bool EvaluateEqualBoolean(Operators op, bool x, bool y, OperatorToken opToken)
        {
            switch (op)
            {
                case Operators.Equal: return x == y;
                case Operators.NotEqual: return x != y;
                default:
                    throw new ExpressionException(string.Format("Internal error, bool comparison operation unknown"), _expression, opToken.Position, opToken.Length);
            }
        }
        /// <summary>
        /// Two operands with the same storage type are compared directly. Mixed Int32, UInt32 and
        /// Double pairs are compared as doubles, and every other pairing throws, including two
        /// strings. Mixing Int32 with UInt32 via double keeps signs intact: -1 compared with
        /// 4000000000 becomes -1.0 &lt; 4000000000.0, which is true. A uint cast would have made -1
        /// the larger value.
        /// </summary>
        private TypedValue EvaluateGreaterLessEqual(Operators op, TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            // Dispatch below uses the TypeCodes returned by TypedValue.GetStorageType, while error
            // messages show the operands' own TypeCodes.
            TypeCode ot1 = TypedValue.GetStorageType(leftOperand.TypeCode);
            TypeCode ot2 = TypedValue.GetStorageType(rightOperand.TypeCode);
            if (ot1 == ot2)
            {
                // Bool only reaches EvaluateEqualBoolean, so ordering operators on two booleans
                // fail there rather than here.
                if (ot1 == TypeCode.Int32)
                    return new TypedValue(EvaluateGreaterLessEqualInt32(op, leftOperand.Int32Value, rightOperand.Int32Value, opToken));
                else if (ot1 == TypeCode.UInt32)
                    return new TypedValue(EvaluateGreaterLessEqualUInt32(op, leftOperand.UInt32Value, rightOperand.UInt32Value, opToken));
                else if (ot1 == TypeCode.Double)
                    return new TypedValue(EvaluateGreaterLessEqualDouble(op, leftOperand.DoubleValue, rightOperand.DoubleValue, opToken));
                else if (ot1 == TypeCode.Boolean)
                    return new TypedValue(EvaluateEqualBoolean(op, leftOperand.BoolValue, rightOperand.BoolValue, opToken));
                else
                    throw new ExpressionException(string.Format("Comparison operation not supported: {0} and {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                        _expression, opToken.Position, opToken.Length);
            }
            else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.Double)
                return new TypedValue(EvaluateGreaterLessEqualDouble(op, (double)leftOperand.Int32Value, rightOperand.DoubleValue, opToken));
            else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Double)
                return new TypedValue(EvaluateGreaterLessEqualDouble(op, (double)leftOperand.UInt32Value, rightOperand.DoubleValue, opToken));
            else if (ot1 == TypeCode.Double && ot2 == TypeCode.Int32)
                return new TypedValue(EvaluateGreaterLessEqualDouble(op, leftOperand.DoubleValue, (double)rightOperand.Int32Value, opToken));
            else if (ot1 == TypeCode.Double && ot2 == TypeCode.UInt32)
                return new TypedValue(EvaluateGreaterLessEqualDouble(op, leftOperand.DoubleValue, (double)rightOperand.UInt32Value, opToken));
            else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.UInt32)
                return new TypedValue(EvaluateGreaterLessEqualDouble(op, leftOperand.Int32Value, (double)rightOperand.UInt32Value, opToken));
            else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Int32)
                return new TypedValue(EvaluateGreaterLessEqualDouble(op, (double)leftOperand.UInt32Value, rightOperand.Int32Value, opToken));
            else
                throw new ExpressionException(string.Format("Unable to cast comparison operands: {0} and {1}", leftOperand.TypeCode, rightOperand.TypeCode), _expression, opToken.Position, opToken.Length);
        }
        /// <summary>
        /// Only a Boolean operand is accepted. The check uses the operand's own TypeCode, not its
        /// storage type.
        /// </summary>
        private TypedValue EvaluateNot(TypedValue operand, OperatorToken opToken)
        {
            if (operand.TypeCode == TypeCode.Boolean)
                return new TypedValue(!operand.BoolValue);
            else
                throw new ExpressionException(string.Format("Unable to cast operand of type {0} to boolean", operand.TypeCode), _expression, opToken.Position, opToken.Length);
        }
        /// <summary>
        /// Both operands were already evaluated by EvaluateToken, so this only combines two values.
        /// The right side is never skipped, and an error in either operand still throws.
        /// </summary>
        private TypedValue EvaluateAnd(TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            if (leftOperand.TypeCode != TypeCode.Boolean || rightOperand.TypeCode != TypeCode.Boolean)
                throw new ExpressionException(string.Format("Cannot cast to bool: {0} && {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                    _expression, opToken.Position, opToken.Length);
            else
                return new TypedValue(leftOperand.BoolValue && rightOperand.BoolValue);
        }
        /// <summary>
        /// Accepts integers only. Pairs of the same type keep their type. A mixed Int32/UInt32 pair
        /// is combined as uint and reinterpreted as Int32 without overflow checks, so -1 &amp;
        /// 0xFFFFFFFFu yields the bits 0xFFFFFFFF and returns Int32 -1. Doubles, booleans and
        /// strings throw.
        /// </summary>
        private TypedValue EvaluateBitAnd(TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            TypeCode ot1 = TypedValue.GetStorageType(leftOperand.TypeCode);
            TypeCode ot2 = TypedValue.GetStorageType(rightOperand.TypeCode);
            if (ot1 == TypeCode.Int32 && ot2 == TypeCode.Int32)
                return new TypedValue(leftOperand.Int32Value & rightOperand.Int32Value);
            else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.UInt32)
                return new TypedValue(leftOperand.UInt32Value & rightOperand.UInt32Value);
            else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.UInt32)
                return new TypedValue(unchecked((int)((uint)leftOperand.Int32Value & rightOperand.UInt32Value)));
            else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Int32)
                return new TypedValue(unchecked((int)(leftOperand.UInt32Value & (uint)rightOperand.Int32Value)));
            else
                throw new ExpressionException(string.Format("Cannot cast to Int32/UInt32: {0} & {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                    _expression, opToken.Position, opToken.Length);
        }
        /// <summary>
        /// Uses the same type dispatch as EvaluateBitAnd, but with |. For example, Int32 1 | UInt32
        /// 2 returns Int32 3.
        /// </summary>
        private TypedValue EvaluateBitOr(TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            TypeCode ot1 = TypedValue.GetStorageType(leftOperand.TypeCode);
            TypeCode ot2 = TypedValue.GetStorageType(rightOperand.TypeCode);
            if (ot1 == TypeCode.Int32 && ot2 == TypeCode.Int32)
                return new TypedValue(leftOperand.Int32Value | rightOperand.Int32Value);
            else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.UInt32)
                return new TypedValue(leftOperand.UInt32Value | rightOperand.UInt32Value);
            else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.UInt32)
                return new TypedValue(unchecked((int)((uint)leftOperand.Int32Value | rightOperand.UInt32Value)));
            else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Int32)
                return new TypedValue(unchecked((int)(leftOperand.UInt32Value | (uint)rightOperand.Int32Value)));
            else
                throw new ExpressionException(string.Format("Cannot cast to Int32/UInt32: {0} | {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                    _expression, opToken.Position, opToken.Length);
        }
        /// <summary>
        /// As in EvaluateAnd, both sides have already been computed, so || does not skip the right
        /// operand here.
        /// </summary>
        private TypedValue EvaluateOr(TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            if (leftOperand.TypeCode != TypeCode.Boolean || rightOperand.TypeCode != TypeCode.Boolean)
                throw new ExpressionException(string.Format("Cannot cast to bool: {0} && {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                    _expression, opToken.Position, opToken.Length);
            else
                return new TypedValue(leftOperand.BoolValue || rightOperand.BoolValue);
        }
        /// <summary>
        /// Integer sums are always returned as Int32, sums involving a double are returned as
        /// Double, and strings concatenate only with strings, so "a" + 1 throws.
        /// </summary>
        private TypedValue EvaluatePlus(TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            TypeCode ot1 = TypedValue.GetStorageType(leftOperand.TypeCode);
            TypeCode ot2 = TypedValue.GetStorageType(rightOperand.TypeCode);
            // The try covers every branch. Any OverflowException, whether from checked addition or
            // from converting a UInt32 above 2147483647, is rethrown as an ExpressionException
            // located at the operator.
            try
            {
                // Mixed branches that involve a Double use plain double arithmetic, which does not
                // raise OverflowException; an oversized result becomes infinity instead.
                if (ot1 == ot2)
                {
                    // Each UInt32 operand is converted to Int32 before adding. So 3000000000u + 1u
                    // fails in Convert.ToInt32 even though the sum fits in a uint, and 2147483647
                    // + 1 fails the checked addition.
                    if (ot1 == TypeCode.Int32)
                        return new TypedValue(Convert.ToInt32(checked(leftOperand.Int32Value + rightOperand.Int32Value)));
                    else if (ot1 == TypeCode.UInt32)
                        return new TypedValue(Convert.ToInt32(checked(Convert.ToInt32(leftOperand.UInt32Value) + Convert.ToInt32(rightOperand.UInt32Value))));
                    else if (ot1 == TypeCode.Double)
                        return new TypedValue(leftOperand.DoubleValue + rightOperand.DoubleValue);
                    else if (ot1 == TypeCode.String)
                        return new TypedValue(leftOperand.StringValue + rightOperand.StringValue);
                    else
                        throw new ExpressionException(string.Format("Operation not supported: {0} + {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                            _expression, opToken.Position, opToken.Length);
                }
                else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.Double)
                    return new TypedValue(leftOperand.Int32Value + rightOperand.DoubleValue);
                else if (ot1 == TypeCode.Double && ot2 == TypeCode.Int32)
                    return new TypedValue(leftOperand.DoubleValue + rightOperand.Int32Value);
                else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Double)
                    return new TypedValue(leftOperand.UInt32Value + rightOperand.DoubleValue);
                else if (ot1 == TypeCode.Double && ot2 == TypeCode.UInt32)
                    return new TypedValue(leftOperand.DoubleValue + rightOperand.UInt32Value);
                else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.UInt32)
                    return new TypedValue(Convert.ToInt32(checked(leftOperand.Int32Value + Convert.ToInt32(rightOperand.UInt32Value))));
                else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Int32)
                    return new TypedValue(Convert.ToInt32(checked(Convert.ToInt32(leftOperand.UInt32Value) + rightOperand.Int32Value)));
                else
                    throw new ExpressionException(string.Format("Unable to cast operands: {0} + {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                        _expression, opToken.Position, opToken.Length);
            }
            catch (OverflowException e)
            {
                // The original overflow message is appended, and the error is tied to the
                // operator's position in the source.
                throw new ExpressionException(string.Format("Unable to add operands: {0} + {1}, overflow error. {2}", 
                    leftOperand.TypeCode, rightOperand.TypeCode, e.Message),
                    _expression, opToken.Position, opToken.Length);
            }
        }
        /// <summary>
        /// Works like EvaluatePlus but without string support. UInt32 operands are converted to
        /// Int32 before subtracting, so 0u - 1u gives Int32 -1 instead of wrapping around to a
        /// large uint.
        /// </summary>
        private TypedValue EvaluateMinus(TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            TypeCode ot1 = TypedValue.GetStorageType(leftOperand.TypeCode);
            TypeCode ot2 = TypedValue.GetStorageType(rightOperand.TypeCode);
            try
            {
                // Integer results use checked arithmetic, so for example -2147483648 - 1 raises
                // OverflowException, which the catch below reports.
                if (ot1 == ot2)
                {
                    if (ot1 == TypeCode.Int32)
                        return new TypedValue(Convert.ToInt32(checked(leftOperand.Int32Value - rightOperand.Int32Value)));
                    else if (ot1 == TypeCode.UInt32)
                        return new TypedValue(Convert.ToInt32(checked(Convert.ToInt32(leftOperand.UInt32Value) - Convert.ToInt32(rightOperand.UInt32Value))));
                    else if (ot1 == TypeCode.Double)
                        return new TypedValue(leftOperand.DoubleValue - rightOperand.DoubleValue);
                    else
                        throw new ExpressionException(string.Format("Operation not supported: {0} - {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                            _expression, opToken.Position, opToken.Length);
                }
                else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.Double)
                    return new TypedValue(leftOperand.Int32Value - rightOperand.DoubleValue);
                else if (ot1 == TypeCode.Double && ot2 == TypeCode.Int32)
                    return new TypedValue(leftOperand.DoubleValue - rightOperand.Int32Value);
                else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Double)
                    return new TypedValue(leftOperand.UInt32Value - rightOperand.DoubleValue);
                else if (ot1 == TypeCode.Double && ot2 == TypeCode.UInt32)
                    return new TypedValue(leftOperand.DoubleValue - rightOperand.UInt32Value);
                else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.UInt32)
                    return new TypedValue(Convert.ToInt32(checked(leftOperand.Int32Value - Convert.ToInt32(rightOperand.UInt32Value))));
                else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Int32)
                    return new TypedValue(Convert.ToInt32(checked(Convert.ToInt32(leftOperand.UInt32Value) - rightOperand.Int32Value)));
                else
                    throw new ExpressionException(string.Format("Unable to cast operands: {0} - {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                        _expression, opToken.Position, opToken.Length);
            }
            catch (OverflowException e)
            {
                // The original overflow message is appended, and the error is tied to the
                // operator's position.
                throw new ExpressionException(string.Format("Unable to subtract operands: {0} - {1}, overflow error. {2}", 
                    leftOperand.TypeCode, rightOperand.TypeCode, e.Message),
                    _expression, opToken.Position, opToken.Length);
            }
        }
        /// <summary>
        /// Unlike Plus and Minus, two UInt32 operands are multiplied as uint under checked and
        /// converted afterwards. 50000u * 50000u = 2500000000 fits a uint but fails
        /// Convert.ToInt32, and 65536u * 65536u fails the checked multiply. Both end as the
        /// overflow ExpressionException. A mixed Int32/UInt32 pair converts the UInt32 to Int32
        /// first.
        /// </summary>
        private TypedValue EvaluateMultiplication(TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            TypeCode ot1 = TypedValue.GetStorageType(leftOperand.TypeCode);
            TypeCode ot2 = TypedValue.GetStorageType(rightOperand.TypeCode);
            try
            {
                if (ot1 == ot2)
                {
                    if (ot1 == TypeCode.Int32)
                        return new TypedValue(Convert.ToInt32(checked(leftOperand.Int32Value * rightOperand.Int32Value)));
                    else if (ot1 == TypeCode.UInt32)
                        return new TypedValue(Convert.ToInt32(checked(leftOperand.UInt32Value * rightOperand.UInt32Value)));
                    else if (ot1 == TypeCode.Double)
                        return new TypedValue(leftOperand.DoubleValue * rightOperand.DoubleValue);
                    else
                        throw new ExpressionException(string.Format("Operation not supported: {0} * {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                            _expression, opToken.Position, opToken.Length);
                }
                else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.Double)
                    return new TypedValue(leftOperand.Int32Value * rightOperand.DoubleValue);
                else if (ot1 == TypeCode.Double && ot2 == TypeCode.Int32)
                    return new TypedValue(leftOperand.DoubleValue * rightOperand.Int32Value);
                else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Double)
                    return new TypedValue(leftOperand.UInt32Value * rightOperand.DoubleValue);
                else if (ot1 == TypeCode.Double && ot2 == TypeCode.UInt32)
                    return new TypedValue(leftOperand.DoubleValue * rightOperand.UInt32Value);
                else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.UInt32)
                    return new TypedValue(Convert.ToInt32(checked(leftOperand.Int32Value * Convert.ToInt32(rightOperand.UInt32Value))));
                else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Int32)
                    return new TypedValue(Convert.ToInt32(checked(Convert.ToInt32(leftOperand.UInt32Value) * rightOperand.Int32Value)));
                else
                    throw new ExpressionException(string.Format("Unable to cast operands: {0} * {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                        _expression, opToken.Position, opToken.Length);
            }
            catch (OverflowException e)
            {
                // The original overflow message is appended, and the error is tied to the
                // operator's position.
                throw new ExpressionException(string.Format("Unable to multiply operands: {0} * {1}, overflow error. {2}",
                    leftOperand.TypeCode, rightOperand.TypeCode, e.Message),
                    _expression, opToken.Position, opToken.Length);
            }
        }
        /// <summary>
        /// The divisor is validated before the dividend. Its storage type must be Int32, UInt32 or
        /// Double and its value nonzero, so an unsupported divisor type is reported even when the
        /// dividend is also invalid.
        /// </summary>
        private TypedValue EvaluateDivision(TypedValue leftOperand, TypedValue rightOperand, OperatorToken opToken)
        {
            TypeCode ot1 = TypedValue.GetStorageType(leftOperand.TypeCode);
            TypeCode ot2 = TypedValue.GetStorageType(rightOperand.TypeCode);
            if (ot2 == TypeCode.Int32)
            {
                if (rightOperand.Int32Value == 0)
                {
                    throw new ExpressionException(string.Format("Division by signed zero: {0} / {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                        _expression, opToken.Position, opToken.Length);
                }
            }
            else if (ot2 == TypeCode.UInt32)
            {
                if (rightOperand.UInt32Value == 0)
                {
                    throw new ExpressionException(string.Format("Division by unsigned zero: {0} / {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                        _expression, opToken.Position, opToken.Length);
                }
            }
            else if (ot2 == TypeCode.Double)
            {
                // Comparing with 0.0 also matches -0.0, so a zero divisor of either sign is
                // rejected here and never produces infinity or NaN.
                if (rightOperand.DoubleValue == 0.0)
                {
                    throw new ExpressionException(string.Format("Division by floating point zero: {0} / {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                        _expression, opToken.Position, opToken.Length);
                }
            }
            else
            {
                throw new ExpressionException(string.Format("Cannot evaluate divisor, type not supported: {0}", rightOperand.TypeCode),
                    _expression, opToken.Position, opToken.Length);
            }
            // Integer division truncates toward zero: 7 / 2 gives 3 and -7 / 2 gives -3, while 7 /
            // 2.0 gives 3.5. In .NET, -2147483648 / -1 raises OverflowException, as does
            // converting a UInt32 dividend above 2147483647, and the catch below reports both.
            try
            {
                if (ot1 == ot2)
                {
                    if (ot1 == TypeCode.Int32)
                        return new TypedValue(leftOperand.Int32Value / rightOperand.Int32Value);
                    else if (ot1 == TypeCode.UInt32)
                        return new TypedValue(Convert.ToInt32(leftOperand.UInt32Value / rightOperand.UInt32Value));
                    else if (ot1 == TypeCode.Double)
                        return new TypedValue(leftOperand.DoubleValue / rightOperand.DoubleValue);
                    else
                        throw new ExpressionException(string.Format("Operation not supported: {0} / {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                            _expression, opToken.Position, opToken.Length);
                }
                else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.Double)
                    return new TypedValue(leftOperand.Int32Value / rightOperand.DoubleValue);
                else if (ot1 == TypeCode.Double && ot2 == TypeCode.Int32)
                    return new TypedValue(leftOperand.DoubleValue / rightOperand.Int32Value);
                else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Double)
                    return new TypedValue(leftOperand.UInt32Value / rightOperand.DoubleValue);
                else if (ot1 == TypeCode.Double && ot2 == TypeCode.UInt32)
                    return new TypedValue(leftOperand.DoubleValue / rightOperand.UInt32Value);
                else if (ot1 == TypeCode.Int32 && ot2 == TypeCode.UInt32)
                    return new TypedValue(Convert.ToInt32(leftOperand.Int32Value / Convert.ToInt32(rightOperand.UInt32Value)));
                else if (ot1 == TypeCode.UInt32 && ot2 == TypeCode.Int32)
                    return new TypedValue(Convert.ToInt32(Convert.ToInt32(leftOperand.UInt32Value) / rightOperand.Int32Value));
                else
                    throw new ExpressionException(string.Format("Unable to cast operands: {0} / {1}", leftOperand.TypeCode, rightOperand.TypeCode),
                        _expression, opToken.Position, opToken.Length);
            }
            catch (OverflowException e)
            {
                // The original overflow message is appended, and the error is tied to the
                // operator's position.
                throw new ExpressionException(string.Format("Unable to divide operands: {0} / {1}, overflow error. {2}", 
                    leftOperand.TypeCode, rightOperand.TypeCode, e.Message),
                    _expression, opToken.Position, opToken.Length);
            }
        }
        /// <summary>
        /// Arguments arrive already checked against ParameterTypes, with Int32 widened to Double,
        /// so most cases read typed values directly. The If, Round, Floor and Ceiling cases test
        /// TypeCodes themselves. Cases that return skip res, and cases that break leave it set for
        /// the final return.
        /// </summary>
        private TypedValue EvaluateBuiltinFunction(BuiltinFunctionToken token, TypedValue[] parameters)
        {
            TypedValue res;
            switch ((token.Definition as BuiltinFunctionTokenDefinition).Function)
            {
                case Functions.Sin:
                    return new TypedValue(Math.Sin(parameters[0].DoubleValue));
                case Functions.Cos:
                    return new TypedValue(Math.Cos(parameters[0].DoubleValue));
                // Formats parameter 0 with the .NET format string in parameter 1, using the
                // current culture; for example, 255 with "X4" gives "00FF". Any exception from
                // formatting is replaced by an ExpressionException.
                case Functions.Int32ToString:
                    try
                    {
                        res = new TypedValue(parameters[0].Int32Value.ToString(parameters[1].StringValue));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot format: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // NumberStyles.Any with the invariant culture accepts whitespace, signs,
                // parentheses, thousands separators and exponents, with '.' as the decimal point.
                // For example, "1,234.5e1" parses to 12345.
                case Functions.DoubleParse:
                    try
                    {
                        res = new TypedValue(Double.Parse(parameters[0].StringValue, NumberStyles.Any, CultureInfo.InvariantCulture));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to Double: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // Uses the same number styles and culture as DoubleParse, but parses at single
                // precision.
                case Functions.FloatParse:
                    try
                    {
                        res = new TypedValue(Single.Parse(parameters[0].StringValue, NumberStyles.Any, CultureInfo.InvariantCulture));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to Float: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // A "0x" prefix, checked after trimming leading whitespace, selects
                // Convert.ToInt32 with base 16, which returns the two's-complement value, so
                // "0xFFFFFFFF" gives -1. Other text is read as decimal by Int32.Parse in the
                // current culture. Only a lowercase "0x" is recognised as hex here.
                case Functions.Int32Parse:
                    try
                    {
                        res = new TypedValue(parameters[0].StringValue.TrimStart().StartsWith("0x") ? 
                            Convert.ToInt32(parameters[0].StringValue, 16) : Int32.Parse(parameters[0].StringValue));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to Int32: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // Uses the same scheme for UInt32. Negative or out-of-range text throws and is
                // reported as an ExpressionException.
                case Functions.UInt32Parse:
                    try
                    {
                        res = new TypedValue(parameters[0].StringValue.TrimStart().StartsWith("0x") ? 
                            Convert.ToUInt32(parameters[0].StringValue, 16) : 
                            UInt32.Parse(parameters[0].StringValue));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to UInt32: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // The narrower parse results go to the matching TypedValue constructor. With base
                // 16, Convert.ToInt16 reads four hex digits as two's complement, so "0xFFFF" gives
                // -1.
                case Functions.Int16Parse:
                    try
                    {
                        res = new TypedValue(parameters[0].StringValue.TrimStart().StartsWith("0x") ? 
                            Convert.ToInt16(parameters[0].StringValue, 16) :
                            Int16.Parse(parameters[0].StringValue));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to Int16: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // Uses the same hex-or-decimal scheme for UInt16; "0xFFFF" gives 65535.
                case Functions.UInt16Parse:
                    try
                    {
                        res = new TypedValue(parameters[0].StringValue.TrimStart().StartsWith("0x") ? 
                            Convert.ToUInt16(parameters[0].StringValue, 16) :
                            UInt16.Parse(parameters[0].StringValue));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to UInt16: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // Uses the same scheme for SByte; "0xFF" gives -1, and decimal input must lie in
                // -128 to 127.
                case Functions.SByteParse:
                    try
                    {
                        res = new TypedValue(parameters[0].StringValue.TrimStart().StartsWith("0x") ? 
                            Convert.ToSByte(parameters[0].StringValue, 16) : 
                            SByte.Parse(parameters[0].StringValue));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to SByte: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // Uses the same scheme for Byte; "0xFF" gives 255, and decimal input must lie in 0
                // to 255.
                case Functions.ByteParse:
                    try
                    {
                        res = new TypedValue(parameters[0].StringValue.TrimStart().StartsWith("0x") ? 
                            Convert.ToByte(parameters[0].StringValue, 16) : 
                            Byte.Parse(parameters[0].StringValue));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to Byte: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // Formats the double with the format string in parameter 1, using the current
                // culture; for example, 3.14159 with "F2" gives "3.14" where '.' is the decimal
                // separator.
                case Functions.DoubleToString:
                    try
                    {
                        res = new TypedValue(parameters[0].DoubleValue.ToString(parameters[1].StringValue));
                    }
                    catch
                    {
                        throw new ExpressionException(string.Format("Cannot parse to Double: {0}", parameters[0].StringValue),
                            _expression, token.Position, token.Length);
                    }
                    break;
                // Returns the second argument when the first is true, otherwise the third. Both
                // branch values were already computed by EvaluateToken, so an error in the unused
                // branch still throws.
                case Functions.Int32If:
                    if (parameters[0].TypeCode != TypeCode.Boolean)
                        throw new ExpressionException("Cannot cast parameter to bool", _expression, token.Position, token.Length);
                    if (parameters[1].TypeCode != TypeCode.Int32 || parameters[2].TypeCode != TypeCode.Int32)
                        throw new ExpressionException("Cannot cast parameter to Int32", _expression, token.Position, token.Length);
                    return new TypedValue(parameters[0].BoolValue ? 
                        parameters[1].Int32Value : parameters[2].Int32Value);
                case Functions.DoubleIf:
                    if (parameters[0].TypeCode != TypeCode.Boolean)
                        throw new ExpressionException("Cannot cast parameter to bool", _expression, token.Position, token.Length);
                    if (!(parameters[1].TypeCode == TypeCode.Double || parameters[1].TypeCode == TypeCode.Int32) || 
                        !(parameters[2].TypeCode == TypeCode.Double || parameters[2].TypeCode == TypeCode.Int32))
                        throw new ExpressionException("Cannot cast parameter to Double", _expression, token.Position, token.Length);
                    return new TypedValue(parameters[0].BoolValue ?
                        parameters[1].ToDouble() : parameters[2].ToDouble());
                // Math.Round without a mode rounds midpoints to even: 2.5 gives 2, 3.5 gives 4 and
                // -2.5 gives -2. The result is then cast to int.
                case Functions.Int32Round:
                    if (!(parameters[0].TypeCode == TypeCode.Double || parameters[0].TypeCode == TypeCode.Int32))
                        throw new ExpressionException("Cannot cast parameter to Double", _expression, token.Position, token.Length);
                    return new TypedValue((int)Math.Round(parameters[0].ToDouble()));
                // Floor rounds toward negative infinity: -1.5 gives -2 and 1.5 gives 1.
                case Functions.Int32Floor:
                    if (!(parameters[0].TypeCode == TypeCode.Double || parameters[0].TypeCode == TypeCode.Int32))
                        throw new ExpressionException("Cannot cast parameter to Double", _expression, token.Position, token.Length);
                    return new TypedValue((int)Math.Floor(parameters[0].ToDouble()));
                // Ceiling rounds toward positive infinity: -1.5 gives -1 and 1.5 gives 2.
                case Functions.Int32Ceiling:
                    if (!(parameters[0].TypeCode == TypeCode.Double || parameters[0].TypeCode == TypeCode.Int32))
                        throw new ExpressionException("Cannot cast parameter to Double", _expression, token.Position, token.Length);
                    return new TypedValue((int)Math.Ceiling(parameters[0].ToDouble()));
                default:
                    // A Functions value without a case raises System.Exception instead of
                    // ExpressionException. It carries no source position, and handlers that catch
                    // only ExpressionException will not see it.
                    throw new Exception(
                        string.Format("Unknown function {0}", 
                        (token.Definition as BuiltinFunctionTokenDefinition).Function));

            }
            // Reached only from the cases that assign res and then break.
            return res;
        }
        /// <summary>
        /// Calls the definition's delegate with the checked and widened arguments and returns its
        /// result unchanged. Exceptions from the delegate propagate as they are, without being
        /// wrapped in ExpressionException.
        /// </summary>
        private TypedValue EvaluateCustomFunction(CustomFunctionToken token, TypedValue[] parameters)
        {
            CustomFunctionTokenDefinition cfd = token.Definition as CustomFunctionTokenDefinition;
            return cfd.Implementation.Invoke(parameters);
        }
        #endregion
    }
}
