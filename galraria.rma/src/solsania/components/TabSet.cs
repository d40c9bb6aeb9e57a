/*
 * Renders the items of a RadioButtonList as a row of absolutely positioned tab images, each
 * holding a server Button with the ID tab_sel. Render finds the selection in the posted or query
 * tab_sel value, then has StandardTab draw each item. StandardTab skips hidden tabs and draws the
 * matching tab as selected, storing its pane URL in the session under TabFrame; the rest are drawn
 * recessed. The counter j, passed by ref, counts only drawn tabs, so skipped tabs leave no gap.
 * Sizes are set as strings and kept as integers.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using galraria.rma;

namespace solsania.components
{
	[DefaultProperty("Text"), ToolboxData("<{0}:TabSet runat=server></{0}:TabSet>")]
	public class TabSet : System.Web.UI.WebControls.RadioButtonList
	{

		/// <summary>
		/// Pixel width of each side image; TabHeight is the pixel height of every tab image.
		/// </summary>
		private const int	SideTabWidth	= 22;
		private const int	TabHeight	= 44;

		protected string text;
		/// <summary>
		/// Compared with "FALSE" after upper-casing, so any other value turns on the special
		/// leftmost image for item 0.
		/// </summary>
		protected string useSpecialVeryLeftTabImage = "FALSE";
		protected int offset	= 24;
		protected string images;
		protected string target;

		/// <summary>
		/// The DefaultValue attributes on the properties do not set these fields. tabwidth and
		/// overlap start at 0, and offset and topposition start at their initializers, unless the
		/// markup sets them.
		/// </summary>
		protected int tabwidth;
		protected int overlap;
		protected int topposition	= 40;
		string CopyrightMsg;

		[
		Category("Appearance"),
		DefaultValue(""),
		Bindable(true)
		]
		public override string Text
		{
			get
			{
				return text;
			} 
			set
			{
				text = value;
			}

		}

		[
		DefaultValue("100"), 
		Category("Appearance"),
		Bindable(true)
		]
		public string TabWidth
		{
			get{ return tabwidth.ToString();}
			set
			{
				// Convert.ToInt32 throws on non-numeric text and gives 0 for null. Offset, Overlap
				// and TopPosition convert the same way.
				tabwidth = Convert.ToInt32(value);
			}
		}

		[
		Category("Appearance"),
		DefaultValue("20"),
		Bindable(true)
		]
		public string Offset
		{
			get{ return offset.ToString();}
			set
			{
				offset = Convert.ToInt32(value);
			}
		}

		public string UseSpecialVeryLeftTabImage
		{
			get{ return useSpecialVeryLeftTabImage.ToUpper();}
			set
			{
				useSpecialVeryLeftTabImage = value;
			}
		}
		[
		Bindable(true), 
		Category("Appearance"),
		DefaultValue("100")
		]
		public string Overlap
		{
			get{ return overlap.ToString();}
			set
			{
				overlap = Convert.ToInt32(value);
			}
		}
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("40")
		]
		public string TopPosition
		{
			get{ return topposition.ToString();}
			set
			{
				topposition = Convert.ToInt32(value);
			}
		}
		[
		DefaultValue("images"), 
		Bindable(true), 
		Category("Appearance")
		]
		public string Images
		{
			get{return images;}
			set{images = value;}
		}

		[
		Category("Appearance"),
		DefaultValue(""), 
		Bindable(true)
		]
		public string Target
		{
			get{return target;}
			set{target = value;}
		}

		public TabSet()
		{}

		protected override void Render(HtmlTextWriter output)
		{
			// The form value wins. When it is missing or empty, the combined Request collection
			// (query string, form, cookies, server variables) is tried, and null becomes empty, so
			// StandardTab never compares against null.
			string selected = HttpContext.Current.Request.Form["tab_sel"];
			if(selected == null || selected == "")
				selected = HttpContext.Current.Request["tab_sel"];
			if(selected == null)
				selected = "";

			// Reset before drawing; StandardTab moves it to the item that matches.
			this.SelectedIndex = 0;

			if(this.CopyrightMsg==null)
				this.CopyrightMsg   = "<!-- Copyright Contoso Software " + DateTime.Now.Year + " all rights reserved -->";
			output.WriteLine(CopyrightMsg);
			output.WriteLine("<table width=\"" + this.Width + "\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">");
			output.WriteLine("<tr>");
			output.WriteLine("<td height=\"40\">");

			// Cleared so that a render where no tab matches leaves TabFrame empty, rather than
			// holding an earlier value.
			HttpContext.Current.Session["TabFrame"]="";

			// j holds the count of tabs drawn so far and is shared by ref, so each drawn tab is
			// placed after the previous drawn one.
			int k=0, j = 0;
			// Render the recessed tabs
			for (k=0, j = 0; k < this.Items.Count; k++)
				this.StandardTab(output,k, selected, ref j);

			output.WriteLine("</td>");
			output.WriteLine("</tr>" + "\n");
			output.WriteLine("</table>");

		}

		/// <summary>
		/// Returns false without writing anything for tabs hidden by demo mode or by the licence
		/// check, and true after drawing a tab. i indexes Items, while j is the drawn position that
		/// sets the left offset.
		/// </summary>
		public bool StandardTab(HtmlTextWriter output, int i, string sel, ref int j)
		{
			Button b = new Button();
			b.ID = "tab_sel";		
			// aoColName is the untranslated caption upper-cased and drives the hide rules.
			// tabTitle is the English translation upper-cased and is matched against the
			// selection, as is the button's own translated caption.
			string aoColName = this.Items[i].Text.ToUpper();
			string tabTitle = LanguageLoader.Translate("en", this.Items[i].Text).ToUpper();
			b.Text = LanguageLoader.Translate(this.Items[i].Text);
			b.EnableViewState = true;
			b.CssClass = "TabButton";

            if (!galraria.rma.Utils.IsDemoMode)
            {
               // switch off tabs for all but RazorNet
               if ((aoColName == "FREE TRIAL") || (aoColName == "SIGN-UP INFO") || (aoColName == "TOUR"))
                  return false; // not added
            }

            // The upgrade tab is hidden for logins that pass the licence qualification check.
            if (aoColName == "TAB-UPGRADE" && LicenceKey.CheckDTypeLicenseQualification(galraria.rma.Utils.CurrentLogin))
                return false;

			// Render the selected tab
			// Check selection string

			if((sel!="" && (sel.ToUpper()==tabTitle || sel == b.Text))	|| (sel=="" && i==0)  || (this.Items.Count==1))
			{
                // An item is selected when the posted value equals its English title ignoring case
                // or its caption exactly, when nothing was posted and it is item 0, or when it is
                // the only item. If item 0 is hidden and nothing was posted, no tab is selected.
                // Values starting with http (any case) become TabFrame as they are; others become
                // a path under the panes folder with the current query string added, using & when
                // the value already has ?, e.g. view.aspx with a=1 gives .../panes/view.aspx?a=1.
                this.SelectedIndex = i;

				// Setup the target url
				if(this.Items[i].Value.ToLower().StartsWith("http"))
					HttpContext.Current.Session["TabFrame"]=this.Items[i].Value;
				else
					HttpContext.Current.Session["TabFrame"]= Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/panes/" + this.Items[i].Value + ((this.Items[i].Value.IndexOf("?")==-1)?"?":"&") + HttpContext.Current.Request.QueryString;

				// Left is offset + overlap + j*tabwidth, minus overlap for every tab after the
				// first. With offset 24, overlap 10 and tabwidth 100, that gives 34 for j=0 and
				// 124 for j=1, so tabs step by tabwidth - overlap. The selected tab gets z-index
				// 100 so it sits above the recessed ones.
				output.WriteLine("<div id=\"Resessed" + i + "\" style=\"position:absolute; width:" + TabWidth + "px; height:30px; z-index:" + 100 + "; top: " + TopPosition + "px; left: " + (offset+overlap+(j*tabwidth)-((j==0)?0:overlap)) + "px;\">" +
					"<table width=\"" + TabWidth + "\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><tr><td width=\"" + SideTabWidth + "\">" +
					((i<=0 && this.UseSpecialVeryLeftTabImage != "FALSE")?"<img border=0 src=\"" + this.Images + "/tabs_SelectedVeryLeft.gif\" width=\"" + SideTabWidth + "\" height=\"" + TabHeight + "\"/>":"<img border=0 src=\"" + this.Images + "/tabs_SelectedLeft.gif\" width=\"" + SideTabWidth + "\" height=\"" + TabHeight + "\"/>") +
					"</td>" + 
					" <td style=\"cursor: hand;\" width=\"" + TabWidth + "px;\" align=\"center\" valign=\"bottom\" background=\"" + this.Images + "/tabs_SelectedMiddle.gif\">" +
						"<div class=\"TabTextSelected\">" +
						"<table cellpadding=\"0\" cellspacing=\"0\">" +
						"<tr><td width=\"" + (tabwidth-overlap-25) + "px\">");
				

				b.CssClass = "TabButtonSelected";
				// The button is tabwidth - overlap - 25 pixels wide, matching the inner cell; with
				// tabwidth 100 and overlap 10 that is 65.
				b.Attributes.Add("STYLE", "width:" + (tabwidth-overlap-25) + "px;height=80%;");

				b.Attributes.Add("TYPE","Button");

				// Every tab button carries the ID tab_sel, the same key Render looks up in the
				// form and request.
				b.RenderControl(output);

				output.WriteLine( "<br><img width='20' height='4' src='/transparent.gif'></image></td></tr>" +
								  "<tr><td height=\"4\"></td></tr>" +
								  "</table>" +
								  "</div>" +
								  "</td>" +
							  "<td width=\"" + SideTabWidth + "\"><img border=0 src=\"" + this.Images + "/tabs_SelectedRight.gif\" width=\"" + SideTabWidth + "\" height=\"" + TabHeight + "\"/></td></tr></table></div>" + "\n");
			}
			else
			{

				// Address the output stream directly allow any text (and not the standard "text=123")

				output.WriteLine("<div id=\"Recessed" + i + "\" style=\"position:absolute; width:" + TabWidth + "px; height:30px; z-index:" + (i+1) + "; top: " + TopPosition + "px; left: " + (offset+overlap+(j*tabwidth)-((j==0)?0:overlap)) + "px;\">" +
					"<table width=\"" + TabWidth + "\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><tr><td width=\"" + SideTabWidth + "\">" +
					((i<=0 && this.UseSpecialVeryLeftTabImage != "FALSE")?"<img border=0 src=\"" + this.Images + "/tabs_RecessedVeryLeft.gif\" width=\"" + SideTabWidth + "\" height=\"" + TabHeight + "\"/>":"<img border=0 src=\"" + this.Images + "/tabs_RecessedLeft.gif\" width=\"" + SideTabWidth + "\" height=\"" + TabHeight + "\"/>") +
					"</td>" + 
					" <td style=\"cursor: hand;\" width=\"" + TabWidth + "px\" align=\"center\" valign=\"bottom\" background=\"" + this.Images + "/tabs_RecessedMiddle.gif\">" +
						"<div class=\"TabTextSelected\">" +
						"<table cellpadding=\"0\" cellspacing=\"0\">" +
						"<tr><td width=\"" + (tabwidth-overlap-25) + "px\">");
				
				// Recessed tabs use the recessed images and a z-index of i+1, so later items draw
				// over earlier ones where they overlap.
				b.CssClass = "TabButtonRecessed";
				b.Attributes.Add("STYLE", "width:" + (tabwidth-overlap-25) + "px;height=80%;");
				
				// legacy fields
				b.Attributes.Add("TYPE","Button");

				b.RenderControl(output);
				output.WriteLine( "<br><img width='20' height='4' src='/transparent.gif'></image></td></tr>" +
					"<tr><td height=\"4\"></td></tr>" +
					"</table>" +
					"</div>" +
					"</td>" +
					"<td width=\"" + SideTabWidth + "\"><img border=0 src=\"" + this.Images + "/tabs_RecessedRight.gif\" width=\"" + SideTabWidth + "\" height=\"" + TabHeight + "\"/></td></tr></table></div>" + "\n");
			}

			// Only drawn tabs advance j; hidden tabs returned earlier and take no slot.
			j++;
			return true;

		}
	}
}
