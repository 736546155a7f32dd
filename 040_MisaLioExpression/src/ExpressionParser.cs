using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;
using System.Linq;
using MisaLio.Common;

namespace MisaLio.Expression
{
    public class ExpressionParser
    {
        private static void ProcessToken(List<Token> tokens, Dictionary<string, TypeCode> variableTypes, 
            List<string> dependencyVariables,
            string tokenValue, TokenDefinition tokenDefinition, string expression, int position, int length)
        {
            if (tokenDefinition == null)
                throw new ExpressionException("Internal error, empty token definition", expression, position, length);

            Token oneToken;

            switch (tokenDefinition.TokenClass)
            {
                case TokenClasses.StringConstant:
                    // we got a string constant, need to unquote it and unescape escaped quotes
                    var sb = new StringBuilder(tokenValue.Substring(1, tokenValue.Length - 2));
                    // replace escaped quote marks
                    sb = sb.Replace("\\\"", "\"");
                    oneToken = new StringConstantToken(tokenDefinition as StringTokenDefinition, 
                        sb.ToString(), position, length);
                    break;
                case TokenClasses.Int32Constant:
                    int value;
                    string strValue = tokenValue;
                    var style = NumberStyles.None;
                    if (tokenValue.StartsWith("0x"))
                    {
                        strValue = tokenValue.Substring(2);
                        style = NumberStyles.HexNumber;
                    }
                    try
                    {
                        value = Int32.Parse(strValue, style);
                    }
                    catch (Exception)
                    {
                        throw new ExpressionException(string.Format("Cannot parse Int32 value: {0}", tokenValue), expression, position, length);
                    }
                    oneToken = new Int32ConstantToken(tokenDefinition as Int32TokenDefinition, value, position, length);
                    break;
                case TokenClasses.DoubleConstant:
                    double dValue;
                    if (!Double.TryParse(tokenValue, NumberStyles.Any, 
                        CultureInfo.InvariantCulture, // forcing to always treat doubles from here on as if they are using the invariant culture
                        out dValue))
                        throw new ExpressionException(string.Format("Cannot parse double value: {0}", tokenValue), expression, position, length);
                    oneToken = new DoubleConstantToken(tokenDefinition as DoubleTokenDefinition, dValue, position, length);
                    break;
                case TokenClasses.BoolConstant:
                    bool bValue = tokenValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                    oneToken = new BoolConstantToken(tokenDefinition as BoolTokenDefinition, 
                        bValue, 
                        position, length);
                    break;
                case TokenClasses.Variable:
                    if (variableTypes == null)
                        throw new ExpressionException(string.Format("No variables provided, variable not found: {0}", tokenValue), expression, position, length);
                    if (!variableTypes.ContainsKey(tokenValue))
                        throw new ExpressionException(string.Format("Variable not found: {0}", tokenValue), expression, position, length);
                    // add to a list of variables this expression depends on
                    if (!dependencyVariables.Contains(tokenValue))
                        dependencyVariables.Add(tokenValue);
                    oneToken = new VariableToken(tokenDefinition as VariableTokenDefinition, tokenValue, variableTypes[tokenValue], position, length);
                    break;
                case TokenClasses.Operator:
                    // we need to verify that we deal with floats, e.g.:
                    // cos(x)-1 where x in rad should be parsed as cos(x)- 1, NOT as cos(x) -1
                    var oper = tokenDefinition as BinaryOperatorTokenDefinition;
                    if (oper != null && oper.Operator == Operators.Minus)
                    {
                        if (tokens.Count == 0 || (tokens[tokens.Count - 1].Definition.TokenClass == TokenClasses.Parenthesis
                            && (tokens[tokens.Count - 1].Definition as ParenthesisTokenDefinition).Parenthesis == Parenthesis.Open
                            || tokens[tokens.Count - 1].Definition.TokenClass == TokenClasses.Comma
                            ))
                        {
                            tokens.Add(new Int32ConstantToken(new Int32TokenDefinition("0"), 0, position, 1));
                        }
                        // after another operator, e.g. 2 * -3, the minus negates the next operand alone: 0 - operand, bound tighter than any binary operator
                        else if (tokens[tokens.Count - 1].Definition.TokenClass == TokenClasses.Operator)
                        {
                            tokens.Add(new Int32ConstantToken(new Int32TokenDefinition("0"), 0, position, 1));
                            tokenDefinition = new BinaryOperatorTokenDefinition(@"\-", Operators.Minus, Precedences.LogicalNot);
                        }
                    }
                    oneToken = new OperatorToken(tokenDefinition as OperatorTokenDefinition, position, length);
                    break;
                case TokenClasses.Function:
                    var funcToken = tokenDefinition as FunctionTokenDefinition;
                    if (funcToken == null)
                        throw new ExpressionException("Internal error, function token definition does not match token class", expression, position, length);
                    if (funcToken.Function == Functions.CustomFunction)
                        oneToken = new CustomFunctionToken(tokenDefinition as CustomFunctionTokenDefinition, position, length);
                    else
                        oneToken = new BuiltinFunctionToken(tokenDefinition as BuiltinFunctionTokenDefinition, position, length);
                    break;
                case TokenClasses.Parenthesis:
                    oneToken = new ParenthesisToken(tokenDefinition as ParenthesisTokenDefinition, position, length);
                    break;
                case TokenClasses.Comma:
                    oneToken = new CommaToken(tokenDefinition as CommaTokenDefinition, position, length);
                    break;
                default:
                    throw new ExpressionException(string.Format("Internal error, someone introduced new token class {0} without updating code", tokenDefinition.TokenClass.ToString()), expression, position, length);
            }
            if(oneToken.Definition == null)
                throw new ExpressionException(string.Format("Internal error, token definition does not match token class {0}", tokenDefinition.TokenClass.ToString()), expression, position, length);
            tokens.Add(oneToken);
        }

        /// <summary>
        /// Convenience method used when there is no need for custom functions and no need for explicit variable declaration.
        /// </summary>
        /// <param name="expression">The target expression to be parsed.</param>
        /// <returns>The parsed expression.</returns>
        public static ParsedExpression Parse(string expression)
        {
            return Parse(expression, null);
        }
        /// <summary>
        /// Convenience method used when there is no need for custom functions.
        /// </summary>
        public static ParsedExpression Parse(string expression, Dictionary<string, TypeCode> variableTypes)
        {
            return Parse(expression, variableTypes, null);
        }
        /// <summary>
        /// Parses the expression, with variables and custom functions. This is a static method, so the parser is used as if it were built-in into the class.
        /// Giving the parser explicit declaration of expected variables allows type checks and warnings. But if no variables are needed, 
        /// the method can be used without passing the types in.
        /// </summary>
        public static ParsedExpression Parse(string expression, 
            Dictionary<string, TypeCode> variableTypes, 
            List<CustomFunctionTokenDefinition> customFunctions)
        {
            // convert parts of expression to tokens in order they are found, tokens are still in the same order
            // declare an array of possible tokens
            List<TokenDefinition> tokenDefinitions = new List<TokenDefinition>();
            tokenDefinitions.Add(new StringTokenDefinition(@"""(?:(?:[\\]+\"")|[^\""])+"""));
            tokenDefinitions.Add(new DoubleTokenDefinition(@"[0-9]*\.[0-9]+"));
            tokenDefinitions.Add(new Int32TokenDefinition(@"0x[0-9A-Fa-f]+|[0-9]+"));
            tokenDefinitions.Add(new BoolTokenDefinition(@"(?:False|True)\b"));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Math.Sin", Functions.Sin, TypeCode.Double, TypeCode.Double));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Math.Cos", Functions.Cos, TypeCode.Double, TypeCode.Double));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Int32.Parse", Functions.Int32FromString, TypeCode.Int32, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Int32.ToString", Functions.Int32ToString, TypeCode.String, TypeCode.Int32, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Double.Parse", Functions.DoubleFromString, TypeCode.Double, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Double.ToString", Functions.DoubleToString, TypeCode.String, TypeCode.Double, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Double.If", Functions.DoubleIf, TypeCode.Double, TypeCode.Boolean, TypeCode.Double, TypeCode.Double));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Int32.Round", Functions.Int32Round, TypeCode.Int32, TypeCode.Double));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Int32.Floor", Functions.Int32Floor, TypeCode.Int32, TypeCode.Double));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Int32.Ceiling", Functions.Int32Ceiling, TypeCode.Int32, TypeCode.Double));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Int32.If", Functions.Int32If, TypeCode.Int32, TypeCode.Boolean, TypeCode.Int32, TypeCode.Int32));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Float.Parse", Functions.FloatFromString, TypeCode.Single, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"SByte.Parse", Functions.SByteFromString, TypeCode.SByte, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Byte.Parse", Functions.ByteFromString, TypeCode.Byte, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"Int16.Parse", Functions.Int16FromString, TypeCode.Int16, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"UInt16.Parse", Functions.UInt16FromString, TypeCode.UInt16, TypeCode.String));
            tokenDefinitions.Add(new BuiltinFunctionTokenDefinition(@"UInt32.Parse", Functions.UInt32FromString, TypeCode.UInt32, TypeCode.String));

            // add custom function definitions
            if(customFunctions != null)
                foreach (var cusFunc in customFunctions)
                    tokenDefinitions.Add(cusFunc);

            tokenDefinitions.Add(new VariableTokenDefinition(@"[_A-Za-z]+[\w]*"));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\!\=", Operators.NotEqual, Precedences.GreaterLessEqual));
            tokenDefinitions.Add(new UnaryOperatorTokenDefinition(@"\!", Operators.Not, Precedences.LogicalNot));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\&\&", Operators.And, Precedences.LogicalAnd));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\|\|", Operators.Or, Precedences.LogicalOr));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\>\=", Operators.GreaterEqual, Precedences.GreaterLessEqual));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\<\=", Operators.LessEqual, Precedences.GreaterLessEqual));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\>", Operators.Greater, Precedences.GreaterLessEqual));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\<", Operators.Less, Precedences.GreaterLessEqual));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\=\=", Operators.Equal, Precedences.GreaterLessEqual));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\+", Operators.Plus, Precedences.PlusMinus));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\-", Operators.Minus, Precedences.PlusMinus));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\*", Operators.Multiplication, Precedences.DivMul));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\/", Operators.Division, Precedences.DivMul));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\&", Operators.BitAnd, Precedences.DivMul));
            tokenDefinitions.Add(new BinaryOperatorTokenDefinition(@"\|", Operators.BitOr, Precedences.PlusMinus));
            tokenDefinitions.Add(new ParenthesisTokenDefinition(@"\(", Parenthesis.Open));
            tokenDefinitions.Add(new ParenthesisTokenDefinition(@"\)", Parenthesis.Close));
            tokenDefinitions.Add(new CommaTokenDefinition(@","));
            // build one regex that hits all possible tokens, until hit an error
            StringBuilder regexTokensMask = new StringBuilder();
            for (int i = 0; i < tokenDefinitions.Count; i++)
            {
                regexTokensMask.Append("(");
                regexTokensMask.Append(tokenDefinitions[i].TokenMask);
                regexTokensMask.Append(")");
                if(i != tokenDefinitions.Count - 1)
                    regexTokensMask.Append("|");
            }
            List<string> dependencyVariables = new List<string>();
            List<Token> tokens = new List<Token>();
            Regex allTokensParse = new Regex(regexTokensMask.ToString(), RegexOptions.CultureInvariant);
            MatchCollection matches = allTokensParse.Matches(expression);
            int lastEnd = 0;
            // find starting indexes of each token
            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];
                if (match.Index > lastEnd && expression.Substring(lastEnd, match.Index - lastEnd).Trim().Length > 0)
                    throw new ExpressionException("Unexpected characters in expression", expression, lastEnd, match.Index - lastEnd);
                lastEnd = match.Index + match.Length;
                if (match.Length > 0)
                {
                    for (int j = 1; j < match.Groups.Count; j++)
                    {
                        if (match.Groups[j].Length > 0)
                        {
                            if (j - 1 >= tokenDefinitions.Count)
                                throw new Exception("Parse: dev error, somebody introduced an extra captured group");
                            TokenDefinition tokenDef = tokenDefinitions[j - 1];
                            ProcessToken(tokens, variableTypes, dependencyVariables, match.Groups[j].ToString(), tokenDef, expression, match.Groups[j].Index, match.Groups[j].Length);
                            break;
                        }
                    }
                }
            }

            if (lastEnd < expression.Length && expression.Substring(lastEnd).Trim().Length > 0)
                throw new ExpressionException("Unexpected characters in expression", expression, lastEnd, expression.Length - lastEnd);

            // so we have tokens now, need to convert to postfix
            // shamelessly copying and randomly enhancing the Dijkstra's algorithm, see Wikipedia 
            Stack<OperationToken> operationStack = new Stack<OperationToken>();
            Stack<Token> outputPostfix = new Stack<Token>();
            foreach (Token token in tokens)
            {
                if (token is ValueToken)
                    outputPostfix.Push(token);
                else if (token is ParenthesisToken)
                {
                    // if open paren, save and continue
                    if ((token.Definition as ParenthesisTokenDefinition).Parenthesis == Parenthesis.Open)
                        operationStack.Push(token as ParenthesisToken);
                    else // group is created when a closing paren is encountered, this is also the time to process a function token, if present
                    {
                        // hit a close paren, find latest open paren on stack and create all operations and function tokens 
                        // until the open paren, making sure that parenthesis can be nested
                        OperationToken curOpToken;
                        do
                        {
                            if (operationStack.Count == 0)
                                throw new ExpressionException("Parenthesis mismatch", expression, token.Position, token.Length);
                            curOpToken = operationStack.Pop();
                            if (curOpToken.Definition.TokenClass != TokenClasses.Parenthesis)
                                outputPostfix.Push(curOpToken);
                        } while (curOpToken.Definition.TokenClass != TokenClasses.Parenthesis);
                        // if parens are closed, it means we have closed a function, or just closed a nested group
                        // closing of nested groups with open parens on the top of the stack implicitly creates group tokens
                        // here we also need to catch a possible function call token left right after the parens are closed - instead of parsing it with the next token
                        // if the parens are closed and there is already a function on the top of the stack - there is no need to close the group of its parameters
                        // push the function token to the stack to finish off the group and make it usable at later stages
                        if (operationStack.Count > 0)
                        {
                            curOpToken = operationStack.Peek();
                            if (curOpToken.Definition.TokenClass == TokenClasses.Function)
                            {
                                operationStack.Pop();
                                outputPostfix.Push(curOpToken);
                            }
                        }
                    }
                }
                // comma is a complete mess, it closes the last parameter of a function call, hence we have to pop all stacked operations until open paren
                else if (token is CommaToken)
                {
                    OperationToken curOpToken;
                    do
                    {
                        if (operationStack.Count == 0)
                            throw new ExpressionException("Comma/Parenthesis mismatch", expression, token.Position, token.Length);
                        curOpToken = operationStack.Peek();
                        if (curOpToken.Definition.TokenClass != TokenClasses.Parenthesis)
                        {
                            operationStack.Pop();
                            outputPostfix.Push(curOpToken);
                        }
                    } while (curOpToken.Definition.TokenClass != TokenClasses.Parenthesis);
                }
                // if an operation or function call
                else if (token is OperationToken)
                {
                    // if operation stack is empty - no special treatment, just push it on the stack
                    // otherwise - need to create the correct order of operations, pop everything that has a higher
                    // precedence from the stack; a prefix operator pops nothing, its operand is still to come
                    while (operationStack.Count > 0 && !(token.Definition is UnaryOperatorTokenDefinition))
                    {
                        var topOfTheStackOp = operationStack.Peek();
                        if (topOfTheStackOp == null)
                            throw new Exception("Parse: dev error, op token is missing");
                        // current token has greater precedence than top of the stack, stop extracting tokens from the top of the stack
                        if (topOfTheStackOp.Definition.Precedence > token.Definition.Precedence)
                            break;
                        // current token has lower or equal precendece than top of the stack, pop it to output
                        outputPostfix.Push(topOfTheStackOp);
                        operationStack.Pop();
                    }
                    // finally can push the current token to the stack
                    operationStack.Push(token as OperationToken);
                }
                else
                    throw new Exception("Parse: dev error, somebody introduced new type of tokens, but did not update this piece");
            } // finish parsing all tokens in the interm array

            // pop any remaining operations from the op token stack
            while (operationStack.Count > 0)
            {
                var popOperation = operationStack.Pop();
                if (popOperation.Definition.TokenClass != TokenClasses.Operator)
                    throw new ExpressionException("Invalid tokens in operation stack", expression, popOperation.Position, popOperation.Length);
                outputPostfix.Push(popOperation);
            }

            // now parentheses on the stack are dropped, and operation and function tokens are in the right order
            // outputPostfix.ToArray() in fact creates a new list
            var newList = new List<Token>();
            newList.InsertRange(0, (outputPostfix.ToArray()));
            var returnType = ValidateToken(newList, 0, variableTypes, expression);
            if (newList.Count > 0)
                throw new ExpressionException("Unexpected operand, missing operator", expression, newList[0].Position, newList[0].Length);
            return new ParsedExpression(expression, outputPostfix, returnType, dependencyVariables);
        }

        private static TypeCode ValidateToken(List<Token> postfixList, int tokenPosition, Dictionary<string, TypeCode> variableTypes, string expression)
        {
            if(tokenPosition >= postfixList.Count)
                throw new ExpressionException(string.Format("Internal error, no token {0} found in the token list of {1} items", tokenPosition, postfixList.Count), expression, 0, expression.Length);
            var curToken = postfixList[tokenPosition];
            // evaluate the type of the current token, and every token - just recursively crawl through the tree, depth first
            // if a tree base token is found, pass down the expected token type, and expect something below
            if (curToken.Definition is ConstantTokenDefinition) // if a constant, resolve the type by token definition
            {
                postfixList.RemoveAt(tokenPosition);
                return (curToken.Definition as ConstantTokenDefinition).ConstantType;
            }
            if (curToken.Definition is VariableTokenDefinition) // if variable, resolve the type by the name in variableTypes
            {
                VariableToken vToken = curToken as VariableToken;
                if (!variableTypes.ContainsKey(vToken.Name))
                    throw new ExpressionException(string.Format("Unknown variable {0}", vToken.Name), expression, curToken.Position, curToken.Length);
                postfixList.RemoveAt(tokenPosition);
                return vToken.Type;
            }
            if (curToken.Definition is FunctionTokenDefinition) // if function, resolve the type and expect these types from followup token parameters
            {
                FunctionTokenDefinition funDef = curToken.Definition as FunctionTokenDefinition;
                TypeCode[] parTypes = funDef.ParameterTypes;
                for (int i = parTypes.Length - 1; i >= 0; i--)
                {
                    // validator needs to return this type, and then we test if it can be coerced to correct type
                    TypeCode validType = ValidateToken(postfixList, tokenPosition + 1, variableTypes, expression);
                    if (validType != parTypes[i] && !IsCanConvert(validType, parTypes[i]))
                        throw new ExpressionException(
                            string.Format("Cannot convert parameter {0} of the function \"{1}\" from \"{2}\" to \"{3}\"",
                            i + 1,
                            funDef.TokenMask,
                            validType, 
                            parTypes[i]), expression, 
                            curToken.Position, curToken.Length);
                }
                postfixList.RemoveAt(tokenPosition);
                return (curToken.Definition as FunctionTokenDefinition).ReturnType;
            }
            if (curToken.Definition is OperatorTokenDefinition) // if operator, resolve the type and expect two params of the same type
            {
                OperatorTokenDefinition opDef = curToken.Definition as OperatorTokenDefinition;
                if (opDef is UnaryOperatorTokenDefinition)
                {
                    TypeCode operandType = ValidateToken(postfixList, tokenPosition + 1, variableTypes, expression);
                    if (operandType != TypeCode.Boolean)
                        throw new ExpressionException(string.Format("Invalid boolean operand. Cannot apply operator \"{0}\" to operand of type \"{1}\"",
                            expression.Substring(curToken.Position, curToken.Length), operandType),
                            expression, curToken.Position, curToken.Length);
                    postfixList.RemoveAt(tokenPosition);
                    return TypeCode.Boolean;
                }
                else if (opDef is BinaryOperatorTokenDefinition)
                {
                    OperatorToken opToken = curToken as OperatorToken;
                    opToken.ActualParameterTypes = new TypeCode[2];
                    opToken.ActualParameterTypes[0] = ValidateToken(postfixList, tokenPosition + 1, variableTypes, expression); // token on lhs side normally precedes token on the rhs, they are in the order [rhs][lhs][operator]
                    opToken.ActualParameterTypes[1] = ValidateToken(postfixList, tokenPosition + 1, variableTypes, expression);
                    if ((opDef as BinaryOperatorTokenDefinition).IsBoolean())
                        opToken.ActualReturnType = GetBooleanOpActualType(opToken, expression);
                    else if (opDef.Operator == Operators.BitAnd || opDef.Operator == Operators.BitOr)
                        // bitwise operators must support int8,16,32,64 and uint8,16,32,64
                        // anything else requires class specific implementation of a bitwise operator, which has not been defined
                        opToken.ActualReturnType = GetBitOpActualType(opToken, expression);
                    else
                        opToken.ActualReturnType = GetArithmeticOpActualType(opToken, expression);
                    postfixList.RemoveAt(tokenPosition);
                    return opToken.ActualReturnType;
                }
                else
                    throw new ExpressionException("Internal error, unknown operator token definition", expression, curToken.Position, curToken.Length);
            }
            throw new ExpressionException("Internal error, unknown token class", expression, curToken.Position, curToken.Length);
        }

        /// <summary>
        /// Checks that boolean operators working on correct boolean variables -- or that variables can be safely cast to 
        /// a boolean operator support function (equal and notEqual)
        /// </summary>
        private static TypeCode GetBooleanOpActualType(OperatorToken curOpToken, string expression)
        {
            OperatorTokenDefinition opDef = curOpToken.Definition as OperatorTokenDefinition;
            if (opDef.Operator == Operators.And || opDef.Operator == Operators.Or)
            {
                if (curOpToken.ActualParameterTypes[0] != TypeCode.Boolean 
                    || curOpToken.ActualParameterTypes[1] != TypeCode.Boolean)
                    throw new ExpressionException(string.Format("Invalid boolean operand. Cannot apply operator \"{0}\" to operands of type \"{1}\" and \"{2}\" - both operands must be boolean",
                        expression.Substring(curOpToken.Position, curOpToken.Length), curOpToken.ActualParameterTypes[1], curOpToken.ActualParameterTypes[0]), 
                        expression, curOpToken.Position, curOpToken.Length);
                return TypeCode.Boolean;
            }
            TypeCode storageLhsType = TypedValue.GetStorageType(curOpToken.ActualParameterTypes[0]);
            TypeCode sorageRhsType = TypedValue.GetStorageType(curOpToken.ActualParameterTypes[1]);
            if (opDef.Operator == Operators.Less || opDef.Operator == Operators.Greater
                    || opDef.Operator == Operators.LessEqual || opDef.Operator == Operators.GreaterEqual)
            {
                if ((storageLhsType != TypeCode.Double && storageLhsType != TypeCode.Int32 && storageLhsType != TypeCode.UInt32)
                    || (sorageRhsType != TypeCode.Double && sorageRhsType != TypeCode.Int32 && sorageRhsType != TypeCode.UInt32))
                    throw new ExpressionException(string.Format("Invalid boolean operand. Cannot apply operator \"{0}\" to operands of type \"{1}\" and \"{2}\" - both operands must cast to double",
                        expression.Substring(curOpToken.Position, curOpToken.Length), curOpToken.ActualParameterTypes[1], curOpToken.ActualParameterTypes[0]),
                        expression, curOpToken.Position, curOpToken.Length);
            }
            // if rhs is boolean, then lhs must be boolean for eq/neq - we do not want to have some idiots write !(a+6==b ? ok):(not ok) because this is just silly.. :-)
            if (opDef.Operator == Operators.Equal || opDef.Operator == Operators.NotEqual)
            {
                if (curOpToken.ActualParameterTypes[1] == TypeCode.Boolean)
                {
                    if (curOpToken.ActualParameterTypes[0] != TypeCode.Boolean)
                        throw new ExpressionException(string.Format("Invalid boolean operand. Cannot apply operator \"{0}\" to operands of type \"{1}\" and \"{2}\" - second operand must be boolean",
                            expression.Substring(curOpToken.Position, curOpToken.Length), curOpToken.ActualParameterTypes[1], curOpToken.ActualParameterTypes[0]),
                            expression, curOpToken.Position, curOpToken.Length);
                }
                else if ((storageLhsType != TypeCode.Double && storageLhsType != TypeCode.Int32 && storageLhsType != TypeCode.UInt32)
                    || (sorageRhsType != TypeCode.Double && sorageRhsType != TypeCode.Int32 && sorageRhsType != TypeCode.UInt32))
                    throw new ExpressionException(string.Format("Invalid boolean operand. Cannot apply operator \"{0}\" to operands of type \"{1}\" and \"{2}\" - both operands must cast to double",
                        expression.Substring(curOpToken.Position, curOpToken.Length), curOpToken.ActualParameterTypes[1], curOpToken.ActualParameterTypes[0]),
                        expression, curOpToken.Position, curOpToken.Length);
            }
            return TypeCode.Boolean;
        }

        /// <summary>
        /// Checks that bitwise operators working on correct int8,16,32,64 variables or casting to common type guarantees int8,16,32,64 or uint8,16,32,64;
        /// basically it is (U)Int8,16,32,64 bitand (U)int8,16,32,64
        /// </summary>
        private static TypeCode GetBitOpActualType(OperatorToken curOpToken, string expression)
        {
            TypeCode lhsType = curOpToken.ActualParameterTypes[0];
            TypeCode rhsType = curOpToken.ActualParameterTypes[1];
            TypeCode storageLhsType = TypedValue.GetStorageType(lhsType);
            TypeCode sorageRhsType = TypedValue.GetStorageType(rhsType);
            if ((storageLhsType != TypeCode.Int32 && storageLhsType != TypeCode.UInt32)
                || (sorageRhsType != TypeCode.Int32 && sorageRhsType != TypeCode.UInt32))
                throw new ExpressionException(string.Format("Invalid integer operand. Cannot apply bitwise operator \"{0}\" to operands of type \"{1}\" and \"{2}\" - both operands must be (U)Int8(16,32)",
                    expression.Substring(curOpToken.Position, curOpToken.Length), rhsType, lhsType),
                    expression, curOpToken.Position, curOpToken.Length);
            return UpTypeBitwise(lhsType, rhsType, expression, curOpToken);
        }

        private static TypeCode UpTypeBitwise(TypeCode type0, TypeCode type1, string expression, OperatorToken curOpToken)
        {
            TypeCode lhsType = TypedValue.GetStorageType(type0);
            TypeCode rhsType = TypedValue.GetStorageType(type1);

            if ((lhsType != TypeCode.Int32 && lhsType != TypeCode.UInt32) 
                || (rhsType != TypeCode.Int32 && rhsType != TypeCode.UInt32))
            {
                if (expression != null && curOpToken != null)
                    throw new ExpressionException(string.Format("Cannot apply bitwise operator \"{0}\" to operands of type \"{1}\" and \"{2}\" - cannot cast operands to common type",
                        expression.Substring(curOpToken.Position, curOpToken.Length), type1, type0),
                        expression, curOpToken.Position, curOpToken.Length);
                else
                    throw new ExpressionException(string.Format("UpTypeBitwise fails for types \"{0}\" and \"{1}\", cannot cast operands to common type",
                        type1, type0), string.Empty, 0, 0);
            }

            if (lhsType == TypeCode.Int32 || rhsType == TypeCode.Int32)
                return TypeCode.Int32;
            else
                return TypeCode.UInt32;
        }

        public static TypeCode UpTypeBitwise(TypeCode type0, TypeCode type1)
        {
            return UpTypeBitwise(type0, type1, null, null);
        }

        /// <summary>
        /// Checks that arithmetic operators working on correct numbers (int, double), or can be cast to int or double. 
        /// </summary>
        private static TypeCode UpTypeArithmetic(TypeCode type0, TypeCode type1, string expression, OperatorToken curOpToken)
        {
            TypeCode lhsType = TypedValue.GetStorageType(type0);
            TypeCode rhsType = TypedValue.GetStorageType(type1);

            if ((lhsType != TypeCode.Int32 && lhsType != TypeCode.UInt32 && lhsType != TypeCode.Double)
                || (rhsType != TypeCode.Int32 && rhsType != TypeCode.UInt32 && rhsType != TypeCode.Double))
            {
                if (expression != null && curOpToken != null)
                    throw new ExpressionException(string.Format("Cannot apply arithmetic operator \"{0}\" to operands of type \"{1}\" and \"{2}\" - cannot cast operands to common type",
                        expression.Substring(curOpToken.Position, curOpToken.Length), type1, type0),
                        expression, curOpToken.Position, curOpToken.Length);
                else
                    throw new ExpressionException(string.Format("UpTypeArithmetic fails for types \"{0}\" and \"{1}\", cannot cast operands to common type",
                        type1, type0), string.Empty, 0, 0);
            }

            // one is a double, other is int or double, return a double
            if (lhsType == TypeCode.Double || rhsType == TypeCode.Double)
                return TypeCode.Double;
            else // all are integer, return integer
                return TypeCode.Int32;
        }

        public static TypeCode UpTypeArithmetic(TypeCode type0, TypeCode type1)
        {
            return UpTypeArithmetic(type0, type1, null, null);
        }

        private static TypeCode GetArithmeticOpActualType(OperatorToken curOpToken, string expression)
        {
            TypeCode lhsType = curOpToken.ActualParameterTypes[0];
            TypeCode rhsType = curOpToken.ActualParameterTypes[1];
            TypeCode storageLhsType = TypedValue.GetStorageType(lhsType);
            TypeCode storageRhsType = TypedValue.GetStorageType(rhsType);
            if ((curOpToken.Definition as OperatorTokenDefinition).Operator == Operators.Plus && storageLhsType == TypeCode.String && storageRhsType == TypeCode.String)
                return TypeCode.String;

            if ((storageLhsType != TypeCode.Int32 && storageLhsType != TypeCode.UInt32 && storageLhsType != TypeCode.Double)
                || (storageRhsType != TypeCode.Int32 && storageRhsType != TypeCode.UInt32 && storageRhsType != TypeCode.Double))
                throw new ExpressionException(string.Format("Invalid cast. Cannot apply arithmetic operator \"{0}\" to operands of types \"{1}\" and \"{2}\"",
                    expression.Substring(curOpToken.Position, curOpToken.Length), lhsType, rhsType), expression, curOpToken.Position, curOpToken.Length);

            return UpTypeArithmetic(lhsType, rhsType, expression, curOpToken);
        }

        /// <summary>
        /// Checks that a specified source data type can be cast into a specified destination type
        /// The source is on the left hand side, the destination is on the right hand side
        /// Only (Int8,16,32,64)->(Int8,16,32,64), (Int8,16,32,64)->Double and (Int8,16,32,64)->(UInt8,16,32,64) conversions are supported
        /// (UInt8,16,32,64)->(UInt8,16,32,64), (UInt8,16,32,64)->Double and (UInt8,16,32,64)->(U/Int8,16,32,64) conversions are supported
        /// (Double)->(Int8,16,32,64) or (Double)->(UInt8,16,32,64) are not supported
        /// </summary>
        /// <param name="srcType">Source type of the conversion</param>
        /// <param name="destType">Destination type of the conversion</param>
        public static bool IsCanConvert(TypeCode srcType, TypeCode destType)
        {
            TypeCode lhsType = TypedValue.GetStorageType(srcType);
            TypeCode rhsType = TypedValue.GetStorageType(destType);
            // this is simple - same type - can assign
            if (lhsType == rhsType)
                return true;
            if (lhsType == TypeCode.Int32 || lhsType == TypeCode.UInt32)
            {
                if (rhsType == TypeCode.Double)
                    return true;
            }
            if ((lhsType == TypeCode.Int32 && rhsType == TypeCode.UInt32) || (lhsType == TypeCode.UInt32 && rhsType == TypeCode.Int32))
                return true;
            return false;
        }
    }
}
