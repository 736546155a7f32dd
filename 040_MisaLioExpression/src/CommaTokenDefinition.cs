/*
 * Marks comma tokens by passing TokenClasses.Comma and the mask to the base.
 */
namespace MisaLio.Expression {
	public sealed class CommaTokenDefinition : OperationTokenDefinition {
		public CommaTokenDefinition(string mask) : base(TokenClasses.Comma, mask) {}
	}
}
