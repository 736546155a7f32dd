namespace MisaLio.Client.Data.LiveDataSoapWebService {
    using System.Runtime.Serialization;
    using System;
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetLiveDataRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid batchDefinitionId;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.Guid clientId;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int lifeSpan;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public byte[] requestItemBytes;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public bool getHistory;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public byte[] checkPointsBytes;
        
        public GetLiveDataRequestBody() {
        }
        
        public GetLiveDataRequestBody(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes) {
            this.batchDefinitionId = batchDefinitionId;
            this.clientId = clientId;
            this.lifeSpan = lifeSpan;
            this.requestItemBytes = requestItemBytes;
            this.getHistory = getHistory;
            this.checkPointsBytes = checkPointsBytes;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetLiveDataResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int GetLiveDataResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] checkPointsBytes;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public byte[] responseItemBytes;
        
        public GetLiveDataResponseBody() {
        }
        
        public GetLiveDataResponseBody(int GetLiveDataResult, byte[] checkPointsBytes, byte[] responseItemBytes) {
            this.GetLiveDataResult = GetLiveDataResult;
            this.checkPointsBytes = checkPointsBytes;
            this.responseItemBytes = responseItemBytes;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class ReadRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string dataSourceName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string templateName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string parameters;
        
        public ReadRequestBody() {
        }
        
        public ReadRequestBody(string dataSourceName, string templateName, string parameters) {
            this.dataSourceName = dataSourceName;
            this.templateName = templateName;
            this.parameters = parameters;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class ReadResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] ReadResult;
        
        public ReadResponseBody() {
        }
        
        public ReadResponseBody(byte[] ReadResult) {
            this.ReadResult = ReadResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class WriteRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string dataSourceName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string templateName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string parameters;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public object value;
        
        public WriteRequestBody() {
        }
        
        public WriteRequestBody(string dataSourceName, string templateName, string parameters, object value) {
            this.dataSourceName = dataSourceName;
            this.templateName = templateName;
            this.parameters = parameters;
            this.value = value;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class WriteResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] WriteResult;
        
        public WriteResponseBody() {
        }
        
        public WriteResponseBody(byte[] WriteResult) {
            this.WriteResult = WriteResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetDataSourceDefinitionsRequestBody {
        
        public GetDataSourceDefinitionsRequestBody() {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetDataSourceDefinitionsResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int GetDataSourceDefinitionsResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] dataSourceDefinitionBytes;
        
        public GetDataSourceDefinitionsResponseBody() {
        }
        
        public GetDataSourceDefinitionsResponseBody(int GetDataSourceDefinitionsResult, byte[] dataSourceDefinitionBytes) {
            this.GetDataSourceDefinitionsResult = GetDataSourceDefinitionsResult;
            this.dataSourceDefinitionBytes = dataSourceDefinitionBytes;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetLiveDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetLiveData", Namespace="http://MisaLio.net/", Order=0)]
        public GetLiveDataRequestBody Body;
        
        public GetLiveDataRequest() {
        }
        
        public GetLiveDataRequest(GetLiveDataRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetLiveDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetLiveDataResponse", Namespace="http://MisaLio.net/", Order=0)]
        public GetLiveDataResponseBody Body;
        
        public GetLiveDataResponse() {
        }
        
        public GetLiveDataResponse(GetLiveDataResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class ReadRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Read", Namespace="http://MisaLio.net/", Order=0)]
        public ReadRequestBody Body;
        
        public ReadRequest() {
        }
        
        public ReadRequest(ReadRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class ReadResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ReadResponse", Namespace="http://MisaLio.net/", Order=0)]
        public ReadResponseBody Body;
        
        public ReadResponse() {
        }
        
        public ReadResponse(ReadResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class WriteRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Write", Namespace="http://MisaLio.net/", Order=0)]
        public WriteRequestBody Body;
        
        public WriteRequest() {
        }
        
        public WriteRequest(WriteRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class WriteResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="WriteResponse", Namespace="http://MisaLio.net/", Order=0)]
        public WriteResponseBody Body;
        
        public WriteResponse() {
        }
        
        public WriteResponse(WriteResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetDataSourceDefinitionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetDataSourceDefinitions", Namespace="http://MisaLio.net/", Order=0)]
        public GetDataSourceDefinitionsRequestBody Body;
        
        public GetDataSourceDefinitionsRequest() {
        }
        
        public GetDataSourceDefinitionsRequest(GetDataSourceDefinitionsRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetDataSourceDefinitionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetDataSourceDefinitionsResponse", Namespace="http://MisaLio.net/", Order=0)]
        public GetDataSourceDefinitionsResponseBody Body;
        
        public GetDataSourceDefinitionsResponse() {
        }
        
        public GetDataSourceDefinitionsResponse(GetDataSourceDefinitionsResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetLiveDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetLiveDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] checkPointsBytes {
            get {
                base.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[0]));
            }
        }
        
        public byte[] responseItemBytes {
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
    public class EndSessionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public EndSessionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
    public class ReadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public ReadCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[0]));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WriteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public WriteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[0]));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetDataSourceDefinitionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetDataSourceDefinitionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] dataSourceDefinitionBytes {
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
