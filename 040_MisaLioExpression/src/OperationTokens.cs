/*
 * Token classes for operations, each of whose constructors only forwards its definition, position
 * and length to Token; each constructor's definition parameter type ties a token kind to its
 * matching definition kind.
 */
namespace MisaLio.Expression {
	public abstract class OperationToken : Token {
		public OperationToken(OperationTokenDefinition definition, int position, int length) : base(definition, position, length) {}
	}

	/// <summary>
	/// Abstract, so a function token must be created as a subclass, here builtin or custom.
	/// </summary>
	public abstract class FunctionToken : OperationToken {
		public FunctionToken(FunctionTokenDefinition definition, int position, int length) : base(definition, position, length) {}
	}

	public sealed class BuiltinFunctionToken : FunctionToken {
		public BuiltinFunctionToken(BuiltinFunctionTokenDefinition definition, int position, int length) : base(definition, position, length) {}
	}

	public sealed class CustomFunctionToken : FunctionToken {
		public CustomFunctionToken(CustomFunctionTokenDefinition definition, int position, int length) : base(definition, position, length) {}
	}

	public class OperatorToken : OperationToken {
		/// <summary>
		/// Not set by the constructor, so null until assigned.
		/// </summary>
		public System.TypeCode[] ActualParameterTypes;
		/// <summary>
		/// Defaults to TypeCode.Empty until assigned.
		/// </summary>
		public System.TypeCode ActualReturnType;

		public OperatorToken(OperatorTokenDefinition definition, int position, int length) : base(definition, position, length) {}
	}

	public class ParenthesisToken : OperationToken {
		public ParenthesisToken(ParenthesisTokenDefinition definition, int position, int length) : base(definition, position, length) {}
	}

	public class CommaToken : OperationToken {
		public CommaToken(CommaTokenDefinition definition, int position, int length) : base(definition, position, length) {}
	}
}
