<%@ Application Inherits="MisaLio.Server.M2MDemoWebService.Global" Language="C#" %>
