namespace MisaLio.Client.Alarm.AlarmSoapWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceSoapClient : System.ServiceModel.ClientBase<ServiceSoap>, ServiceSoap {
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginGetUpdatesDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate onEndGetUpdatesDelegate;
        
        private System.Threading.SendOrPostCallback onGetUpdatesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginGetPriorityConfigurationDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate onEndGetPriorityConfigurationDelegate;
        
        private System.Threading.SendOrPostCallback onGetPriorityConfigurationCompletedDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginAckDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate onEndAckDelegate;
        
        private System.Threading.SendOrPostCallback onAckCompletedDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginGetAlarmDefinitionsDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate onEndGetAlarmDefinitionsDelegate;
        
        private System.Threading.SendOrPostCallback onGetAlarmDefinitionsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginGetAlarmTopologyDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate onEndGetAlarmTopologyDelegate;
        
        private System.Threading.SendOrPostCallback onGetAlarmTopologyCompletedDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate onEndCloseDelegate;
        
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
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an" +
                            " HttpCookieContainerBindingElement.");
                }
            }
        }
        
        public event System.EventHandler<GetUpdatesCompletedEventArgs> GetUpdatesCompleted;
        
        public event System.EventHandler<GetPriorityConfigurationCompletedEventArgs> GetPriorityConfigurationCompleted;
        
        public event System.EventHandler<AckCompletedEventArgs> AckCompleted;
        
        public event System.EventHandler<GetAlarmDefinitionsCompletedEventArgs> GetAlarmDefinitionsCompleted;
        
        public event System.EventHandler<GetAlarmTopologyCompletedEventArgs> GetAlarmTopologyCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginGetUpdates(GetUpdatesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdates(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetUpdates(string alarmGroupsString, byte[] checkPointsBytes, System.AsyncCallback callback, object asyncState) {
            GetUpdatesRequest inValue = new GetUpdatesRequest();
            inValue.alarmGroupsString = alarmGroupsString;
            inValue.checkPointsBytes = checkPointsBytes;
            return ((ServiceSoap)(this)).BeginGetUpdates(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUpdatesResponse ServiceSoap.EndGetUpdates(System.IAsyncResult result) {
            return base.Channel.EndGetUpdates(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndGetUpdates(System.IAsyncResult result, out byte[] responseEventBytes, out byte[] checkPointsBytes) {
            GetUpdatesResponse retVal = ((ServiceSoap)(this)).EndGetUpdates(result);
            responseEventBytes = retVal.responseEventBytes;
            checkPointsBytes = retVal.checkPointsBytes;
            return retVal.GetUpdatesResult;
        }
        
        private System.IAsyncResult OnBeginGetUpdates(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string alarmGroupsString = ((string)(inValues[0]));
            byte[] checkPointsBytes = ((byte[])(inValues[1]));
            return this.BeginGetUpdates(alarmGroupsString, checkPointsBytes, callback, asyncState);
        }
        
        private object[] OnEndGetUpdates(System.IAsyncResult result) {
            byte[] responseEventBytes;
            byte[] checkPointsBytes;
            int retVal = this.EndGetUpdates(result, out responseEventBytes, out checkPointsBytes);
            return new object[] {
                    responseEventBytes,
                    checkPointsBytes,
                    retVal};
        }
        
        private void OnGetUpdatesCompleted(object state) {
            if ((this.GetUpdatesCompleted != null)) {
                System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUpdatesCompleted(this, new GetUpdatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetUpdatesAsync(string alarmGroupsString, byte[] checkPointsBytes) {
            this.GetUpdatesAsync(alarmGroupsString, checkPointsBytes, null);
        }
        
        /// <remarks/>
        public void GetUpdatesAsync(string alarmGroupsString, byte[] checkPointsBytes, object userState) {
            if ((this.onBeginGetUpdatesDelegate == null)) {
                this.onBeginGetUpdatesDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginGetUpdates);
            }
            if ((this.onEndGetUpdatesDelegate == null)) {
                this.onEndGetUpdatesDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndGetUpdates);
            }
            if ((this.onGetUpdatesCompletedDelegate == null)) {
                this.onGetUpdatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUpdatesCompleted);
            }
            base.InvokeAsync(this.onBeginGetUpdatesDelegate, new object[] {
                        alarmGroupsString,
                        checkPointsBytes}, this.onEndGetUpdatesDelegate, this.onGetUpdatesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginGetPriorityConfiguration(GetPriorityConfigurationRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetPriorityConfiguration(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetPriorityConfiguration(System.AsyncCallback callback, object asyncState) {
            GetPriorityConfigurationRequest inValue = new GetPriorityConfigurationRequest();
            return ((ServiceSoap)(this)).BeginGetPriorityConfiguration(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPriorityConfigurationResponse ServiceSoap.EndGetPriorityConfiguration(System.IAsyncResult result) {
            return base.Channel.EndGetPriorityConfiguration(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndGetPriorityConfiguration(System.IAsyncResult result, out byte[] priorityConfigBytes) {
            GetPriorityConfigurationResponse retVal = ((ServiceSoap)(this)).EndGetPriorityConfiguration(result);
            priorityConfigBytes = retVal.priorityConfigBytes;
            return retVal.GetPriorityConfigurationResult;
        }
        
        private System.IAsyncResult OnBeginGetPriorityConfiguration(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetPriorityConfiguration(callback, asyncState);
        }
        
        private object[] OnEndGetPriorityConfiguration(System.IAsyncResult result) {
            byte[] priorityConfigBytes;
            int retVal = this.EndGetPriorityConfiguration(result, out priorityConfigBytes);
            return new object[] {
                    priorityConfigBytes,
                    retVal};
        }
        
        private void OnGetPriorityConfigurationCompleted(object state) {
            if ((this.GetPriorityConfigurationCompleted != null)) {
                System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetPriorityConfigurationCompleted(this, new GetPriorityConfigurationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetPriorityConfigurationAsync() {
            this.GetPriorityConfigurationAsync(null);
        }
        
        /// <remarks/>
        public void GetPriorityConfigurationAsync(object userState) {
            if ((this.onBeginGetPriorityConfigurationDelegate == null)) {
                this.onBeginGetPriorityConfigurationDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginGetPriorityConfiguration);
            }
            if ((this.onEndGetPriorityConfigurationDelegate == null)) {
                this.onEndGetPriorityConfigurationDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndGetPriorityConfiguration);
            }
            if ((this.onGetPriorityConfigurationCompletedDelegate == null)) {
                this.onGetPriorityConfigurationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetPriorityConfigurationCompleted);
            }
            base.InvokeAsync(this.onBeginGetPriorityConfigurationDelegate, null, this.onEndGetPriorityConfigurationDelegate, this.onGetPriorityConfigurationCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginAck(AckRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAck(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginAck(byte[] ackSignalBytes, string message, string ackedBy, System.AsyncCallback callback, object asyncState) {
            AckRequest inValue = new AckRequest();
            inValue.ackSignalBytes = ackSignalBytes;
            inValue.message = message;
            inValue.ackedBy = ackedBy;
            return ((ServiceSoap)(this)).BeginAck(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AckResponse ServiceSoap.EndAck(System.IAsyncResult result) {
            return base.Channel.EndAck(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndAck(System.IAsyncResult result) {
            AckResponse retVal = ((ServiceSoap)(this)).EndAck(result);
            return retVal.AckResult;
        }
        
        private System.IAsyncResult OnBeginAck(object[] inValues, System.AsyncCallback callback, object asyncState) {
            byte[] ackSignalBytes = ((byte[])(inValues[0]));
            string message = ((string)(inValues[1]));
            string ackedBy = ((string)(inValues[2]));
            return this.BeginAck(ackSignalBytes, message, ackedBy, callback, asyncState);
        }
        
        private object[] OnEndAck(System.IAsyncResult result) {
            int retVal = this.EndAck(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAckCompleted(object state) {
            if ((this.AckCompleted != null)) {
                System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.AckCompleted(this, new AckCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void AckAsync(byte[] ackSignalBytes, string message, string ackedBy) {
            this.AckAsync(ackSignalBytes, message, ackedBy, null);
        }
        
        /// <remarks/>
        public void AckAsync(byte[] ackSignalBytes, string message, string ackedBy, object userState) {
            if ((this.onBeginAckDelegate == null)) {
                this.onBeginAckDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginAck);
            }
            if ((this.onEndAckDelegate == null)) {
                this.onEndAckDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndAck);
            }
            if ((this.onAckCompletedDelegate == null)) {
                this.onAckCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAckCompleted);
            }
            base.InvokeAsync(this.onBeginAckDelegate, new object[] {
                        ackSignalBytes,
                        message,
                        ackedBy}, this.onEndAckDelegate, this.onAckCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginGetAlarmDefinitions(GetAlarmDefinitionsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAlarmDefinitions(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetAlarmDefinitions(string groupsString, System.AsyncCallback callback, object asyncState) {
            GetAlarmDefinitionsRequest inValue = new GetAlarmDefinitionsRequest();
            inValue.groupsString = groupsString;
            return ((ServiceSoap)(this)).BeginGetAlarmDefinitions(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAlarmDefinitionsResponse ServiceSoap.EndGetAlarmDefinitions(System.IAsyncResult result) {
            return base.Channel.EndGetAlarmDefinitions(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndGetAlarmDefinitions(System.IAsyncResult result, out byte[] definitionBytes) {
            GetAlarmDefinitionsResponse retVal = ((ServiceSoap)(this)).EndGetAlarmDefinitions(result);
            definitionBytes = retVal.definitionBytes;
            return retVal.GetAlarmDefinitionsResult;
        }
        
        private System.IAsyncResult OnBeginGetAlarmDefinitions(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string groupsString = ((string)(inValues[0]));
            return this.BeginGetAlarmDefinitions(groupsString, callback, asyncState);
        }
        
        private object[] OnEndGetAlarmDefinitions(System.IAsyncResult result) {
            byte[] definitionBytes;
            int retVal = this.EndGetAlarmDefinitions(result, out definitionBytes);
            return new object[] {
                    definitionBytes,
                    retVal};
        }
        
        private void OnGetAlarmDefinitionsCompleted(object state) {
            if ((this.GetAlarmDefinitionsCompleted != null)) {
                System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAlarmDefinitionsCompleted(this, new GetAlarmDefinitionsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetAlarmDefinitionsAsync(string groupsString) {
            this.GetAlarmDefinitionsAsync(groupsString, null);
        }
        
        /// <remarks/>
        public void GetAlarmDefinitionsAsync(string groupsString, object userState) {
            if ((this.onBeginGetAlarmDefinitionsDelegate == null)) {
                this.onBeginGetAlarmDefinitionsDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginGetAlarmDefinitions);
            }
            if ((this.onEndGetAlarmDefinitionsDelegate == null)) {
                this.onEndGetAlarmDefinitionsDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndGetAlarmDefinitions);
            }
            if ((this.onGetAlarmDefinitionsCompletedDelegate == null)) {
                this.onGetAlarmDefinitionsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAlarmDefinitionsCompleted);
            }
            base.InvokeAsync(this.onBeginGetAlarmDefinitionsDelegate, new object[] {
                        groupsString}, this.onEndGetAlarmDefinitionsDelegate, this.onGetAlarmDefinitionsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginGetAlarmTopology(GetAlarmTopologyRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAlarmTopology(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetAlarmTopology(System.AsyncCallback callback, object asyncState) {
            GetAlarmTopologyRequest inValue = new GetAlarmTopologyRequest();
            return ((ServiceSoap)(this)).BeginGetAlarmTopology(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAlarmTopologyResponse ServiceSoap.EndGetAlarmTopology(System.IAsyncResult result) {
            return base.Channel.EndGetAlarmTopology(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private int EndGetAlarmTopology(System.IAsyncResult result, out byte[] topologyBytes) {
            GetAlarmTopologyResponse retVal = ((ServiceSoap)(this)).EndGetAlarmTopology(result);
            topologyBytes = retVal.topologyBytes;
            return retVal.GetAlarmTopologyResult;
        }
        
        private System.IAsyncResult OnBeginGetAlarmTopology(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetAlarmTopology(callback, asyncState);
        }
        
        private object[] OnEndGetAlarmTopology(System.IAsyncResult result) {
            byte[] topologyBytes;
            int retVal = this.EndGetAlarmTopology(result, out topologyBytes);
            return new object[] {
                    topologyBytes,
                    retVal};
        }
        
        private void OnGetAlarmTopologyCompleted(object state) {
            if ((this.GetAlarmTopologyCompleted != null)) {
                System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAlarmTopologyCompleted(this, new GetAlarmTopologyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetAlarmTopologyAsync() {
            this.GetAlarmTopologyAsync(null);
        }
        
        /// <remarks/>
        public void GetAlarmTopologyAsync(object userState) {
            if ((this.onBeginGetAlarmTopologyDelegate == null)) {
                this.onBeginGetAlarmTopologyDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginGetAlarmTopology);
            }
            if ((this.onEndGetAlarmTopologyDelegate == null)) {
                this.onEndGetAlarmTopologyDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndGetAlarmTopology);
            }
            if ((this.onGetAlarmTopologyCompletedDelegate == null)) {
                this.onGetAlarmTopologyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAlarmTopologyCompleted);
            }
            base.InvokeAsync(this.onBeginGetAlarmTopologyDelegate, null, this.onEndGetAlarmTopologyDelegate, this.onGetAlarmTopologyCompletedDelegate, userState);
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
                System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        /// <remarks/>
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndOpen);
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
                System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        /// <remarks/>
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override ServiceSoap CreateChannel() {
            return new ServiceSoapClientChannel(this);
        }
        
        private class ServiceSoapClientChannel : System.ServiceModel.ClientBase<ServiceSoap>.ChannelBase<ServiceSoap>, ServiceSoap {
            
            public ServiceSoapClientChannel(System.ServiceModel.ClientBase<ServiceSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetUpdates(GetUpdatesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetUpdates", _args, callback, asyncState);
                return _result;
            }
            
            public GetUpdatesResponse EndGetUpdates(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetUpdatesResponse _result = ((GetUpdatesResponse)(base.EndInvoke("GetUpdates", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetPriorityConfiguration(GetPriorityConfigurationRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetPriorityConfiguration", _args, callback, asyncState);
                return _result;
            }
            
            public GetPriorityConfigurationResponse EndGetPriorityConfiguration(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetPriorityConfigurationResponse _result = ((GetPriorityConfigurationResponse)(base.EndInvoke("GetPriorityConfiguration", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginAck(AckRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Ack", _args, callback, asyncState);
                return _result;
            }
            
            public AckResponse EndAck(System.IAsyncResult result) {
                object[] _args = new object[0];
                AckResponse _result = ((AckResponse)(base.EndInvoke("Ack", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetAlarmDefinitions(GetAlarmDefinitionsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetAlarmDefinitions", _args, callback, asyncState);
                return _result;
            }
            
            public GetAlarmDefinitionsResponse EndGetAlarmDefinitions(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetAlarmDefinitionsResponse _result = ((GetAlarmDefinitionsResponse)(base.EndInvoke("GetAlarmDefinitions", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetAlarmTopology(GetAlarmTopologyRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetAlarmTopology", _args, callback, asyncState);
                return _result;
            }
            
            public GetAlarmTopologyResponse EndGetAlarmTopology(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetAlarmTopologyResponse _result = ((GetAlarmTopologyResponse)(base.EndInvoke("GetAlarmTopology", _args, result)));
                return _result;
            }
        }
    }
}
