<%@ WebService Language="C#" Class="MisaLio.Server.LiveDataSoapWebService.Service, MisaLio.Server.LiveDataSoapWebService" %>
