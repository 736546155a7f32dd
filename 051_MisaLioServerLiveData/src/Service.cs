namespace MisaLio.Server.LiveData
{
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class LiveDataServerClient : System.ServiceModel.ClientBase<ILiveDataServer>, ILiveDataServer 
    {
        public LiveDataServerClient() 
        {
        }
        
        public LiveDataServerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public LiveDataServerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public LiveDataServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public LiveDataServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public byte[] GetLiveData(out long newLastQueriedCookie, out byte responseStatus, System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, long lastQueriedCookie, bool getHistory)
        {
            return base.Channel.GetLiveData(out newLastQueriedCookie, out responseStatus, batchDefinitionId, clientId, lifeSpan, requestItemBytes, lastQueriedCookie, getHistory);
        }
        
        public System.IAsyncResult BeginGetLiveData(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, long lastQueriedCookie, bool getHistory, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetLiveData(batchDefinitionId, clientId, lifeSpan, requestItemBytes, lastQueriedCookie, getHistory, callback, asyncState);
        }
        
        public byte[] EndGetLiveData(out long newLastQueriedCookie, out byte responseStatus, System.IAsyncResult result)
        {
            return base.Channel.EndGetLiveData(out newLastQueriedCookie, out responseStatus, result);
        }
        
        public void EndSession(System.Guid batchDefinitionId, System.Guid clientId)
        {
            base.Channel.EndSession(batchDefinitionId, clientId);
        }
        
        public System.IAsyncResult BeginEndSession(System.Guid batchDefinitionId, System.Guid clientId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginEndSession(batchDefinitionId, clientId, callback, asyncState);
        }
        
        public void EndEndSession(System.IAsyncResult result)
        {
            base.Channel.EndEndSession(result);
        }
        
        public byte[] Read(string dataSourceName, string templateName, string parameters)
        {
            return base.Channel.Read(dataSourceName, templateName, parameters);
        }
        
        public System.IAsyncResult BeginRead(string dataSourceName, string templateName, string parameters, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRead(dataSourceName, templateName, parameters, callback, asyncState);
        }
        
        public byte[] EndRead(System.IAsyncResult result)
        {
            return base.Channel.EndRead(result);
        }
        
        public byte[] Write(string dataSourceName, string templateName, string parameters, object value)
        {
            return base.Channel.Write(dataSourceName, templateName, parameters, value);
        }
        
        public System.IAsyncResult BeginWrite(string dataSourceName, string templateName, string parameters, object value, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginWrite(dataSourceName, templateName, parameters, value, callback, asyncState);
        }
        
        public byte[] EndWrite(System.IAsyncResult result)
        {
            return base.Channel.EndWrite(result);
        }
        
        public byte[] GetDataSourceDefinitions()
        {
            return base.Channel.GetDataSourceDefinitions();
        }
        
        public System.IAsyncResult BeginGetDataSourceDefinitions(System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetDataSourceDefinitions(callback, asyncState);
        }
        
        public byte[] EndGetDataSourceDefinitions(System.IAsyncResult result)
        {
            return base.Channel.EndGetDataSourceDefinitions(result);
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MisaLio.Server.LiveData.ILiveDataServer")]
    public interface ILiveDataServer
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILiveDataServer/GetLiveData", ReplyAction="http://tempuri.org/ILiveDataServer/GetLiveDataResponse")]
        byte[] GetLiveData(out long newLastQueriedCookie, out byte responseStatus, System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, long lastQueriedCookie, bool getHistory);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ILiveDataServer/GetLiveData", ReplyAction="http://tempuri.org/ILiveDataServer/GetLiveDataResponse")]
        System.IAsyncResult BeginGetLiveData(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, long lastQueriedCookie, bool getHistory, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetLiveData(out long newLastQueriedCookie, out byte responseStatus, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILiveDataServer/EndSession", ReplyAction="http://tempuri.org/ILiveDataServer/EndSessionResponse")]
        void EndSession(System.Guid batchDefinitionId, System.Guid clientId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ILiveDataServer/EndSession", ReplyAction="http://tempuri.org/ILiveDataServer/EndSessionResponse")]
        System.IAsyncResult BeginEndSession(System.Guid batchDefinitionId, System.Guid clientId, System.AsyncCallback callback, object asyncState);
        
        void EndEndSession(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILiveDataServer/Read", ReplyAction="http://tempuri.org/ILiveDataServer/ReadResponse")]
        byte[] Read(string dataSourceName, string templateName, string parameters);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ILiveDataServer/Read", ReplyAction="http://tempuri.org/ILiveDataServer/ReadResponse")]
        System.IAsyncResult BeginRead(string dataSourceName, string templateName, string parameters, System.AsyncCallback callback, object asyncState);
        
        byte[] EndRead(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILiveDataServer/Write", ReplyAction="http://tempuri.org/ILiveDataServer/WriteResponse")]
        byte[] Write(string dataSourceName, string templateName, string parameters, object value);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ILiveDataServer/Write", ReplyAction="http://tempuri.org/ILiveDataServer/WriteResponse")]
        System.IAsyncResult BeginWrite(string dataSourceName, string templateName, string parameters, object value, System.AsyncCallback callback, object asyncState);
        
        byte[] EndWrite(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILiveDataServer/GetDataSourceDefinitions", ReplyAction="http://tempuri.org/ILiveDataServer/GetDataSourceDefinitionsResponse")]
        byte[] GetDataSourceDefinitions();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ILiveDataServer/GetDataSourceDefinitions", ReplyAction="http://tempuri.org/ILiveDataServer/GetDataSourceDefinitionsResponse")]
        System.IAsyncResult BeginGetDataSourceDefinitions(System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetDataSourceDefinitions(System.IAsyncResult result);
    }
}
