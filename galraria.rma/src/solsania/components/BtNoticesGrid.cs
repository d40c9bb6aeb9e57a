/*
 * BtDataGrid preset that lists notices. Each data item fills a BtTextBoxNotice from its
 * DataRowView, with the upper-cased TYPE choosing a translated label and CSS class, and an image
 * is added when OPTIONS holds HIPRIO. Render then writes a translated count header above the grid,
 * all inside a full-width table.
 */
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Grid showing the notices.
	/// </summary>
	[ToolboxData("<{0}:BtNoticesGrid runat=server></{0}:BtNoticesGrid>")]
	[DefaultProperty("Text")] 
	public class BtNoticesGrid : BtDataGrid
	{
		public BtNoticesGrid()
		{
			AutoGenerateColumns = false;
			BorderWidth = 0;
			CellPadding = 0;
			CellSpacing = 4;
			ShowHeader = false;
			ShowFooter = false;
			AllowSorting = true;
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad (e);

			// Reset after base.OnLoad on every request, so binding starts from page 0.
			CurrentPageIndex = 0;
		}

		protected override void OnItemDataBound(DataGridItemEventArgs e)
		{
			base.OnItemDataBound(e);

			switch(e.Item.ItemType)
			{
				case ListItemType.Header:
					return;

				case ListItemType.Separator:
					return;

				case ListItemType.Footer:
					return;
			}

			// The item template must contain a BtTextBoxNotice with ID noticeItem, and rows must
			// provide the columns read below, with DATE_TIME_EXPIRES holding a DateTime.
			BtTextBoxNotice noticeItem =(BtTextBoxNotice)e.Item.FindControl("noticeItem");

			System.Data.DataRowView drv = (System.Data.DataRowView)e.Item.DataItem;
				noticeItem.Message		= drv["Message"].ToString();
				noticeItem.NoticeId		= drv["NOTE_ID"].ToString();
				noticeItem.Expires		= (System.DateTime)drv["DATE_TIME_EXPIRES"];
				noticeItem.Organisation	= drv["CLIENT_ID"].ToString();
				noticeItem.Customer		= drv["SITE_ID"].ToString();
				// The image is set only for rows whose OPTIONS text matches HIPRIO through
				// Utils.Contains.
				if( Utils.Contains( drv["OPTIONS"].ToString(), "HIPRIO" ) )
				{
					noticeItem.Image	= Utils.ShowCommonImage(PageContext,"notices","HiPrio.gif","align=left");
				}

			// Upper-casing makes the match case-insensitive; unknown types get no label and the
			// StandardNotice class, the same class used for BCAST.
			switch( drv["TYPE"].ToString().ToUpper() )
			{
				case "BCAST":
					noticeItem.MessageType = LanguageLoader.Translate("Broadcast-Message");
					noticeItem.CssClass = "StandardNotice";					
					break ;
					
				case "ORG":
					noticeItem.MessageType = LanguageLoader.Translate("Notes-OrganisationWide"); 
					noticeItem.CssClass = "OrganisationNotice";					
					break;

				case "SITE":
					noticeItem.MessageType	= LanguageLoader.Translate("Notes-SiteWide");
					noticeItem.CssClass = "SiteNotice";					
					break;

				default:
					noticeItem.MessageType	="";
					noticeItem.CssClass = "StandardNotice";					
					break;										
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Header is rebuilt from Items.Count at render time, which counts the items bound on
			// the current page.
			Header = "";
			if(Items.Count == 1)
				Header = LanguageLoader.Translate("Notes-YouHaveSingular");
			else if(Items.Count > 1)
				Header = LanguageLoader.Translate("Notes-YouHavePlural");
			else
				Header = LanguageLoader.Translate("Notes-YouHaveNone");
				
				// [ARG1] is replaced by the count, so 3 items give the plural text with 3 in place
				// of the marker; texts without the marker are unchanged.
				Header = Header.Replace("[ARG1]",Items.Count.ToString());


			// The header span and the grid share one cell of this table, with the header first.
			writer.Write("<table width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"\"><tr><td>\n");

			writer.Write("<span class=\"Header\">" + Header + "</span>");
			base.Render(writer);
			writer.Write("</td></tr></table>\n");
		}
	}
}
