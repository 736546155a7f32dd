namespace MisaLio.Server.Alarm {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;


    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [ServiceContractAttribute(ConfigurationName="MisaLio.Server.Alarm.IAlarmServer")]
    public interface IAlarmServer {

        [OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/GetPriorityConfiguration", ReplyAction="http://tempuri.org/IAlarmServer/GetPriorityConfigurationResponse")]
        byte[] GetPriorityConfiguration();

#if !ALARM_SERVER
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAlarmServer/GetPriorityConfiguration", ReplyAction="http://tempuri.org/IAlarmServer/GetPriorityConfigurationResponse")]
        System.IAsyncResult BeginGetPriorityConfiguration(System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetPriorityConfiguration(System.IAsyncResult result);
#endif

        [OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/GetAlarmDefinitions", ReplyAction="http://tempuri.org/IAlarmServer/GetAlarmDefinitionsResponse")]
        byte[] GetAlarmDefinitions(string alarmGroups);

#if !ALARM_SERVER
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAlarmServer/GetAlarmDefinitions", ReplyAction="http://tempuri.org/IAlarmServer/GetAlarmDefinitionsResponse")]
        System.IAsyncResult BeginGetAlarmDefinitions(string alarmGroups, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetAlarmDefinitions(System.IAsyncResult result);
#endif

        [OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/GetUpdates", ReplyAction="http://tempuri.org/IAlarmServer/GetUpdatesResponse")]
        byte[] GetUpdates(string alarmGroups, ref long lastEventId);

#if !ALARM_SERVER
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAlarmServer/GetUpdates", ReplyAction="http://tempuri.org/IAlarmServer/GetUpdatesResponse")]
        System.IAsyncResult BeginGetUpdates(string alarmGroups, ref long lastEventId, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetUpdates(ref long lastEventId, System.IAsyncResult result);
#endif

        [OperationContractAttribute(Action="http://tempuri.org/IAlarmServer/Ack", ReplyAction="http://tempuri.org/IAlarmServer/AckResponse")]
        int Ack(byte[] ackSignalBytes, string message, string ackedBy);
        
#if !ALARM_SERVER
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAlarmServer/Ack", ReplyAction="http://tempuri.org/IAlarmServer/AckResponse")]
        System.IAsyncResult BeginAck(byte[] ackSignalBytes, string message, string ackedBy, System.AsyncCallback callback, object asyncState);
        
        int EndAck(System.IAsyncResult result);
#endif
    }


#if !ALARM_SERVER
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class AlarmServerClient : System.ServiceModel.ClientBase<IAlarmServer>, IAlarmServer {
        public AlarmServerClient() {
        }

        public AlarmServerClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public AlarmServerClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public AlarmServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AlarmServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public byte[] GetPriorityConfiguration() {
            return base.Channel.GetPriorityConfiguration();
        }
        
        public System.IAsyncResult BeginGetPriorityConfiguration(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetPriorityConfiguration(callback, asyncState);
        }
        
        public byte[] EndGetPriorityConfiguration(System.IAsyncResult result) {
            return base.Channel.EndGetPriorityConfiguration(result);
        }
        
        public byte[] GetAlarmDefinitions(string alarmGroups) {
            return base.Channel.GetAlarmDefinitions(alarmGroups);
        }
        
        public System.IAsyncResult BeginGetAlarmDefinitions(string alarmGroups, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAlarmDefinitions(alarmGroups, callback, asyncState);
        }
        
        public byte[] EndGetAlarmDefinitions(System.IAsyncResult result) {
            return base.Channel.EndGetAlarmDefinitions(result);
        }
        
        public byte[] GetUpdates(string alarmGroups, ref long lastEventId) {
            return base.Channel.GetUpdates(alarmGroups, ref lastEventId);
        }
        
        public System.IAsyncResult BeginGetUpdates(string alarmGroups, ref long lastEventId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUpdates(alarmGroups, ref lastEventId, callback, asyncState);
        }
        
        public byte[] EndGetUpdates(ref long lastEventId, System.IAsyncResult result) {
            return base.Channel.EndGetUpdates(ref lastEventId, result);
        }
        
        public int Ack(byte[] ackSignalBytes, string message, string ackedBy) {
            return base.Channel.Ack(ackSignalBytes, message, ackedBy);
        }
        
        public System.IAsyncResult BeginAck(byte[] ackSignalBytes, string message, string ackedBy, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAck(ackSignalBytes, message, ackedBy, callback, asyncState);
        }
        
        public int EndAck(System.IAsyncResult result) {
            return base.Channel.EndAck(result);
        }
    }
#endif
}
