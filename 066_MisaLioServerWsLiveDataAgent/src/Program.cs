/*
 * Sets up four tag requests for the OpcDemo source, then polls the live data service about every
 * half second using one batch id and one client id. Each poll passes back the checkpoint bytes the
 * server returned on the previous call. When the server answers InvalidBatch, the same call is
 * repeated with the serialized request items to recreate the batch. Updates that carry a value are
 * printed under the label of their request item. Pressing W writes 0.0 to every item, and Esc ends
 * the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaLio.Common;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Server.WsLiveDataAgent.LiveDataSoapWebService;
using System.ServiceModel;
using System.Threading;

namespace MisaLio.Server.WsLiveDataAgent
{
    class Program
    {
        static void Main(string[] args)
        {
            ServiceSoapClient webService = new ServiceSoapClient("ServiceSoap");

            LiveDataRequestItemList rIL = new LiveDataRequestItemList();
            LiveDataRequestItem item;

            item = new LiveDataRequestItem();
            item.Id = Guid.NewGuid();
            item.DataSourceName = "OpcDemo";
            item.TemplateName = "regularDoubleTag";
            item.TemplateParameters = new List<KeyValuePair<string, string>>();
            item.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "01"));
            rIL.Add(item);

            item = new LiveDataRequestItem();
            item.Id = Guid.NewGuid();
            item.DataSourceName = "OpcDemo";
            item.TemplateName = "regularDoubleTag";
            item.TemplateParameters = new List<KeyValuePair<string, string>>();
            item.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "02"));
            rIL.Add(item);

            item = new LiveDataRequestItem();
            item.Id = Guid.NewGuid();
            item.DataSourceName = "OpcDemo";
            item.TemplateName = "regularDoubleTag";
            item.TemplateParameters = new List<KeyValuePair<string, string>>();
            item.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "03"));
            rIL.Add(item);

            item = new LiveDataRequestItem();
            item.Id = Guid.NewGuid();
            item.DataSourceName = "OpcDemo";
            item.TemplateName = "regularDoubleTag";
            item.TemplateParameters = new List<KeyValuePair<string, string>>();
            item.TemplateParameters.Add(new KeyValuePair<string, string>("tagIndex", "04"));
            rIL.Add(item);

            // Keys are the request item Ids, which response items carry back to look up their
            // label, e.g. "regularDoubleTag[03]". Building the label reads TemplateParameters[0],
            // so every item needs at least one parameter.
            Dictionary<Guid, string> itemDescriptions = new Dictionary<Guid, string>();
            foreach (LiveDataRequestItem i in rIL)
                itemDescriptions.Add(i.Id, string.Format("{0}[{1}]", i.TemplateName, i.TemplateParameters[0].Value));
            LiveDataResponseItemList responseItemList = new LiveDataResponseItemList();

            Guid clientId = Guid.NewGuid();
            Guid batchId = Guid.NewGuid();
            // Sent unchanged with every GetLiveData call, both plain polls and batch recreation.
            int lifeSpan = 5;

            // Starts null and is replaced through ref on every call, so each poll continues from
            // the checkpoint the server handed out last.
            byte[] checkPointList = null;
            byte[] data;
            bool showInfo = true;
            while (true)
            {
                if (showInfo)
                {
                    Console.WriteLine("---------------------------------------------- Querying for updates... Press 'Esc' to quit, 'W' to write data.");
                    showInfo = false;
                }
                // A plain poll sends no request items; the item list goes only with the retry
                // below.
                int err = webService.GetLiveData(batchId, clientId, lifeSpan, null, false, ref checkPointList, out data);
                if (err == (int)LiveDataService.DataSourceError.InvalidBatch)
                {
                    // create a new batch, join
                    Console.WriteLine("Creating batch...");
                    // Reuses the same batchId and clientId. If this also fails, err stays nonzero,
                    // so the generic error below is printed as well.
                    err = webService.GetLiveData(batchId, clientId, lifeSpan, rIL.Serialize(), false, ref checkPointList, out data);
                    if (err != (int)LiveDataService.DataSourceError.NoError)
                        Console.WriteLine("Could not add a new batch.");
                    showInfo = true;
                }
                if (err != (int)LiveDataService.DataSourceError.NoError)
                    Console.WriteLine("Cannot get data from LiveData server, check server event log. Error code {0}.", err);
                // Data is processed whenever it is returned, even if err reported a failure.
                if (data != null)
                {
                    responseItemList.Deserialize(data);
                    foreach (LiveDataResponseItem responseItem in responseItemList)
                    {
                        if (responseItem.Value != null)
                        {
                            // The dictionary indexer throws KeyNotFoundException for an Id that is
                            // not one of the four request items.
                            Console.WriteLine(itemDescriptions[responseItem.Id] + ":" + responseItem.Value + " at " + responseItem.Timestamp.ToLocalTime().ToString("HH:mm:ss.fff"));
                            // Makes the header print again on the next pass after any update is
                            // shown.
                            showInfo = true;
                        }
                    }
                }
                // Sets the polling rate. Keys are checked only once per pass, so a key press waits
                // up to 500 ms plus the call time.
                Thread.Sleep(500);
                if (Console.KeyAvailable)
                {
                    ConsoleKeyInfo cki = Console.ReadKey();
                    if (cki.Key == ConsoleKey.Escape)
                        return;
                    if (cki.Key == ConsoleKey.W)
                    {
                        Console.WriteLine("---------------------------------------------- Writing data... ");
                        // One shared value, 0.0, is written to all four items.
                        TypedValue value = new TypedValue(0.0);
                        foreach (LiveDataRequestItem rItem in rIL)
                        {
                            // Each item is written in its own blocking call with its parameters
                            // serialized. An error is printed for that item only, and the loop
                            // continues with the next item.
                            byte[] b = webService.Write(rItem.DataSourceName, rItem.TemplateName, new SerializablePairList(rItem.TemplateParameters).Serialize(), value.ToObject());
                            SyncWriteResponseItem witem = new SyncWriteResponseItem();
                            witem.Deserialize(b);
                            if (!string.IsNullOrEmpty(witem.ErrorDescription))
                                Console.WriteLine("Error writing data: {0}", witem.ErrorDescription);
                        }
                        showInfo = true;
                    }
                }
            }
        }
    }
}
