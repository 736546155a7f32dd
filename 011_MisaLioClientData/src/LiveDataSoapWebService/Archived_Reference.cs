namespace MisaLio.Client.Data.LiveDataSoapWebService {
    using System.Runtime.Serialization;
    using System;
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://service.example/")]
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
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://service.example/")]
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
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://service.example/")]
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
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://service.example/")]
    public class ReadResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] ReadResult;
        
        public ReadResponseBody() {
        }
        
        public ReadResponseBody(byte[] ReadResult) {
            this.ReadResult = ReadResult;
        }
    }
}
