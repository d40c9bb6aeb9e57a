/*
 * Renders its child controls as rows of a three-column table whose widths are fixed by a first row
 * of 1-pixel spacer images: legend 100, validator 20, and the remainder for the control. The table
 * can be wrapped in a fieldset with a legend, and RawRender leaves out both table and fieldset.
 * Output is built in a buffer and written only if the children produced some.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.ComponentModel;
using System.Drawing.Design;
using galraria.rma;


namespace solsania.components {
	/// <summary>
	/// A panel with default size and a spacer that pushes the panel out to the default size.
	/// </summary>
	/// 
	[ParseChildren(false), DefaultProperty("Text"),
	ToolboxData("<{0}:BtTableRow runat=server></{0}:BtTableRow>"),
	ControlBuilderAttribute(typeof(CustomParseControlBuilder))]
	public class BtTableRow : WebControl {
		const int LegendWidth = 100;
		const int ValidatorWidth = 20;
	   private bool _WithPanel = false;
	   
	   /// <summary>
	   /// Under ParseChildren(false), every parsed object that is a Control becomes a child, and
	   /// anything else is dropped.
	   /// </summary>
	   protected override void AddParsedSubObject(object obj) {
			// Override of AddParsedSubObject for Custom Filter control
			// Adds every parsed child control to its' controls collection
			if(obj is Control){
				this.Controls.Add((Control)obj);
				return;
			}
		}
		[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public bool WithPanel {
			get {
				return _WithPanel;
			}
			set {
				_WithPanel = value;
			}
		}

      private bool _RawRender = false;
      public bool RawRender {
			get {
				return _RawRender;
			}
			set {
				_RawRender = value;
			}
		}

		private string _Legend;
		[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string Legend {
			get {
				return _Legend;
			}
			set {
				// Stored already translated, so the fieldset legend shows the translated text.
				_Legend = LanguageLoader.Translate(value);
			}
		}

		/// <summary>
		/// Example: Width 0 and a page default of 600 give an inner width of 596, and 596 - (100 +
		/// 20) = 476 for the control column.
		/// </summary>
		public int InfoColumnWidth {
			get {
				double fullWidth;
				double innerWidth;
				if(this.Width.Value == 0)
				{
   				fullWidth = ((PageCommon)Page).DefaultTableRowWidth;
					innerWidth = fullWidth - 4;
				}
				else
				{
					fullWidth = this.Width.Value;
					innerWidth = fullWidth - 4;
				}
				int iinfoColumn = (int) (innerWidth- (LegendWidth + ValidatorWidth));
				return iinfoColumn;
			}
		}
		
		public int FullWidth {
			get {
				return ((this.Width.Value != 0) ? ((int) this.Width.Value) : ((int) ((PageCommon) this.Page).DefaultTableRowWidth));
			}
		}

      public int InnerFullWidth {
         get {
            int _InnerW = FullWidth - 4;
            return _InnerW;
         }
      }

      private string cellspacing = "0";
      public string CellSpacing {
         get {
            return cellspacing;
         }
         set {
            cellspacing = value;
         }
      }

      private string cellpadding = "0";
      public string CellPadding {
         get {
            return cellpadding;
         }
         set {
            cellpadding = value;
         }
      }

		protected override void Render(HtmlTextWriter writer) {
			try {
			   System.Text.StringBuilder outsb = new StringBuilder();
				StringWriter strOutputSWriter = new StringWriter(outsb);
				HtmlTextWriter output = new HtmlTextWriter(strOutputSWriter);

				if (this.Controls.Count > 0) {
					if (WithPanel && !RawRender) {
						output.WriteBeginTag("fieldset");
						output.WriteAttribute("style", ("width:" + this.FullWidth + "; padding: 0px;"));
						output.Write('>');
						if (Legend != "") {
							output.Write("\n<legend>&nbsp;" + Legend + "&nbsp;</legend>\n");
						}
					}
					if (!RawRender) {
					   output.Write("<table width=\"" + InnerFullWidth + "px\" border=\"0\" cellpadding=\""+CellPadding+"\" cellspacing=\""+CellSpacing+"\" >\n");
					   output.Write("<tr>\n");
						output.Write("<td><img src=\""+Utils.SkinPathCommon+"spacer.gif\" height=\"1\" width=\"" + LegendWidth + "\"></td>\n");
						output.Write("<td><img src=\""+Utils.SkinPathCommon+"spacer.gif\" height=\"1\" width=\"" + InfoColumnWidth + "\"></td>\n");
						output.Write("<td><img src=\""+Utils.SkinPathCommon+"spacer.gif\" height=\"1\" width=\"" + ValidatorWidth + "\"></td>\n");
						output.Write("</tr>\n");
					}
					// The length is measured before and after the children only, so if they write
					// nothing the spacer row and table start are discarded too.
					int startLength = outsb.Length;
					foreach (Control _control in this.Controls) {
						// Literal text of six characters or fewer is skipped, so short runs such
						// as a line break and indentation between child tags stay out of the
						// table.
						if (!(_control is LiteralControl)) {
							_control.RenderControl(output);
						}
						else if (((LiteralControl)_control).Text.Length > 6) {
							_control.RenderControl(output);
						}
					}
					int endLength = outsb.Length;
					if (!RawRender) {
						output.Write("</table>");
					}
					if (WithPanel && !RawRender) {
						output.WriteEndTag("fieldset");
					}
					if (endLength > startLength) {
						writer.Write(outsb);
					}
				}
			}
			catch (Exception) {
			}
		}
	}
}
