/*
 * Declares the access modes for a data item and the event contract through which an object reports
 * a value write on a DataItem.
 */
using System.ServiceModel;
using System.ComponentModel;
using MisaLio.Client.Data.LiveDataSoapWebService;
using EndpointAddress = System.ServiceModel.EndpointAddress;
using MisaLio.Client.Data.HistoryReaderSoapWebService;

namespace MisaLio.Client.Data
{
    public enum DataItemAccess { ReadWrite, ReadOnly, WriteOnly };

    /// <summary>
    /// The sender is typed as DataItem rather than object, so handlers need no cast.
    /// </summary>
    public delegate void ValueWrittenEventHandler(DataItem sender, ValueWrittenEventArgs ea);

    public interface INotifyValueWritten
    {
        event ValueWrittenEventHandler ValueWritten;
    }
 }
