namespace MisaLio.Client.Data.HistoryReaderSoapWebService {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://MisaLio.net/", ConfigurationName="MisaLio.Client.Data.HistoryReaderSoapWebService.ServiceSoap")]
    public interface ServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetUpdates", ReplyAction="*")]
        System.IAsyncResult BeginGetUpdates(MisaLio.Client.Data.HistoryReaderSoapWebService.GetUpdatesRequest request, System.AsyncCallback callback, object asyncState);
        
        MisaLio.Client.Data.HistoryReaderSoapWebService.GetUpdatesResponse EndGetUpdates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetData", ReplyAction="*")]
        System.IAsyncResult BeginGetData(MisaLio.Client.Data.HistoryReaderSoapWebService.GetDataRequest request, System.AsyncCallback callback, object asyncState);
        
        MisaLio.Client.Data.HistoryReaderSoapWebService.GetDataResponse EndGetData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetDataPointTopology", ReplyAction="*")]
        System.IAsyncResult BeginGetDataPointTopology(MisaLio.Client.Data.HistoryReaderSoapWebService.GetDataPointTopologyRequest request, System.AsyncCallback callback, object asyncState);
        
        MisaLio.Client.Data.HistoryReaderSoapWebService.GetDataPointTopologyResponse EndGetDataPointTopology(System.IAsyncResult result);
    }
}
