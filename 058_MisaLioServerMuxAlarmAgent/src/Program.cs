/*
 * Loads the alarm definitions and priority levels for a fixed set of groups once and turns each
 * into a lookup dictionary. It then polls the multiplexer every half second for alarm events. Each
 * event is saved into an AlarmStateMap, which keeps one AlarmState per alarm and threshold, and is
 * printed with its priority name. Key presses between polls read that shared map: A turns every
 * stored state into an ack signal sent back through the multiplexer, V prints each state with its
 * alarm description, and Esc ends the loop. The same configurator and group ID string are passed
 * to every multiplexer call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using MisaLio.Common.Dto.Alarm;
using MisaLio.Server.Alarm;


namespace MisaLio.Server.MuxAlarmAgent
{
    class Program
    {
        static void Main(string[] args)
        {
            // Initialize a Multiplexor instance
            Multiplexor mux = new Multiplexor();
            IConfigurator configurator = new SimpleConfigurator();

            // Retrieve a list of alarm definitions by group
            string groupIds = "4709B095-BBB6-4e48-97B8-AF15C5F19DD6"
                                + ";" + "F74B86BF-F4D1-4c2c-AFE0-EDF058BF842F"
                                + ";" + "CB48355D-39DE-4d24-A1A0-ABBB38559CD3"
                                + ";" + "24631771-9D67-42eb-8F25-482ADC991316"
                                + ";" + "BA29D595-8688-4f30-81A0-09AB7513CA82"
                                + ";" + "0A967CC1-215E-435b-AE5C-177A77A6DD24"
                                + ";" + "2410463A-00DF-4fa6-B18C-64B6E9AB6FBA";
            byte[] groupbBuffer = null;
            // The out buffer receives serialized group definitions for the semicolon-separated
            // groupIds, and the same string also selects the groups polled in the loop below.
            mux.GetAlarmDefinitions(groupIds, out groupbBuffer, configurator);

            // Convert alarm group definitions to GroupDefinitionItemList DTO
            GroupDefinitionItemList groupDefinitions = new GroupDefinitionItemList();
            groupDefinitions.Deserialize(groupbBuffer);
            // Build alarm ID to description dictionary for easy lookup later
            Dictionary<Guid, string> alarmIdtoDescriptionMap = new Dictionary<Guid, string>();
            foreach (GroupDefinitionItem groupDefinition in groupDefinitions)
            {
                foreach (AlarmDefinitionItem alarmDefinition in groupDefinition.AlarmDefinitions)
                {
                    // Add throws ArgumentException if the same alarm ID appears twice across the
                    // loaded groups, so each alarm must be defined only once.
                    alarmIdtoDescriptionMap.Add(alarmDefinition.Id, alarmDefinition.Description);
                }
            }

            // Retrieve a list of priority levels
            Dictionary<int, string> priorityIdToLevelMap = new Dictionary<int, string>();
            byte[] levelBuffer = null;
            mux.GetPriorityConfiguration(out levelBuffer, configurator);
            PriorityLevelItemList priorityLevels = new PriorityLevelItemList();
            priorityLevels.Deserialize(levelBuffer);

            // Build priority level dictionary for easy lookup later
            foreach (PriorityLevelItem priorityLevel in priorityLevels)
            {
                // The map is keyed by the numeric priority value carried on each event, and a
                // duplicate value makes Add throw.
                priorityIdToLevelMap.Add(priorityLevel.Value, priorityLevel.Name);
            }

            // save some state, so we can send Ack signals later on
            AlarmStateMap alarmStateMap = new AlarmStateMap();

            //
            // Poll for alarm updates until user presses "Esc" to quit.
            //
            byte[] streamState = null;
            // This is set whenever output was written, so the prompt is repeated after events or
            // key actions but not on every idle poll.
            bool showpromt = true;
            for (; ; )
            {
                if (showpromt)
                {
                    Console.WriteLine("---------------------------------------------- Querying for updates... " +
                        "Press 'Esc' to quit, 'A' to ack alarms, 'V' to view alarm states.");
                    showpromt = false;
                }

                byte[] updateBuffer = null;
                // streamState starts null and is passed by ref, so whatever this call writes back
                // is handed to the next poll.
                mux.GetUpdates(groupIds, out updateBuffer, ref streamState, configurator);
                AlarmEventList updatedList = new AlarmEventList();
                updatedList.Deserialize(updateBuffer);

                foreach (AlarmEvent alarmEvent in updatedList)
                {
                    // State is saved before printing, so an A or V press handled later in this
                    // same iteration already sees these events.
                    alarmStateMap.Save(alarmEvent);
                    // Every event priority must exist in the priority configuration, otherwise the
                    // indexer throws KeyNotFoundException and ends the program.
                    Console.WriteLine("{0} Event: {1}, threshold {2}, priority {3}: {4}",
                        alarmEvent.AlarmId,
                        alarmEvent.EventType.ToString(),
                        alarmEvent.ThresholdIndex,
                        priorityIdToLevelMap[alarmEvent.Priority],
                        alarmEvent.Message);

                    showpromt = true;
                }

                // sleep for a while
                Thread.Sleep(500);

                // check if user pressed the keyboard.
                if (Console.KeyAvailable)
                {
                    // KeyAvailable is checked first, so this read never blocks polling; at most
                    // one key is handled per iteration, after the half-second sleep.
                    ConsoleKeyInfo keyInfo = Console.ReadKey();
                    if (keyInfo.Key == ConsoleKey.Escape)
                    {
                        break;
                    }
                    else if (keyInfo.Key == ConsoleKey.A)
                    {
                        Console.WriteLine("---------------------------------------------- Sending acks... ");
                        AckSignalList list = new AckSignalList();
                        // Every stored threshold state is acked, whether or not it is already
                        // acked, and with an empty map an empty list is still sent.
                        foreach (AlarmState state in alarmStateMap)
                        {
                            list.Add(state.ToAckSignal());
                        }
                        mux.Ack(list.Serialize(), "User pressed A in Mux Alarm Agent Demo", "MuxAlarmAgent", configurator);
                        showpromt = true;
                    }
                    else if (keyInfo.Key == ConsoleKey.V)
                    {
                        Console.WriteLine("---------------------------------------------- Alarm status: ");
                        foreach (AlarmState state in alarmStateMap)
                        {
                            // The description lookup throws KeyNotFoundException for an alarm that
                            // reported events but was not among the loaded definitions.
                            Console.WriteLine("{0}({1}) threshold {2}: {3}",
                                alarmIdtoDescriptionMap[state.AlarmId],
                                state.AlarmId,
                                state.ThresholdIndex,
                                state.StateToString());
                        }
                        showpromt = true;
                    }
                }
                // else loops back & sleeps 
            }
        }
    }

    /// <summary>
    /// Holds the latest known state of one threshold of one alarm, built up from successive events,
    /// with State holding AlarmStates bits.
    /// </summary>
    public class AlarmState
    {
        public Guid GroupId;
        public Guid AlarmId;
        public int ThresholdIndex;
        public long EventId;
        public int Priority;
        public int State;

        /// <summary>
        /// Builds the text from the State bits: State 3 (Active and Acked) gives "Active, Acked",
        /// and State 4 (Faulted alone) gives "Inactive, Faulted".
        /// </summary>
        public string StateToString()
        {
            StringBuilder builder = new StringBuilder();
            if ((State & (int)AlarmStates.Active) != 0)
            {
                builder.Append("Active");
            }
            else
            {
                builder.Append("Inactive");
            }

            if ((State & (int)AlarmStates.Acked) != 0)
            {
                builder.Append(", Acked");
            }

            if ((State & (int)AlarmStates.Faulted) != 0)
            {
                builder.Append(", Faulted");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Copies identifiers, event ID and priority from every event, including unrecognized event
        /// types, then derives State from the previous State bits, so bits accumulate across
        /// events.
        /// </summary>
        public void FromEvent(AlarmEvent alarmEvent)
        {
            GroupId = alarmEvent.GroupId;
            AlarmId = alarmEvent.AlarmId;

            // Special case for the "Faulted" event: there is no threshold, so keep the old value.
            if( alarmEvent.EventType != AlarmEventType.Faulted )
                ThresholdIndex = alarmEvent.ThresholdIndex;

            // One Faulted event is applied to every threshold of an alarm, so leaving
            // ThresholdIndex untouched above keeps each state's index equal to its key in the map.
            EventId = alarmEvent.AlarmEventId;
            Priority = alarmEvent.Priority;
            int oldState = State;
            switch (alarmEvent.EventType)
            {
                // Acked and Faulted only add their own bit and leave the other bits as they were.
                case AlarmEventType.Ack:
                    State = oldState | (int)AlarmStates.Acked;
                    break;
                case AlarmEventType.Active:
                    State = (oldState | (int)AlarmStates.Active) & ~(int)AlarmStates.Faulted & ~(int)AlarmStates.Acked;
                    break;
                case AlarmEventType.Faulted:
                    State = oldState | (int)AlarmStates.Faulted;
                    break;
                case AlarmEventType.Inactive:
                    State = oldState & ~(int)AlarmStates.Active & ~(int)AlarmStates.Faulted;
                    break;
                default:
                    // ignore
                    break;
            }
        }

        /// <summary>
        /// Builds an ack for this threshold from the last event seen: a non-negative EventId goes
        /// into PrimaryAckedAlarmEventId and a negative one into SecondaryAckedAlarmEventId, so
        /// only one of the two is set here.
        /// </summary>
        public AckSignal ToAckSignal()
        {
            AckSignal signal = new AckSignal();
            signal.AlarmId = AlarmId;
            signal.GroupId = GroupId;
            if (EventId >= 0)
            {
                signal.PrimaryAckedAlarmEventId = EventId;
            }
            else
            {
                signal.SecondaryAckedAlarmEventId = EventId;
            }

            signal.ThresholdIndex = ThresholdIndex;

            return signal;
        }
    }

    /// <summary>
    /// This is a two-level map from alarm ID to threshold index to AlarmState. Its own
    /// GetEnumerator hides the dictionary's, so foreach over the map yields AlarmState values
    /// rather than key/value pairs.
    /// </summary>
    public class AlarmStateMap : Dictionary<Guid, Dictionary<int, AlarmState>>, IEnumerable<AlarmState>
    {
        /// <summary>
        /// Finds or creates the alarm's threshold map, then updates one threshold, or all of them
        /// for a Faulted event.
        /// </summary>
        public void Save(AlarmEvent alarmEvent)
        {
            Dictionary<int, AlarmState> threshold_map;
            if (ContainsKey(alarmEvent.AlarmId))
            {
                threshold_map = this[alarmEvent.AlarmId];
            }
            else
            {
                threshold_map = new Dictionary<int, AlarmState>();
                Add(alarmEvent.AlarmId, threshold_map);
            }

            // Special case for the "Faulted" event: there is no threshold, so pass it to all.
            if (alarmEvent.EventType == AlarmEventType.Faulted)
            {
                // A Faulted event for an alarm with no stored thresholds changes nothing and
                // leaves only an empty threshold map behind.
                foreach (AlarmState item in threshold_map.Values)
                {
                    item.FromEvent(alarmEvent);
                }
            }
            else
            {
                AlarmState alarm_state;
                if (threshold_map.ContainsKey(alarmEvent.ThresholdIndex))
                {
                    alarm_state = threshold_map[alarmEvent.ThresholdIndex];
                }
                else
                {
                    // The first event for a threshold starts from State 0, so an Acked event, for
                    // example, sets State to 2.
                    alarm_state = new AlarmState();
                    threshold_map.Add(alarmEvent.ThresholdIndex, alarm_state);
                }
                alarm_state.FromEvent(alarmEvent);
            }
        }

        public IEnumerator<AlarmState> GetEnumerator()
        {
            // Yields the alarms in the outer dictionary's order and each alarm's thresholds in
            // turn; iteration is lazy, so changing the map while iterating throws
            // InvalidOperationException.
            foreach (Dictionary<int, AlarmState> threshold_map in this.Values)
            {
                foreach (AlarmState alarm_state in threshold_map.Values)
                {
                    yield return alarm_state;
                }
            }
        }
    }


    /// <summary>
    /// These bit flags are combined in AlarmState.State, and because each value is a separate bit
    /// any mix can be stored; for example, 5 means Active and Faulted.
    /// </summary>
    public enum AlarmStates
    {
        Active = 1,
        Acked = 2,
        Faulted = 4
    }
}
