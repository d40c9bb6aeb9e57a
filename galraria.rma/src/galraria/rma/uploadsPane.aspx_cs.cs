using System;
using System.Web.UI;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The Uploads tab's pane (panes/uploads/uploadsPane.aspx): the downloads tree of each
	/// classification and the KPI tree; their nodes open in the frame viewUploadDetailsFrame.
	/// </summary>
	public class UploadsPane : UploadTabCommon
	{
		protected override bool PageLoad_Read()
		{
			foreach (Control c in Form.Controls)
				if (c is BtListSoftwareDownload)
					((BtListSoftwareDownload)c).PopulateNodes();
			return true;
		}
	}
}
