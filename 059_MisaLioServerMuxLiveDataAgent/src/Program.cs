/*
 * Runs a console loop that polls a Multiplexor for live values of four demo tags and prints each
 * value with a readable label. When a poll returns 2, it sends the serialized request list to
 * create the batch. The session id, subscription id and batch id are kept for the whole run, so
 * every poll refers to the same batch. Esc ends the loop, and W writes 0.0 to every tag through
 * the same multiplexor and configurator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaLio.Server.LiveData;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Common;
using System.Threading;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.MuxLiveDataAgent
{
    class Program
    {
        /// <summary>
        /// The static initializer runs before Main, so the trace initializer exists before any
        /// multiplexor call.
        /// </summary>
        static TraceUtilInitializer _traceUtilInitializer = 
            new TraceUtilInitializer("MisaLio LiveData Agent (Multiplexor)");

        static void Main(string[] args)
        {
            Multiplexor multiplexor = new Multiplexor();
            IConfigurator configurator = new SimpleConfigurator();

            // The four items differ only in their tagIndex parameter. Each gets a fresh Guid,
            // which responses carry back as their Id.
            LiveDataRequestItemList requestItems = new LiveDataRequestItemList();
            requestItems.Add(
                new LiveDataRequestItem()
                {
                    Id = Guid.NewGuid(),
                    DataSourceName = "OpcDemo",
                    TemplateName = "regularDoubleTag",
                    TemplateParameters = new List<KeyValuePair<string, string>>()
                });
            // Last() is the item just added. Its TemplateParameters was set to an empty list in
            // the initializer, so Add here gives it exactly one entry.
            requestItems.Last().TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "01"));
            requestItems.Add(
                new LiveDataRequestItem()
                {
                    Id = Guid.NewGuid(),
                    DataSourceName = "OpcDemo",
                    TemplateName = "regularDoubleTag",
                    TemplateParameters = new List<KeyValuePair<string, string>>()
                });
            requestItems.Last().TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "02"));
            requestItems.Add(
                new LiveDataRequestItem()
                {
                    Id = Guid.NewGuid(),
                    DataSourceName = "OpcDemo",
                    TemplateName = "regularDoubleTag",
                    TemplateParameters = new List<KeyValuePair<string, string>>()
                });
            requestItems.Last().TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "03"));
            requestItems.Add(
                new LiveDataRequestItem()
                {
                    Id = Guid.NewGuid(),
                    DataSourceName = "OpcDemo",
                    TemplateName = "regularDoubleTag",
                    TemplateParameters = new List<KeyValuePair<string, string>>()
                });
            requestItems.Last().TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "04"));

            // Maps each request Id to a label, e.g. "regularDoubleTag[01]" built from the template
            // name and the first parameter's value.
            Dictionary<Guid, string> idToLabel = new Dictionary<Guid,string>();

            foreach (var item in requestItems)
            {
                idToLabel.Add(item.Id, string.Format("{0}[{1}]", item.TemplateName, item.TemplateParameters[0].Value));
            }

            LiveDataResponseItemList items = new LiveDataResponseItemList();

            Guid sessionId = Guid.NewGuid();
            Guid subscriptionId = Guid.NewGuid();
            // This 5 ms timeout is passed to every GetLiveData call.
            int millisecondsTimeout = 5;
            // Starts null and is passed by ref, so whatever the multiplexor assigns is sent again
            // on later polls.
            byte[] requestBatchId = null;
            byte[] batchState;
            // Controls the banner: it is set back to true after any output, so the banner is
            // printed again before the next quiet wait.
            bool firstTime = true;

            for (; ; )
            {
                if (firstTime)
                {
                    Console.WriteLine("---------------------------------------------- Querying for updates... Press 'Esc' to quit, 'W' to write data.");
                    firstTime = false;
                }

                // Passing null request items only queries the existing batch and does not create
                // one.
                int res = multiplexor.GetLiveData(
                    sessionId, subscriptionId, millisecondsTimeout, null, false, 
                    ref requestBatchId, out batchState, configurator);

                if (res == 2) // batch not found
                {
                    Console.WriteLine("Creating batch...");

                    // Retries with the serialized request list to create the batch. A nonzero
                    // result here overwrites res and triggers the error exit below.
                    res = multiplexor.GetLiveData(sessionId, subscriptionId, millisecondsTimeout, requestItems.Serialize(), false, 
                        ref requestBatchId, out batchState, configurator);
                    
                    if (res != 0)
                    {
                        Console.WriteLine("Could not add a new batch.");
                    }
                    
                    firstTime = true;
                }

                if (res != 0)
                {
                    Console.WriteLine("Cannot get data from LiveData server, check server event log. " +
                        "Error code {0}.", res);
                    return;
                }

                // A successful poll may return no state, and then nothing is printed this cycle.
                if (batchState != null)
                {
                    items.Deserialize(batchState);

                    foreach (var item in items)
                    {
                        if (item.Value != null)  // ignore idles for multiplexor run
                        {
                            // Indexing idToLabel throws if a response Id is not one of the four
                            // request Ids.
                            Console.WriteLine(
                                idToLabel[item.Id] + ":" +
                                item.Value.ToString() + " at " +
                                item.Timestamp.ToLocalTime().ToString("HH:mm:ss.fff"));

                            firstTime = true;
                        }
                    }
                }

                // Keys are checked once per 500 ms cycle, so Esc or W can take up to half a second
                // to act.
                Thread.Sleep(500);
                if (Console.KeyAvailable)
                {
                    ConsoleKeyInfo keyInfo = Console.ReadKey();
                    if (keyInfo.Key == ConsoleKey.Escape)
                    {
                        break;
                    }
                    else if (keyInfo.Key == ConsoleKey.W)
                    {
                        Console.WriteLine("---------------------------------------------- Writing data... ");

                        // The same constant 0.0 is written to every tag. Each write is separate,
                        // and a failure is only printed, so the remaining tags are still written.
                        TypedValue value = new TypedValue(0.0);
                        foreach (var item in requestItems)
                        {
                            SyncWriteResponseItem writeRes = 
                                multiplexor.Write(item.DataSourceName, item.TemplateName,
                                    new SerializablePairList(item.TemplateParameters).Serialize(), value.ToObject(), configurator);

                            // A write counts as successful when ErrorDescription is null or empty.
                            if (!string.IsNullOrEmpty(writeRes.ErrorDescription))
                            {
                                Console.WriteLine("Error writing data: {0}", writeRes.ErrorDescription);
                            }
                        }

                        firstTime = true;
                    }
                }
            }
        }
    }
}
