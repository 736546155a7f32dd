namespace MisaLio.Client.LiveDataSoapWebServiceDemo.LiveDataSoapWebService {
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://MisaLio.net/", ConfigurationName="LiveDataSoapWebService.ServiceSoap")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ServiceSoap {
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetLiveData", ReplyAction="*")]
        System.IAsyncResult BeginGetLiveData(GetLiveDataRequest request, System.AsyncCallback callback, object asyncState);
        
        GetLiveDataResponse EndGetLiveData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/EndSession", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BeginEndSession(System.Guid batchId, System.Guid clientId, System.AsyncCallback callback, object asyncState);
        
        int EndEndSession(System.IAsyncResult result);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/Read", ReplyAction="*")]
        System.IAsyncResult BeginRead(ReadRequest request, System.AsyncCallback callback, object asyncState);
        
        ReadResponse EndRead(System.IAsyncResult result);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/Write", ReplyAction="*")]
        System.IAsyncResult BeginWrite(WriteRequest request, System.AsyncCallback callback, object asyncState);
        
        WriteResponse EndWrite(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetDataSourceDefinitions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BeginGetDataSourceDefinitions(GetDataSourceDefinitionsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetDataSourceDefinitionsResponse EndGetDataSourceDefinitions(System.IAsyncResult result);
    }
}
