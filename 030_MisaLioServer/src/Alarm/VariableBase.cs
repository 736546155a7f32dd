/*
 * Keeps a variable's name and typed value in public fields and exposes both through IVariable's
 * explicitly implemented getters, which have no setters.
 */
using MisaLio.Common;
using MisaLio.Expression;

namespace MisaLio.Server.Alarm
{
	/// <summary>
	/// Abstract class that implements IVariable
	/// </summary>
	internal abstract class VariableBase : IVariable
	{
		public string variableName;
		public TypedValue variableValue;

		string IVariable.VariableName
		{
			get { return variableName; }
		}

		TypedValue IVariable.VariableValue
		{
			get { return variableValue; }
		}
	}
}
