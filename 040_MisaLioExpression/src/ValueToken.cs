/*
 * Base for tokens carrying a TypedValue, left unset by the constructor.
 */
using MisaLio.Common;

namespace MisaLio.Expression {
	public abstract class ValueToken : Token {
		public TypedValue Value;

		public ValueToken(ValueTokenDefinition definition, int position, int length) : base(definition, position, length) {}
	}
}
