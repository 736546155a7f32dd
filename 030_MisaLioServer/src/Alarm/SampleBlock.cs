/*
 * Holds one sample's value, timestamp and phase with per-slot state and flag arrays sized by the
 * caller; every slot starts Unknown and unflagged.
 */
using System;
using MisaLio.Common;

namespace MisaLio.Server.Alarm
{
	/// <summary>
	/// Represents the state of an alarm source
	/// </summary>
	internal class SampleBlock
	{
		public double Value;
		public DateTime Timestamp;
		public AlarmPhase Source;
		public SlotState[] Slots;
		public bool[] Flags;

		public SampleBlock(int count)
		{
			Slots = new SlotState[count];
			Flags = new bool[count];

			for (int i = 0; i < Slots.Length; i++)
			{
				Slots[i] = SlotState.Unknown;
				Flags[i] = false;
			}
		}
	}
}
