/*
 * A text box drawn inside the shared row layout that takes its visibility, read-only state and
 * initial text from the page mode and a row template. Its flag properties are strings upper-cased
 * on assignment and compared with "TRUE", so "true" and "True" both turn a flag on. On a first
 * request OnPreRender copies TheText into Text; in INSERT mode Render then replaces it with the
 * template's default text, so the template wins there. Render can drop the control for users who
 * are not support users, can show it as plain encoded text when read-only, and logs any exception
 * instead of letting it reach the page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using galraria.rma;

namespace solsania.components
{
	[DefaultProperty("Text"), ToolboxData("<{0}:BtTextBox runat=server></{0}:BtTextBox>")]
	public class BtTextBox : System.Web.UI.WebControls.TextBox
	{
		private const int LegendWidth      = 100;
		private const int ValidatorWidth   = 20;
		private string   panelItemType     = "";
		private string   legend            = "";
		private string   legend2           = "";
		private string   _theText          = "";
		private string   _visibleRegardless= "";
		private string   _enableRegardless = "";
		private string   _highlightText    = "";
		private string   _textIfBlank      = "";
		private string   _restrictToSupport= "";
		private string   _bold             = "";
		private string   _fontSize         = "";
		/// <summary>
		/// Defaults to "FALSE", so a read-only box renders as an input unless this is set to TRUE.
		/// </summary>
		private string   _showAsTextInReadMode = "FALSE";
		private string   defaultText;

		private string _messageCode = "";


		public  string HelpText     = "";


		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string MessageCode
		{
			get { return  _messageCode; }
			set { _messageCode = value.ToLower(); }
		}


		public string TheText
		{
			get { return _theText; }
			set { _theText = value; }
		}


		public string TextIfBlank
		{
			get { return _textIfBlank; }
			set { _textIfBlank = value; }
		}

		
		public string DefaultText
		{
			get { return defaultText;}
			set { defaultText = value; }
		}


		public string HighlightText
		{
			get { return _highlightText; }
			set { _highlightText=value; }
		}


		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string PanelItemType
		{
			get { return panelItemType; }
			set { panelItemType = value; }
		}
		

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string Legend
		{
			get { return legend; }
			set { legend = LanguageLoader.Translate(value); }
		}
		

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string ExtraText
		{
			get { return legend2; }
			set { legend2 = LanguageLoader.Translate(value); }
		}


		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string VisibleRegardless
		{
			get { return _visibleRegardless; }
			set { _visibleRegardless = value.ToUpper(); }
		}
		

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string EnableRegardless
		{
			get { return _enableRegardless; }
			set { _enableRegardless = value.ToUpper(); }
		}
		

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string ShowAsTextInReadMode
		{
			get { return _showAsTextInReadMode; }
			set { _showAsTextInReadMode = value.ToUpper(); }
		}


		/// <summary>
		/// Indicates if the control should only be visible to support users
		/// </summary>
		public string RestrictToSupport
		{
			get { return _restrictToSupport; }
			set { _restrictToSupport = value.ToUpper(); }
		}


		public PageMode UseMode
		{
			get { return PageContext.Mode; }
		}


		/// <summary>
		/// The page in which this control resides
		/// </summary>
		public PageCommon PageContext
		{
			get { return (PageCommon)(this.Page.Page);}
		}


		/// <summary>
		/// The width of this control
		/// </summary>
		public int InfoColumnWidth
		{
			get 
			{ 
				// Expects the parent to be a BtTableRow; any other parent makes the cast throw.
				BtTableRow parent    = (BtTableRow)   this.Parent;
				return parent.InnerFullWidth;
			}
		}
		#region EVENTS from ASP
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

		    // Only on the first request; on postback Text keeps the value loaded from the form.
		    if (!PageContext.Page.IsPostBack)
			{
		        Text = TheText;
			}
		}
		#endregion

		#region TEXT EXTRAS - SPECIALIST SIZING & BOLD

		protected void BaseRender(HtmlTextWriter output)
		{
			base.Render(output);
		}


		public string Bold
		{
			get { return _bold; }
			set { _bold = value.ToUpper(); }
		}


		public string Size
		{
			get { return _fontSize; }
			set { _fontSize = value; }
		}
		#endregion

		protected override void Render(System.Web.UI.HtmlTextWriter output)
		{
            try
            {
			    // A support-only box renders nothing for other users, before any visibility rule
			    // is checked.
			    if(RestrictToSupport=="TRUE" && !galraria.rma.Utils.IsSupportUser)
			    {
				    return;
			    }

			    // First, figure out how to render and if this control is visible
			    if(this.VisibleRegardless!="TRUE" || UseMode.Mode!=PageMode.PageModes.UPDATE)
			    {
                    if(!UseMode.IsVisible(this) || !Visible)
                    {
                        return;
                    }
			    }

			    // Default text shall override any request to ... the value from the template!
				RowTemplate rt = TemplateLoader.GetTemplate(PageContext.Mode.PageName,this.ID);
				// DefaultText is overwritten from the template on each render, so a value set
				// through the property is replaced before it is used.
				this.DefaultText = rt.Text;
			    // On the first INSERT request the template text replaces the TheText value set in
			    // OnPreRender; a null template text becomes empty.
			    if(!this.Page.IsPostBack && UseMode.Mode==PageMode.PageModes.INSERT)
			    {
				    this.Text = this.DefaultText!=null?this.DefaultText:"";
			    }	    
				    
    			// Establish default styles
			    if(this.CssClass=="")
			    {
				    this.CssClass = UseMode.BoxCssClass(this,this.ReadOnly);
			    }

			    // Establish the validation control
                BtValidator validator = new BtValidator(MessageCode);

                // Can this be enabled always...
			    if(!this.ReadOnly)
				{
				    // A box that is already read-only stays so; otherwise it becomes read-only in
				    // read mode unless EnableRegardless is TRUE.
				    this.ReadOnly = this.EnableRegardless!="TRUE" && (UseMode.IsRead(this) || ReadOnly);
			    }

			    string	styleXTRA  = "";
			    if(this.Rows==0)
			    {
				    styleXTRA += "overflow:hidden;";
			    }
			    if(this.Size!="")
			    {
				    styleXTRA += "font-size:" + this.Size + ";";
			    }
			    if(this.Bold=="TRUE")
			    {
				    styleXTRA += "font-weight:bold;";
				}

			    BtRowFormatBaseClass row = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output,PanelItemType,validator,Legend,ExtraText,LanguageLoader.Translate(HelpText),this);
			    row.RenderRowTop(output);

                // With ShowAsTextInReadMode TRUE, a read-only box is written as HTML-encoded text
                // with no input, and an empty value shows the translated TextIfBlank.
                if (ReadOnly && this.ShowAsTextInReadMode=="TRUE")
                {
                    if (this.Text == "")
                    {
                        this.Text = LanguageLoader.Translate(TextIfBlank);
                    }
                    output.Write(HttpUtility.HtmlEncode(this.Text));
                }
                else
                {
				    BaseRender(output);
                }
			    row.RenderRowBottom(output);
            }
            catch(Exception ex)
			{
				// The error is logged with the class name before its message; any markup already
				// written stays in the output.
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error,"","BtTextBox - "+ex.Message);			
			}
		}
	}
}
