namespace MisaLio.Client.Data.LiveDataSoapWebService {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://MisaLio.net/", ConfigurationName="MisaLio.Client.Data.LiveDataSoapWebService.ServiceSoap")]
    public interface ServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetLiveData", ReplyAction="*")]
        System.IAsyncResult BeginGetLiveData(MisaLio.Client.Data.LiveDataSoapWebService.GetLiveDataRequest request, System.AsyncCallback callback, object asyncState);
        
        MisaLio.Client.Data.LiveDataSoapWebService.GetLiveDataResponse EndGetLiveData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/EndSession", ReplyAction="*")]
        System.IAsyncResult BeginEndSession(System.Guid batchId, System.Guid clientId, System.AsyncCallback callback, object asyncState);
        
        int EndEndSession(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/Read", ReplyAction="*")]
        System.IAsyncResult BeginRead(MisaLio.Client.Data.LiveDataSoapWebService.ReadRequest request, System.AsyncCallback callback, object asyncState);
        
        MisaLio.Client.Data.LiveDataSoapWebService.ReadResponse EndRead(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/Write", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Guid))]
        System.IAsyncResult BeginWrite(MisaLio.Client.Data.LiveDataSoapWebService.WriteRequest request, System.AsyncCallback callback, object asyncState);
        
        MisaLio.Client.Data.LiveDataSoapWebService.WriteResponse EndWrite(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetDataSourceDefinitions", ReplyAction="*")]
        System.IAsyncResult BeginGetDataSourceDefinitions(MisaLio.Client.Data.LiveDataSoapWebService.GetDataSourceDefinitionsRequest request, System.AsyncCallback callback, object asyncState);
        
        MisaLio.Client.Data.LiveDataSoapWebService.GetDataSourceDefinitionsResponse EndGetDataSourceDefinitions(System.IAsyncResult result);
    }
}
