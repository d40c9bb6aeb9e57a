<%@ Control Language="C#" Inherits="solsania.components.BtTextBoxShowTicket" %>
<table class="ShowTicket" width="100%" cellpadding="0" cellspacing="0">
<tr><td><asp:Image id="imagePriority" runat="server"/> <asp:Image id="imageStatus" runat="server"/> <%= StatusDesc %> / <%= SeverityDesc %></td>
<td align="right"><% if (IsHidden) { %><asp:Button id="showTicket" CssClass="Button" Text='<%# PageContext.Translate("Unhide") %>' OnClick="showTicket_Click" runat="server"/><% } else { %><asp:Button id="hideTicket" CssClass="Button" Text='<%# PageContext.Translate("Hide") %>' OnClick="hideTicket_Click" runat="server"/><% } %></td></tr>
<% if (!IsHidden) { %><tr><td colspan="2" class="TicketDetail"><%= FullDescription %></td></tr>
<tr><td colspan="2"><small><%= OpenedBy %> <%= SiteName %> <%= RaisedOn %> <%= Age %></small></td></tr><% } %>
</table>
