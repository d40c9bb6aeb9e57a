using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components {
	/// <summary>
	/// Summary description for BtNotice.
	/// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtTextBoxNotice runat=server></{0}:BtTextBoxNotice>" )
	]
	public class BtTextBoxNotice : WebControl, INamingContainer
	{
		// kept in the view state: a Hide or Show click comes back to an item the grid rebuilt from it
        public string NoticeId { get { return ViewState["NoticeId"] == null ? "0" : (string)ViewState["NoticeId"]; } set { ViewState["NoticeId"] = Utils.IsNumeric(value) ? value : "0"; } }
        private string clientId = "0";
        public string Organisation { get { return clientId; } set { clientId = Utils.IsNumeric(value) ? value : "0"; } }
        private string siteId = "0";
        public string Customer { get { return siteId; } set { siteId = Utils.IsNumeric(value) ? value : "0"; } }

        private string message = "";
        public string Message { get { return message; } set { message = value; } }

        private string messageType = "";
        public string MessageType { get { return messageType; } set { messageType = value; } }

        private string priority="LO";
        public string Priority { get { return priority; } set { priority=value; } }

        private DateTime expires;
        public DateTime Expires { get { return expires; } set { expires = value; } }

        private string CookieKey { get { string key = "N" + this.NoticeId ; return key; } }



        private DateTime showFrom;
        public DateTime ShowFrom { get { return showFrom; } set { showFrom = value; } }

		private string showEditButton = "TRUE";
		public string ShowEditButton { 
			get { return showEditButton; }
			set { showEditButton=value.ToUpper(); }
		}

		// ------------------------------------------

        public string Text;
        public string Image;

		// hide of unhide read more display button
		protected Button b1;
		protected Button b2;

		/// <summary>
		/// Create the button as a child control.
		/// </summary>
		protected override void CreateChildControls() 
		{
			// Create a new Button.
			b1 = new Button();
			// Set the text for the button. 
			b1.Text = LanguageLoader.Translate("Hide");
			// set styles
			b1.CssClass = "Button";
			// Register the event-handling method.
			b1.Click += new EventHandler(this.b1_Click);
			
			// Give the button an ID so that we can look 
			// for it later in the PostBack.
			this.b1.ID = "btnHide";
			// Add the Button as a child of this object.
			this.Controls.Add(b1);



			b2 = new Button();
			// Set the text for the button. 
			b2.Text = LanguageLoader.Translate("Unhide");
			// set styles
			b2.CssClass = "Button";
			// Register the event-handling method.
			b2.Click += new EventHandler(this.b2_Click);
			// Give the button an ID so that we can look 
			// for it later in the PostBack.
			this.b2.ID = "btnUnHide";
			// Add the Button as a child of this object.
			this.Controls.Add(b2);
		} 
		private void b1_Click(object sender, EventArgs e) 
		{
			((PageCommon) this.Page).SetBrowserPreference(CookieKey,"H");
            ((PageCommon) this.Page).SaveBrowserPreferences();

		} 
		private void b2_Click(object sender, EventArgs e) 
		{
            ((PageCommon) this.Page).SetBrowserPreference(CookieKey, "0");
            ((PageCommon) this.Page).SaveBrowserPreferences();
		} 

		// ------------------------------------------
		protected override void Render(HtmlTextWriter output) 
		{

			String newLine=Environment.NewLine;
			this.Width = Unit.Pixel(480);
			string key = this.CookieKey;
            if (((PageCommon)this.Page).GetBrowserPreference(key) == "H")
            {
                this.Text = "<font color='red' size='2'>" + this.MessageType + "</font> "
                    + ((this.Message.Length >= 100) ? this.Message.Substring(0, 100) + " ..." : this.Message).Replace(newLine, "");

                output.Write("<table class=\"" + this.CssClass + "\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"filter:progid:DXImageTransform.Microsoft.Shadow(color='gray', direction='135', strength='3');\">\n");
                output.Write("<tr><td colspan='2' width='100%'>");
                output.Write(this.Text);
                output.Write("</td><td>");
                this.b2.RenderControl(output);
                output.Write("</td></tr>");
                output.Write("</table>\n");
                return;
            }
            else
            {
                this.Text = "<font color='red' size='2'>" + this.MessageType + "</font><br><br>" + this.Image + " " + this.Message.Replace(newLine, "<BR>");
                output.Write("<table class=\"" + this.CssClass + "\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"filter:progid:DXImageTransform.Microsoft.Shadow(color='gray', direction='135', strength='3');\">\n");
                output.Write("<tr><td colspan='2'>");
                output.Write(this.Text);
                output.Write("</td><td></td></tr>");
                output.Write("<tr><td width='100%'>");
                if (this.ShowEditButton == "TRUE")
                    output.Write("<font color='gray' size='1'>Expires " + this.Expires.ToString() + "</font>"
                    + "  &raquo; <a href='viewNoticePane.aspx?Mode=Read&organisation=" + this.clientId + "&notice="
                    + this.NoticeId + "' target='detailFrame'>view details</a>");
                output.Write("</td><td align='right'>");
                this.b1.RenderControl(output);
                output.Write("</td>");
                output.Write("</tr>");
                output.Write("</table>\n");
            }

		} // end of render

	} // end of class
} // end of namespace
