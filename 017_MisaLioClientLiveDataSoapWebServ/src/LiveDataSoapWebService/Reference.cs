namespace MisaLio.Client.LiveDataSoapWebServiceDemo.LiveDataSoapWebService {
    using System;

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLiveData", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetLiveDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public System.Guid batchDefinitionId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        public System.Guid clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        public int lifeSpan;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] requestItemBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=4)]
        public bool getHistory;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] checkPointsBytes;

        public GetLiveDataRequest() {
        }

        public GetLiveDataRequest(System.Guid batchDefinitionId, System.Guid clientId, int lifeSpan, byte[] requestItemBytes, bool getHistory, byte[] checkPointsBytes)
        {
            this.batchDefinitionId = batchDefinitionId;
            this.clientId = clientId;
            this.lifeSpan = lifeSpan;
            this.requestItemBytes = requestItemBytes;
            this.getHistory = getHistory;
            this.checkPointsBytes = checkPointsBytes;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLiveDataResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public class GetLiveDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int GetLiveDataResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] checkPointsBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] responseItemBytes;

        public GetLiveDataResponse() {
        }

        public GetLiveDataResponse(int GetLiveDataResult, byte[] checkPointsBytes, byte[] responseItemBytes)
        {
            this.GetLiveDataResult = GetLiveDataResult;
            this.checkPointsBytes = checkPointsBytes;
            this.responseItemBytes = responseItemBytes;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Read", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public class ReadRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public string dataSourceName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        public string templateName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=2)]
        public string parameters;

        public ReadRequest() {
        }

        public ReadRequest(string dataSourceName, string templateName, string parameters)
        {
            this.dataSourceName = dataSourceName;
            this.templateName = templateName;
            this.parameters = parameters;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ReadResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public class ReadResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] ReadResult;

        public ReadResponse() {
        }

        public ReadResponse(byte[] ReadResult)
        {
            this.ReadResult = ReadResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Write", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public class WriteRequest {
        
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

        public WriteRequest(string dataSourceName, string templateName, string parameters, object value)
        {
            this.dataSourceName = dataSourceName;
            this.templateName = templateName;
            this.parameters = parameters;
            this.value = value;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="WriteResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public class WriteResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] WriteResult;

        public WriteResponse() {
        }

        public WriteResponse(byte[] WriteResult)
        {
            this.WriteResult = WriteResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDataSourceDefinitions", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public class GetDataSourceDefinitionsRequest {

        public GetDataSourceDefinitionsRequest() {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDataSourceDefinitionsResponse", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public class GetDataSourceDefinitionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=0)]
        public int GetDataSourceDefinitionsResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MisaLio.net/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] dataSourceDefinitionBytes;

        public GetDataSourceDefinitionsResponse() {
        }

        public GetDataSourceDefinitionsResponse(int GetDataSourceDefinitionsResult, byte[] dataSourceDefinitionBytes)
        {
            this.GetDataSourceDefinitionsResult = GetDataSourceDefinitionsResult;
            this.dataSourceDefinitionBytes = dataSourceDefinitionBytes;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GetLiveDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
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
    public partial class EndSessionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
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
    public partial class ReadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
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
    public partial class WriteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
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
    public partial class GetDataSourceDefinitionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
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
