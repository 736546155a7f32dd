<%@ WebService Language="C#" Class="MisaLio.Server.HistoryReaderSoapWebService.Service, MisaLio.Server.HistoryReaderSoapWebService" %>
