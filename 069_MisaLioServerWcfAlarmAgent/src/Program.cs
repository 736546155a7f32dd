/*
 * Opens a WCF channel to an alarm server, loads alarm descriptions and priority names once, and
 * then polls for events in an endless loop. Each event is saved into an AlarmStateMap and printed.
 * That same map later drives the ack request and the status listing. The nextUpdate cursor goes by
 * reference on every poll so that the server can move it forward.
 */
namespace MisaLio.Server.WcfAlarmAgent {
    
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading;
    using MisaLio.Common.Dto.Alarm;
    using MisaLio.Server.Alarm;

    class Program {
        static void Main(string[] args) {
            // Semicolon-separated group IDs, sent both for the definitions and on every poll.
            string groupIds =
                "4709B095-BBB6-4e48-97B8-AF15C5F19DD6;F74B86BF-F4D1-4c2c-AFE0-EDF058BF842F;CB48355D-39DE-4d24-A1A0-ABBB38559CD3;" +
                "24631771-9D67-42eb-8F25-482ADC991316;BA29D595-8688-4f30-81A0-09AB7513CA82;0A967CC1-215E-435b-AE5C-177A77A6DD24;" +
                "2410463A-00DF-4fa6-B18C-64B6E9AB6FBA";

            // The endpoint named "defaultAlarmServer" is read from the application configuration.
            ChannelFactory<IAlarmServer> alarmServerFactory =
                new ChannelFactory<IAlarmServer>("defaultAlarmServer");
            IAlarmServer alarmServerProxy = alarmServerFactory.CreateChannel();

            // Fetch the aggregate alarm definitions for the given group IDs.
            byte[] dfns = alarmServerProxy.GetAlarmDefinitions(groupIds);

            var apg = new GroupDefinitionItemList();
            apg.Deserialize(dfns);

            // Make a map of alarm ID to description.
            Dictionary<Guid, string> alarmDescriptions = new Dictionary<Guid, string>();
            foreach (var gdi in apg) {
                foreach (var adi in gdi.AlarmDefinitions) {
                    // Dictionary.Add throws on a duplicate, so each alarm ID may appear only once
                    // across all groups.
                    alarmDescriptions.Add(adi.Id, adi.Description);
                }
            }

            // Fetch the priority configuration so that we can display the priority names.
            byte[] priorityBytes = alarmServerProxy.GetPriorityConfiguration();
            PriorityLevelItemList priorities = new PriorityLevelItemList();
            priorities.Deserialize(priorityBytes);

            // Make a map of priority to priority name.
            Dictionary<int, string> priorityMap = new Dictionary<int, string>();
            foreach (PriorityLevelItem pli in priorities) {
                // Priority values must be unique too; printing an event looks up its priority here
                // and throws if it is absent.
                priorityMap.Add(pli.Value, pli.Name);
            }

            // Zero for the first poll; GetUpdates may rewrite it, and the new value goes out on
            // the next call.
            long nextUpdate = 0;
            AlarmStateMap alarmStates = new AlarmStateMap();
            // The banner is printed at start and again only after output or a command, so idle
            // polls stay silent.
            bool prompt = true;

            while (true) {
                if (prompt) {
                    Console.WriteLine(
                        "---------------------------------------------- Querying for updates... Press 'Esc' to quit, 'A' to ack alarms, 'V' to view alarm states.");
                    prompt = false;
                }

                byte[] updateBytes = alarmServerProxy.GetUpdates(groupIds, ref nextUpdate);

                AlarmEventList updates = new AlarmEventList();
                updates.Deserialize(updateBytes);

                foreach (AlarmEvent alarmEvent in updates) {
                    // Saving before printing keeps the map current for the A and V commands.
                    alarmStates.Save(alarmEvent);
                    Console.WriteLine("{0} Event: {1}, threshold {2}, priority {3}: {4}",
                        alarmEvent.AlarmId,
                        alarmEvent.EventType.ToString(),
                        alarmEvent.ThresholdIndex,
                        priorityMap[alarmEvent.Priority],
                        alarmEvent.Message);
                    prompt = true;
                }

                // Sets the half-second poll interval; keys typed meanwhile stay buffered for the
                // check below.
                Thread.Sleep(500);

                if (Console.KeyAvailable) {
                    ConsoleKeyInfo keyInfo = Console.ReadKey();
                    if (keyInfo.Key == ConsoleKey.Escape) {
                        return;
                    }

                    if (keyInfo.Key == ConsoleKey.A) {
                        Console.WriteLine(
                            "---------------------------------------------- Sending acks... ");

                        AckSignalList ackSignals = new AckSignalList();
                        // An ack is built for every tracked threshold, whatever its current flags.
                        foreach (AlarmState alarmState in alarmStates) {
                            ackSignals.Add(alarmState.ToAckSignal());
                        }

                        alarmServerProxy.Ack(ackSignals.Serialize(), "User pressed A in WCF Alarm Agent Demo", "WcfAlarmAgent");
                        prompt = true;

                    } else if (keyInfo.Key == ConsoleKey .V) {
                        Console.WriteLine(
                            "---------------------------------------------- Alarm status: ");
                        foreach (AlarmState alarmState in alarmStates) {
                        // Every tracked alarm ID needs a description from the definitions loaded
                        // at start, or this lookup throws.
                        Console.WriteLine("{0}({1}) threshold {2}: {3}",
                            alarmDescriptions[alarmState.AlarmId],
                            alarmState.AlarmId,
                            alarmState.ThresholdIndex,
                            alarmState.StateToString());
                        }
                        prompt = true;
                    }
                }
            }
        }
    }
}
