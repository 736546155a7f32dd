/*
 * Adds nothing to OperatorTokenDefinition; mask, operator and precedence pass straight through.
 */
namespace MisaLio.Expression {
	public sealed class UnaryOperatorTokenDefinition : OperatorTokenDefinition {
		public UnaryOperatorTokenDefinition(string mask, Operators op, Precedences precedence) : base(mask, op, precedence) {}
	}
}
