<%@ Application Inherits="MisaLio.Server.RestWebServicesRouter" Language="C#" %>
