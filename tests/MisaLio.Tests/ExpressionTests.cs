/*
 * Checks the expression parser: typed parsing with named variables, operator precedence, built-in
 * functions, string concatenation, and the ExpressionException raised for ill-typed or malformed
 * input. Parse turns text into an object with a ReturnType, a DependencyVariables collection and
 * an Evaluate method, which can take the current variable values by name.
 */
using System;
using System.Collections.Generic;
using MisaLio.Common;
using MisaLio.Expression;
using Xunit;

namespace MisaLio.Tests
{
    public class ExpressionTests
    {
        private class Variable : IVariable
        {
            public string VariableName { get; set; }
            public TypedValue VariableValue { get; set; }
        }

        /// <summary>
        /// Parses without a variable type table, so only expressions made of literals and built-ins
        /// go through this helper.
        /// </summary>
        private static TypedValue Eval(string expression)
        {
            return ExpressionParser.Parse(expression).Evaluate();
        }

        [Fact]
        public void EvaluatesWithVariables()
        {
            var types = new Dictionary<string, TypeCode> { { "Temp", TypeCode.Double }, { "TrueCount", TypeCode.Int32 } };
            // With Temp 30.0 and TrueCount 2, 30 * 2 > 50 is true and 2 + 1 == 3 is true, so the
            // result is true. Changing TrueCount to 5 gives 6 == 3, which makes the result false.
            var parsed = ExpressionParser.Parse("Temp * 2 > 50 && TrueCount + 1 == 3", types);
            Assert.Equal(TypeCode.Boolean, parsed.ReturnType);
            Assert.Contains("TrueCount", parsed.DependencyVariables);

            var values = new Dictionary<string, IVariable>
            {
                { "Temp", new Variable { VariableName = "Temp", VariableValue = new TypedValue(30.0) } },
                { "TrueCount", new Variable { VariableName = "TrueCount", VariableValue = new TypedValue(2) } },
            };
            Assert.True(parsed.Evaluate(values).BoolValue);
            values["TrueCount"] = new Variable { VariableName = "TrueCount", VariableValue = new TypedValue(5) };
            Assert.False(parsed.Evaluate(values).BoolValue);
        }

        [Fact]
        public void OperatorsBindInTheirOrder()
        {
            // 1 + 2 * 3 is 7, not 9, because multiplication binds tighter than addition. The
            // parentheses on the next line give 9.
            Assert.Equal(7, Eval("1 + 2 * 3").Int32Value);
            Assert.Equal(9, Eval("(1 + 2) * 3").Int32Value);
            Assert.Equal(-6, Eval("2 * -3").Int32Value);
            Assert.Equal(-0.5, Eval("1.0 / -2 + 0").DoubleValue);
            Assert.True(Eval("1 > 0 && 2 > 1").BoolValue);
            Assert.True(Eval("1 > 2 || 3 >= 3").BoolValue);
            Assert.False(Eval("!(1 < 2)").BoolValue);
            Assert.True(Eval("!!(1 < 2)").BoolValue);
            // If returns its second argument for a true condition, typed as Double by the Double
            // prefix.
            Assert.Equal(2.5, Eval("Double.If(True, 2.5, 1)").DoubleValue);
            Assert.Equal(3, Eval("Int32.Round(2.6)").Int32Value);
            // The string is read as the hexadecimal 0xff, giving 255.
            Assert.Equal(255, Eval("Int32.Parse(\"0xff\")").Int32Value);
        }

        [Fact]
        public void StringsConcatenate()
        {
            Assert.Equal("ab", Eval("\"a\" + \"b\"").StringValue);
            // The backslash escapes the inner quote, so the literal holds a followed by a quote
            // character.
            Assert.Equal("a\"", Eval("\"a\\\"\"").StringValue);
        }

        [Fact]
        public void RejectsMistypedExpressions()
        {
            // Most cases must fail in Parse. Division by zero and the overflow go through Eval, so
            // they may fail at either parsing or evaluation.
            Assert.Throws<ExpressionException>(() => ExpressionParser.Parse("1 && True"));
            Assert.Throws<ExpressionException>(() => ExpressionParser.Parse("\"a\" - \"b\""));
            Assert.Throws<ExpressionException>(() => ExpressionParser.Parse("\"a\" == \"b\""));
            Assert.Throws<ExpressionException>(() => ExpressionParser.Parse("(1 + 2"));
            // An empty type table makes x an unknown variable.
            Assert.Throws<ExpressionException>(() => ExpressionParser.Parse("x + 1", new Dictionary<string, TypeCode>()));
            Assert.Throws<ExpressionException>(() => Eval("1 / 0"));
            Assert.Throws<ExpressionException>(() => ExpressionParser.Parse("1 2"));
            Assert.Throws<ExpressionException>(() => ExpressionParser.Parse("1 # 2"));
            // 2147483647 is Int32.MaxValue, so adding 1 must throw rather than wrap around.
            Assert.Throws<ExpressionException>(() => Eval("2147483647 + 1"));
        }
    }
}
