/*
 * Keeps the latest known state of every alarm threshold, built from events received from the alarm
 * service. The map indexes states by alarm id and then by threshold index, creating entries on
 * first sight. It hands each event to the matching state, or to all of an alarm's states for a
 * fault. Each state folds the event into flag bits and can render them as text or turn its
 * identity into an ack signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MisaLio.Common.Dto.Alarm;

namespace MisaLio.Server.WsAlarmAgent
{
    /// <summary>
    /// Bit flags combined in AlarmState.State; for example, 3 means Active and Acked.
    /// </summary>
    public enum AlarmStates
    {
        Active = 1,
        Acked  = 2,
        Faulted = 4
    }

    // Status for one threshold. Threshold 0 is reaction 0, threshold 1 is reaction 1 etc.
    //
    // A threshold (reaction) can exist on many priority levels. . 
    // As a client you choose the source with highest prio level (highest severity) to save
    // as alarm state.

    public class AlarmState
    {
        public Guid GroupId;
        public Guid AlarmId;
        public int ThresholdIndex;
        public long EventId;
        public int Priority;
        /// <summary>
        /// AlarmStates flags OR-ed together; it starts at 0, which reads as Inactive.
        /// </summary>
        public int State;

        public string StateToString()
        {
            System.Text.StringBuilder sb = new StringBuilder();

            // The Active bit is always reported, either as Active or as Inactive; for example, 4
            // gives "Inactive, Faulted".
            if ((State & (int)AlarmStates.Active) > 0)
                sb.Append("Active");
            else
                sb.Append("Inactive");

            if ((State & (int)AlarmStates.Acked) > 0)
                sb.Append(", Acked");

            if ((State & (int)AlarmStates.Faulted) > 0)
                sb.Append(", Faulted");

            return sb.ToString();
        }

        public void FromEvent(AlarmEvent alarmEvent)
        {
            GroupId   = alarmEvent.GroupId;
            AlarmId   = alarmEvent.AlarmId;

            // Fault events carry no threshold index, so the stored one is kept; every other field
            // is overwritten, so the last event wins.
            if (alarmEvent.EventType != AlarmEventType.Faulted)
                ThresholdIndex = alarmEvent.ThresholdIndex;

            EventId   = alarmEvent.AlarmEventId;
            Priority  = alarmEvent.Priority;

            int state = State;
            // Event types without a case leave State unchanged.
            switch (alarmEvent.EventType)
            {
                // A new activation clears Acked and Faulted: 6 (Acked, Faulted) becomes 1.
                case AlarmEventType.Active:
                    State = (state | (int)AlarmStates.Active) & ~(int)AlarmStates.Faulted & ~(int)AlarmStates.Acked;
                    break;
                // Going inactive keeps Acked: 3 becomes 2.
                case AlarmEventType.Inactive:
                    State = state & ~(int)AlarmStates.Active & ~(int)AlarmStates.Faulted;
                    break;
                case AlarmEventType.Ack:
                    State = state | (int)AlarmStates.Acked;
                    break;
                case AlarmEventType.Faulted:
                    State = state | (int)AlarmStates.Faulted;
                    break;
            }
        }

        public AckSignal ToAckSignal()
        {
            AckSignal ackSignal = new AckSignal();
            ackSignal.AlarmId      = AlarmId;
            ackSignal.GroupId      = GroupId;
            // A non-negative EventId, including 0, goes to the primary field and a negative one to
            // the secondary field.
            if (EventId >= 0)
                ackSignal.PrimaryAckedAlarmEventId = EventId;
            else
                ackSignal.SecondaryAckedAlarmEventId  = EventId;

            ackSignal.ThresholdIndex = ThresholdIndex;
            
            return ackSignal;
        }
    }

    // Contains a combination of all the states we have saved from updates.
    //
    // First key: The Guid alarm ID.
    // Second key: The threshold index. In most cases 0 (for the reaction at index 0).
    // The client application should use states with highest severity, i.e. lowest priority number.

    public class AlarmStateMap : Dictionary<Guid, Dictionary<int, AlarmState>>, IEnumerable<AlarmState>
    {
        public void Save(AlarmEvent alarmEvent)
        {
            Dictionary<int, AlarmState> alarmThresholdStates;

            if (this.ContainsKey(alarmEvent.AlarmId))
                alarmThresholdStates = this[alarmEvent.AlarmId];
            else
            {
                alarmThresholdStates = new Dictionary<int,AlarmState>();
                Add(alarmEvent.AlarmId, alarmThresholdStates);
            }

            // If a fault is the first event for an alarm, no threshold state exists yet, so the
            // fault is recorded nowhere.
            if (alarmEvent.EventType == AlarmEventType.Faulted)
            {
                // Fault events are not qualified with a threshold index,
                // so all thresholds must be updated.

                foreach (AlarmState thresholdState in alarmThresholdStates.Values)
                    thresholdState.FromEvent(alarmEvent);
            }
            else
            {
                AlarmState alarmState;

                if (alarmThresholdStates.ContainsKey(alarmEvent.ThresholdIndex))
                    alarmState = alarmThresholdStates[alarmEvent.ThresholdIndex];
                else
                {
                    alarmState = new AlarmState();
                    alarmThresholdStates.Add(alarmEvent.ThresholdIndex, alarmState);
                }

                alarmState.FromEvent(alarmEvent);
            }
        }

        /// <summary>
        /// Hides the dictionary enumerator so that foreach over the map yields each threshold state
        /// directly.
        /// </summary>
        public new IEnumerator<AlarmState> GetEnumerator()
        {
            foreach (Dictionary<int, AlarmState> thresholdStatePerAlarm in Values)
                foreach (AlarmState alarmState in thresholdStatePerAlarm.Values)
                    yield return alarmState;
        }
    }
}
