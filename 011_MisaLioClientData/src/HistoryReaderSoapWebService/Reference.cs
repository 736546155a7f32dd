namespace MisaLio.Client.Data.HistoryReaderSoapWebService {
    using System.Runtime.Serialization;
    using System;
    

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetUpdatesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string dataPointIdsString;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.DateTime fromUtc;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.DateTime toUtc;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int samplingRate;
        
        public GetUpdatesRequestBody() {
        }
        
        public GetUpdatesRequestBody(string dataPointIdsString, System.DateTime fromUtc, System.DateTime toUtc, int samplingRate) {
            this.dataPointIdsString = dataPointIdsString;
            this.fromUtc = fromUtc;
            this.toUtc = toUtc;
            this.samplingRate = samplingRate;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetUpdatesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int GetUpdatesResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] responseObservationBytes;
        
        public GetUpdatesResponseBody() {
        }
        
        public GetUpdatesResponseBody(int GetUpdatesResult, byte[] responseObservationBytes) {
            this.GetUpdatesResult = GetUpdatesResult;
            this.responseObservationBytes = responseObservationBytes;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetDataRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string dataPointIdsString;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.DateTime fromUtc;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.DateTime toUtc;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public short maxPoints;
        
        public GetDataRequestBody() {
        }
        
        public GetDataRequestBody(string dataPointIdsString, System.DateTime fromUtc, System.DateTime toUtc, short maxPoints) {
            this.dataPointIdsString = dataPointIdsString;
            this.fromUtc = fromUtc;
            this.toUtc = toUtc;
            this.maxPoints = maxPoints;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetDataResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int GetDataResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] responseObservationBytes;
        
        public GetDataResponseBody() {
        }
        
        public GetDataResponseBody(int GetDataResult, byte[] responseObservationBytes) {
            this.GetDataResult = GetDataResult;
            this.responseObservationBytes = responseObservationBytes;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetDataPointTopologyRequestBody {
        
        public GetDataPointTopologyRequestBody() {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MisaLio.net/")]
    public class GetDataPointTopologyResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int GetDataPointTopologyResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] definitionBytes;
        
        public GetDataPointTopologyResponseBody() {
        }
        
        public GetDataPointTopologyResponseBody(int GetDataPointTopologyResult, byte[] definitionBytes) {
            this.GetDataPointTopologyResult = GetDataPointTopologyResult;
            this.definitionBytes = definitionBytes;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetUpdatesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetUpdates", Namespace="http://MisaLio.net/", Order=0)]
        public GetUpdatesRequestBody Body;
        
        public GetUpdatesRequest() {
        }
        
        public GetUpdatesRequest(GetUpdatesRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetUpdatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetUpdatesResponse", Namespace="http://MisaLio.net/", Order=0)]
        public GetUpdatesResponseBody Body;
        
        public GetUpdatesResponse() {
        }
        
        public GetUpdatesResponse(GetUpdatesResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetData", Namespace="http://MisaLio.net/", Order=0)]
        public GetDataRequestBody Body;
        
        public GetDataRequest() {
        }
        
        public GetDataRequest(GetDataRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetDataResponse", Namespace="http://MisaLio.net/", Order=0)]
        public GetDataResponseBody Body;
        
        public GetDataResponse() {
        }
        
        public GetDataResponse(GetDataResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetDataPointTopologyRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetDataPointTopology", Namespace="http://MisaLio.net/", Order=0)]
        public GetDataPointTopologyRequestBody Body;
        
        public GetDataPointTopologyRequest() {
        }
        
        public GetDataPointTopologyRequest(GetDataPointTopologyRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetDataPointTopologyResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetDataPointTopologyResponse", Namespace="http://MisaLio.net/", Order=0)]
        public GetDataPointTopologyResponseBody Body;
        
        public GetDataPointTopologyResponse() {
        }
        
        public GetDataPointTopologyResponse(GetDataPointTopologyResponseBody Body) {
            this.Body = Body;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetUpdatesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetUpdatesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] responseObservationBytes {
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
    public class GetDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public byte[] responseObservationBytes {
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
    public class GetDataPointTopologyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetDataPointTopologyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
}
