<%@ WebService Language="C#" Class="galraria.upload.webservice.UploadWebService, galraria.upload.webservice" %>
