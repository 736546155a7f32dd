namespace MisaLio.Server.WsLiveDataAgent.LiveDataSoapWebService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLiveData", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetLiveDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public System.Guid batchDefinitionId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        public System.Guid clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        public int lifeSpan;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=3)]
        public byte[] requestItemBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=4)]
        public bool getHistory;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=5)]
        public byte[] checkPointsBytes;
        
        public GetLiveDataRequest() {
        }
        
        public GetLiveDataRequest(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes) {
            this.batchDefinitionId = batchDefinitionId;
            this.clientId = clientId;
            this.lifeSpan = lifeSpan;
            this.requestItemBytes = requestItemBytes;
            this.getHistory = getHistory;
            this.checkPointsBytes = checkPointsBytes;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLiveDataResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetLiveDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int GetLiveDataResult;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        public byte[] checkPointsBytes;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        public byte[] responseItemBytes;
        
        public GetLiveDataResponse() {
        }
        
        public GetLiveDataResponse(int GetLiveDataResult, byte[] checkPointsBytes, byte[] responseItemBytes) {
            this.GetLiveDataResult = GetLiveDataResult;
            this.checkPointsBytes = checkPointsBytes;
            this.responseItemBytes = responseItemBytes;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Read", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class ReadRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public string dataSourceName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        public string templateName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        public string parameters;
        
        public ReadRequest() {
        }
        
        public ReadRequest(string dataSourceName, string templateName, string parameters) {
            this.dataSourceName = dataSourceName;
            this.templateName = templateName;
            this.parameters = parameters;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ReadResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class ReadResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public byte[] ReadResult;
        
        public ReadResponse() {
        }
        
        public ReadResponse(byte[] ReadResult) {
            this.ReadResult = ReadResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Write", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class WriteRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public string dataSourceName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        public string templateName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        public string parameters;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=3)]
        public object value;
        
        public WriteRequest() {
        }
        
        public WriteRequest(string dataSourceName, string templateName, string parameters, object value) {
            this.dataSourceName = dataSourceName;
            this.templateName = templateName;
            this.parameters = parameters;
            this.value = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="WriteResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class WriteResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public byte[] WriteResult;
        
        public WriteResponse() {
        }
        
        public WriteResponse(byte[] WriteResult) {
            this.WriteResult = WriteResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDataSourceDefinitions", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetDataSourceDefinitionsRequest {
        
        public GetDataSourceDefinitionsRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDataSourceDefinitionsResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetDataSourceDefinitionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int GetDataSourceDefinitionsResult;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        public byte[] dataSourceDefinitionBytes;
        
        public GetDataSourceDefinitionsResponse() {
        }
        
        public GetDataSourceDefinitionsResponse(int GetDataSourceDefinitionsResult, byte[] dataSourceDefinitionBytes) {
            this.GetDataSourceDefinitionsResult = GetDataSourceDefinitionsResult;
            this.dataSourceDefinitionBytes = dataSourceDefinitionBytes;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://MisaLio.net/", ConfigurationName="LiveDataSoapWebService.ServiceSoap")]
    public interface ServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/GetLiveData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLiveDataResponse GetLiveData(GetLiveDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/EndSession", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int EndSession(System.Guid batchId, System.Guid clientId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/Read", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ReadResponse Read(ReadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/Write", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WriteResponse Write(WriteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/GetDataSourceDefinitions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDataSourceDefinitionsResponse GetDataSourceDefinitions(GetDataSourceDefinitionsRequest request);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceSoapClient : System.ServiceModel.ClientBase<ServiceSoap>, ServiceSoap {
        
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
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLiveDataResponse ServiceSoap.GetLiveData(GetLiveDataRequest request) {
            return base.Channel.GetLiveData(request);
        }
        
        public int GetLiveData(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, ref byte[] checkPointsBytes, out byte[] responseItemBytes) {
            GetLiveDataRequest inValue = new GetLiveDataRequest();
            inValue.batchDefinitionId = batchDefinitionId;
            inValue.clientId = clientId;
            inValue.lifeSpan = lifeSpan;
            inValue.requestItemBytes = requestItemBytes;
            inValue.getHistory = getHistory;
            inValue.checkPointsBytes = checkPointsBytes;
            GetLiveDataResponse retVal = ((ServiceSoap)(this)).GetLiveData(inValue);
            checkPointsBytes = retVal.checkPointsBytes;
            responseItemBytes = retVal.responseItemBytes;
            return retVal.GetLiveDataResult;
        }
        
        public int EndSession(System.Guid batchId, System.Guid clientId) {
            return base.Channel.EndSession(batchId, clientId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ReadResponse ServiceSoap.Read(ReadRequest request) {
            return base.Channel.Read(request);
        }
        
        public byte[] Read(string dataSourceName, string templateName, string parameters) {
            ReadRequest inValue = new ReadRequest();
            inValue.dataSourceName = dataSourceName;
            inValue.templateName = templateName;
            inValue.parameters = parameters;
            ReadResponse retVal = ((ServiceSoap)(this)).Read(inValue);
            return retVal.ReadResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WriteResponse ServiceSoap.Write(WriteRequest request) {
            return base.Channel.Write(request);
        }
        
        public byte[] Write(string dataSourceName, string templateName, string parameters, object value) {
            WriteRequest inValue = new WriteRequest();
            inValue.dataSourceName = dataSourceName;
            inValue.templateName = templateName;
            inValue.parameters = parameters;
            inValue.value = value;
            WriteResponse retVal = ((ServiceSoap)(this)).Write(inValue);
            return retVal.WriteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDataSourceDefinitionsResponse ServiceSoap.GetDataSourceDefinitions(GetDataSourceDefinitionsRequest request) {
            return base.Channel.GetDataSourceDefinitions(request);
        }
        
        public int GetDataSourceDefinitions(out byte[] dataSourceDefinitionBytes) {
            GetDataSourceDefinitionsRequest inValue = new GetDataSourceDefinitionsRequest();
            GetDataSourceDefinitionsResponse retVal = ((ServiceSoap)(this)).GetDataSourceDefinitions(inValue);
            dataSourceDefinitionBytes = retVal.dataSourceDefinitionBytes;
            return retVal.GetDataSourceDefinitionsResult;
        }
    }
}
