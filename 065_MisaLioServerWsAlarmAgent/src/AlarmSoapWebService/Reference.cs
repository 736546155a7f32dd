namespace MisaLio.Server.WsAlarmAgent.AlarmSoapWebService {
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.ServiceModel.Channels;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPriorityConfiguration", WrapperNamespace="http://MisaLio.net/", IsWrapped=true)]
    public partial class GetPriorityConfigurationRequest {
        
        public GetPriorityConfigurationRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://MisaLio.net/", ConfigurationName="AlarmSoapWebService.ServiceSoap")]
    public interface ServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/GetUpdates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetUpdatesResponse GetUpdates(GetUpdatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/GetPriorityConfiguration", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetPriorityConfigurationResponse GetPriorityConfiguration(GetPriorityConfigurationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/Ack", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        AckResponse Ack(AckRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://MisaLio.net/GetAlarmDefinitions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetAlarmDefinitionsResponse GetAlarmDefinitions(GetAlarmDefinitionsRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
        MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetUpdatesResponse MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.ServiceSoap.GetUpdates(MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetUpdatesRequest request) {
            return base.Channel.GetUpdates(request);
        }
        
        public int GetUpdates(string alarmGroupsString, ref byte[] checkPointsBytes, out byte[] responseEventBytes) {
            MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetUpdatesRequest inValue = new MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetUpdatesRequest();
            inValue.alarmGroupsString = alarmGroupsString;
            inValue.checkPointsBytes = checkPointsBytes;
            MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetUpdatesResponse retVal = ((MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.ServiceSoap)(this)).GetUpdates(inValue);
            responseEventBytes = retVal.responseEventBytes;
            checkPointsBytes = retVal.checkPointsBytes;
            return retVal.GetUpdatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetPriorityConfigurationResponse MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.ServiceSoap.GetPriorityConfiguration(MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetPriorityConfigurationRequest request) {
            return base.Channel.GetPriorityConfiguration(request);
        }
        
        public int GetPriorityConfiguration(out byte[] priorityConfigBytes) {
            MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetPriorityConfigurationRequest inValue = new MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetPriorityConfigurationRequest();
            MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetPriorityConfigurationResponse retVal = ((MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.ServiceSoap)(this)).GetPriorityConfiguration(inValue);
            priorityConfigBytes = retVal.priorityConfigBytes;
            return retVal.GetPriorityConfigurationResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.AckResponse MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.ServiceSoap.Ack(MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.AckRequest request) {
            return base.Channel.Ack(request);
        }
        
        public int Ack(byte[] ackSignalBytes, string message, string ackedBy) {
            MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.AckRequest inValue = new MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.AckRequest();
            inValue.ackSignalBytes = ackSignalBytes;
            inValue.message = message;
            inValue.ackedBy = ackedBy;
            MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.AckResponse retVal = ((MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.ServiceSoap)(this)).Ack(inValue);
            return retVal.AckResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetAlarmDefinitionsResponse MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.ServiceSoap.GetAlarmDefinitions(MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetAlarmDefinitionsRequest request) {
            return base.Channel.GetAlarmDefinitions(request);
        }
        
        public int GetAlarmDefinitions(string groupsString, out byte[] definitionBytes) {
            MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetAlarmDefinitionsRequest inValue = new MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetAlarmDefinitionsRequest();
            inValue.groupsString = groupsString;
            MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.GetAlarmDefinitionsResponse retVal = ((MisaLio.Server.WsAlarmAgent.AlarmSoapWebService.ServiceSoap)(this)).GetAlarmDefinitions(inValue);
            definitionBytes = retVal.definitionBytes;
            return retVal.GetAlarmDefinitionsResult;
        }
    }
}
