/*
 * Tracks the alarm client's progress through a fixed sequence of stages, from requesting priority
 * levels to receiving updates, one stage at a time.
 */
namespace MisaLio.Client.Alarm
{
	internal class AlarmStateHolder
	{
		private AlarmState _currentState;

		public AlarmState CurrentState
		{
			get { return _currentState; }
			set { _currentState = value; }
		}

		public void AdvanceState(AlarmState state)
		{
			lock(this)
			{
				// Only Initial or the stage right after the current one is accepted. For example,
				// from Stage3, AdvanceState(Stage4) applies but AdvanceState(Stage5) is ignored.
				if (state==AlarmState.Initial || (byte)state-1==(byte)CurrentState)
				{
					CurrentState=state;
				}
			}
		}

		public void RetreatState(AlarmState state)
		{
			lock(this)
			{
				// Works like AdvanceState in reverse: it accepts Stage8 or the stage just below
				// the current one.
				if (state==AlarmState.Stage8 || (byte)state+1==(byte)CurrentState)
				{
					CurrentState=state;
				}
			}
		}

		public enum AlarmState : byte
		{
			Initial = 0,
			Stage1 = 1,
			Stage2 = 2,
			Stage3 = 3,
			Stage4 = 4,
			Stage5 = 5,
			Stage6 = 6,
			Stage7 = 7,
			Stage8 = 8,
			RequestPriorityLevels = Initial,
			WaitingForPriorityLevels = Stage1,
			ApplyPriorityLevels = Stage2,
			RequestDefinitions = Stage3,
			WaitingForDefinitions = Stage4,
			DefinitionsReceived = Stage5,
			RequestUpdates = Stage6,
			WaitingForUpdates = Stage7,
			UpdatesReceived = Stage8,
		}
	}
}
