/*
 * Writes the HTML table rows that frame form controls. A factory picks one of two layouts: a plain
 * default, or TYPE_B with tab and footer images. Each layout writes section headings, footers and
 * separators, plus the markup placed before and after a single control. Legend, suffix, tooltip,
 * validator and panel type are stored on the formatter when it is built, and the render methods
 * read them from there. Rows assume a three-column table of legend, control and validator cells.
 * RenderRowTop leaves a cell open for the control's own output and RenderRowBottom for the same
 * panel type closes it, so the two are called as a pair around the control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Drawing.Design;
using System.Security.Cryptography;
using System.Data.SqlTypes;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Holds the per-row settings and declares the methods each layout implements. Every writing
	/// method takes its writer as an argument, apart from the stored Output.
	/// </summary>
	public abstract class BtRowFormatBaseClass
   {
      public abstract void BtTableFormatTop(HtmlTextWriter output);
      public abstract void BtTableFormatBottom(HtmlTextWriter output);
      public abstract void BtSectionHeading(HtmlTextWriter output);
      public abstract void BtSectionSubHeading(HtmlTextWriter output);
      public abstract void BtSectionFooter(HtmlTextWriter output);
      public abstract void BtSectionSeparator(HtmlTextWriter output);
      public abstract void RenderRowTop(HtmlTextWriter output);
      public abstract void RenderRowBottom(HtmlTextWriter output);


      /// <summary>
      /// Read once, when the type is first used, and uppercased so the TYPE_B test in the factory
      /// ignores case. Together with the page's RowType option it decides which layout every row
      /// gets.
      /// </summary>
      private static string DefaultRowType = Utils.sParameter("DefaultRowType", "DEFAULT").ToUpper();
		private HtmlTextWriter _output;
		public HtmlTextWriter Output {
			get {
				return _output;
			}
			set {
				_output = value;
			}
		}

		private PageCommon _page;
		public PageCommon PageContext {
			get {
				return _page;
			}
			set {
				_page = value;
			}
		}

		private string _panelItemType;
		public string PanelItemType {
			get {
				// The value is uppercased on each read, so "tableRow" matches the TABLEROW cases.
				// Reading it while unset throws, because ToUpper is called on null.
				return _panelItemType.ToUpper();
			}
			set {
				_panelItemType = value;
			}
		}

		private string _legend;
		public string Legend {
			get {
				return _legend;
			}
			set {
				_legend = value;
			}
		}

		private string _suffix;
		public string Suffix {
			get {
				return _suffix;
			}
			set {
				_suffix = value;
			}
		}

		private BtValidator _validator;
		public BtValidator Validator {
			get {
				return _validator;
			}
			set {
				_validator = value;
			}
		}

		private Control _control;
		public Control Sender {
			get {
				return _control;
			}
			set {
				_control = value;
			}
		}

		private string _toolTip;
		public string ToolTip {
			get {
				return _toolTip;
			}
			set {
				_toolTip = value;
			}
		}

		/// <summary>
		/// Starts at 0 and is only halved for the drop-down tables of the composite rows: 300 gives
		/// 150px per half, and 301 also gives 150 because of integer division.
		/// </summary>
		private int _fieldWidth;
		public int InfoColumnWidth {
			get {
				return _fieldWidth;
			}
			set {
				_fieldWidth = value;
			}
		}

		/// <summary>
		/// Starts at 0. The default heading writes it unchanged, while TYPE_B control rows leave
		/// out the height attribute when it is not above 0.
		/// </summary>
		private int _height;
		public int Height {
			get {
				return _height;
			}
			set {
				_height = value;
			}
		}

		public BtRowFormatBaseClass()
      {
		}

		/// <summary>
		/// Short form for rows that need only a legend. It passes an empty panel type, so
		/// RenderRowTop matches no case and writes nothing, and RenderRowBottom takes its default
		/// branch with no suffix and no validator.
		/// </summary>
		public static BtRowFormatBaseClass NewBtRowFormatBaseClass(
			HtmlTextWriter output,
			string Legend,
			WebControl control)
		{
			return NewBtRowFormatBaseClass(
			output ,
			"",
			null,
			Legend ,
			"",
			"",
			control);
		}

		public static BtRowFormatBaseClass NewBtRowFormatBaseClass(
			HtmlTextWriter output,
			string panelType,
			BtValidator validator,
			string legend,
			string suffix,
			string toolTip,
			Control control)
		{
			// The control must sit on a PageCommon page: another page type fails the cast, and a
			// control without a page fails on reading Mode.
			PageCommon _page = (PageCommon) control.Page;
			PageMode _mode = _page.Mode;
			// TYPE_B is chosen if either the site-wide DefaultRowType or this page's RowType
			// option says TYPE_B. Any other value, including "DEFAULT", gives the plain layout.
			if (DefaultRowType == "TYPE_B" || _mode.GetPageOption("RowType").ToUpper() == "TYPE_B")
			{
				return new BtRowFormatTypeB(output, _page, panelType, validator, legend, suffix, toolTip, control);
			}
			else
			{
				return new BtRowFormatDefault(output, _page, panelType, validator, legend, suffix, toolTip, control);
			}
		}

		/// <summary>
		/// Stores every setting except PageContext, which only the two layout constructors set.
		/// </summary>
		public BtRowFormatBaseClass(
				HtmlTextWriter output,
				string panelType,
				BtValidator validator,
				string legend,
				string suffix,
				string toolTip,
				Control control)
		{
			this.Output = output;
			this.PanelItemType = panelType;
			this.Validator = validator;
			this.Legend = legend;
			this.Suffix = suffix;
			this.ToolTip = toolTip;
			this.Sender = control;
		}
	}
}


//*****************************
//TYPE DEFAULT - DEFAULT ROW FORMAT 
//*****************************
namespace solsania.components
{
	public class BtRowFormatDefault : BtRowFormatBaseClass
	{
		public BtRowFormatDefault() {
		}

		/// <summary>
		/// Also stores the page, which Validator.DoRender receives when the validator cell is
		/// written.
		/// </summary>
		public BtRowFormatDefault(
				HtmlTextWriter output,
				PageCommon page,
				string panelType,
				BtValidator validator,
				string legend,
				string suffix,
				string toolTip,
				Control control)
		{
			this.Output = output;
			this.PanelItemType = panelType;
			this.Validator = validator;
			this.Legend = legend;
			this.Suffix = suffix;
			this.ToolTip = toolTip;
			this.Sender = control;
			this.PageContext = page;
		}

		/// <summary>
		/// The default layout adds nothing before or after the whole table.
		/// </summary>
		public override void BtTableFormatTop(HtmlTextWriter output)
		{}

		public override void BtTableFormatBottom(HtmlTextWriter output)
		{}

		public override void BtSectionHeading(HtmlTextWriter output)
		{
			output.Write("<tr class=\"HeaderRowTr\">");
			// Spans all three columns, and its height comes from Height, so an unset Height writes
			// height="0".
			output.Write("<td class=\"HeaderRowTd\" height=\"" + Height + "\" colspan=\"3\">&nbsp;" + Legend + "</td>");
			output.Write("</tr>\n");
		}

		public override void BtSectionSubHeading(HtmlTextWriter output)
		{
			output.Write("<tr class=\"HeaderRowTr\">");
			output.Write("<td class=\"HeaderRowTd\" height=\"20\" colspan=\"3\">&nbsp;" + Legend + "</td>");
			output.Write("</tr>\n");
		}

		/// <summary>
		/// The footer and the separator write the same 5-pixel header-styled row in this layout.
		/// </summary>
		public override void BtSectionFooter(HtmlTextWriter output)
		{
			output.Write("<tr class=\"HeaderRowTr\">");
			output.Write("<td class=\"HeaderRowTd\" height=\"5\" colspan=\"3\"></td>");
			output.Write("</tr>\n");
		}

		public override void BtSectionSeparator(HtmlTextWriter output)
		{
			output.Write("<tr class=\"HeaderRowTr\">");
			output.Write("<td class=\"HeaderRowTd\" height=\"5\" colspan=\"3\"></td>");
			output.Write("</tr>\n");
		}

		public override void RenderRowTop(HtmlTextWriter output)
		{
			// Panel types other than the four listed write nothing here.
			switch (PanelItemType) {
				case "TABLEROW":
					output.Write("<tr class=\"TableRowTr\" title=\"" + ToolTip + "\">\n");
					output.Write("<td valign='middle' class=\"Legend\">&nbsp;" + Legend + "</td>\n");
					output.Write("<td valign='middle' class='ListItemText'>\n");
					break;
				case "TABLEROWWIDE":
					output.Write("<tr class=\"TableRowTr\" title=\"" + ToolTip + "\">\n");
					output.Write("<td colspan='2' valign='middle' class=\"ListItemText\">\n");
					break;
				// A composite row puts two controls side by side in one control cell. The call
				// order is: Top(OPEN), first control, Bottom(OPEN), which closes the left half,
				// then Top(CLOSE), second control, and Bottom(CLOSE), which closes the nested
				// table and the row.
				case "COMPOSITETABLEROWOPEN":
					output.Write("<tr class=\"TableRowTr\" title=\"" + ToolTip + "\">\n");
					output.Write("<td valign='middle' class=\"Legend\">&nbsp;" + Legend + "</td>\n");
					output.Write("<td valign='middle' class='ListItemText'>\n");
					output.Write("<table width=100% cellpadding=0 cellspacing=0><tr><td width=\"50%\" align=\"left\" class=\"ListItemText\">\n");
					// Drop-down lists get an extra table sized to half of InfoColumnWidth, which
					// Bottom of the same type closes again.
					if (Sender is DropDownList) {
						output.Write(
							"\n" +
							"<table width=" + (InfoColumnWidth/2) + "px cellpadding=0 cellspacing=0>\n" +
							"   <tr>\n" +
							"      <td width=\"" + (InfoColumnWidth/2) + "px\" align=\"left\">\n");
					}
					break;
				case "COMPOSITETABLEROWCLOSE":
					output.Write("<td width=\"50%\" align=\"left\" class=\"ListItemText\">");
					if (Sender is DropDownList) {
						output.Write(
							"\n" +
							"<table width=" + (InfoColumnWidth/2) + "px cellpadding=0 cellspacing=0>\n" +
							"   <tr>\n" +
							"      <td width=\"" + (InfoColumnWidth/2) + "px\" align=\"left\">\n");
					}
					break;
			}
		}

		/// <summary>
		/// Closes exactly what RenderRowTop opened for the same PanelItemType, then adds the
		/// validator cell where the row has one.
		/// </summary>
		public override void RenderRowBottom(HtmlTextWriter output)
		{
			PageCommon page = (PageCommon)this.Sender.Page;
			PageMode Mode = page.Mode;
			switch (PanelItemType) {
				case "TABLEROW":
					// A suffix is written after one space, so "kg" becomes " kg". An empty suffix
					// writes nothing, while a null suffix is not equal to "" and writes a lone
					// space.
					output.Write((Suffix == "") ? "" : " " + Suffix);
					output.Write("</td><td>\n");
					if (Validator != null) { Validator.DoRender(output, PageContext); }
					output.Write("</td>\n");
					output.Write("</tr>\n");
					// A 2-pixel spacer row across all three columns follows each finished row in
					// this layout.
					output.Write("<tr><td height=2 colspan=3></td></tr>\n");
					break;
				case "TABLEROWWIDE":
					output.Write((Suffix == "") ? "" : " " + Suffix);
					// TABLEROWWIDE's control cell already spans two columns, so this validator
					// cell completes the three.
					output.Write("</td><td>\n");
					if (Validator != null) { Validator.DoRender(output, PageContext); }
					output.Write("</td>\n");
					output.Write("</tr>\n");
					output.Write("<tr><td height=2 colspan=3></td></tr>\n");
					break;
				case "COMPOSITETABLEROWOPEN":
					if (Sender is DropDownList) {
						output.Write("\n      </td>\n" +
							"   </tr>\n" +
							"</table>\n");
					}
					output.Write(((Suffix == "") ? "" : " " + Suffix));
					output.Write("</td>");
					break;
				case "COMPOSITETABLEROWCLOSE":
					if (Sender is DropDownList) {
						output.Write("\n      </td>\n" +
							"   </tr>\n" +
							"</table>\n");
					}
					output.Write(((Suffix == "") ? "" : " " + Suffix));
					// Closes the second half cell, the nested table and the outer control cell,
					// before the validator cell ends the row.
					output.Write("</td></tr></table>");
					output.Write("</td><td class='ListItemText'>\n");
					if (Validator != null) { Validator.DoRender(output, PageContext); }
					output.Write("</td>\n");
					output.Write("</tr>\n");
					output.Write("<tr><td height=2 colspan=3></td></tr>\n");
					break;
				// Used for panel types with no row markup, such as the empty type from the short
				// factory, so only the suffix and the validator output are written inline.
				default:
					output.Write((Suffix == "") ? "" : " " + Suffix);
					if (Validator != null) { Validator.DoRender(output, PageContext); }
					break;
			}
		}
	}
}

//*****************************
//TYPE B - Headings with custom corner graphics
//*****************************
namespace solsania.components
{
	/// <summary>
	/// Same row contract as the default layout. Headings and footers are drawn with images from the
	/// skin, and control rows drop the validator cell when there is no message.
	/// </summary>
	public class BtRowFormatTypeB : BtRowFormatBaseClass {
		public BtRowFormatTypeB() {
		}

		public BtRowFormatTypeB(
			HtmlTextWriter output,
			PageCommon page,
			string panelType,
			BtValidator validator,
			string legend,
			string suffix,
			string toolTip,
			Control control)
		{
			this.Output = output;
			this.PanelItemType = panelType;
			this.Validator = validator;
			this.Legend = legend;
			this.Suffix = suffix;
			this.ToolTip = toolTip;
			this.Sender = control;
			this.PageContext = page;
		}

		public override void BtTableFormatTop(HtmlTextWriter output)
		{}

		public override void BtTableFormatBottom(HtmlTextWriter output)
		{}

		public override void BtSectionHeading(HtmlTextWriter output)
		{
			// The heading is a one-row nested table. TabA and TabC frame the legend cell, whose
			// background is TabB, TabE fills the rest of the width at 100%, and TabD closes the
			// right end. All images are read from the skin's Tab folder.
			string tabpath = PageContext.SkinPathCommon + "/Tab/";
			output.Write("<tr>");
			output.Write("<td height='" + Height + "' colspan='3'>");
			output.Write("<table border='0' cellpadding='0' cellspacing='0' width='100%'>\n");
			output.Write("<tr class='HeaderRowTd'>\n");
			output.Write("<td><img name='TabA' src='"+tabpath+"TabA.gif' width='12' height='30' border='0' alt=''></td>\n");
			// Spaces become &nbsp; so the heading text does not wrap inside the tab graphic. A
			// null Legend throws.
			output.Write("<td background='"+tabpath+"TabB.gif' class='HeaderRowTd'>"  + "<font size='2'>" + Legend.Replace(" ", "&nbsp;") + "</font>" + "</td>\n");
			output.Write("<td><img name='TabC' src='"+tabpath+"TabC.gif' width='12' height='30' border='0' alt=''></td>\n");
			output.Write("<td width='100%' background='"+tabpath+"TabE.gif'></td>\n");
			output.Write("<td><img name='TabD' src='"+tabpath+"TabD.gif' width='15' height='30' border='0' alt=''></td>\n");
			output.Write("</tr>\n");
			output.Write("</table>\n");
			output.Write("</td></tr>\n");
		}

		public override void BtSectionSubHeading(HtmlTextWriter output)
		{
			output.Write("<tr class=\"HeaderRowTr\">");
			output.Write("<td class=\"HeaderRowTd\" height=\"20\" colspan=\"3\">&nbsp;" + Legend + "</td>");
			output.Write("</tr>\n");
		}

		public override void BtSectionFooter(HtmlTextWriter output)
		{
			// The footer is a 12-pixel strip: FootA and FootC on the edges and FootB stretched
			// between them.
			string tabpath = PageContext.SkinPathCommon + "/Tab/";
			output.Write("<tr>");
			output.Write("<td height='12' colspan='3'>");
			output.Write("<table border='0' cellpadding='0' cellspacing='0' width='100%'>\n");
			output.Write("<tr>\n");
			output.Write("<td rowspan='2'><img name='FootA' src='"+tabpath+"FootA.gif' width='10' height='12' border='0' alt=''></td>\n");
			output.Write("<td rowspan='2' background='"+tabpath+"FootB.gif' width='100%'></td>\n");
			output.Write("<td rowspan='2'><img name='FootC' src='"+tabpath+"FootC.gif' width='10' height='12' border='0' alt=''></td>\n");
			output.Write("</tr>\n");
			output.Write("</table>\n");
			output.Write("</td></tr>\n");
		}

		public override void BtSectionSeparator(HtmlTextWriter output)
		{
			output.Write("<tr class=\"HeaderRowTr\">");
			output.Write("<td class=\"HeaderRowTd\" height=\"5\" colspan=\"3\"></td>");
			output.Write("</tr>\n");
		}

		public override void RenderRowTop(HtmlTextWriter output)
		{
			try {
				// A validator with no message gets no cell of its own, and the control cell widens
				// to cover that column instead.
				bool hasMessage = Validator != null ? Validator.HasMessage : false;
				// The height attribute is added only when Height is above 0, so an unset Height
				// leaves row height to the browser.
				string h = Height > 0 ? "Height="+Height : "";
				switch (PanelItemType) {
					case "TABLEROW":
						output.Write("<tr class=\"TableRowTr\" title=\"" + ToolTip + "\">\n");
						output.Write("<td " + h + " valign='middle' class=\"Legend\">&nbsp;" + Legend + "</td>\n");
						if (hasMessage) output.Write("<td valign='middle' class='ListItemText'>\n");
						else output.Write("<td colspan='2' valign='middle' class='ListItemText'>\n");
						break;
					case "TABLEROWWIDE":
						output.Write("<tr class=\"TableRowTr\" title=\"" + ToolTip + "\">\n");
						if (hasMessage) {
							output.Write("<td " + h + " colspan='2' valign='middle' class=\"ListItemText\">\n");
						}
						else {
							// With no legend and no message the control takes all three columns.
							output.Write("<td " + h + " colspan='3' valign='middle' class=\"ListItemText\">\n");
						}
						break;
					case "COMPOSITETABLEROWOPEN":
						output.Write("<tr class=\"TableRowTr\" title=\"" + ToolTip + "\">\n");
						output.Write("<td " + h + " valign='middle' class=\"Legend\">&nbsp;" + Legend + "</td>\n");
						output.Write("<td valign='middle' class='ListItemText'>\n");
						output.Write("<table width=100% cellpadding=0 cellspacing=0><tr><td width=\"50%\" align=\"left\" class=\"ListItemText\">\n");
						if (Sender is DropDownList) {
							output.Write(
								"\n" +
								"<table width=" + (InfoColumnWidth/2) + "px cellpadding=0 cellspacing=0>\n" +
								"   <tr>\n" +
								"      <td width=\"" + (InfoColumnWidth/2) + "px\" align=\"left\">\n");
						}
						break;
					case "COMPOSITETABLEROWCLOSE":
						output.Write("<td width=\"50%\" align=\"left\" class=\"ListItemText\">");
						if (Sender is DropDownList) {
							output.Write(
								"\n" +
								"<table width=" + (InfoColumnWidth/2) + "px cellpadding=0 cellspacing=0>\n" +
								"   <tr>\n" +
								"      <td width=\"" + (InfoColumnWidth/2) + "px\" align=\"left\">\n");
						}
						break;
				}
			}

			catch (Exception) {
			}
      }

		public override void RenderRowBottom(HtmlTextWriter output)
		{
			// Must give the same result as in RenderRowTop, otherwise the validator cell here
			// would not match the colspan written there. TYPE_B adds no 2-pixel spacer rows.
			bool hasMessage = Validator != null ? Validator.HasMessage : false;
			switch (PanelItemType) {
				case "TABLEROW":
					output.Write((Suffix == "") ? "" : " " + Suffix);
					output.Write("</td>\n");
					if (hasMessage) {
						output.Write("<td class='ListItemText' align='center'>\n");
						if (Validator != null) { Validator.DoRender(output, PageContext); }
						output.Write("</td>\n");
					}
					output.Write("</tr>\n");
					break;
				case "TABLEROWWIDE":
					output.Write((Suffix == "") ? "" : " " + Suffix);
					output.Write("</td>\n");
					if (hasMessage) {
						output.Write("<td class='ListItemText' align='center'>\n");
						if (Validator != null) { Validator.DoRender(output, PageContext); }
						output.Write("</td>\n");
					}
					output.Write("</tr>\n");
					break;
				case "COMPOSITETABLEROWOPEN":
					if (Sender is DropDownList) {
						output.Write("\n      </td>\n" +
							"   </tr>\n" +
							"</table>\n");
					}
					output.Write(((Suffix == "") ? "" : " " + Suffix));
					output.Write("</td>");
					break;
				case "COMPOSITETABLEROWCLOSE":
					if (Sender is DropDownList) {
						output.Write("\n      </td>\n" +
							"   </tr>\n" +
							"</table>\n");
					}
					output.Write(((Suffix == "") ? "" : " " + Suffix));
					output.Write("</td></tr></table>");
					output.Write("</td>");
					if (hasMessage) {
						output.Write("<td class='ListItemText' align='center'>\n");
						if (Validator != null) { Validator.DoRender(output, PageContext); }
						output.Write("</td>\n");
						output.Write("</tr>\n");
					}
					else {
						// Without a message an empty cell still fills the third column of the
						// composite row.
						output.Write("<td class='ListItemText'></td></tr>");
					}

					break;
				default:
					output.Write((Suffix == "") ? "" : " " + Suffix);
					if (Validator != null) { Validator.DoRender(output, PageContext); }
					break;
			}
		}
	}
}
