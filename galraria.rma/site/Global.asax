<%@ Application Inherits="galraria.rma.Global" Language="C#" %>
