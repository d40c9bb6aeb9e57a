/*
 * Builds a permissions editor of two multi-select group list boxes, one for allowed and one for
 * denied entries, plus allow-all, deny-all, promote and demote buttons. Every button click and
 * every list change calls the client function aclControl. The binding properties copy each setting
 * into both list boxes, and their getters throw when the two disagree, so the boxes share one data
 * source and one column layout and differ only in their child table. During pre-render the client
 * script is filled with the children's IDs and the read-only flag, and the SITE_ID values of the
 * data set's second table are saved as the list the user was shown. On postback SelectedValues
 * merges the posted allowed selection with any allowed values that were never shown, and Render
 * writes the whole editor only when PanelItemType is TABLEROW.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace solsania.components
{
	/// <summary>
	/// Part of the minoVanControls assembly, this represents a list box that
	/// can be used to setup permissions.
	/// </summary>
	public class BtListBoxPermissions : WebControl,
												INamingContainer
	{
		/// <summary>
		/// The Key and Legend setters only write to key and legend while they are still null.
		/// </summary>
		private string legend, key, instruction;
        private bool readOnly;
		private string _selectEntryText    = "";
		private string panelItemType   = "";

		private string _messageCode = "";

		/// <summary>
		/// Comma-separated allowed values supplied by the page. A copy is also kept in ViewState,
		/// because on postback only that copy is read.
		/// </summary>
		private string allowedValues        = "";
        /// <summary>
        /// Comma-separated SITE_ID values actually listed in the allowed box, built in OnPreRender.
        /// </summary>
        private string allowedValuesAsSeen  = "";

        /// <summary>
        /// Both boxes get fixed IDs in the constructor, so the client script and Request.Form can
        /// address them through UniqueID.
        /// </summary>
        protected BtGroupListBox      allowed;
		protected BtGroupListBox      denied;
		protected HtmlInputButton     allowAll;
		protected HtmlInputButton     denyAll;
		protected HtmlInputButton     promote;
		protected HtmlInputButton     demote;

		public BtListBoxPermissions()
			: base ()
		{
            // The children are created here because the data properties below write straight into
            // allowed and denied, and they may be set before CreateChildControls runs.
            this.allowed  = new BtGroupListBox();
            this.allowed.Attributes["onchange"]           = "aclControl()";
			this.allowed.Width       = new Unit(100, UnitType.Percentage);
			this.allowed.BorderStyle = BorderStyle.None;
			this.allowed.ID          = "allowed";
			this.allowed.Rows        = 8;
			this.allowed.CssClass    = "DDLOptGroupPermissions";
			this.allowed.SelectionMode = ListSelectionMode.Multiple;
			
            this.denied  = new BtGroupListBox();
            this.denied.Attributes["onchange"]    = "aclControl()";
			this.denied.ID          = "denied";
			this.denied.Rows        = 8;
			this.denied.BorderStyle = BorderStyle.None;
			this.denied.Width       = new Unit(100, UnitType.Percentage);
			this.denied.CssClass    = "DDLOptGroupPermissions";
			this.denied.SelectionMode = ListSelectionMode.Multiple;

			this.allowAll = new HtmlInputButton();
			this.allowAll.Attributes["onclick"] = "aclControl()";
            this.allowAll.ID				  = "allowall";
			// The embedded newline splits each button label into an arrow line and a caption line;
			// the other three buttons do the same.
			this.allowAll.Value				  = "/\\/\\\nallow all";
			this.allowAll.Attributes["class"]  = "Button";			
			this.allowAll.Style["width"]	  = "100%";
			this.allowAll.Style["height"]     = "40px";


			this.denyAll  = new HtmlInputButton();
			this.denyAll.Attributes["onclick"] = "aclControl()";
            this.denyAll.ID         = "denyall";
            this.denyAll.Value		= "deny all\n\\/\\/";
            this.denyAll.Attributes["class"] = "Button";
			this.denyAll.Style["WIDTH"] = "100%";
			this.denyAll.Style["height"] = "40px";

			this.promote  = new HtmlInputButton();
			this.promote.Attributes["onclick"] = "aclControl()";
            this.promote.ID         = "promote";
            this.promote.Value      = "^\npromote";
            // Promote and demote start disabled, and no server code in this class ever sets them
            // back to enabled.
            this.promote.Disabled   = true;
            this.promote.Attributes["class"] = "Button";
			this.promote.Style["WIDTH"] = "100%";
			this.promote.Style["height"] = "40px";

			this.demote  = new HtmlInputButton();
			this.demote.Attributes["onclick"] = "aclControl()";
            this.demote.ID          = "demote";
            this.demote.Value       = "demote\nv";
            this.demote.Disabled    = true;
            this.demote.Attributes["class"] = "Button";
			this.demote.Style["WIDTH"] = "100%";
			this.demote.Style["height"] = "40px";
		}



        /// <summary>
        /// Indicates that the content of the tool can be supplied and used
        /// but the user should not modify it. 
        /// </summary>
        public bool ReadOnly
        {
            get { return this.readOnly; }
            set { this.readOnly=value; }
        }


		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			// Adding the children to Controls lets them take part in view state and postback
			// loading. PrivateRender places them itself, so the order here does not decide the
			// layout.
			Controls.Add(this.allowed);
			Controls.Add(this.denied);
			Controls.Add(this.allowAll);
			Controls.Add(this.denyAll);
			Controls.Add(this.promote);
		}



		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// The script block is registered once per page under a fixed key. Only the first
			// instance on a page fills in the IDs and computes AllowedValuesAsSeen; a second
			// instance gets neither.
			if(!Page.IsClientScriptBlockRegistered("BtGroupListBoxPermissions"))
			{
				galraria.rma.SolsaNiaClasses.JavaScript.ClientSideJavaScript csjs = new galraria.rma.SolsaNiaClasses.JavaScript.ClientSideJavaScript("BtGroupListBoxPermissions");
				// The list boxes pass UniqueID, the form name their selection is posted under,
				// while the buttons pass ClientID, their HTML id.
				csjs["ALLOWED_ID"]  = this.allowed.UniqueID;
				csjs["DENIED_ID"]   = this.denied.UniqueID;
				csjs["ALLOWALL_ID"] = this.allowAll.ClientID;
				csjs["DENYALL_ID"]  = this.denyAll.ClientID;
				csjs["PROMOTE_ID"]  = this.promote.ClientID;
				csjs["DEMOTE_ID"]   = this.demote.ClientID;
                csjs["READONLY"]    = (this.ReadOnly ? "true" : "false");
				Page.RegisterClientScriptBlock("BtGroupListBoxPermissions", csjs.ToString());

                string   temp  = "";
                string   comma = "";
                // Expects the allowed box's DataSource to be a DataSet with at least two tables
                // and a SITE_ID column in the second; anything else throws here. Example: rows
                // with SITE_ID 4 and 7 give "4,7".
                DataTable table = (this.allowed.DataSource as DataSet).Tables[1];
                foreach(DataRow row in table.Rows)
                {
                    temp  += comma + row["SITE_ID"].ToString();
                    comma  = ",";
                }
                // Set through the property so the list also reaches ViewState, where
                // SelectedValues reads it on the next postback.
                this.AllowedValuesAsSeen = temp;
			}
		}



		protected override void Render(System.Web.UI.HtmlTextWriter output)
		{
            try
            {
			    // First, figure out how to render and if this control is visible
                if(!UseMode.IsVisible(this) || !Visible)
                {
                    return;
                }


			    // An explicit CssClass is kept; only an empty one is replaced by the mode's box
			    // class, which is passed true when the control is disabled.
			    if(CssClass=="")
			    {
                    CssClass = UseMode.BoxCssClass(this,!Enabled);
			    }


			    // Establish the validation control
                BtValidator validator = new BtValidator(MessageCode);

			    // Render the control
                string tt = PanelItemType.ToUpper();
                // Only TABLEROW produces output; any other PanelItemType, including the empty
                // default, renders nothing.
                switch(tt)
				{
				    case "TABLEROW":
					    // The row has three cells: the legend, the editor from PrivateRender, and
					    // the validator.
					    output.Write("<tr title=\"" + ToolTip + "\">\n");
					    output.Write("<td valign='top' class=\"Legend\">&nbsp;" + Legend + "</td>\n");
					    output.Write("<td valign='middle' class='ListItemText'>\n");
						
		                PrivateRender(output);

					    output.Write("</td><td>\n");
								
                        validator.RenderControl(output);
						
					    output.Write("</td>\n");
					    output.Write("</tr>\n");
					    break;
				}
            }
            catch(Exception)
            {
            }
		}


		/// <summary>
		/// The special render approach
		/// </summary>
		private void PrivateRender(HtmlTextWriter writer)
		{
			// Deny everything if disabled
			if(!Enabled)
			{
				// When disabled, both list boxes and all four buttons are switched off.
				allowAll.Disabled   = true;
				denyAll.Disabled    = true;
				allowed.Enabled     = false;
				denied.Enabled      = false;
				demote.Disabled     = true;
				promote.Disabled    = true;
            }
            // Read-only disables only the buttons; unlike the disabled case, the list boxes stay
            // enabled.
            if(ReadOnly)
            {
				allowAll.Disabled   = true;
				denyAll.Disabled    = true;
				demote.Disabled     = true;
				promote.Disabled    = true;
            }

			// Two table rows: the allowed box sits above the denied box, each at 80% width beside
			// a 20% column holding its caption and two buttons.
			writer.WriteLine("<table border='0' cellpadding='0' cellspacing='0' width='100%'>");
			writer.WriteLine(" <tbody>");
			writer.WriteLine(" <tr>");
			writer.WriteLine("  <td height='0' width='80%' align='left' valign='top'>");

			allowed.RenderControl(writer);

			writer.WriteLine("  </td>");
			writer.WriteLine("  <td width='20%' align='left' valign='left'>");
			writer.WriteLine("   <table border='0' cellpadding='0' cellspacing='0' width='100%'>");
			writer.WriteLine("    <tr>");
			writer.WriteLine("     <td align='left' valign='top' width='100%' class='Legend'> Allowed</td>");
			writer.WriteLine("    </tr>");
			writer.WriteLine("    <tr>");
			writer.WriteLine("     <td align='left' valign='bottom' width='100%'>");

            // In page read mode the buttons are left out of the markup entirely rather than
            // disabled, so no element with their IDs exists on the client.
            if (!PageContext.Mode.IsPageRead)
            {
			    allowAll.RenderControl(writer);
            }

			writer.WriteLine("     </td>");
			writer.WriteLine("    </tr>");
			writer.WriteLine("    <tr>");
			writer.WriteLine("     <td align='left' valign='bottom' width='100%'>");

            if (!PageContext.Mode.IsPageRead)
            {
			    demote.RenderControl(writer);
            }
        
			writer.WriteLine("     </td>");
			writer.WriteLine("    </tr>");
			writer.WriteLine("   </table>");
			writer.WriteLine("  <td>");
			writer.WriteLine("  </tr>");
			writer.WriteLine("  <tr>");
			writer.WriteLine("   <td height='5' width='100%' colspan='2'></td>");
			writer.WriteLine("  </tr>");
			writer.WriteLine("  <tr>");
			writer.WriteLine("   <td height='0' width='80%' align='left' valign='bottom'>");

			denied.RenderControl(writer);

			writer.WriteLine("   </td>");
			writer.WriteLine("   <td width='20%' align='left' valign='left'>");
			writer.WriteLine("    <table border='0' cellpadding='0' cellspacing='0' width='100%'>");
			writer.WriteLine("     <tr>");
			writer.WriteLine("      <td align='left' valign='top' width='100%' class='Legend'> Denied</td>");
			writer.WriteLine("     </tr>");
			writer.WriteLine("     <tr>");
			writer.WriteLine("      <td align='left' valign='bottom' width='100%'>");

            if (!PageContext.Mode.IsPageRead)
            {
			    promote.RenderControl(writer);
            }
        
			writer.WriteLine("      </td>");
			writer.WriteLine("     </tr>");
			writer.WriteLine("     <tr>");
			writer.WriteLine("      <td align='left' valign='bottom' width='100%'>");

            if (!PageContext.Mode.IsPageRead)
            {
			    denyAll.RenderControl(writer);
            }
        
			writer.WriteLine("      </td>");
			writer.WriteLine("     </tr>");
			writer.WriteLine("    </table>");
			writer.WriteLine("   </td>");
			writer.WriteLine("  </tr>");
			writer.WriteLine(" </tbody>");
			writer.WriteLine("</table>");
		}
			



		#region DATA SOURCE PROPERTIES
		/// <summary>
		/// The name of the table within the data source that identifies group names and ID's
		/// </summary>
		[
			 Category("Data")
			,DefaultValue("")
			,Description("The name of the table within the data source that identifies group names and ID's")
			,NotifyParentProperty(true)
			,DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)
		]
		public string DataParentMember
		{
			get
			{
			    // The setters keep both boxes equal, so a mismatch means one box was changed
			    // directly; the getter throws rather than pick one. The other shared properties
			    // below follow the same rule.
			    if(this.allowed.DataParentMember!=this.denied.DataParentMember)
			    {
				    throw new Exception("Inconsistent Parent members");
			    }
				return this.allowed.DataParentMember;
			}
			set
			{
                this.allowed.DataParentMember=value;
                this.denied.DataParentMember=value;
			}
		}


		/// <summary>
		/// The name of column from the 'DataParentMember' to use to group elements from the child tables
		/// </summary>
		[
			Category("Data")
			,DefaultValue("")
			,Description("The name of column from the 'DataParentMember' to use to group elements from the child tables")
			,DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)
		]
		public string DataParentRelation
		{
			get
			{
			    if(this.allowed.DataParentRelation!=this.denied.DataParentRelation)
			    {
				    throw new Exception("Inconsistent Parent Relation");
			    }
				return this.allowed.DataParentRelation;
			}
			set
			{
                this.allowed.DataParentRelation=value;
                this.denied.DataParentRelation=value;
			}
		}

		/// <summary>
		/// The name of the column from the 'DataParentMember' to display for groups
		/// </summary>
		[Category("Data"),
		DefaultValue(""),
		Description("The name of the column from the 'DataParentMember' to display for groups"),
		DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)
		]
		public string DataParentGroupName
		{
			get
			{
			    if(this.allowed.DataParentGroupName!=this.denied.DataParentGroupName)
			    {
				    throw new Exception("Inconsistent Parent group values");
			    }
			    return this.allowed.DataParentGroupName;
			}
			set
			{
                this.allowed.DataParentGroupName=value;
                this.denied.DataParentGroupName=value;
			}
		}

		/// <summary>
		/// The name of the table within the data source that lists allowed values
		/// </summary>
		[
			 Category("Data"),
			 DefaultValue(""),
			 Description("The name of the table within the data source that lists allowed values"),
			 NotifyParentProperty(true),
			 DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)
		]
		public string DataChildMemberAllowed
		{
			// The child table is the one setting kept separate per box: allowed reads its items
			// from this table and denied reads from DataChildMemberDenied.
			get { return this.allowed.DataChildMember; }
			set { this.allowed.DataChildMember=value; }
		}

		/// <summary>
		/// The name of the table within the data source that lists denied values
		/// </summary>
		[
			 Category("Data"),
			 DefaultValue(""),
			 Description("The name of the table within the data source that lists denied values"),
			 NotifyParentProperty(true),
			 DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)
		]
		public string DataChildMemberDenied
		{
			get { return this.denied.DataChildMember; }
			set { this.denied.DataChildMember=value;  }
		}

		/// <summary>
		/// The name of column in the child tables used to identify membership of groups
		/// </summary>
		[
			Category("Data")
			,DefaultValue("")
			,Description("The name of column in the child tables used to identify membership of groups")
			,DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)
		]
		public string DataChildRelation
		{
			get
			{
			    if(this.allowed.DataChildRelation!=this.denied.DataChildRelation)
			    {
				    throw new Exception("Inconsistent Child Relation field");
			    }
				return this.allowed.DataChildRelation;
			}
			set
			{
                this.allowed.DataChildRelation=value;
                this.denied.DataChildRelation=value;
			}
		}

		/// <summary>
		/// The name of the field to bind Text values to (from child tables)
		/// </summary>
		[
			Category("Data"),
			DefaultValue(""),
			Description("The name of the field to bind Text values to (from child tables)"),
			DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)
		]
		public string DataChildText
		{
			get
			{
			    if(this.allowed.DataChildText!=this.denied.DataChildText)
			    {
				    throw new Exception("Inconsistent ChildText field");
			    }
				return this.allowed.DataChildText;
			}
			set
			{
                this.allowed.DataChildText=value;
                this.denied.DataChildText=value;
			}
		}

		/// <summary>
		/// The name of the field to bind Value's to (from the child tables)
		/// </summary>
		[
			Category("Data"),
			DefaultValue(""),
			Description("The name of the field to bind Value's to (from the child tables)"),
			DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible),
			NotifyParentProperty(true)
		]
		public string DataChildValue
		{
			get
			{
			    if(this.allowed.DataChildValue!=this.denied.DataChildValue)
			    {
				    throw new Exception("Inconsitent DataChildValue field");
			    }
				return allowed.DataChildValue;
			}
			set
			{
                this.allowed.DataChildValue=value;
                this.denied.DataChildValue=value;
			}
		}


		/// <summary>
		/// The DataSource is the underlying data holder for the options for allowed and denied
		/// values.
		/// </summary>
		public virtual object DataSource
		{
			get
			{
			    // Compares references, so both boxes must hold the very same object, which the
			    // setter guarantees.
			    if(this.allowed.DataSource!=this.denied.DataSource)
			    {
				    throw new Exception("Inconsistent Data sources");
			    }
				return allowed.DataSource;
			}
			set
			{
                this.allowed.DataSource=value;
                this.denied.DataSource=value;
			}
		}



		public override void DataBind()
		{
			base.DataBind();
			// Binds both boxes after the base binding, so DataSource and the Data* properties must
			// already be set.
			this.allowed.DataBind();
			this.denied.DataBind();
		}
		#endregion

		#region APPEARANCE PROPERTIES



		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string MessageCode
		{
			get
			{
				return _messageCode;
			}
			set
			{
				// Stored lower-case; a null value throws here.
				_messageCode = value.ToLower();
			}
		}


		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string SelectEntryText
		{
			get
			{
				return _selectEntryText;
			}
			set
			{
				_selectEntryText = value;
			}
		}

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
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

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string Instruction
		{
			get { return instruction; }
			// Stored upper-case; a null value throws.
			set { instruction = value.ToUpper(); }
		}

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string Legend
		{
			get { return legend;}
			// Only the first assignment is stored, translated through LanguageLoader; once legend
			// is non-null, later values are ignored.
			set { legend=legend==null?LanguageLoader.Translate(value):legend;		}
		}

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string Key
		{
			get { return key; }
			// Also set only once and stored upper-case; a null first value throws.
			set { key = key == null ? value.ToUpper() : key; }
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
			// Casts the hosting page, so a page not derived from PageCommon makes this throw
			// InvalidCastException.
			get { return (PageCommon)(this.Page.Page);}
		}

		public string AllowedValues
		{
			get
			{
			    // On postback the ViewState copy is returned, because the field starts again as
			    // empty on each request; a missing entry gives an empty string.
			    if(this.Page.IsPostBack)
			    {
					return (this.ViewState["AllowedValues"]== null?"":this.ViewState["AllowedValues"]) as string;
			    }
			    if(allowedValues!=null)
			    {
				    return allowedValues;
			    }
			    return "";
			}
			set
			{
			    allowedValues                     = value;
				// The new value is written to ViewState directly so it also holds on postback.
				this.ViewState["AllowedValues"]   = value;
			}
		}

		public string AllowedValuesAsSeen
		{
			get
			{
			    // Same rule as AllowedValues: ViewState on postback, the field on a first request.
			    if(this.Page.IsPostBack)
			    {
					return (this.ViewState["AllowedValuesAsSeen"]== null?"":this.ViewState["AllowedValuesAsSeen"]) as string;
			    }
			    if(allowedValuesAsSeen!=null)
			    {
				    return allowedValuesAsSeen;
			    }
			    return "";
			}
			set
			{
			    allowedValuesAsSeen = value;
				this.ViewState["AllowedValuesAsSeen"]   = value;
			}
		}

        /// <summary>
        /// Hidden method to convert values from a list to a comma seperated list
        /// </summary>
        public string SelectedValues
        {
            get
            {
                try
                {
                    // Reads the raw posted value of the allowed box, where Request.Form joins each
                    // selected option with commas; trailing commas are trimmed.
                    string temp         = System.Web.HttpContext.Current.Request.Form[allowed.UniqueID]==null?"":System.Web.HttpContext.Current.Request.Form[allowed.UniqueID].TrimEnd(",".ToCharArray());
                    string[] asAllowed  = this.AllowedValues.Split(",".ToCharArray());
                    string[] values     = this.AllowedValuesAsSeen.Split(",".ToCharArray());

                    string valueList    = temp;
                    string comma        = temp==""?"":",";
                    // Allowed values that were never listed could not be posted, so each one
                    // missing from AllowedValuesAsSeen is appended. Example: posted "3,5",
                    // AllowedValues "3,9", seen "3,5,7": 3 is seen and skipped, 9 is not, giving
                    // "3,5,9".
                    foreach(string one in asAllowed)
                    {
                        bool found = false;
                        // Linear search that stops at the first match.
                        for(int i=0;!found && i<values.Length;i++)
                        {
                            found = values[i]==one;
                        }
                        if(!found)
                        {
                            valueList += comma + one;
                            comma      = ",";
                        }
                    }
                    return valueList;
                }
                catch(System.Exception)
                {
                    // Any failure, such as no current HTTP context, returns the literal "ERROR"
                    // instead of throwing.
                    return "ERROR";
                }
            }
        }

		#endregion

		#region Data Events
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			
			// Hands the page and this control to GuiLoader during Load, which comes before
			// OnPreRender reads the allowed box's DataSource.
			GuiLoader.GetDataField(PageContext,this);
		}


		#endregion
	}
}
