/*
 * Describes the pieces a formula parser works with: definitions that describe each kind of token,
 * tokens that record where one was found, and errors that point into the source text. Each
 * definition pairs a TokenClasses value with a mask showing where the token sits, and a
 * Precedences value that the derived constructors fill in by kind. Tokens hold a reference to
 * their definition plus a position and length in the expression, and constant tokens also carry
 * their parsed value as a TypedValue. ExpressionException keeps the expression and a span so its
 * text can quote the part that failed.
 */
using System;

using MisaLio.Common;

namespace MisaLio.Expression
{

   /// <summary>
   /// Because this derives from ArgumentNullException, catch blocks for ArgumentNullException or
   /// ArgumentException also catch it.
   /// </summary>
   public class UninitializedVariableException : ArgumentNullException
   {
      public UninitializedVariableException(String message)
         : base(null, message)
      {
      }
   }

   public class ExpressionException : Exception
   {
      /// <summary>
      /// These private fields are read only by ToString; nothing else exposes them.
      /// </summary>
      String Expression;
      int Position, Length;

      /// <summary>
      /// Position and length index into expression, and ToString relies on them. Expression must be
      /// non-null and position + length must not exceed its length, or Substring throws when the
      /// error is printed.
      /// </summary>
      public ExpressionException(String message, String expression, int position, int length)
         : base(message)
      {
         this.Expression = expression;
         this.Position = position;
         this.Length = length;
      }

      /// <summary>
      /// Same as the constructor above, but keeps the underlying failure, so base.ToString also
      /// prints the inner exception.
      /// </summary>
      public ExpressionException(String message, String expression, int position, int length, Exception innerException)
         : base(message, innerException)
      {
         this.Expression = expression;
         this.Position = position;
         this.Length = length;
      }

      public override string ToString()
      {
         // For expression "1 + x" with position 4 and length 1 this yields Error at position 4:
         // "x", followed by the type, message and stack trace from base.ToString.
         return String.Format("Error at position {0}: \"{1}\".\r\n{2}", Position, Expression.Substring(Position, Length), base.ToString());
      }
   }

   //the class representing the token definition
   public abstract class TokenDefinition
   {
      //token class
      public TokenClasses TokenClass;
      //the token mask. the '_' character represents the position of the token
      //for example "_+" means the operator '+'
      public String TokenMask;
      //the presedence od the token. used to resolve the ambiguity of expressions
      public Precedences Precedence;

      /// <summary>
      /// Precedence is left at its default here, and each derived constructor assigns it.
      /// OperationTokenDefinition sets none itself, so its subclasses must.
      /// </summary>
      protected TokenDefinition(TokenClasses tokenClass, String tokenMask)
      {
         this.TokenClass = tokenClass;
         this.TokenMask = tokenMask;
      }
   }

   //the class repesenting an internal-type token definition 
   //which represents the value on the stacks
   public abstract class ValueTokenDefinition : TokenDefinition
   {
      public ValueTokenDefinition(TokenClasses tokenClass, String mask)
         : base(tokenClass, mask)
      {
         // Every constant and variable definition shares ValuePrecedence, so values are never
         // ranked against one another.
         this.Precedence = Precedences.ValuePrecedence;
      }
   }

   //the class repesenting a constant token definition 
   public abstract class ConstantTokenDefinition : ValueTokenDefinition
   {
      /// <summary>
      /// Lets the engine learn a constant's runtime type without testing which subclass it has.
      /// Each sealed subclass pairs one TokenClasses value with one TypeCode, e.g. Int32Constant
      /// with Int32.
      /// </summary>
      public abstract TypeCode ConstantType 
      { 
         get;
      }

      public ConstantTokenDefinition(TokenClasses tokenClass, String mask)
         : base(tokenClass, mask)
      {
      }
   }

   //the class repesenting a string-type constant token definition 
   public sealed class StringTokenDefinition : ConstantTokenDefinition
   {
      public StringTokenDefinition(String mask)
         : base(TokenClasses.StringConstant, mask)
      {
      }

      public override TypeCode ConstantType
      {
         get { return TypeCode.String; }
      }
   }

   //the class repesenting a Int32-type constant token definition 
   public sealed class Int32TokenDefinition : ConstantTokenDefinition
   {
      public Int32TokenDefinition(String mask)
         : base(TokenClasses.Int32Constant, mask)
      {
      }

      public override TypeCode ConstantType
      {
         get { return TypeCode.Int32; }
      }
   }

   //the class repesenting a double-type constant token definition 
   public sealed class DoubleTokenDefinition : ConstantTokenDefinition
   {
      public DoubleTokenDefinition(String mask)
         : base(TokenClasses.DoubleConstant, mask)
      {
      }

      public override TypeCode ConstantType
      {
         get { return TypeCode.Double; }
      }
   }

   //the class repesenting a bool-type constant token definition 
   public sealed class BoolTokenDefinition : ConstantTokenDefinition
   {
      public BoolTokenDefinition(String mask)
         : base(TokenClasses.BoolConstant, mask)
      {
      }

      public override TypeCode ConstantType
      {
         get { return TypeCode.Boolean; }
      }
   }

   //the class repesenting a variable token definition 
   public sealed class VariableTokenDefinition : ValueTokenDefinition
   {
      /// <summary>
      /// The definition carries no type. A variable's TypeCode is stored on each VariableToken
      /// instead.
      /// </summary>
      public VariableTokenDefinition(String mask)
         : base(TokenClasses.Variable, mask)
      {
      }
   }

   //the class repesenting an operation token definition 
   public abstract class OperationTokenDefinition : TokenDefinition
   {
      public OperationTokenDefinition(TokenClasses tokenClass, String mask)
         : base(tokenClass, mask)
      {
      }
   }

   //the class repesenting an function token definition 
   public abstract class FunctionTokenDefinition : OperationTokenDefinition
   {
      //the function identifier
      public Functions Function;
      //the return type of the function
      public TypeCode ReturnType;
      //the prarameter types of the function
      public TypeCode[] ParameterTypes;

      /// <summary>
      /// The parameterTypes array is stored by reference, not copied, so changing it later also
      /// changes this definition. All functions get FunctionPrecedence, whatever their mask.
      /// </summary>
      public FunctionTokenDefinition(String mask, Functions function, TypeCode returnType, TypeCode[] parameterTypes)
         : base(TokenClasses.Function, mask)
      {
         this.Function = function;
         this.ReturnType = returnType;
         this.ParameterTypes = parameterTypes;
         this.Precedence = Precedences.FunctionPrecedence;
      }
   }

   //the class repesenting an builltin function token definition 
   public sealed class BuiltinFunctionTokenDefinition : FunctionTokenDefinition
   {
      public BuiltinFunctionTokenDefinition(String mask, Functions function, TypeCode returnType, params TypeCode[] parameterTypes)
         : base(mask, function, returnType, parameterTypes)
      {
      }
   }

   public abstract class CustomFunctionTokenDefinition : FunctionTokenDefinition
   {
      //the implementation of the function
      public CustomFunctionHandler Implementation;

      /// <summary>
      /// Function is always set to Functions.Custom, so custom functions are told apart from one
      /// another by their mask and Implementation, not by the Function field.
      /// </summary>
      public CustomFunctionTokenDefinition(String mask, TypeCode returnType, TypeCode[] parameterTypes, CustomFunctionHandler implementation)
         : base(mask, Functions.Custom, returnType, parameterTypes)
      {
         this.Implementation = implementation;
      }
   }

   //the class representing an operator token definition
   public abstract class OperatorTokenDefinition : OperationTokenDefinition
   {
      //the operator identifier
      public Operators Operator;

      /// <summary>
      /// Unlike the other kinds, an operator's precedence comes from the caller, so each operator
      /// can be ranked separately against the rest.
      /// </summary>
      public OperatorTokenDefinition(String mask, Operators op, Precedences precedence)
         : base(TokenClasses.Operator, mask)
      {
         this.Operator = op;
         this.Precedence = precedence;
      }
   }

   //the class representing an binary operator token definition
   public sealed class BinaryOperatorTokenDefinition : OperatorTokenDefinition
   {
      public BinaryOperatorTokenDefinition(String mask, Operators op, Precedences precedence)
         : base(mask, op, precedence)
      {
      }

      /// <summary>
      /// Returns true only for the two logical and six comparison operators listed; any other
      /// operator gives false. For example, Operators.LessEqual returns true.
      /// </summary>
      public bool IsBoolean()
      {
         return Operator == Operators.And || Operator == Operators.Or
                 || Operator == Operators.Equal || Operator == Operators.NotEqual
                 || Operator == Operators.Greater || Operator == Operators.GreaterEqual
                 || Operator == Operators.Less || Operator == Operators.LessEqual;
      }
   }

   //the class representing an parenthesis token definition
   public sealed class ParenthesisTokenDefinition : OperationTokenDefinition
   {
      //the parenthesis identifier
      public Parenthesis Parenthesis;

      public ParenthesisTokenDefinition(String mask, Parenthesis parenthesis)
         : base(TokenClasses.Parenthesis, mask)
      {
         this.Parenthesis = parenthesis;
         // Both opening and closing parentheses share ParenthesisPrecedence, whatever their
         // Parenthesis value.
         this.Precedence = Precedences.ParenthesisPrecedence;
      }
   }

   //the class representing an token of the definition
   //the base class of tokens
   public abstract class Token
   {
      //the definition
      public TokenDefinition Definition;
      //the location of the token in the source expression
      public int Position;
      /// <summary>
      /// Length counts characters from Position in the source, the same convention
      /// ExpressionException uses.
      /// </summary>
      public int Length;

      /// <summary>
      /// Position and length have the same meaning as ExpressionException's span, so a failing
      /// token's fields can be passed to that exception directly.
      /// </summary>
      protected Token(TokenDefinition definition, int position, int length)
      {
         this.Definition = definition;
         this.Position = position;
         this.Length = length;
      }

      public override string ToString()
      {
         // Prints the token class and span but not the value. A null Definition makes this throw.
         return String.Format("Class: {0}, Position:{1}, Length:{2}", Definition.TokenClass, Position, Length);
      }
   }

   //the class representing an string constant token.
   //used in the expression handler to hold string constant value
   public class StringConstantToken : ValueToken
   {
      public StringConstantToken(StringTokenDefinition definition, String value, int position, int length)
         : base(definition, position, length)
      {
         // Stores the already-parsed value by wrapping it in a TypedValue and assigning it to the
         // inherited Value. The text has been converted before this constructor runs.
         this.Value = new TypedValue(value);
      }
   }

   //the class representing an Int32 constant token.
   //used in the expression handler to hold Int32 constant value
   public class Int32ConstantToken : ValueToken
   {
      public Int32ConstantToken(Int32TokenDefinition definition, Int32 value, int position, int length)
         : base(definition, position, length)
      {
         // The value arrives as an Int32 already, so the text was parsed before this point.
         this.Value = new TypedValue(value);
      }
   }

   //the class representing an double constant token.
   //used in the expression handler to hold double constant value
   public class DoubleConstantToken : ValueToken
   {
      public DoubleConstantToken(DoubleTokenDefinition definition, Double value, int position, int length)
         : base(definition, position, length)
      {
         // The Double is wrapped as given; no rounding or range check happens here.
         this.Value = new TypedValue(value);
      }
   }

   //the class representing an bool constnat token.
   //used in the expression handler to hold bool constant value
   public class BoolConstantToken : ValueToken
   {
      public BoolConstantToken(BoolTokenDefinition definition, Boolean value, int position, int length)
         : base(definition, position, length)
      {
         // The Boolean is wrapped as given; mapping from text to true or false happens before this
         // constructor runs.
         this.Value = new TypedValue(value);
      }
   }

   public class VariableToken : ValueToken
   {
      //the name of the variable
      public String Name;
      //the type of the variable
      public TypeCode Type;

      /// <summary>
      /// Unlike the constant tokens, this constructor does not assign Value. Only the name and
      /// declared TypeCode are recorded, for resolving the variable later.
      /// </summary>
      public VariableToken(VariableTokenDefinition definition, String name, TypeCode type, int position, int length)
         : base(definition, position, length)
      {
         Name = name;
         Type = type;
      }
   }
}
