/*
 * BtDataGrid preset that shows job notes without a header or footer, filling a BtTextBoxJobNote in
 * each item from the bound DataRowView. Fields are copied across. The upper-cased NOTE_TYPE, and
 * for private notes the SUB_TYPE, choose a label and CSS class, and some private sub-types get an
 * icon prepended to the message. The grid's Keyword, read from the request in the base OnLoad, is
 * passed on for highlighting.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Grid showing the notes of a job.
	/// </summary>
	[ToolboxData("<{0}:BtJobNoteGrid runat=server></{0}:BtJobNoteGrid>")]
	[DefaultProperty("Text")] 
	public class BtJobNoteGrid : BtDataGrid
	{
		private string showEditButtons = "TRUE";
		public string ShowEditButtons
		{
			get {return showEditButtons;}
			// Stored upper case, so "true" becomes "TRUE", and handed to each note's
			// ShowEditButton.
			set {showEditButtons=value.ToUpper();}
		}
				
		public BtJobNoteGrid()
		{
			AutoGenerateColumns = false;
			BorderWidth = 0;
			CellPadding = 1;
			CellSpacing = 0;
			ShowHeader = false;
			ShowFooter = false;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Reset after base.OnLoad on every request, so paging starts at page 0.
			CurrentPageIndex = 0;
		}
		
		protected override void OnItemDataBound(DataGridItemEventArgs e)
		{
			base.OnItemDataBound(e);
		
			// Header, separator and footer rows carry no data item, so they return before the row
			// view is read.
			switch(e.Item.ItemType)
			{
				case ListItemType.Header:
					return;

				case ListItemType.Separator:
					return;

				case ListItemType.Footer:
					return;
			}			
			
			// The item template must contain a BtTextBoxJobNote with ID jobNoteItem, and the data
			// source must yield DataRowView items with the columns read below.
			BtTextBoxJobNote jobNoteItem =(BtTextBoxJobNote)e.Item.FindControl("jobNoteItem");

			System.Data.DataRowView drv = (System.Data.DataRowView)e.Item.DataItem;
				jobNoteItem.Message		= drv["NOTE_TEXT"].ToString();

				jobNoteItem.PostedBy		= drv["REALNAME"].ToString();
			
				jobNoteItem.MessageType	= drv["NOTE_TYPE"].ToString().ToUpper();
				jobNoteItem.MessageTypeLong	= LanguageLoader.Translate(jobNoteItem.MessageType);
				jobNoteItem.Attachment	= drv["ATTACHMENT"].ToString();
				jobNoteItem.NoticeId	= drv["NOTE_ID"].ToString();					
				jobNoteItem.ExternalLink = drv["EXT_LINK"].ToString();
				jobNoteItem.SubType = drv["SUB_TYPE"].ToString();
				// NOTE_ID feeds both NoticeId and AttachmentId.
				jobNoteItem.AttachmentId = drv["NOTE_ID"].ToString();
				jobNoteItem.CallId = drv["CALL_ID"].ToString();
				jobNoteItem.ActualEffortHours = drv["HRS_EFFORT_TO_ADD"].ToString();

				// This is a direct cast, so the CREATED_DATE_TIME value must be a DateTime and not
				// DBNull.
				jobNoteItem.CreatedTime = (DateTime)drv["CREATED_DATE_TIME"];

				jobNoteItem.HighlightText	= this.Keyword;

				// Matches on the upper-cased type, so "supp" and "SUPP" behave the same; any
				// unlisted type gets an empty label and the InfoJobNote class.
				switch(jobNoteItem.MessageType)
				{
					case "ALL":
						jobNoteItem.MessageTypeLong	= "Note";
						jobNoteItem.CssClass = "JobNoteAll";					
						break ;

					case "SUPP":
						jobNoteItem.MessageTypeLong	= "Supporter Note";					
						jobNoteItem.CssClass = "JobNoteSupp";					
						break;

					case "PRIVATE":
						jobNoteItem.MessageTypeLong	= "Private message";
						jobNoteItem.CssClass = "JobNotePrivate";
					// SubType is not upper-cased, so only an exact upper-case JA, JB or IR changes
					// a private note; other sub-types keep the private styling.
					switch(jobNoteItem.SubType)
					{
						case "JA":
							jobNoteItem.MessageTypeLong	= "Jeopardy Warning A";
							jobNoteItem.CssClass = "JobNoteInfoWarning";
							// The icon tag is prepended to Message, so a JA note shows 20.gif from
							// the skin's common icon_priority folder to the left of its text.
							jobNoteItem.Message=	"<img align=left border=0 src=\"" + PageContext.SkinPathCommon + "/icon_priority/20.gif\"/>" + jobNoteItem.Message;
							break;
						case "JB":
							jobNoteItem.MessageTypeLong	= "Jeopardy Warning B";							
							jobNoteItem.CssClass = "JobNoteInfoWarning";
							jobNoteItem.Message=	"<img align=left border=0 src=\"" + PageContext.SkinPathCommon + "/icon_priority/30.gif\"/>" + jobNoteItem.Message;
							break;
						case "IR":
							jobNoteItem.MessageTypeLong	= "Turnround Warning ";
							jobNoteItem.CssClass = "JobNoteInfoWarning";
							jobNoteItem.Message=	"<img align=left border=0 src=\"" + PageContext.SkinPathCommon + "/icon_priority/30.gif\"/>" + jobNoteItem.Message;
							break;
						}
						break;
			
				case "INFO":
						jobNoteItem.MessageTypeLong	= "Info ";
						jobNoteItem.CssClass = "JobNoteInfo";
						break;

					default:
						jobNoteItem.MessageTypeLong = "";
						jobNoteItem.CssClass = "InfoJobNote";
						break;										
				}
				
				jobNoteItem.ShowEditButton = ShowEditButtons;						
				
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
		}
	}
}
