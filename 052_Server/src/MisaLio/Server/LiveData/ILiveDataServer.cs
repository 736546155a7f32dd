/*
 * Declares the WCF service contract that a live-data host exposes. The data operations return raw
 * byte arrays, so the payload encoding is left to the implementation. GetLiveData also returns a
 * new cookie and a status byte through out parameters.
 */
using System;
using System.ServiceModel;

namespace MisaLio.Server.LiveData
{
	/// <summary>
	/// LiveData provider service to be hosted by The LiveData Server.
	/// </summary>
	[ServiceContractAttribute()]
	public interface ILiveDataServer
	{
		[OperationContract()]
		byte[] GetLiveData(Guid batchDefinitionId, Guid clientId, int lifeSpan, byte[] requestItemBytes, 
			long lastQueriedCookie, bool getHistory, out Int64 newLastQueriedCookie, out byte responseStatus);
		[OperationContract()]
		void EndSession(Guid batchDefinitionId, Guid clientId);
		[OperationContract()]
		byte[] Read(string dataSourceName, string templateName, string parameters); 
		[OperationContract()]
		byte[] Write(string dataSourceName, string templateName, string parameters,object value); 
		[OperationContract()]
		byte[] GetDataSourceDefinitions();
	}
}
