#pragma warning disable 1591

namespace MisaLio.Client.LiveDataSoapWebServiceDemo.LiveDataSoapWebService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceSoapClient : System.ServiceModel.ClientBase<ServiceSoap>, ServiceSoap {
        
        private BeginOperationDelegate onBeginGetLiveDataDelegate;
        
        private EndOperationDelegate onEndGetLiveDataDelegate;
        
        private System.Threading.SendOrPostCallback onGetLiveDataCompletedDelegate;
        
        private BeginOperationDelegate onBeginEndSessionDelegate;
        
        private EndOperationDelegate onEndEndSessionDelegate;
        
        private System.Threading.SendOrPostCallback onEndSessionCompletedDelegate;
        
        private BeginOperationDelegate onBeginReadDelegate;
        
        private EndOperationDelegate onEndReadDelegate;
        
        private System.Threading.SendOrPostCallback onReadCompletedDelegate;
        
        private BeginOperationDelegate onBeginWriteDelegate;
        
        private EndOperationDelegate onEndWriteDelegate;
        
        private System.Threading.SendOrPostCallback onWriteCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetDataSourceDefinitionsDelegate;
        
        private EndOperationDelegate onEndGetDataSourceDefinitionsDelegate;
        
        private System.Threading.SendOrPostCallback onGetDataSourceDefinitionsCompletedDelegate;
        
        private BeginOperationDelegate onBeginOpenDelegate;
        
        private EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;

        public event System.EventHandler<GetLiveDataCompletedEventArgs> GetLiveDataCompleted;
        
        public event System.EventHandler<EndSessionCompletedEventArgs> EndSessionCompleted;
        
        public event System.EventHandler<ReadCompletedEventArgs> ReadCompleted;
        
        public event System.EventHandler<WriteCompletedEventArgs> WriteCompleted;
        
        public event System.EventHandler<GetDataSourceDefinitionsCompletedEventArgs> GetDataSourceDefinitionsCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;

        public ServiceSoapClient() {
        }

        public ServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public ServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public ServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public ServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpC" +
                            "ookieContainerBindingElement.");
                }
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginGetLiveData(GetLiveDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetLiveData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetLiveData(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes, System.AsyncCallback callback, object asyncState) {
            GetLiveDataRequest inValue = new GetLiveDataRequest();
            inValue.batchDefinitionId = batchDefinitionId;
            inValue.clientId = clientId;
            inValue.lifeSpan = lifeSpan;
            inValue.requestItemBytes = requestItemBytes;
            inValue.getHistory = getHistory;
            inValue.checkPointsBytes = checkPointsBytes;
            return ((ServiceSoap)(this)).BeginGetLiveData(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLiveDataResponse ServiceSoap.EndGetLiveData(System.IAsyncResult result) {
            return base.Channel.EndGetLiveData(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndGetLiveData(System.IAsyncResult result, out byte[] checkPointsBytes, out byte[] responseItemBytes) {
            GetLiveDataResponse retVal = ((ServiceSoap)(this)).EndGetLiveData(result);
            checkPointsBytes = retVal.checkPointsBytes;
            responseItemBytes = retVal.responseItemBytes;
            return retVal.GetLiveDataResult;
        }
        
        private System.IAsyncResult OnBeginGetLiveData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid batchDefinitionId = ((System.Guid)(inValues[0]));
            System.Guid clientId = ((System.Guid)(inValues[1]));
            int lifeSpan = ((int)(inValues[2]));
            byte[] requestItemBytes = ((byte[])(inValues[3]));
            bool getHistory = ((bool)(inValues[4]));
            byte[] checkPointsBytes = ((byte[])(inValues[5]));
            return this.BeginGetLiveData(batchDefinitionId, clientId, lifeSpan, requestItemBytes, getHistory, checkPointsBytes, callback, asyncState);
        }
        
        private object[] OnEndGetLiveData(System.IAsyncResult result) {
            byte[] checkPointsBytes = this.GetDefaultValueForInitialization<byte[]>();
            byte[] responseItemBytes = this.GetDefaultValueForInitialization<byte[]>();
            int retVal = this.EndGetLiveData(result, out checkPointsBytes, out responseItemBytes);
            return new object[] {
                    checkPointsBytes,
                    responseItemBytes,
                    retVal};
        }
        
        private void OnGetLiveDataCompleted(object state) {
            if ((this.GetLiveDataCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetLiveDataCompleted(this, new GetLiveDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetLiveDataAsync(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes) {
            this.GetLiveDataAsync(batchDefinitionId, clientId, lifeSpan, requestItemBytes, getHistory, checkPointsBytes, null);
        }
        
        public void GetLiveDataAsync(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes, object userState) {
            if ((this.onBeginGetLiveDataDelegate == null)) {
                this.onBeginGetLiveDataDelegate = new BeginOperationDelegate(this.OnBeginGetLiveData);
            }
            if ((this.onEndGetLiveDataDelegate == null)) {
                this.onEndGetLiveDataDelegate = new EndOperationDelegate(this.OnEndGetLiveData);
            }
            if ((this.onGetLiveDataCompletedDelegate == null)) {
                this.onGetLiveDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetLiveDataCompleted);
            }
            base.InvokeAsync(this.onBeginGetLiveDataDelegate, new object[] {
                        batchDefinitionId,
                        clientId,
                        lifeSpan,
                        requestItemBytes,
                        getHistory,
                        checkPointsBytes}, this.onEndGetLiveDataDelegate, this.onGetLiveDataCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginEndSession(System.Guid batchId, System.Guid clientId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginEndSession(batchId, clientId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        int ServiceSoap.EndEndSession(System.IAsyncResult result) {
            return base.Channel.EndEndSession(result);
        }
        
        private System.IAsyncResult OnBeginEndSession(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid batchId = ((System.Guid)(inValues[0]));
            System.Guid clientId = ((System.Guid)(inValues[1]));
            return ((ServiceSoap)(this)).BeginEndSession(batchId, clientId, callback, asyncState);
        }
        
        private object[] OnEndEndSession(System.IAsyncResult result) {
            int retVal = ((ServiceSoap)(this)).EndEndSession(result);
            return new object[] {
                    retVal};
        }
        
        private void OnEndSessionCompleted(object state) {
            if ((this.EndSessionCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.EndSessionCompleted(this, new EndSessionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void EndSessionAsync(System.Guid batchId, System.Guid clientId) {
            this.EndSessionAsync(batchId, clientId, null);
        }
        
        public void EndSessionAsync(System.Guid batchId, System.Guid clientId, object userState) {
            if ((this.onBeginEndSessionDelegate == null)) {
                this.onBeginEndSessionDelegate = new BeginOperationDelegate(this.OnBeginEndSession);
            }
            if ((this.onEndEndSessionDelegate == null)) {
                this.onEndEndSessionDelegate = new EndOperationDelegate(this.OnEndEndSession);
            }
            if ((this.onEndSessionCompletedDelegate == null)) {
                this.onEndSessionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnEndSessionCompleted);
            }
            base.InvokeAsync(this.onBeginEndSessionDelegate, new object[] {
                        batchId,
                        clientId}, this.onEndEndSessionDelegate, this.onEndSessionCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginRead(ReadRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRead(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginRead(string dataSourceName, string templateName, string parameters, System.AsyncCallback callback, object asyncState) {
            ReadRequest inValue = new ReadRequest();
            inValue.dataSourceName = dataSourceName;
            inValue.templateName = templateName;
            inValue.parameters = parameters;
            return ((ServiceSoap)(this)).BeginRead(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ReadResponse ServiceSoap.EndRead(System.IAsyncResult result) {
            return base.Channel.EndRead(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private byte[] EndRead(System.IAsyncResult result) {
            ReadResponse retVal = ((ServiceSoap)(this)).EndRead(result);
            return retVal.ReadResult;
        }
        
        private System.IAsyncResult OnBeginRead(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string dataSourceName = ((string)(inValues[0]));
            string templateName = ((string)(inValues[1]));
            string parameters = ((string)(inValues[2]));
            return this.BeginRead(dataSourceName, templateName, parameters, callback, asyncState);
        }
        
        private object[] OnEndRead(System.IAsyncResult result) {
            byte[] retVal = this.EndRead(result);
            return new object[] {
                    retVal};
        }
        
        private void OnReadCompleted(object state) {
            if ((this.ReadCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.ReadCompleted(this, new ReadCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ReadAsync(string dataSourceName, string templateName, string parameters) {
            this.ReadAsync(dataSourceName, templateName, parameters, null);
        }
        
        public void ReadAsync(string dataSourceName, string templateName, string parameters, object userState) {
            if ((this.onBeginReadDelegate == null)) {
                this.onBeginReadDelegate = new BeginOperationDelegate(this.OnBeginRead);
            }
            if ((this.onEndReadDelegate == null)) {
                this.onEndReadDelegate = new EndOperationDelegate(this.OnEndRead);
            }
            if ((this.onReadCompletedDelegate == null)) {
                this.onReadCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnReadCompleted);
            }
            base.InvokeAsync(this.onBeginReadDelegate, new object[] {
                        dataSourceName,
                        templateName,
                        parameters}, this.onEndReadDelegate, this.onReadCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginWrite(WriteRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginWrite(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginWrite(string dataSourceName, string templateName, string parameters, object value, System.AsyncCallback callback, object asyncState) {
            WriteRequest inValue = new WriteRequest();
            inValue.dataSourceName = dataSourceName;
            inValue.templateName = templateName;
            inValue.parameters = parameters;
            inValue.value = value;
            return ((ServiceSoap)(this)).BeginWrite(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WriteResponse ServiceSoap.EndWrite(System.IAsyncResult result) {
            return base.Channel.EndWrite(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private byte[] EndWrite(System.IAsyncResult result) {
            WriteResponse retVal = ((ServiceSoap)(this)).EndWrite(result);
            return retVal.WriteResult;
        }
        
        private System.IAsyncResult OnBeginWrite(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string dataSourceName = ((string)(inValues[0]));
            string templateName = ((string)(inValues[1]));
            string parameters = ((string)(inValues[2]));
            object value = ((object)(inValues[3]));
            return this.BeginWrite(dataSourceName, templateName, parameters, value, callback, asyncState);
        }
        
        private object[] OnEndWrite(System.IAsyncResult result) {
            byte[] retVal = this.EndWrite(result);
            return new object[] {
                    retVal};
        }
        
        private void OnWriteCompleted(object state) {
            if ((this.WriteCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.WriteCompleted(this, new WriteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void WriteAsync(string dataSourceName, string templateName, string parameters, object value) {
            this.WriteAsync(dataSourceName, templateName, parameters, value, null);
        }
        
        public void WriteAsync(string dataSourceName, string templateName, string parameters, object value, object userState) {
            if ((this.onBeginWriteDelegate == null)) {
                this.onBeginWriteDelegate = new BeginOperationDelegate(this.OnBeginWrite);
            }
            if ((this.onEndWriteDelegate == null)) {
                this.onEndWriteDelegate = new EndOperationDelegate(this.OnEndWrite);
            }
            if ((this.onWriteCompletedDelegate == null)) {
                this.onWriteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnWriteCompleted);
            }
            base.InvokeAsync(this.onBeginWriteDelegate, new object[] {
                        dataSourceName,
                        templateName,
                        parameters,
                        value}, this.onEndWriteDelegate, this.onWriteCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginGetDataSourceDefinitions(GetDataSourceDefinitionsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDataSourceDefinitions(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetDataSourceDefinitions(System.AsyncCallback callback, object asyncState) {
            GetDataSourceDefinitionsRequest inValue = new GetDataSourceDefinitionsRequest();
            return ((ServiceSoap)(this)).BeginGetDataSourceDefinitions(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDataSourceDefinitionsResponse ServiceSoap.EndGetDataSourceDefinitions(System.IAsyncResult result) {
            return base.Channel.EndGetDataSourceDefinitions(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndGetDataSourceDefinitions(System.IAsyncResult result, out byte[] dataSourceDefinitionBytes) {
            GetDataSourceDefinitionsResponse retVal = ((ServiceSoap)(this)).EndGetDataSourceDefinitions(result);
            dataSourceDefinitionBytes = retVal.dataSourceDefinitionBytes;
            return retVal.GetDataSourceDefinitionsResult;
        }
        
        private System.IAsyncResult OnBeginGetDataSourceDefinitions(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetDataSourceDefinitions(callback, asyncState);
        }
        
        private object[] OnEndGetDataSourceDefinitions(System.IAsyncResult result) {
            byte[] dataSourceDefinitionBytes = this.GetDefaultValueForInitialization<byte[]>();
            int retVal = this.EndGetDataSourceDefinitions(result, out dataSourceDefinitionBytes);
            return new object[] {
                    dataSourceDefinitionBytes,
                    retVal};
        }
        
        private void OnGetDataSourceDefinitionsCompleted(object state) {
            if ((this.GetDataSourceDefinitionsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDataSourceDefinitionsCompleted(this, new GetDataSourceDefinitionsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDataSourceDefinitionsAsync() {
            this.GetDataSourceDefinitionsAsync(null);
        }
        
        public void GetDataSourceDefinitionsAsync(object userState) {
            if ((this.onBeginGetDataSourceDefinitionsDelegate == null)) {
                this.onBeginGetDataSourceDefinitionsDelegate = new BeginOperationDelegate(this.OnBeginGetDataSourceDefinitions);
            }
            if ((this.onEndGetDataSourceDefinitionsDelegate == null)) {
                this.onEndGetDataSourceDefinitionsDelegate = new EndOperationDelegate(this.OnEndGetDataSourceDefinitions);
            }
            if ((this.onGetDataSourceDefinitionsCompletedDelegate == null)) {
                this.onGetDataSourceDefinitionsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDataSourceDefinitionsCompleted);
            }
            base.InvokeAsync(this.onBeginGetDataSourceDefinitionsDelegate, null, this.onEndGetDataSourceDefinitionsDelegate, this.onGetDataSourceDefinitionsCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override ServiceSoap CreateChannel() {
            return new ServiceSoapClientChannel(this);
        }
        
        private class ServiceSoapClientChannel : ChannelBase<ServiceSoap>, ServiceSoap {
            
            public ServiceSoapClientChannel(System.ServiceModel.ClientBase<ServiceSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetLiveData(GetLiveDataRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetLiveData", _args, callback, asyncState);
                return _result;
            }
            
            public GetLiveDataResponse EndGetLiveData(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetLiveDataResponse _result = ((GetLiveDataResponse)(base.EndInvoke("GetLiveData", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginEndSession(System.Guid batchId, System.Guid clientId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = batchId;
                _args[1] = clientId;
                System.IAsyncResult _result = base.BeginInvoke("EndSession", _args, callback, asyncState);
                return _result;
            }
            
            public int EndEndSession(System.IAsyncResult result) {
                object[] _args = new object[0];
                int _result = ((int)(base.EndInvoke("EndSession", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginRead(ReadRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Read", _args, callback, asyncState);
                return _result;
            }
            
            public ReadResponse EndRead(System.IAsyncResult result) {
                object[] _args = new object[0];
                ReadResponse _result = ((ReadResponse)(base.EndInvoke("Read", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginWrite(WriteRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Write", _args, callback, asyncState);
                return _result;
            }
            
            public WriteResponse EndWrite(System.IAsyncResult result) {
                object[] _args = new object[0];
                WriteResponse _result = ((WriteResponse)(base.EndInvoke("Write", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetDataSourceDefinitions(GetDataSourceDefinitionsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetDataSourceDefinitions", _args, callback, asyncState);
                return _result;
            }
            
            public GetDataSourceDefinitionsResponse EndGetDataSourceDefinitions(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetDataSourceDefinitionsResponse _result = ((GetDataSourceDefinitionsResponse)(base.EndInvoke("GetDataSourceDefinitions", _args, result)));
                return _result;
            }
        }
    }
}

#pragma warning restore 1591
