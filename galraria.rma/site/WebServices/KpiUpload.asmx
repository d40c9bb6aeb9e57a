<%@ WebService Language="C#" Class="galraria.upload.webservice.KpiWebService, galraria.upload.webservice" %>
