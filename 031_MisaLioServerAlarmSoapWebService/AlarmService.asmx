<%@ WebService Language="C#" Class="MisaLio.Server.AlarmSoapWebService.Service, MisaLio.Server.AlarmSoapWebService" %>
