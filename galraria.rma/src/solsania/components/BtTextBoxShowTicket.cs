/*
 * Fills public string fields from a bound DataRowView during prerender and points the priority and
 * status icons at skin images. Values are read by column name through GetField, which turns a
 * missing row, a null value or a lookup error into "?". Several fields have their spaces turned
 * into &nbsp; or their carriage returns into <br>. The show and hide buttons carry the ticket id
 * as their command argument. Their click handlers store a "V" or "H" browser preference under "TT"
 * plus that id and save it at once.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using galraria.rma;

namespace solsania.components
{
    /// <summary>
    /// Summary description for BtLabel.
    /// </summary>
    [
	DefaultProperty ("Text"),
	ToolboxData ("<{0}:BtTextBoxShowTicket runat=server></{0}:BtTextBoxShowTicket>")
	]
    public class BtTextBoxShowTicket : System.Web.UI.UserControl
    {
        public PageMode UseMode { get { return PageContext.Mode; } }
        public PageCommon PageContext { get { return (PageCommon) this.Page.Page; } }

        private DataRowView tableRow;
        public DataRowView TheTableRow { get { return tableRow; } set { tableRow = value; } }
        public String TicketId="";
		public String ShortDescription="";
		public String FullDescription="";
		public String OpenedBy="";
		public String SiteName="";
		public String OrgName="";
		public String RaisedOn="";
		public String ModifiedOn="";
		public String StatusCode="";
		public String StatusDesc="";
		public String SeverityCode="";
		public String SeverityDesc="";
		public String Age="";
		public String Jeopardy="";

        /// <summary>
        /// Every failure path returns "?". A DBNull value is not null, so it yields its ToString,
        /// an empty string.
        /// </summary>
        public string GetField ( string colName )
		{
            try{
                if ( TheTableRow != null )
                    if ( TheTableRow[ colName ] != null )
                        return TheTableRow[ colName ].ToString();
                    else return "?";
                else return "?";
             }
            catch{ return "?"; }
		}


        protected System.Web.UI.WebControls.Image imagePriority;
        protected System.Web.UI.WebControls.Image imageStatus;
        protected System.Web.UI.WebControls.Button showTicket;
        protected System.Web.UI.WebControls.Button hideTicket;


        // ------------------------------------------
		public bool IsHidden
		{
			get 
			{
				// TicketId is filled in OnPreRender, so before then the key uses its initial value
				// "". Afterwards it matches the keys the buttons write, because their command
				// argument is set from the same value.
				string key = "TT" + this.TicketId;
				if ( ((PageCommon) this.Page).GetBrowserPreference(key) == "H" ) return true; 
				return false;
			}
		}

		// ------------------------------------------
		public void SetAsHidden()
		{
			// On a postback, the click runs before OnPreRender resets the argument, so the id is
			// the one the button carried on the rendered page.
			string key = "TT" + this.hideTicket.CommandArgument.ToString();
			((PageCommon) this.Page).SetBrowserPreference(key,"H");
			((PageCommon) this.Page).SaveBrowserPreferences();
		}

		// ------------------------------------------
		public void SetAsVisible()
		{
			string key = "TT" + this.showTicket.CommandArgument.ToString();
			((PageCommon) this.Page).SetBrowserPreference(key,"V");
			((PageCommon) this.Page).SaveBrowserPreferences();
		}
		// ------------------------------------------
		public void showTicket_Click( System.Object sender, System.EventArgs e )
		{
			this.SetAsVisible();
		}

		// ------------------------------------------
		public void hideTicket_Click( System.Object sender, System.EventArgs e )
		{
			this.SetAsHidden();
		}


		// ------------------------------------------
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			TicketId = this.GetField("CALL_ID").Replace(" ","&nbsp;");
			ShortDescription = this.GetField("SHORT_DESCRIPTION").Replace("\r","<br>");
			// Only the full description is HTML-encoded before its carriage returns become <br>.
			FullDescription = System.Web.HttpUtility.HtmlEncode(this.GetField("FULL_DESCRIPTION")).Replace("\r","<br>");
			OpenedBy = this.GetField("SALUTATION").Replace(" ","&nbsp;");
			SiteName = this.GetField("LOCATION_NAME").Replace(" ","&nbsp;");
			OrgName = "";
			this.RaisedOn = this.GetField("DATE_TIME_RAISED").Replace(" ","&nbsp;");
			this.ModifiedOn = this.GetField("DATE_TIME_LAST_MODIFIED").Replace(" ","&nbsp;");
			this.StatusCode = this.GetField("CALL_STATUS").ToString();
            // Status and priority descriptions are looked up as labels for their codes in the
            // named XML files.
            this.StatusDesc = BtDropDownGeneric.LabelFromXmlFile("TicketStatus.xml", StatusCode);
            this.SeverityCode = this.GetField("CALL_PRIORITY").Replace(" ","&nbsp;");
            this.SeverityDesc = BtDropDownGeneric.LabelFromXmlFile("TicketPriority.xml", SeverityCode);

			// Each image is optional, and its URL is set only when the control exists. It is built
			// from the skin path, a folder, the code and ".gif".
			if (imagePriority!=null)
				imagePriority.ImageUrl = PageContext.SkinPathCommon + "icon_priority/" + SeverityCode + ".gif";
			if (imageStatus!=null)
                imageStatus.ImageUrl = PageContext.SkinPathCommon + "icon_status/" + StatusCode + ".gif";

			// Age is set only when TT_AGE is numeric, read as minutes; otherwise it keeps its
			// current value.
			if (Utils.IsNumeric (this.GetField("TT_AGE")))
			{
				int numMins = Convert.ToInt32 (this.GetField("TT_AGE"));
				this.Age = Utils.ShowCompactElapsedTime(0,0, numMins);
			}
			this.Jeopardy = this.GetField("JEOPARDY");

			// The id set here, after spaces became &nbsp;, is the one SetAsHidden and SetAsVisible
			// read on the next postback.
			showTicket.CommandArgument = this.TicketId.ToString();
			hideTicket.CommandArgument = this.TicketId.ToString();
		}

		// ------------------------------------------
        protected override void Render(HtmlTextWriter output)
        {
            base.Render(output);
        }
    }
}
