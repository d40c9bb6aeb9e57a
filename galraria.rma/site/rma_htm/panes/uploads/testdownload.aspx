<%@ Page Language="C#" AutoEventWireup="true" Inherits="solsania.components.PageDownload" %>
