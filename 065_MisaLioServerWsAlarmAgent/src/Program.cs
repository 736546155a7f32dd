/*
 * Polls an alarm service in an endless loop, printing each received event and recording it in an
 * alarm state map. Before the loop, it fetches the alarm definitions and priority levels once and
 * turns them into lookup dictionaries for printing. Each pass sends the access keys and the
 * checkpoint bytes from the last reply, decodes the returned events, then waits half a second. It
 * then checks for a key: Esc ends the loop, A acks every recorded threshold state, and V lists
 * them.
 */
using System;
using System.Collections.Generic;
using MisaLio.Server.WsAlarmAgent.AlarmSoapWebService;
using MisaLio.Common.Dto.Alarm;
using System.Threading;

namespace MisaLio.Server.WsAlarmAgent
{
    class Program
    {
        static void Main(string[] args)
        {
            // This program queries the alarm server (SoapWebService)
            // periodically to get updates.
            
            string alarmAccessKeys = "4709B095-BBB6-4e48-97B8-AF15C5F19DD6;" +
                                     "F74B86BF-F4D1-4c2c-AFE0-EDF058BF842F;" +
                                     "CB48355D-39DE-4d24-A1A0-ABBB38559CD3;" +// All alarms
                                     "24631771-9D67-42eb-8F25-482ADC991316;" +// Test
                                     "BA29D595-8688-4f30-81A0-09AB7513CA82;" +
                                     "0A967CC1-215E-435b-AE5C-177A77A6DD24;" +
                                     "2410463A-00DF-4fa6-B18C-64B6E9AB6FBA";// Very verbose.
            

            ServiceSoapClient service = new ServiceSoapClient("ServiceSoap");

            byte[] tmpBytes;
            // The same semicolon-separated key string is sent here and on every poll.
            service.GetAlarmDefinitions(alarmAccessKeys, out tmpBytes);
            
            GroupDefinitionItemList alarmGroupDef = new GroupDefinitionItemList();
            alarmGroupDef.Deserialize(tmpBytes);

            // Maps alarm id to description for the V listing; Add throws if two groups return the
            // same alarm id.
            Dictionary<Guid, string> alarmDefinitions = new Dictionary<Guid, string>();
            foreach (GroupDefinitionItem group in alarmGroupDef)
                foreach (AlarmDefinitionItem alarm in group.AlarmDefinitions)
                    alarmDefinitions.Add(alarm.Id, alarm.Description);

            service.GetPriorityConfiguration(out tmpBytes);
            PriorityLevelItemList priList = new PriorityLevelItemList();
            priList.Deserialize(tmpBytes);

            // Every event's priority must appear here, because the indexer lookup while printing
            // throws on a missing key.
            Dictionary<int, string> priorityNames = new Dictionary<int, string>();
            foreach (PriorityLevelItem pri in priList)
                priorityNames.Add(pri.Value, pri.Name);

            AlarmStateMap alarmStates              = new AlarmStateMap();
            // Null on the first poll; after each call it holds the bytes the service returned,
            // which are sent back on the next call.
            byte[]        checkPointsBytes         = null;
            // The banner prints once and reprints only after a poll returned events or a key
            // action ran, so idle polls add no lines.
            bool          queryForUpdates          = true;

            while (true)
            {
                if (queryForUpdates)
                {
                    Console.WriteLine("---------------------------------------------- Querying for updates... Press 'Esc' to quit, 'A' to ack alarms, 'V' to view alarm states.");
                    queryForUpdates = false;
                }

                byte[] alarmEventBytes;
                service.GetUpdates(alarmAccessKeys, ref checkPointsBytes, out alarmEventBytes);

                AlarmEventList alarmEvents = new AlarmEventList();
                alarmEvents.Deserialize(alarmEventBytes);

                foreach (AlarmEvent alarmEvent in alarmEvents)
                {
                    alarmStates.Save(alarmEvent);
                     Console.WriteLine("{0} Event: {1}, threshold {2}, priority {3}: {4}",
                        alarmEvent.AlarmId,
                        alarmEvent.EventType.ToString(),
                        alarmEvent.ThresholdIndex,
                        priorityNames[alarmEvent.Priority],
                        alarmEvent.Message);

                     queryForUpdates = true;
                }

                // With this pause the loop polls about twice a second, plus the time each call
                // takes.
                Thread.Sleep(500); // Pretend we are an interactive app.

                if (Console.KeyAvailable)
                {
                    // ReadKey echoes the key; keys other than Esc, A and V are read and ignored.
                    ConsoleKeyInfo key = Console.ReadKey();
                    
                    if (key.Key == ConsoleKey.Escape)
                        break;

                    if (key.Key == ConsoleKey.A)
                    {
                        Console.WriteLine("---------------------------------------------- Sending acks... ");
                        AckSignalList ackSignalList = new AckSignalList();

                        // One ack signal goes out per recorded threshold state, whatever its
                        // flags; with nothing saved, an empty list is still sent.
                        foreach (AlarmState alarmState in alarmStates)
                            ackSignalList.Add(alarmState.ToAckSignal());

                        service.Ack(
                            ackSignalList.Serialize(),
                            "User pressed A SOAP Web Service Alarm Agent Demo",
                            "WsAlarmAgent");

                        queryForUpdates = true;
                    }
                    else if (key.Key == ConsoleKey.V)
                    {
                        Console.WriteLine("---------------------------------------------- Alarm status: ");

                        // Every alarm id received in events must be in alarmDefinitions, or the
                        // indexer throws.
                        foreach (AlarmState alarmState in alarmStates)
                            Console.WriteLine("{0}({1}) threshold {2}: {3}",
                                alarmDefinitions[alarmState.AlarmId],
                                alarmState.AlarmId,
                                alarmState.ThresholdIndex,
                                alarmState.StateToString());

                        queryForUpdates = true;
                    }
                }
            }
        }
    }
}
