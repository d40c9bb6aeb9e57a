using System;
using System.IO;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// Sends a note's attached file (panes/tickets/downloadAttachment.aspx?AttachmentId=&lt;note&gt;):
	/// the file of AttachmentDir that the note list named in Session["ATTACH&lt;note&gt;"].
	/// </summary>
	public class DownloadAttachment : TicketingTabCommon
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			object file = Session["ATTACH" + Request["AttachmentId"]];
			if (file == null)
				return;
			string name = file.ToString();
			Response.Clear();
			Response.ContentType = "application/octet-stream";
			Response.AppendHeader("Content-Disposition", "attachment; filename=\"" + name.Substring(name.IndexOf('_') + 1) + "\"");
			Response.WriteFile(Path.Combine(Utils.sParameter("AttachmentDir"), name));
			Response.End();
		}
	}
}
