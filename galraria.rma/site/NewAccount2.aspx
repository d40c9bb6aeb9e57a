<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.NewAccount2" %>
