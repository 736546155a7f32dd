/*
 * Holds one row of the alarm summary as a bindable object: each settable property stores its field
 * and raises PropertyChanged, and State also raises a change for Appearance, because the
 * appearance object holds the state bits that the grid reads. Priority is read-only here and comes
 * from the appearance object. UpdateAlarmDefinition copies the group description, the alarm
 * description and the delay from a definition list that it locks while reading, matching on
 * GroupId and AlarmId.
 */
using System;
using System.ComponentModel;
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Client.Alarm
{
	/// <summary>
	/// State and priority of an alarm summary row, as the grid's converters and the filters read them.
	/// State bits (AlarmStates): 1 active, 2 acked, 4 faulted, 8 delayed.
	/// </summary>
	public class AlarmSummaryItemAppearance
	{
		public int State { get; set; }
		public int Priority { get; set; }
		/// <summary>
		/// Each flag tests one bit of State, so several flags can be true together; for example,
		/// State 3 gives IsActive and IsAcked but not IsFaulted.
		/// </summary>
		public bool IsActive { get { return (State & 1) != 0; } }
		public bool IsAcked { get { return (State & 2) != 0; } }
		public bool IsFaulted { get { return (State & 4) != 0; } }
	}

	/// <summary>
	/// One row of the alarm summary: the state of one threshold of one alarm, built from its events.
	/// </summary>
	public class AlarmSummaryItem : INotifyPropertyChanged
	{
		/// <summary>
		/// Readonly, so bindings to Appearance always see the same object, and every write to State
		/// goes through to it.
		/// </summary>
		private readonly AlarmSummaryItemAppearance _appearance = new AlarmSummaryItemAppearance();
		private byte _delay;
		private DateTime _ackTime, _updateTime, _activeTime, _inactiveTime, _faultTime;
		private string _ackMessage, _activeMessage, _faultMessage, _ackedBy, _alarmDescription, _groupDescription;
		private double _activeValue, _inactiveValue;

		public event PropertyChangedEventHandler PropertyChanged;

		public AlarmSummaryItemAppearance Appearance { get { return _appearance; } }
		/// <summary>
		/// Appearance is raised as well so that bindings reading through the appearance object
		/// re-evaluate, since the object reference itself never changes.
		/// </summary>
		public int State { get { return _appearance.State; } set { _appearance.State = value; OnPropertyChanged("State"); OnPropertyChanged("Appearance"); } }
		public int Priority { get { return _appearance.Priority; } }
		public byte Delay { get { return _delay; } set { _delay = value; OnPropertyChanged("Delay"); } }
		public DateTime AckTime { get { return _ackTime; } set { _ackTime = value; OnPropertyChanged("AckTime"); } }
		public DateTime UpdateTime { get { return _updateTime; } set { _updateTime = value; OnPropertyChanged("UpdateTime"); } }
		public DateTime ActiveTime { get { return _activeTime; } set { _activeTime = value; OnPropertyChanged("ActiveTime"); } }
		public DateTime InactiveTime { get { return _inactiveTime; } set { _inactiveTime = value; OnPropertyChanged("InactiveTime"); } }
		public DateTime FaultTime { get { return _faultTime; } set { _faultTime = value; OnPropertyChanged("FaultTime"); } }
		public string AckMessage { get { return _ackMessage; } set { _ackMessage = value; OnPropertyChanged("AckMessage"); } }
		public string ActiveMessage { get { return _activeMessage; } set { _activeMessage = value; OnPropertyChanged("ActiveMessage"); } }
		public string FaultMessage { get { return _faultMessage; } set { _faultMessage = value; OnPropertyChanged("FaultMessage"); } }
		public string AckedBy { get { return _ackedBy; } set { _ackedBy = value; OnPropertyChanged("AckedBy"); } }
		public double ActiveValue { get { return _activeValue; } set { _activeValue = value; OnPropertyChanged("ActiveValue"); } }
		public double InactiveValue { get { return _inactiveValue; } set { _inactiveValue = value; OnPropertyChanged("InactiveValue"); } }
		public string AlarmDescription { get { return _alarmDescription; } set { _alarmDescription = value; OnPropertyChanged("AlarmDescription"); } }
		public string GroupDescription { get { return _groupDescription; } set { _groupDescription = value; OnPropertyChanged("GroupDescription"); } }
		public long PrimaryActiveEventId { get; set; }
		public long SecondaryActiveEventId { get; set; }
		public int ThresholdIndex { get; set; }
		public Guid AlarmId { get; set; }
		public Guid GroupId { get; set; }

		/// <summary>
		/// Takes the group's and the alarm's description and the alarm's delay from their definitions.
		/// </summary>
		public void UpdateAlarmDefinition(GroupDefinitionItemList definitions)
		{
			// Locks the list object itself, so the walk is guarded only against writers that also
			// lock on this list.
			lock (definitions)
			{
				foreach (GroupDefinitionItem group in definitions)
				{
					if (group.GroupId != GroupId)
					{
						continue;
					}

					// If several groups carry this GroupId, or several alarms carry this AlarmId,
					// the last match wins; if none match, the current values stay.
					GroupDescription = group.Description;
					foreach (AlarmDefinitionItem alarm in group.AlarmDefinitions)
					{
						if (alarm.Id == AlarmId)
						{
							AlarmDescription = alarm.Description;
							// Each setter raises PropertyChanged even when the value is unchanged.
							Delay = alarm.Delay;
						}
					}
				}
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			// Checks for subscribers first, because invoking a null event would throw.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
