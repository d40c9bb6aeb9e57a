/*
 * A date picker that binds a year list of two years back to one year ahead, then chooses the date
 * it shows and renders it inside a row-format wrapper. OnPreRender picks that date from
 * Instruction, postback state and page mode: the current time, a fixed default date, or TheDate
 * shifted to the user's time zone. Render either hides the control or wraps it between
 * RenderRowTop and RenderRowBottom. Inside the wrapper it writes a plain text date in READ mode or
 * the base dropdowns otherwise. TheDate holds the value the page assigned, while base.Date holds
 * what the dropdowns show or post back.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Collections;
using galraria.rma;

namespace solsania.components
{
    [DefaultProperty("Text"),
    ToolboxData("<{0}:BtDropDownDate runat=server></{0}:BtDropDownDate>")]
    public class BtDropDownDate : DateControl
    {
        public BtDropDownDate() { }
        private static DateTime _dummyDate = DateTime.MinValue;

        #region MessageCode
        string panelItemType = "";
        string instruction = "";
        string _messageCode = "";
        [Bindable(true),
        DefaultValue(""),
        Category("Appearance")]
        public string MessageCode
        {
            get { return _messageCode; }
            // Stored lowercased before being handed to BtValidator in Render; assigning null
            // throws, because ToLower is called on the value.
            set { _messageCode = value.ToLower(); }

        }

		/// <summary>
		/// A plain field, not view state, so on a postback it is MinValue unless the page assigns
		/// TheDate again during that request.
		/// </summary>
		public DateTime _theDate = DateTime.MinValue;
		public DateTime TheDate
		{
			get { return _theDate; }
			// Writes both stores so that the dropdowns and the first-load Date getter see the same
			// value.
			set { base.Date = value; _theDate = value; }
		}
		public DateTime BaseDate
		{
			get { return base.Date; }
		}
		/// <summary>
		/// Hides base.Date with new, so only calls made through this type reach it. On postback it
		/// returns the posted dropdown value; on first load it returns TheDate. The setter writes
		/// only base.Date, so the date assigned by the page survives in TheDate.
		/// </summary>
		public new DateTime Date
		{
			get 
			{ 
				if (Page.IsPostBack)
				{
					return(BaseDate);				
				}
				else
				{
					return(TheDate);
				}
			}
			set { base.Date = value; }
		}
        #endregion
        #region EnableRegardless
        string _enableRegardless = "";

        [DefaultValue(""),
        Bindable(true),
        Category("Appearance")]
        public string EnableRegardless
        {
            get { return _enableRegardless; }
            // Uppercased so that Render's comparison with "TRUE" accepts any casing, such as
            // "true".
            set { _enableRegardless = value.ToUpper(); }
        }
        #endregion
        #region Instruction
        public string Instruction
        {
            get { return instruction; }
            // Uppercased so OnPreRender's "DEFAULTNOW" and "DEFAULT2000" checks match whatever
            // casing the markup used.
            set { instruction = value.ToUpper(); }
        }
        #endregion
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			int max;	// maximum year
			int min;	// minimum
			DateTime tdy;
			int x;
			ArrayList a;

			// With current year Y the loop adds Y-2, Y-1, Y and Y+1, four entries whose text and
			// value are the same year string.
			tdy = DateTime.Now;
			max = tdy.Year + 1;
			min = tdy.Year - 2;
			a = new ArrayList();
			for(x = min; x <= max; x++)
			{
				a.Add(new ListItem(x.ToString(), x.ToString()));
			}
			DataSource = a;
			DataBind();
		}

        [Bindable(true),
        DefaultValue(""),
        Category("Appearance")]
        public string PanelItemType
        {
            get
            {
                return panelItemType;
            }
            set
            {
                panelItemType = value;
            }
        }

        string legend;
        [Category("Appearance"),
        DefaultValue(""),
        Bindable(true)]
        public string Legend
        {
            get { return legend; }
            // Translated on assignment, so reading Legend returns the translated text, not the key
            // that was set.
            set { legend = LanguageLoader.Translate(value); }
        }

	public PageMode UseMode
	{
		get {	return(PageContext.Mode);	}
	}
	public PageCommon PageContext
	{
		// Page.Page is the page itself, so this cast throws InvalidCastException unless the
		// hosting page derives from PageCommon.
		get { return((PageCommon)Page.Page); }
	}

        /// <summary>
        /// Writes the read-only form of the date. On first load the stored date is shifted to the
        /// user's time zone; on postback the posted value is already local and is used as is. The
        /// format writes the literal digits 20 before the two-digit year. A time is appended in
        /// green only when HasTime reads as true.
        /// </summary>
        private void RenderTextDate(HtmlTextWriter output)
        {
            if (Utils.IsValidDate(Date))
            {
                DateTime localDate = Page.IsPostBack ? Date : Utils.AdjustToUserTimeZone(Date);
                string strDate = localDate.ToString("ddd d MMM 20yy");
                // Compares through ToString so the check works the same whether HasTime holds a
                // bool or a string.
                if (HasTime.ToString().ToUpper() == "TRUE")
                {
                    output.Write("<span class='DateText'>" + strDate + " <font color='green'>" + localDate.ToShortTimeString() + "</font></span>");
                }
                else
                {
                    output.Write("<span class='DateText'>" + strDate + "</span>");
                }
            }
            else
            {
                output.Write("<span class='DateText'>Date not set</span>");
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);
                // The two default instructions apply only on first load and only outside UPDATE
                // mode, so an existing record's date is never replaced by a default.
                if (Page.IsPostBack == false && UseMode.Mode != PageMode.PageModes.UPDATE && Instruction == "DEFAULTNOW")
                {
                    Date = Utils.AdjustToUserTimeZone(DateTime.Now); 
                }
                else if (Page.IsPostBack == false && UseMode.Mode != PageMode.PageModes.UPDATE && Instruction == "DEFAULT2000")
                {
                    Date = new DateTime(2000, 1, 1);
                }
                else
                {
                    // First load without a default instruction shows TheDate shifted to the user's
                    // time zone.
                    if (!Page.IsPostBack)
                    {
                        Date = Utils.AdjustToUserTimeZone(TheDate);
                    }
                    else
                    {
                        // On postback the posted dropdown values are overwritten only when the
                        // page has set a valid TheDate again in this request; otherwise the user's
                        // posted selection stands.
                        if (Utils.IsValidDate(TheDate))
                        {
                            // post the adjusted time to the dropdowns...
                            Date = Utils.AdjustToUserTimeZone(TheDate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed so that the page still renders, with the
                // date left as it was before the failure.
                Utils.DebugTrace(Utils.Severity.Critical, "BtDropDownDate ERROR - " + ex.Message);
            }
        }
        protected override void Render(HtmlTextWriter output)
        {
            // Setting Visible to false keeps the control hidden afterwards. Returning here writes
            // nothing, not even the row wrapper.
            if (UseMode.IsVisible(this) == false || this.Visible == false)
            {
                this.Visible = false;
                return;
            }
            // Editable unless the page mode is read-only; EnableRegardless set to TRUE overrides
            // read-only.
            Enabled = UseMode.IsReadOnly == false || EnableRegardless=="TRUE";

            BtValidator validator = new BtValidator(MessageCode);
            // The wrapper receives a validator keyed by MessageCode, plus the translated legend
            // and help text. Its top and bottom must surround the content written below.
            BtRowFormatBaseClass rf = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output, panelItemType, validator, Legend, 
                "", LanguageLoader.Translate(HelpText), (Control)this);
            rf.RenderRowTop(output);
            DropDownCssClass = UseMode.DdlCssClass(this);
            ButtonCssClass = "DateButton";

            // READ mode shows the text date, unless EnableRegardless forces the editable
            // dropdowns.
            if (UseMode.Mode == PageMode.PageModes.READ && EnableRegardless != "TRUE")
            {
                RenderTextDate(output);
            }
            else
            {
				base.Render(output);			
            }
            rf.RenderRowBottom(output);
        }

        /// <summary>
        /// Left untranslated here; Render passes it through LanguageLoader.Translate each time it
        /// draws.
        /// </summary>
        public string HelpText = "";
    }
}
