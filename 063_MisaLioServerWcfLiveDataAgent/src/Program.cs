/*
 * Console client that opens a WCF channel to a live data server, subscribes to four tags of one
 * data source and polls for their values in a loop, printing each new value with its local time.
 * Every poll sends the batch number returned by the previous poll. When the server reports that
 * there is no session, the same call is repeated with the serialized subscription list to create
 * one. Pressing Esc ends the program, and W writes 0.0 to every subscribed tag. The subscription
 * list is built once and used for name lookup, polling and writing.
 */
using System;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.LiveData;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using GetLiveDataErrorCode = MisaLio.Common.Dto.LiveData.LiveDataResponseStatus;

namespace MisaLio.Server.WcfLiveDataAgent
{
    class Program
    {
        static void Main(string[] args)
        {
            // The string names an endpoint configuration, so the address and binding come from the
            // application config rather than from code.
            var channelFactory = new ChannelFactory<ILiveDataServer>("defaultLiveDataServer");
            ILiveDataServer dataServerAgent = channelFactory.CreateChannel();

            var subscriptions = new LiveDataRequestItemList();

            // Each subscription gets a fresh Guid. Responses are matched back to subscriptions by
            // this Id in the display loop below.
            var subscription = new LiveDataRequestItem
                {
                    Id = Guid.NewGuid(),
                    DataSourceName = "OpcDemo",
                    TemplateName = "regularDoubleTag",
                    TemplateParameters = new List<KeyValuePair<string, string>>()
                };
            // The tagIndex parameter is the only thing that tells the four subscriptions apart.
            subscription.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "01"));
            subscriptions.Add(subscription);

            subscription = new LiveDataRequestItem
                {
                    Id = Guid.NewGuid(),
                    DataSourceName = "OpcDemo",
                    TemplateName = "regularDoubleTag",
                    TemplateParameters = new List<KeyValuePair<string, string>>()
                };
            subscription.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "02"));
            subscriptions.Add(subscription);

            subscription = new LiveDataRequestItem
                {
                    Id = Guid.NewGuid(),
                    DataSourceName = "OpcDemo",
                    TemplateName = "regularDoubleTag",
                    TemplateParameters = new List<KeyValuePair<string, string>>()
                };
            subscription.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "03"));
            subscriptions.Add(subscription);

            subscription = new LiveDataRequestItem
                {
                    Id = Guid.NewGuid(),
                    DataSourceName = "OpcDemo",
                    TemplateName = "regularDoubleTag",
                    TemplateParameters = new List<KeyValuePair<string, string>>()
                };
            subscription.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "04"));
            subscriptions.Add(subscription);

            var subscriptionIdToName = new Dictionary<Guid, string>();
            foreach (var sub in subscriptions)
            {
                // Builds display names such as "regularDoubleTag[01]" from the first template
                // parameter, so each subscription needs at least one parameter or indexing throws.
                subscriptionIdToName.Add(sub.Id, String.Format("{0}[{1}]", sub.TemplateName, sub.TemplateParameters[0].Value));
            }

            var dataResponseItemList = new LiveDataResponseItemList();

            {
                // Both ids are generated once per run and sent unchanged on every poll, which ties
                // all polls to the same session.
                Guid serverId = Guid.NewGuid();
                var sessionToken = Guid.NewGuid();
                int maxMillisecondsToWaitForData = 5;
                // The batch number is passed in and overwritten through the out parameter on each
                // call. It starts at 0, and each poll hands back the value the previous response
                // set.
                long lastProcessedBatchNumber = 0;
                byte errorCode;
                bool displayHelpMessage = true;
                while (true)
                {
                    if (displayHelpMessage)
                    {
                        Console.WriteLine("---------------------------------------------- Querying for updates... Press 'Esc' to quit, 'W' to write data.");
                        displayHelpMessage = false;
                    }
                    // The routine poll sends null instead of the subscription list.
                    dataResponseItemList.Deserialize(dataServerAgent.GetLiveData(out lastProcessedBatchNumber, out errorCode, serverId,
                                                                                 sessionToken,
                                                                                 maxMillisecondsToWaitForData, null,
                                                                                 lastProcessedBatchNumber, true));
                    // On NoSession the call is repeated with the serialized subscriptions to set
                    // up the session. If that retry still reports an error, the check below ends
                    // the program.
                    if (errorCode == (byte) GetLiveDataErrorCode.NoSession)
                    {
                        Console.WriteLine("Creating batch...");
                        dataResponseItemList.Deserialize(dataServerAgent.GetLiveData(out lastProcessedBatchNumber, out errorCode, serverId,
                                                                                     sessionToken,
                                                                                     maxMillisecondsToWaitForData, subscriptions.Serialize(),
                                                                                     lastProcessedBatchNumber, true));
                        if (errorCode != (byte) GetLiveDataErrorCode.NoError)
                        {
                            Console.WriteLine("Could not add a new batch.");
                        }
                        displayHelpMessage = true;
                    }

                    // Any code other than NoError, including a failed session retry, makes Main
                    // return.
                    if (errorCode != (byte) GetLiveDataErrorCode.NoError)
                    {
                        Console.WriteLine("Cannot get data from LiveData server, check server event log.");
                        return;
                    }
                    if (dataResponseItemList != null)
                    {
                        foreach (LiveDataResponseItem response in dataResponseItemList)
                        {
                            if (response.Value != null)
                            {
                                // Looking up response.Id throws KeyNotFoundException if the server
                                // returns an Id that is not in subscriptionIdToName. The timestamp
                                // is converted to local time and shown to the millisecond.
                                Console.WriteLine(subscriptionIdToName[response.Id] + ":" +
                                                  response.Value.ToString() + " at " +
                                                  response.Timestamp.ToLocalTime().ToString("HH:mm:ss.fff"));
                                // Setting the flag reprints the banner on the next pass, so the
                                // key prompt shows again after value output.
                                displayHelpMessage = true;
                            }
                        }
                    }
                    // The 500 ms pause sets the polling rate. Keys are checked only once per pass,
                    // so a key press can take up to about half a second to act.
                    Thread.Sleep(500);
                    // Checking KeyAvailable first keeps ReadKey from blocking the polling loop.
                    if (Console.KeyAvailable)
                    {
                        var key = Console.ReadKey();
                        if (key.Key == ConsoleKey.Escape)
                        {
                            return;
                        }
                        if (key.Key == ConsoleKey.W)
                        {
                            Console.WriteLine("---------------------------------------------- Writing data... ");
                            // A single TypedValue of 0.0 is written to every subscription and
                            // converted with ToObject on each call.
                            var newValue = new TypedValue(0.0);
                            foreach (var sub in subscriptions)
                            {
                                // The write target is identified by data source, template name and
                                // serialized template parameters, not by subscription Id or
                                // session.
                                var retVal = dataServerAgent.Write(sub.DataSourceName, sub.TemplateName, new SerializablePairList(
                                                                                                             sub.TemplateParameters).Serialize(),
                                                                   newValue.ToObject());
                                var response = new SyncWriteResponseItem();
                                response.Deserialize(retVal);
                                // An empty ErrorDescription counts as success. Failures are
                                // printed, and the loop carries on with the remaining
                                // subscriptions.
                                if (!String.IsNullOrEmpty(response.ErrorDescription))
                                {
                                    Console.WriteLine("Error writing data: {0}", response.ErrorDescription);
                                }
                            }
                            displayHelpMessage = true;
                        }
                    }
                }
            }
        }
    }
}
