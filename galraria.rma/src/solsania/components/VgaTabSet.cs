/*
 * A compact variant of TabSet that renders each item only as a plain button as wide as the tab
 * width, with no tab images or absolute positioning. It uses the same tab_sel lookup and the same
 * selection rule, and it stores the selected pane URL in TabFrame.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// VGA Version of the standard tab set, with reduced tab sizes
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:TabSet runat=server></{0}:TabSet>")]
	public class VgaTabSet : TabSet
	{
        protected override void Render(HtmlTextWriter output)
		{
			string selected = HttpContext.Current.Request.Form["tab_sel"];
			if(selected == null || selected == "")
				selected = HttpContext.Current.Request["tab_sel"];
			if(selected == null)
				selected = "";

			this.SelectedIndex = 0;

			output.WriteLine("<!-- Copyright Contoso Software 2006 all rights reserved -->");
			output.WriteLine("<table width=\"" + this.Width + "\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">");
			output.WriteLine("<tr>");
			output.WriteLine("<td>");

			HttpContext.Current.Session["TabFrame"]="";

			for (int i=0; i < this.Items.Count; i++)
			{
				// Create the tab button
				Button b = new Button();
				b.ID = "tab_sel";
                string tabTitle = LanguageLoader.Translate("en", this.Items[i].Text).ToUpper(); //We want to always compare in English
				b.Text			= LanguageLoader.Translate(this.Items[i].Text);
				b.EnableViewState= true;
				b.CssClass = "TabButton";

				// The check uses the translated caption, and break ends the loop. Outside demo
				// mode, every item after the first such tab is therefore left out too.
				if((b.Text.ToUpper() == "SIGN-UP INFO" || b.Text.ToUpper() == "FREE TRIAL") && !Utils.IsDemoMode)
					break;

				// Render the selected tab
				// Check selection string
				if((selected!="" && (selected.ToUpper()==tabTitle || selected == b.Text))	|| (selected=="" && i==0)  || (this.Items.Count==1))
				{
					// Unlike TabSet, the pane URL is always built under the panes folder, even for
					// values starting with http, and no licence check hides an upgrade tab.
					this.SelectedIndex = i;

					// Setup the target url
					HttpContext.Current.Session["TabFrame"]= Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/panes/" + this.Items[i].Value + ((this.Items[i].Value.IndexOf("?")==-1)?"?":"&") + HttpContext.Current.Request.QueryString;

					b.CssClass = "TabButtonSelected";
					// tabwidth becomes a pixel width; it is 0 unless TabWidth was set.
					b.Width = tabwidth;

					b.RenderControl(output);
				}
				else
				{
					b.CssClass = "TabButtonRecessed";
					b.Width = tabwidth;
					b.RenderControl(output);
				}
			}
			output.WriteLine("</td>");
			output.WriteLine("</tr>" + "\n");
			output.WriteLine("</table>");

		}
    }
}
