using System;
using System.Collections.Generic;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;

namespace MisaLio.Server.Alarm
{
	/// <summary>
	/// Represents a variable that can participate in an arithmatic, relational or boolean operation
	/// </summary>
	internal class AlarmSubscription : VariableBase
	{
		public List<Guid> itemIds;
		public LiveDataRequestItem request;
		public ItemStatusCode statusCode;

		public bool HasActiveStatus
		{
			get
			{
				return (statusCode == ItemStatusCode.Ok || statusCode == ItemStatusCode.BadPending);
			}
		}
	}
}
