/*
 * Renders one job note as HTML inside a bordered single-cell table, building the Label's Text at
 * render time from the note's fields. The message is HTML-encoded, and any highlight text is
 * wrapped in a Highlight span. The types SUPP, ALL and PRIVATE get a gray header with type, poster
 * and time. An attachment adds a download link and a session entry, and a non-zero effort adds a
 * green or red time-change line. System administrators get a view/edit link for those same three
 * types, and the hidden state is kept per call as a browser preference through the PageCommon
 * page.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;
using System.Text.RegularExpressions;
using System.Web;

namespace solsania.components {
	/// <summary>
	/// Summary description for BtTextBoxJobNote.
	/// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtTextBoxJobNote runat=server></{0}:BtTextBoxJobNote>" )
	]
	public class BtTextBoxJobNote : Label
	{
		private string callId = "0";
		private string noticeId = "0";
        /// <summary>
        /// A value that Utils.IsNumeric rejects is stored as "0", so each id holds either a numeric
        /// string or "0".
        /// </summary>
        public string CallId { get { return callId; } set { callId = Utils.IsNumeric(value) ? value : "0"; } }
        public string NoticeId { get { return noticeId; } set { noticeId = Utils.IsNumeric(value) ? value : "0"; } }

        private string message = "";
        public string Message { get { return message; } set { message = value; } }


        private DateTime createdTime ;
        public DateTime CreatedTime { get { return createdTime; } set { createdTime = value; } }

        private string postedBy = "";
        public string PostedBy { get { return postedBy; } set { postedBy = value; } }

        private string messageType = "";
        public string MessageType { get { return messageType; } set { messageType = value; } }

		private string subType = "";
		/// <summary>
		/// Null becomes an empty string, and any other value is upper-cased.
		/// </summary>
		public string SubType { get { return subType; } set { subType = value != null ? value.ToString().ToUpper() : ""; } }

        private string messageTypeLong = "";
        public string MessageTypeLong { get { return messageTypeLong; } set { messageTypeLong = value; } }

        private string attachment = "";
        public string Attachment { get { return attachment; } set { attachment = value; } }

        private string attachmentID = "";
        public string AttachmentId { get { return attachmentID; } set { attachmentID = value; } }

        private string externalLink = "";
        public string ExternalLink { get { return externalLink; } set { externalLink = value; } }

        private string actualEffortHours = "";
        public string ActualEffortHours { get { return actualEffortHours; } set { actualEffortHours = value; } }

		private string _highlightText = "";
		public string HighlightText { get { return _highlightText; } set { _highlightText=value; } }

		private string showEditButton = "TRUE";
		public string ShowEditButton { 
			get { return showEditButton; }
			// Stored upper-cased so the comparison with "TRUE" in Render ignores case: "true" and
			// "True" both show the link.
			set { showEditButton=value.ToUpper(); }
		}


		// ------------------------------------------
		public bool IsHidden
		{
			get 
			{
				// The key is "TTN" plus the call id, so all note controls of one call share a
				// single flag. Only the stored value "H" counts as hidden.
				string key = "TTN" + this.callId;
				if ( ((PageCommon) this.Page).GetBrowserPreference(key) == "H" ) return true; 
				return false;
			}
		}

		// ------------------------------------------
		public void SetAsHidden()
		{
			string key = "TTN" + this.callId;
			((PageCommon) this.Page).SetBrowserPreference(key,"H");
		}

		// ------------------------------------------
		public void SetAsVisible()
		{
			// Any value other than "H" reads as visible in IsHidden, and "V" is what gets written
			// here.
			string key = "TTN" + this.callId;
			((PageCommon) this.Page).SetBrowserPreference(key,"V");
		}

		// ------------------------------------------
		protected override void Render(HtmlTextWriter output) 
		{
			// When the control is not visible, nothing at all is written, not even the surrounding
			// table.
			if ( this.Visible )
			{

				String newLine=Environment.NewLine;
				// Encoding comes before highlighting and before newlines become <BR>, so the tags
				// added below are the only markup inside the note text.
				string noteText = HttpUtility.HtmlEncode(this.Message);
				if (HighlightText!="")
				{
					string encodedHighlight = HttpUtility.HtmlEncode(HighlightText);
					// The pattern is the encoded highlight, escaped so it matches literally,
					// because the text being searched is already encoded. "$" is doubled because
					// Regex.Replace treats it as a substitution marker in the replacement.
					// Matching ignores case, and a space follows each span.
					noteText=System.Text.RegularExpressions.Regex.Replace(noteText,Regex.Escape(encodedHighlight),"<span class=\"Highlight\">"+encodedHighlight.Replace("$","$$")+"</span> ",RegexOptions.IgnoreCase);
				}
				switch (this.MessageType) 
				{
					case "SUPP":
						// internal and external message use the same formatting
					case "ALL":
						// internal and external message use the same formatting
					case "PRIVATE":
						// The header shows MessageTypeLong, the poster (only when set, and
						// encoded), and CreatedTime as a long date plus short time. Two breaks
						// separate it from the body, which ends with a non-breaking space.
						this.Text = "<Small><font color='gray'>"
							+ this.MessageTypeLong + " "
							+ ((this.PostedBy!="")?" by "+HttpUtility.HtmlEncode(this.PostedBy):"")
							+ " on " + this.CreatedTime.ToLongDateString() + " " + this.CreatedTime.ToShortTimeString() + "</font></Small><BR><BR>" 
							+ noteText.Replace ( newLine, "<BR>" )
							+ "&nbsp;";
						break;
					case "INFO":
						// internal and external message use the same formatting
						this.Text = noteText.Replace ( newLine, "<BR>" );
						break;
					default:
						this.Text = noteText.Replace ( newLine, "<BR>" );
						break;
				}

				if ( this.Attachment != "" ) 
				{
					
					// Stores the call id and file name, joined by an underscore, under "ATTACH"
					// plus AttachmentId, the same id the link below carries. For call 42 and file
					// log.txt, the value is "42_log.txt".
					System.Web.HttpContext.Current.Session["ATTACH" + this.AttachmentId ] = CallId + "_" + attachment;

					// The id is URL-encoded for the query string and then attribute-encoded for
					// the quoted href, and the file name is HTML-encoded for the link text.
					this.Text += "<br>"

						+ LanguageLoader.Translate("DownloadAttachment")
						+"<a class=\"Attachment\" href='../tickets/downloadAttachment.aspx?AttachmentId="+HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(this.AttachmentId))+"'> "+HttpUtility.HtmlEncode(attachment)+" </a>&nbsp;";
				}


				// show effort if the messageType is not INFO AND there is a non-zero value for the effort hours
				int timeEffortMins = (this.ActualEffortHours == "") ? 0 : Convert.ToInt32(this.ActualEffortHours);
				// ActualEffortHours holds a signed count of minutes: empty means 0, and any other
				// non-integer makes Convert.ToInt32 throw. For 135 this gives 2H : 15M in green.
				// For -135, C# division and remainder keep the dividend's sign, giving -2 and -15,
				// and the negations print 2H : 15M in red.
				if (this.MessageType!="INFO" && timeEffortMins!=0)
				{
                    int hours = timeEffortMins/60;
					int mins = timeEffortMins % 60;
                  
					if(timeEffortMins > 0)
						this.Text += "<br><font color='green'><strong>^</strong> " + LanguageLoader.Translate("TimeIncreased") + " " + hours + "H : " + mins + "M</font>&nbsp;";
					else
						this.Text += "<br><font color='red'><strong>v</strong> " + LanguageLoader.Translate("TimeDecreased") + " " + -hours + "H : " + -mins + "M</font>&nbsp;";
						
				}

				// The edit link needs a system administrator, ShowEditButton "TRUE" and one of the
				// types SUPP, ALL or PRIVATE. Organisation and call id come from the page's keys,
				// while the notice id comes from this control.
				if (Utils.IsSysAdmin && this.ShowEditButton=="TRUE")
				{
					switch (this.MessageType) 
					{
						case "SUPP":
							// internal and external message use the same formatting
						case "ALL":
							// internal and external message use the same formatting
						case "PRIVATE":
							this.Text+= "<a class=\"Attachment\" href=\"viewJobNotePane.aspx?Mode=Read&organisation="+((PageCommon) this.Page).Mode.DbKeys.Organisation
								+"&callid="+((PageCommon) this.Page).Mode.DbKeys.CallId
								+"&notice="+this.NoticeId+"\"> view/edit </a>";
							break;
					}
				}
				// A width of 0 falls back to the page's default row width. Ten pixels are then
				// taken off, so 600 gives a table width of 590px.
				double iMyWidth = (this.Width.Value==0)?((PageCommon) this.Page).DefaultTableRowWidth:this.Width.Value;
				output.Write("<table width=\""+ (iMyWidth-10) +"px\" cellspacing=\"0\" cellpadding=\"0\" border=\"1\">");
				output.Write("<tr><td class=\"" + this.CssClass + "\">\n");
				// The class is written on the cell and then cleared, so the Label's own span
				// renders without a class attribute.
				this.CssClass = "";
				base.Render(output);	
				output.Write("</td></tr>");
				output.Write("</table>\n");

			} // this.visible

		} // render

	}

}
