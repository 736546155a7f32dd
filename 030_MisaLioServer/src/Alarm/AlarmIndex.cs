/*
 * Pairs a name with a lookup of alarm evaluators keyed by item id.
 */
using System;
using System.Collections.Generic;

namespace MisaLio.Server.Alarm
{
	internal class AlarmIndex
	{
		public string name;
		public Dictionary<Guid, AlarmEvaluator> ByItemId;
	}
}
