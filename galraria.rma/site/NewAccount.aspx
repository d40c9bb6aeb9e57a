<%@ Page Language="C#" Inherits="galraria.rma.NewAccount" %>
