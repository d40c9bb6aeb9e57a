/*
 * Abstract drop-down base that leaves PopulateKey and PopulateNonKey to subclasses and handles
 * page-mode visibility and enablement, row layout and persistence of the chosen value. On a fresh
 * load, OnLoad restores a value saved in session or browser preferences into TheSelectedValue and
 * the page's DbKeys. OnPreRender then calls PopulateNonKey for non-key data fields and applies
 * TheSelectedValue as the selection. Render decides whether and how the list appears, wraps it in
 * rows from a row formatter and saves the current value back for the next request.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
	[ToolboxData("<{0}:BtDropDownList runat=server></{0}:BtDropDownList>"), DefaultProperty("Text")] 
	public abstract class BtDropDownList : DropDownList
	{
        /// <summary>
        /// Placeholder label key: "" uses the default ddlDefaultSelectEntry text, and "false" in
        /// any case suppresses the placeholder.
        /// </summary>
        private string _selectEntryText="";
        private string panelItemType="";
        private string _messageCode="";
        /// <summary>
        /// Value to select, set from saved state or by callers; "" means none, and OnPreRender
        /// applies it to the list on each request when it is not empty.
        /// </summary>
        private string _selectedValue="";
        private string _additionalEntryText="";
        private string _additionalEntryValue="";
        /// <summary>
        /// Upper-cased option flags; only the exact value "TRUE" switches a behaviour on, so any
        /// other string acts as off.
        /// </summary>
        private string _enableRegardless="";
        private string _visibleRegardless="FALSE";
        private string _cookiePersistent = "FALSE";
        private string _sessionPersistent = "FALSE";
        private string _restrictToSupport = "";
        /// <summary>
        /// Stays null until first set; the Legend setter translates and keeps only the first value.
        /// </summary>
        private string legend=null;
        private string key;
        private string instruction;
        private string _defaultValue="";
        private string _suffix="";
        private string _showAsTextInReadMode="FALSE";

        public string HelpText = "";

        public string DefaultValue
        {
            get { return _defaultValue; }
            // A null value becomes "0"; any other value is upper-cased, so "yes" is stored as
            // "YES".
            set { _defaultValue = value==null?"0":value.ToString().ToUpper(); }
        }
        
        public string Suffix
        {
            get { return _suffix; }
            set { _suffix = value; }
        }
        
        /// <summary>
        /// Prefers the stored TheSelectedValue and falls back to the list's own selection only when
        /// that is "", so a value restored from session wins over the posted one.
        /// </summary>
        public string MostRelevantValue
        {
            get
            {
                if(_selectedValue!="") return _selectedValue; else
                    return this.SelectedValue;
            }
        }
        
        public string TheSelectedValue
        {
            get { return _selectedValue; }
            set { _selectedValue = value; }
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string MessageCode
        {
            get { return _messageCode; }
            // Lower-cased on set and handed to BtValidator during Render; a null value throws, as
            // with the other upper-casing setters.
            set { _messageCode = value.ToLower(); }
        }
    
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string ShowAsTextInReadMode
        {
            get { return _showAsTextInReadMode; }
            set { _showAsTextInReadMode = value.ToUpper(); }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string SelectEntryText
        {
            get { return _selectEntryText; }
            set { _selectEntryText=value; }
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string AdditionalEntryValue
        {
            get { return _additionalEntryValue; }
            set { _additionalEntryValue=value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string AdditionalEntryText
        {
            get { return _additionalEntryText; }
            set { _additionalEntryText=value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string PanelItemType
        {
            get { return panelItemType; }
            set { panelItemType=value; }
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string Instruction
        {
          get { return instruction; }
          set { instruction=value.ToUpper(); }
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string VisibleRegardless
        {
            get { return _visibleRegardless;        }
            set {_visibleRegardless = value.ToUpper();}
        }
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string Legend
        {
          get { return legend; }
          // Only the first assignment is translated and kept; later assignments, including ones
          // made during Render, are ignored.
          set { legend = legend==null?LanguageLoader.Translate(value):legend; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string EnableRegardless
        {
            get { return _enableRegardless; }
            set { _enableRegardless = value.ToUpper(); }
        }
        
        /// <summary>
        /// When "TRUE", Render outputs nothing for users whom Utils.IsSupportUser does not report
        /// as support users.
        /// </summary>
        public string RestrictToSupport
        {
            get { return _restrictToSupport; }
            set { _restrictToSupport = value.ToUpper(); }
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string Key
        {
          get { return key; }
          // Like Legend, the first value set is kept; "YES" makes the list editable only in INSERT
          // or HIDDEN mode.
          set {key = key==null?value.ToUpper():key;}
        }
        
        public string SessionPersistent
        {
            get { return _sessionPersistent; }
            // Accepts TRUE or FALSE in any case; the upper-cased value is stored before the check,
            // so a bad value stays stored when the exception naming the control ID is thrown.
            set 
            { 
                _sessionPersistent = value.ToString().ToUpper();
                if (SessionPersistent!="TRUE" && SessionPersistent != "FALSE")
                {
                    throw new Exception("Bad value "+SessionPersistent+" for "+this.ID);
                }
            }
        }
        
        public string CookiePersistent
        {
            get { return _cookiePersistent; }
            // Stored upper-cased; SetCookieState and Render use it to read and write the selection
            // through the page's browser preferences.
            set 
            { 
                _cookiePersistent = value.ToString().ToUpper();
                if (SessionPersistent!="TRUE" && SessionPersistent != "FALSE")
                {
                    throw new Exception("Bad value "+SessionPersistent+" for "+this.ID);
                }
            }
        }
        
        
        public abstract void PopulateNonKey();
        public abstract void PopulateKey();

        public PageMode UseMode
        {
            get { return PageContext.Mode; }
        }
        
        public PageCommon PageContext
        {
            // Casts the containing page to PageCommon, so the control must sit on a PageCommon
            // page or every mode lookup throws.
            get { return (PageCommon)this.Page.Page; }
        }
        
        // Handle entering empty values in DDL

        protected void  AddSelectEntry()
        {
            // The extra entry is appended before the count below is taken, so it counts as an
            // existing entry: with AdditionalEntryText set and no other items, the count is 1 and
            // the select placeholder is added rather than noEntries.
            if(AdditionalEntryText != "")
            {
                this.Items.Add(new ListItem(AdditionalEntryText, AdditionalEntryValue));
            }

            if(SelectEntryText.ToLower() == "false")
                return;
                
            int items = this.Items.Count;

            if(items>=1)
            {
                ListItem selectedItem= null;
                if(SelectEntryText == "")
                {
                    selectedItem = new ListItem(LanguageLoader.Translate("ddlDefaultSelectEntry"),"0");
                }
                else
                {
                    selectedItem = new ListItem(LanguageLoader.Translate(SelectEntryText), "0");
                }
                this.Items.Add(selectedItem);
            }
            else if(items==0)
            {
                ListItem selectedItem= new ListItem(LanguageLoader.Translate("noEntries"),"0");
                this.Items.Add(selectedItem);
            }
        }
        
        // with parameter for user to specify that they have already added some entries
        protected void  AddSelectEntry(bool HasEntries)
        {
 			ListItem selectedItem;
            if(AdditionalEntryText != "")
            {
                this.Items.Add(new ListItem(AdditionalEntryText, AdditionalEntryValue));
            }
            if(SelectEntryText.ToLower() == "false")
                return;

            // Unlike the overload above, the caller's HasEntries flag, not the item count, picks
            // between the select placeholder and noEntries.
            if(HasEntries)
            {
                selectedItem= null;
                if(SelectEntryText=="")
                {
                    selectedItem= new ListItem(LanguageLoader.Translate("ddlDefaultSelectEntry"),"0");
                }
                else
                {
                    selectedItem= new ListItem(LanguageLoader.Translate(SelectEntryText),"0");
                }
                this.Items.Add(selectedItem);
            }
            else
            {
                selectedItem = new ListItem(LanguageLoader.Translate("noEntries"),"0");
                this.Items.Add(selectedItem);
            }
        }


		protected override void OnLoad(EventArgs e)
		{
            base.OnLoad(e);		
            // Runs after base loading so that a saved value is already in TheSelectedValue and
            // DbKeys before OnPreRender populates and selects.
            SetCookieState();
  		}

        public int SelectedValueAsInt()
        {
            string v = base.SelectedValue;
            // Any value Convert.ToInt32 rejects, such as "" or "abc", yields 0; "42" yields 42.
            try {return Convert.ToInt32(v);} catch{}
            return 0;
        }    
        
        protected void  SetCookieState() // set our state from session or cookies if its not postback
        {
            if (!Page.IsPostBack)
            {
                // Restoring is skipped whenever the query string carries DtTm.
                if(HttpContext.Current.Request.QueryString["DtTm"]==null)
                {
                    // Key shared with Render's save step: page name, underscore, control ID; for
                    // example, Calls and ddlStatus give Calls_ddlStatus.
                    string cookieIdentity = PageContext.Mode.PageName + "_" + this.ID;
                    if(SessionPersistent=="TRUE")
                    {
                        if(HttpContext.Current.Session[cookieIdentity] != null)
                        {
                            // A saved value only replaces an empty or "0" selection; session is
                            // read first, so a non-empty, non-zero session value also stops the
                            // cookie value below from being applied.
                            if(TheSelectedValue=="" || TheSelectedValue=="0")
                            {
                                TheSelectedValue=HttpContext.Current.Session[cookieIdentity].ToString();
                                // The restored value is also recorded as a page key under the
                                // control ID.
                                PageContext.Mode.DbKeys.SetStrKey(this.ID, TheSelectedValue);
                            }
                        }    
                    }
                    if(CookiePersistent=="TRUE")
                    {
                        if(((PageCommon)this.Page).GetBrowserPreference(cookieIdentity)!="")
                        {
                            if(TheSelectedValue=="" || TheSelectedValue=="0")
                            {
                                TheSelectedValue=((PageCommon)this.Page).GetBrowserPreference(cookieIdentity);
                                PageContext.Mode.DbKeys.SetStrKey(this.ID, TheSelectedValue);
                            }
                        }    
                    }
                }
            }    
            
        }
        
        
		protected override void OnPreRender(EventArgs e)
		{
            base.OnPreRender(e);
            try
            {
                if (!Page.IsPostBack)
                {
                    // PopulateNonKey runs only on a fresh load, and only when the data field is
                    // set and is neither KEY nor NONE in any case; postbacks skip it.
                    string s=GuiLoader.GetDataField(this.PageContext, this);
                    if (s!="" && s.ToUpper()!="KEY" && s.ToUpper()!="NONE")
                    {
                        PopulateNonKey();
                    }
                }
                if(TheSelectedValue!=null && TheSelectedValue!="")
                {
                    // Applied on every request after population so the stored value wins over the
                    // posted selection; any exception here, such as setting a value that no item
                    // has, is swallowed.
                    base.SelectedValue=TheSelectedValue;
                }
            }
            catch{}              
		}
		
		
		
		
		protected override void RenderContents (HtmlTextWriter writer)
		{
            // Writes each option itself: the selected flag, any item attributes, then the
            // HTML-encoded value and text.
            foreach(ListItem item in Items)
            {
                writer.WriteBeginTag("option");
                if (item.Selected)
                {
                    writer.WriteAttribute("selected", "selected", false);
                }
                if (item.Attributes.Count > 0)
                {
                    item.Attributes.Render(writer);
                }
                writer.WriteAttribute("value", item.Value.ToString(), true);
                writer.Write('>');
                writer.WriteEncodedText(item.Text);
                writer.WriteEndTag("option");
                writer.WriteLine();
			}
		}
		
		
        
        protected override void Render(HtmlTextWriter output)
        {
            
            try
            {
                // Support-only lists render nothing at all for other users, not even their row.
                if(RestrictToSupport == "TRUE" && !Utils.IsSupportUser)
                {
                    return;
                }
                
                // get my parent's info column width
                BtTableRow holder = (BtTableRow)this.Parent;
                // The parent must be a BtTableRow; otherwise the cast above throws, the catch logs
                // a warning and nothing is rendered.
                int myParentsInfoColumnWidth = holder.InfoColumnWidth;
                
                // In UPDATE mode, either Regardless flag bypasses the visibility check; otherwise
                // a list hidden by the page mode or by Visible renders nothing.
                if (UseMode.Mode==PageMode.PageModes.UPDATE && (VisibleRegardless=="TRUE" || EnableRegardless=="TRUE"))
                {
                }
                else
                {
                    if (!UseMode.IsVisible(this) || !this.Visible)
                    {
                        return;
                    }
                }
                this.CssClass = UseMode.DdlCssClass(this);
                BtValidator btValidator= new BtValidator(MessageCode);
                
                if (!UseMode.IsVisible(this))
                {
                    this.Enabled=false;
                }
                else
                {
                    // A key list is editable only in INSERT or HIDDEN mode and only if it is
                    // already enabled, so a list disabled beforehand stays disabled unless
                    // EnableRegardless is TRUE; other lists follow the mode's read-only state.
                    if(this.Key=="YES")
                    {
                        this.Enabled = ((((UseMode.Mode==PageMode.PageModes.INSERT) || (UseMode.Mode==PageMode.PageModes.HIDDEN)) && this.Enabled ) || EnableRegardless=="TRUE");
                    }
                    else
                    {
                        this.Enabled = ((!UseMode.IsReadOnly) || EnableRegardless=="TRUE");
                    }
                }

                // An empty list gets a raw, untranslated noEntries item with value 0, so the
                // select is never empty.
                if(Items.Count==0)
                    Items.Add(new System.Web.UI.WebControls.ListItem("noEntries", "0"));

                    
                BtRowFormatBaseClass btRowFormatter = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output, PanelItemType, btValidator, Legend, "", LanguageLoader.Translate(HelpText), (Control)this);
                btRowFormatter.Height = 20;

                // Composite rows inherit the parent's info column width, and an unset width
                // becomes half of it by integer division; for example, 301 gives 150.
                if(PanelItemType.ToUpper()=="COMPOSITETABLEROWOPEN" || PanelItemType.ToUpper()=="COMPOSITETABLEROWCLOSE")
                {
                    btRowFormatter.InfoColumnWidth=myParentsInfoColumnWidth;
                    this.Width=(this.Width.Value!=0)?this.Width:myParentsInfoColumnWidth/2;
                }
            
                btRowFormatter.RenderRowTop(output);
                    
                // In read mode, a list flagged ShowAsTextInReadMode shows its selected labels as
                // encoded text instead of a select.
                if (ShowAsTextInReadMode=="TRUE" && UseMode.IsPageRead)
                {
                    output.Write("<span class='TableRowTd'>"+HttpUtility.HtmlEncode(RenderAsTextString())+"</span>");
                    
                }
                else
                {
                    base.Render(output);
                }
            
                btRowFormatter.RenderRowBottom(output);
                
                // Saves the value under the same key that SetCookieState reads, so the next fresh
                // load of this page can restore it.
                string cookieIdentity = PageContext.Mode.PageName + "_" + this.ID;
                if(SessionPersistent =="TRUE")
                {
                    System.Web.HttpContext.Current.Session[cookieIdentity] = MostRelevantValue.ToString();
                }
                if(CookiePersistent =="TRUE")
                {
                    ((PageCommon)this.Page).SetBrowserPreference(cookieIdentity, MostRelevantValue.ToString());
                    ((PageCommon)this.Page).SaveBrowserPreferences();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged as warnings; any output written before the failure
                // stays in the response.
                Utils.DebugTrace(Utils.Severity.Warning, "", "BtDropDownList Render "+ex.Message);
            }
        }
        
        
        /// <summary>
        /// Joins the texts of all selected items with ", "; no selection gives "None selected", and
        /// an exception yields its message as the text.
        /// </summary>
        private string RenderAsTextString()
        {
            string result="";
            
            try
            {
                string selected = this.SelectedValue;
                string sep="";
                
                
                foreach(ListItem item in Items)
                {
                    if(item.Selected)
                    {
                        result +=  sep + item.Text;
                        sep=", ";
                    }
                    
                }
            }
            catch(Exception e)
            {
                result = e.Message;
            }
            
            if(result=="")
            {
                result="None selected";
            }
            return result;
        }
    }
}
