namespace MisaLio.Client.Data.LiveDataSoapWebService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServiceSoapClient : System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>, LiveDataSoapWebService.ServiceSoap {
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginGetLiveDataDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate onEndGetLiveDataDelegate;
        
        private System.Threading.SendOrPostCallback onGetLiveDataCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginEndSessionDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate onEndEndSessionDelegate;
        
        private System.Threading.SendOrPostCallback onEndSessionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginReadDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate onEndReadDelegate;
        
        private System.Threading.SendOrPostCallback onReadCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginWriteDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate onEndWriteDelegate;
        
        private System.Threading.SendOrPostCallback onWriteCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginGetDataSourceDefinitionsDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate onEndGetDataSourceDefinitionsDelegate;
        
        private System.Threading.SendOrPostCallback onGetDataSourceDefinitionsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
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
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an H" +
                            "ttpCookieContainerBindingElement.");
                }
            }
        }
        
        public event System.EventHandler<GetLiveDataCompletedEventArgs> GetLiveDataCompleted;
        
        public event System.EventHandler<EndSessionCompletedEventArgs> EndSessionCompleted;
        
        public event System.EventHandler<ReadCompletedEventArgs> ReadCompleted;
        
        public event System.EventHandler<WriteCompletedEventArgs> WriteCompleted;
        
        public event System.EventHandler<GetDataSourceDefinitionsCompletedEventArgs> GetDataSourceDefinitionsCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LiveDataSoapWebService.ServiceSoap.BeginGetLiveData(LiveDataSoapWebService.GetLiveDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetLiveData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetLiveData(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes, System.AsyncCallback callback, object asyncState) {
            LiveDataSoapWebService.GetLiveDataRequest inValue = new LiveDataSoapWebService.GetLiveDataRequest();
            inValue.Body = new LiveDataSoapWebService.GetLiveDataRequestBody();
            inValue.Body.batchDefinitionId = batchDefinitionId;
            inValue.Body.clientId = clientId;
            inValue.Body.lifeSpan = lifeSpan;
            inValue.Body.requestItemBytes = requestItemBytes;
            inValue.Body.getHistory = getHistory;
            inValue.Body.checkPointsBytes = checkPointsBytes;
            return ((LiveDataSoapWebService.ServiceSoap)(this)).BeginGetLiveData(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LiveDataSoapWebService.GetLiveDataResponse LiveDataSoapWebService.ServiceSoap.EndGetLiveData(System.IAsyncResult result) {
            return base.Channel.EndGetLiveData(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndGetLiveData(System.IAsyncResult result, out byte[] checkPointsBytes, out byte[] responseItemBytes) {
            LiveDataSoapWebService.GetLiveDataResponse retVal = ((LiveDataSoapWebService.ServiceSoap)(this)).EndGetLiveData(result);
            checkPointsBytes = retVal.Body.checkPointsBytes;
            responseItemBytes = retVal.Body.responseItemBytes;
            return retVal.Body.GetLiveDataResult;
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
            byte[] checkPointsBytes = base.GetDefaultValueForInitialization<byte[]>();
            byte[] responseItemBytes = base.GetDefaultValueForInitialization<byte[]>();
            int retVal = this.EndGetLiveData(result, out checkPointsBytes, out responseItemBytes);
            return new object[] {
                    checkPointsBytes,
                    responseItemBytes,
                    retVal};
        }
        
        private void OnGetLiveDataCompleted(object state) {
            if ((this.GetLiveDataCompleted != null)) {
                System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetLiveDataCompleted(this, new LiveDataSoapWebService.GetLiveDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetLiveDataAsync(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes) {
            this.GetLiveDataAsync(batchDefinitionId, clientId, lifeSpan, requestItemBytes, getHistory, checkPointsBytes, null);
        }
        
        public void GetLiveDataAsync(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes, object userState) {
            if ((this.onBeginGetLiveDataDelegate == null)) {
                this.onBeginGetLiveDataDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginGetLiveData);
            }
            if ((this.onEndGetLiveDataDelegate == null)) {
                this.onEndGetLiveDataDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndGetLiveData);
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
        System.IAsyncResult LiveDataSoapWebService.ServiceSoap.BeginEndSession(System.Guid batchId, System.Guid clientId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginEndSession(batchId, clientId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        int LiveDataSoapWebService.ServiceSoap.EndEndSession(System.IAsyncResult result) {
            return base.Channel.EndEndSession(result);
        }
        
        private System.IAsyncResult OnBeginEndSession(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid batchId = ((System.Guid)(inValues[0]));
            System.Guid clientId = ((System.Guid)(inValues[1]));
            return ((LiveDataSoapWebService.ServiceSoap)(this)).BeginEndSession(batchId, clientId, callback, asyncState);
        }
        
        private object[] OnEndEndSession(System.IAsyncResult result) {
            int retVal = ((LiveDataSoapWebService.ServiceSoap)(this)).EndEndSession(result);
            return new object[] {
                    retVal};
        }
        
        private void OnEndSessionCompleted(object state) {
            if ((this.EndSessionCompleted != null)) {
                System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.EndSessionCompleted(this, new LiveDataSoapWebService.EndSessionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void EndSessionAsync(System.Guid batchId, System.Guid clientId) {
            this.EndSessionAsync(batchId, clientId, null);
        }
        
        public void EndSessionAsync(System.Guid batchId, System.Guid clientId, object userState) {
            if ((this.onBeginEndSessionDelegate == null)) {
                this.onBeginEndSessionDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginEndSession);
            }
            if ((this.onEndEndSessionDelegate == null)) {
                this.onEndEndSessionDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndEndSession);
            }
            if ((this.onEndSessionCompletedDelegate == null)) {
                this.onEndSessionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnEndSessionCompleted);
            }
            base.InvokeAsync(this.onBeginEndSessionDelegate, new object[] {
                        batchId,
                        clientId}, this.onEndEndSessionDelegate, this.onEndSessionCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LiveDataSoapWebService.ServiceSoap.BeginRead(LiveDataSoapWebService.ReadRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRead(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginRead(string dataSourceName, string templateName, string parameters, System.AsyncCallback callback, object asyncState) {
            LiveDataSoapWebService.ReadRequest inValue = new LiveDataSoapWebService.ReadRequest();
            inValue.Body = new LiveDataSoapWebService.ReadRequestBody();
            inValue.Body.dataSourceName = dataSourceName;
            inValue.Body.templateName = templateName;
            inValue.Body.parameters = parameters;
            return ((LiveDataSoapWebService.ServiceSoap)(this)).BeginRead(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LiveDataSoapWebService.ReadResponse LiveDataSoapWebService.ServiceSoap.EndRead(System.IAsyncResult result) {
            return base.Channel.EndRead(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private byte[] EndRead(System.IAsyncResult result) {
            LiveDataSoapWebService.ReadResponse retVal = ((LiveDataSoapWebService.ServiceSoap)(this)).EndRead(result);
            return retVal.Body.ReadResult;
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
                System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.ReadCompleted(this, new LiveDataSoapWebService.ReadCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ReadAsync(string dataSourceName, string templateName, string parameters) {
            this.ReadAsync(dataSourceName, templateName, parameters, null);
        }
        
        public void ReadAsync(string dataSourceName, string templateName, string parameters, object userState) {
            if ((this.onBeginReadDelegate == null)) {
                this.onBeginReadDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginRead);
            }
            if ((this.onEndReadDelegate == null)) {
                this.onEndReadDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndRead);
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
        System.IAsyncResult LiveDataSoapWebService.ServiceSoap.BeginWrite(LiveDataSoapWebService.WriteRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginWrite(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginWrite(string dataSourceName, string templateName, string parameters, object value, System.AsyncCallback callback, object asyncState) {
            LiveDataSoapWebService.WriteRequest inValue = new LiveDataSoapWebService.WriteRequest();
            inValue.Body = new LiveDataSoapWebService.WriteRequestBody();
            inValue.Body.dataSourceName = dataSourceName;
            inValue.Body.templateName = templateName;
            inValue.Body.parameters = parameters;
            inValue.Body.value = value;
            return ((LiveDataSoapWebService.ServiceSoap)(this)).BeginWrite(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LiveDataSoapWebService.WriteResponse LiveDataSoapWebService.ServiceSoap.EndWrite(System.IAsyncResult result) {
            return base.Channel.EndWrite(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private byte[] EndWrite(System.IAsyncResult result) {
            LiveDataSoapWebService.WriteResponse retVal = ((LiveDataSoapWebService.ServiceSoap)(this)).EndWrite(result);
            return retVal.Body.WriteResult;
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
                System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.WriteCompleted(this, new LiveDataSoapWebService.WriteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void WriteAsync(string dataSourceName, string templateName, string parameters, object value) {
            this.WriteAsync(dataSourceName, templateName, parameters, value, null);
        }
        
        public void WriteAsync(string dataSourceName, string templateName, string parameters, object value, object userState) {
            if ((this.onBeginWriteDelegate == null)) {
                this.onBeginWriteDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginWrite);
            }
            if ((this.onEndWriteDelegate == null)) {
                this.onEndWriteDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndWrite);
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
        System.IAsyncResult LiveDataSoapWebService.ServiceSoap.BeginGetDataSourceDefinitions(LiveDataSoapWebService.GetDataSourceDefinitionsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDataSourceDefinitions(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetDataSourceDefinitions(System.AsyncCallback callback, object asyncState) {
            LiveDataSoapWebService.GetDataSourceDefinitionsRequest inValue = new LiveDataSoapWebService.GetDataSourceDefinitionsRequest();
            inValue.Body = new LiveDataSoapWebService.GetDataSourceDefinitionsRequestBody();
            return ((LiveDataSoapWebService.ServiceSoap)(this)).BeginGetDataSourceDefinitions(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LiveDataSoapWebService.GetDataSourceDefinitionsResponse LiveDataSoapWebService.ServiceSoap.EndGetDataSourceDefinitions(System.IAsyncResult result) {
            return base.Channel.EndGetDataSourceDefinitions(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndGetDataSourceDefinitions(System.IAsyncResult result, out byte[] dataSourceDefinitionBytes) {
            LiveDataSoapWebService.GetDataSourceDefinitionsResponse retVal = ((LiveDataSoapWebService.ServiceSoap)(this)).EndGetDataSourceDefinitions(result);
            dataSourceDefinitionBytes = retVal.Body.dataSourceDefinitionBytes;
            return retVal.Body.GetDataSourceDefinitionsResult;
        }
        
        private System.IAsyncResult OnBeginGetDataSourceDefinitions(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetDataSourceDefinitions(callback, asyncState);
        }
        
        private object[] OnEndGetDataSourceDefinitions(System.IAsyncResult result) {
            byte[] dataSourceDefinitionBytes = base.GetDefaultValueForInitialization<byte[]>();
            int retVal = this.EndGetDataSourceDefinitions(result, out dataSourceDefinitionBytes);
            return new object[] {
                    dataSourceDefinitionBytes,
                    retVal};
        }
        
        private void OnGetDataSourceDefinitionsCompleted(object state) {
            if ((this.GetDataSourceDefinitionsCompleted != null)) {
                System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetDataSourceDefinitionsCompleted(this, new LiveDataSoapWebService.GetDataSourceDefinitionsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDataSourceDefinitionsAsync() {
            this.GetDataSourceDefinitionsAsync(null);
        }
        
        public void GetDataSourceDefinitionsAsync(object userState) {
            if ((this.onBeginGetDataSourceDefinitionsDelegate == null)) {
                this.onBeginGetDataSourceDefinitionsDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginGetDataSourceDefinitions);
            }
            if ((this.onEndGetDataSourceDefinitionsDelegate == null)) {
                this.onEndGetDataSourceDefinitionsDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndGetDataSourceDefinitions);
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
                System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndOpen);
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
                System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override LiveDataSoapWebService.ServiceSoap CreateChannel() {
            return new ServiceSoapClientChannel(this);
        }
        
        private class ServiceSoapClientChannel : System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap>.ChannelBase<LiveDataSoapWebService.ServiceSoap>, LiveDataSoapWebService.ServiceSoap {
            
            public ServiceSoapClientChannel(System.ServiceModel.ClientBase<LiveDataSoapWebService.ServiceSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetLiveData(LiveDataSoapWebService.GetLiveDataRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetLiveData", _args, callback, asyncState);
                return _result;
            }
            
            public LiveDataSoapWebService.GetLiveDataResponse EndGetLiveData(System.IAsyncResult result) {
                object[] _args = new object[0];
                LiveDataSoapWebService.GetLiveDataResponse _result = ((LiveDataSoapWebService.GetLiveDataResponse)(base.EndInvoke("GetLiveData", _args, result)));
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
            
            public System.IAsyncResult BeginRead(LiveDataSoapWebService.ReadRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Read", _args, callback, asyncState);
                return _result;
            }
            
            public LiveDataSoapWebService.ReadResponse EndRead(System.IAsyncResult result) {
                object[] _args = new object[0];
                LiveDataSoapWebService.ReadResponse _result = ((LiveDataSoapWebService.ReadResponse)(base.EndInvoke("Read", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginWrite(LiveDataSoapWebService.WriteRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Write", _args, callback, asyncState);
                return _result;
            }
            
            public LiveDataSoapWebService.WriteResponse EndWrite(System.IAsyncResult result) {
                object[] _args = new object[0];
                LiveDataSoapWebService.WriteResponse _result = ((LiveDataSoapWebService.WriteResponse)(base.EndInvoke("Write", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetDataSourceDefinitions(LiveDataSoapWebService.GetDataSourceDefinitionsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetDataSourceDefinitions", _args, callback, asyncState);
                return _result;
            }
            
            public LiveDataSoapWebService.GetDataSourceDefinitionsResponse EndGetDataSourceDefinitions(System.IAsyncResult result) {
                object[] _args = new object[0];
                LiveDataSoapWebService.GetDataSourceDefinitionsResponse _result = ((LiveDataSoapWebService.GetDataSourceDefinitionsResponse)(base.EndInvoke("GetDataSourceDefinitions", _args, result)));
                return _result;
            }
        }
    }
}
