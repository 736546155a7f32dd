using System;
using MisaLio.Common;

namespace MisaLio.Server.Alarm
{
	/// <summary>
	/// Represents a variable that has an instance in the deployment
	/// </summary>
	internal class DeploymentVariable : VariableBase
	{
		public DeploymentVariable(DeploymentVariableDefinition dvar)
		{
			if (string.IsNullOrEmpty(dvar.Name))
				throw new ArgumentNullException("dvar.Name");

			this.variableName = dvar.Name;

			var typeCode = TypedValue.ResolveTypeCode(dvar.TypeCodeName);
			this.variableValue = TypedValue.FromString(typeCode, dvar.StringValue);
		}
	}
}
