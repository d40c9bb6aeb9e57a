<%@ WebService Language="C#" Class="galraria.upload.webservice.WatchDogWebService" %>
