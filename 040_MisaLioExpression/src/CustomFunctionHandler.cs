/*
 * Defines the shape of user-supplied functions: an array of typed arguments goes in and one typed
 * result comes out.
 */
using MisaLio.Common;

namespace MisaLio.Expression
{
	public delegate TypedValue CustomFunctionHandler(TypedValue[] parameters);
}
