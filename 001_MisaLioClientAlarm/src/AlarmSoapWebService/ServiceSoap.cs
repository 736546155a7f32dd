using System.Xml.Serialization;
using System.Xml.Schema;
using System;
using System.ServiceModel;

namespace MisaLio.Client.Alarm.AlarmSoapWebService{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.ServiceContractAttribute(Namespace="http://MisaLio.net/", ConfigurationName="MisaLio.Client.Alarm.AlarmSoapWebService.ServiceSoap")]
	public interface ServiceSoap {
		
		[System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetUpdates", ReplyAction="*")]
		System.IAsyncResult BeginGetUpdates(GetUpdatesRequest request, System.AsyncCallback callback, object asyncState);
		
		GetUpdatesResponse EndGetUpdates(System.IAsyncResult result);
		
		[System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetPriorityConfiguration", ReplyAction="*")]
		System.IAsyncResult BeginGetPriorityConfiguration(GetPriorityConfigurationRequest request, System.AsyncCallback callback, object asyncState);
		
		GetPriorityConfigurationResponse EndGetPriorityConfiguration(System.IAsyncResult result);
		
		[System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/Ack", ReplyAction="*")]
		System.IAsyncResult BeginAck(AckRequest request, System.AsyncCallback callback, object asyncState);
		
		AckResponse EndAck(System.IAsyncResult result);
		
		[System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetAlarmDefinitions", ReplyAction="*")]
		System.IAsyncResult BeginGetAlarmDefinitions(GetAlarmDefinitionsRequest request, System.AsyncCallback callback, object asyncState);
		
		GetAlarmDefinitionsResponse EndGetAlarmDefinitions(System.IAsyncResult result);
		
		[System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://MisaLio.net/GetAlarmTopology", ReplyAction="*")]
		System.IAsyncResult BeginGetAlarmTopology(GetAlarmTopologyRequest request, System.AsyncCallback callback, object asyncState);
		
		GetAlarmTopologyResponse EndGetAlarmTopology(System.IAsyncResult result);
	}
}
