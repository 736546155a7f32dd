/*
 * Console entry point that reads command-line arguments into a name-to-value map, then parses the
 * expression stored under one key and either evaluates it or lists its tokens. Main prints the
 * banner and then calls ParseArguments; a null map ends the run with a message and usage text. The
 * mode entry, filled from the single argument that lacks the option prefix, picks the action, and
 * a missing mode means evaluation. All user-visible text comes from ResourceStrings lookups. The
 * exit code is 0 after success and -1 after any error or usage output.
 */
using System;
using System.Collections.Generic;
using MisaLio.Expression;

namespace MisaLio.Server.Expression {
    class ExpressionRunner {
        private static void PrintBanner() {
            Console.WriteLine(ResourceStrings.LookupString(32972));
        }
        private static void PrintUsage() {
            Console.WriteLine(ResourceStrings.LookupString(32821));
        }
        /// <summary>
        /// Returns null after printing a message on any invalid or repeated argument, so callers
        /// must check for null before using the map.
        /// </summary>
        private static Dictionary<string, string> ParseArguments(string[] args) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++) {
                // An argument without the option prefix is the positional one. Only one is
                // allowed, and it is stored under a fixed key.
                if (!args[i].StartsWith(ResourceStrings.LookupString(33480))) {
                    if (result.ContainsKey(ResourceStrings.LookupString(33482))) {
                        string message = string.Format(ResourceStrings.LookupString(33522));
                        Console.WriteLine(message);
                        return null;
                    }
                    result.Add(ResourceStrings.LookupString(33482), args[i]);
                    continue;
                }
                string argument = args[i];
                // Splitting on colons still lets values contain colons. For a:b:c, parts has three
                // entries and the value becomes b, then the looked-up joining text, then c. An
                // argument with no colon gets an empty value.
                string[] parts = argument.Split(new char[]{':'});
                string value = (parts.Length >= 2 ? parts[1] : string.Empty);
                if (parts.Length > 2) {
                    for (int j = 2; j < parts.Length; j++) {
                        value += ResourceStrings.LookupString(33315) + parts[j];
                    }
                }
                // A value longer than one character that begins and ends with the same looked-up
                // text loses its first and last character.
                if (value.Length > 1 && value.StartsWith(ResourceStrings.LookupString(33325)) && value.EndsWith(ResourceStrings.LookupString(33325))) {
                    value = value.Substring(1, value.Length - 2);
                }
                string name = parts[0];
                if (!name.StartsWith(ResourceStrings.LookupString(33480))) {
                    Console.WriteLine(string.Format(ResourceStrings.LookupString(33327), name));
                    return null;
                }
                // Drops the first character of the name and lowercases the rest, so names that
                // differ only in case count as duplicates.
                name = name.Substring(1).ToLower();
                if (result.ContainsKey(name)) {
                    Console.WriteLine(string.Format(ResourceStrings.LookupString(33348), name));
                    return null;
                }
                result.Add(name, value);
            }
            return result;
        }
        private static int PrintTokens(Dictionary<string, string> arguments) {
            try {
                ParsedExpression expression = ExpressionParser.Parse(arguments[ResourceStrings.LookupString(33407)]);
                foreach (Token token in expression.Tokens) {
                    // Each token's text is cut from the source expression using its Position and
                    // Length.
                    Console.WriteLine(ResourceStrings.LookupString(33403), (token).ToString(), expression.Expression.Substring(token.Position, token.Length));
                }
            } catch (ExpressionException ex) {
                // Errors print in red, first the message and then the full exception text, and the
                // colour is reset before returning -1.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine((ex).Message);
                Console.WriteLine((ex).ToString());
                Console.ResetColor();
                return -1;
            }
            return 0;
        }
        private static int EvaluateExpression(Dictionary<string, string> arguments) {
            try {
                ParsedExpression expression = ExpressionParser.Parse(arguments[ResourceStrings.LookupString(33407)]);
                // The result's type code is printed beside its value.
                MisaLio.Common.TypedValue value = expression.Evaluate();
                Console.WriteLine(ResourceStrings.LookupString(33386), (value.TypeCode).ToString(), (value).ToString());
            } catch (ExpressionException ex) {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine((ex).Message);
                Console.WriteLine((ex).ToString());
                Console.ResetColor();
                return -1;
            }
            return 0;
        }
        static int Main(string[] args) {
            PrintBanner();
            Dictionary<string, string> arguments = ParseArguments(args);
            if (arguments != null) {
                if (arguments.ContainsKey(ResourceStrings.LookupString(33407))) {
                    // Evaluation runs when no mode was given or when the mode matches the evaluate
                    // text. A second known mode lists tokens, and any other mode falls through to
                    // usage.
                    if (!arguments.ContainsKey(ResourceStrings.LookupString(33482)) || arguments[ResourceStrings.LookupString(33482)].Equals(ResourceStrings.LookupString(33727))) {
                        return EvaluateExpression(arguments);
                    } else if (arguments[ResourceStrings.LookupString(33482)].Equals(ResourceStrings.LookupString(33702))) {
                        return PrintTokens(arguments);
                    } else {
                        Console.WriteLine(ResourceStrings.LookupString(33708));
                    }
                } else {
                    Console.WriteLine(ResourceStrings.LookupString(33665));
                }
            } else {
                // Null means ParseArguments has already printed its own error, and this adds a
                // general message before the usage text.
                Console.WriteLine(ResourceStrings.LookupString(33665));
            }
            PrintUsage();
            return -1;
        }
    }
}
