namespace MisaLio.Client.AlarmSoapWebServiceDemo.AlarmSoapWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUpdates", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetUpdatesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public string alarmGroupsString;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] checkPointsBytes;
        
        public GetUpdatesRequest() {
        }
        
        public GetUpdatesRequest(string alarmGroupsString, byte[] checkPointsBytes) {
            this.alarmGroupsString = alarmGroupsString;
            this.checkPointsBytes = checkPointsBytes;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUpdatesResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetUpdatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int GetUpdatesResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] responseEventBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] checkPointsBytes;
        
        public GetUpdatesResponse() {
        }
        
        public GetUpdatesResponse(int GetUpdatesResult, byte[] responseEventBytes, byte[] checkPointsBytes) {
            this.GetUpdatesResult = GetUpdatesResult;
            this.responseEventBytes = responseEventBytes;
            this.checkPointsBytes = checkPointsBytes;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPriorityConfiguration", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetPriorityConfigurationRequest {
        
        public GetPriorityConfigurationRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPriorityConfigurationResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetPriorityConfigurationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int GetPriorityConfigurationResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] priorityConfigBytes;
        
        public GetPriorityConfigurationResponse() {
        }
        
        public GetPriorityConfigurationResponse(int GetPriorityConfigurationResult, byte[] priorityConfigBytes) {
            this.GetPriorityConfigurationResult = GetPriorityConfigurationResult;
            this.priorityConfigBytes = priorityConfigBytes;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Ack", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class AckRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] ackSignalBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        public string message;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        public string ackedBy;
        
        public AckRequest() {
        }
        
        public AckRequest(byte[] ackSignalBytes, string message, string ackedBy) {
            this.ackSignalBytes = ackSignalBytes;
            this.message = message;
            this.ackedBy = ackedBy;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AckResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class AckResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int AckResult;
        
        public AckResponse() {
        }
        
        public AckResponse(int AckResult) {
            this.AckResult = AckResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAlarmDefinitions", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetAlarmDefinitionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public string groupsString;
        
        public GetAlarmDefinitionsRequest() {
        }
        
        public GetAlarmDefinitionsRequest(string groupsString) {
            this.groupsString = groupsString;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAlarmDefinitionsResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetAlarmDefinitionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int GetAlarmDefinitionsResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] definitionBytes;
        
        public GetAlarmDefinitionsResponse() {
        }
        
        public GetAlarmDefinitionsResponse(int GetAlarmDefinitionsResult, byte[] definitionBytes) {
            this.GetAlarmDefinitionsResult = GetAlarmDefinitionsResult;
            this.definitionBytes = definitionBytes;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAlarmTopology", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetAlarmTopologyRequest {
        
        public GetAlarmTopologyRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAlarmTopologyResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetAlarmTopologyResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int GetAlarmTopologyResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] topologyBytes;
        
        public GetAlarmTopologyResponse() {
        }
        
        public GetAlarmTopologyResponse(int GetAlarmTopologyResult, byte[] topologyBytes) {
            this.GetAlarmTopologyResult = GetAlarmTopologyResult;
            this.topologyBytes = topologyBytes;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GetUpdatesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetUpdatesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] responseEventBytes {
            get {
                base.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[0]));
            }
        }
        
        public byte[] checkPointsBytes {
            get {
                base.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[1]));
            }
        }
        
        public int Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((int)(this.results[2]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GetPriorityConfigurationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetPriorityConfigurationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] priorityConfigBytes {
            get {
                base.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[0]));
            }
        }
        
        public int Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((int)(this.results[1]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AckCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public AckCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GetAlarmDefinitionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetAlarmDefinitionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] definitionBytes {
            get {
                base.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[0]));
            }
        }
        
        public int Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((int)(this.results[1]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GetAlarmTopologyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetAlarmTopologyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] topologyBytes {
            get {
                base.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[0]));
            }
        }
        
        public int Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((int)(this.results[1]));
            }
        }
    }
}
