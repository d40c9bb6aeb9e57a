/*
 * Drop-down lists of users, ticket owners, hour offsets, true/false values and upload types, each
 * built on BtDropDownList by overriding PopulateKey and PopulateNonKey. The user lists read rows
 * from UserDatabase inside a transaction and turn each row into an item through DoPopulate, which
 * marks non-active users in the text. The selection is then restored or reset, with view state
 * remembering the previous selection or site between postbacks. The fixed lists are built in code.
 * Upload types come from an XML file that is cached in a static field after the first successful
 * read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

using galraria.rma;

namespace solsania.components
{
	[ToolboxData("<{0}:BtDropDownUser runat=server></{0}:BtDropDownUser>")]
	[DefaultProperty("Text")]
	public class BtDropDownUser : BtDropDownList
	{
        protected override void OnLoad(EventArgs e)
        {
   
            // defaulting owners to site is a special case whereby we need to do a reload on site change
            LoggedInDetails login = this.PageContext.CurrentLogin;
            int organisation = this.PageContext.Mode.DbKeys.Organisation;
            int customer = this.PageContext.Mode.DbKeys.Customer;

            // A default owner applies only to a page in insert mode with DefaultValue "OWNER", and
            // only when the site changes. The site key is organisation and customer joined by a
            // dot, e.g. 3 and 17 give "3.17". The first load finds no "PrevSite" and looks up the
            // owner; later postbacks for the same site skip the lookup, so the user's pick stands.
            if ((this.PageContext.Mode.IsPageInsert) && (this.DefaultValue == "OWNER"))
            {
                string SiteDetails = organisation.ToString() + "." + customer.ToString();
                String PrevSite = this.ViewState["PrevSite"] == null ? "" : this.ViewState["PrevSite"].ToString();

                if (SiteDetails != PrevSite)
                { // new site selected so do a default lookup
                    string DefaultManager =  GetDefaultOwner(login, organisation, customer);
                    // A current selection that converts to a number above zero is kept; otherwise,
                    // e.g. "0" or "", the looked-up owner replaces it.
                    this.TheSelectedValue = (galraria.rma.Utils.ToInt(this.TheSelectedValue) > 0) ? this.TheSelectedValue : DefaultManager;
                    // Recorded after the lookup so the same site does not trigger it again.
                    this.ViewState["PrevSite"] = SiteDetails;
                }
            }

            // Runs after the default is set, so the base OnLoad works with the chosen value.
            base.OnLoad(e);
        }


        /// <summary>
        /// Returns "0" unless the first row's DEFAULT_ADVOCATE is numeric and above zero. For
        /// example, "12" gives "12", while "0", "" or no row give "0". Failures are logged at
        /// Critical and also give "0".
        /// </summary>
        public string GetDefaultOwner(LoggedInDetails login, int organisation, int customer)
        {
            string DefaultOwner = "0";

            try
            {
                UserDatabase db = new UserDatabase();
                db.OpenDatabase();
                IDataReader dr = db.GetDefaultOwner(login, organisation, customer);
                if (dr != null)
                {
                    if (dr.Read())
                    {
                        string defaultAdvocate = dr["DEFAULT_ADVOCATE"].ToString();
                        if (galraria.rma.Utils.IsNumeric(defaultAdvocate) && Convert.ToInt32(defaultAdvocate) > 0)
                        {
                            DefaultOwner = defaultAdvocate;
                        }
                    }
                }

                db.CloseDatabase();
            }
            catch (Exception e)
            {
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "", "BtDropDownUser.GetDefaultValue - " + e.Message);
            }

            return DefaultOwner;
        }

		protected override void Render(HtmlTextWriter output) 
		{
            // Overwrites any Legend set earlier, on every render.
            this.Legend = solsania.components.LanguageLoader.Translate("User");

			base.Render(output);
		}

        public override void PopulateNonKey()
        {
            // Compared upper-cased, so the instruction's case does not matter; any other value
            // leaves the items untouched.
            switch (this.Instruction.ToUpper())
            {
                case ("SUPPORTINGORGUSERS"):
                    LoadSupportingOrgUsersNonKey();
                    break;
                case ("SUPPORTINGORGUSERS-EXTENDED"):
                    LoadSupportingOrgUsersExtendedNonKey();
                    break;
                case ("CUSTOMERUSERS"):
                    LoadCustomerUsersNonKey();
                    break;
            }
        }

        private void LoadCustomerUsersNonKey()
        {
            try
            {
                // get all the users
                LoggedInDetails login = this.PageContext.CurrentLogin;
                int organisation = this.PageContext.Mode.DbKeys.Organisation;
                int customer = this.PageContext.Mode.DbKeys.Customer;
                int person = this.PageContext.Mode.DbKeys.Person;

                string DefaultValue = "0";
                // A selection of "" or "-1" counts as none and falls back to "0"; any other value
                // is restored after the reload.
                string theDefault = this.TheSelectedValue != "" && this.TheSelectedValue != "-1" ? this.TheSelectedValue : DefaultValue;

                UserDatabase db = new UserDatabase();
                db.OpenDatabase();
                IDbTransaction tx = db.BeginTransaction();
                IDataReader Users = db.GetUserList(login, organisation, customer, person);

                // Cleared only after the query has returned, so a failing query leaves the
                // previous items in place.
                this.Items.Clear();
                int NoOfUsers = DoPopulate(Users);
                // The select entry is added with true when at least one user row came back, and
                // false for an empty list.
                this.AddSelectEntry((NoOfUsers > 0) ? true : false);
                Users.Close();
                tx.Commit();
                db.CloseDatabase();
                // Set last, because clearing and refilling the items drops the earlier selection.
                this.TheSelectedValue = theDefault;
            }
            catch
            {
                // not critical
            }
        }

        private void LoadSupportingOrgUsersNonKey()
        {
            try
            {
                // get all the users
                LoggedInDetails login = this.PageContext.CurrentLogin;
                int organisation = this.PageContext.Mode.DbKeys.Organisation;
                int customer = this.PageContext.Mode.DbKeys.Customer;

                string DefaultValue = "0";
                string theDefault = this.TheSelectedValue != "" && this.TheSelectedValue != "-1" ? this.TheSelectedValue : DefaultValue;

                UserDatabase db = new UserDatabase();
                db.OpenDatabase();
                IDbTransaction tx = db.BeginTransaction();
                // The current selection goes to the query as a number, e.g. "42" gives 42 and "-1"
                // gives 0 through the "0" fallback. A non-numeric value makes Convert.ToInt32
                // throw before the items are cleared, so the list stays as it was.
                IDataReader Users = db.GetSupporterList(login, organisation, customer, Convert.ToInt32(theDefault));

                this.Items.Clear();
                int NoOfUsers = DoPopulate(Users);
                this.AddSelectEntry((NoOfUsers > 0) ? true : false);
                Users.Close();
                tx.Commit();
                db.CloseDatabase();
                this.TheSelectedValue = theDefault;
            }
            catch (System.Exception)
            {
            }
        }

        private void LoadSupportingOrgUsersExtendedNonKey()
        {
            try
            {
                // get all the users
                LoggedInDetails login = this.PageContext.CurrentLogin;
                int organisation = this.PageContext.Mode.DbKeys.Organisation;
                int customer = this.PageContext.Mode.DbKeys.Customer;

                string DefaultValue = "0";
                string theDefault = this.TheSelectedValue != "" && this.TheSelectedValue != "-1" ? this.TheSelectedValue : DefaultValue;

                UserDatabase db = new UserDatabase();
                db.OpenDatabase();
                IDbTransaction tx = db.BeginTransaction();
                // Same steps as the non-extended load, but the rows come from
                // GetSupporterListExtended.
                IDataReader Users = db.GetSupporterListExtended(login, organisation, customer, Convert.ToInt32(theDefault));

                this.Items.Clear();
                int NoOfUsers = DoPopulate(Users);
                this.AddSelectEntry((NoOfUsers > 0) ? true : false);
                Users.Close();
                tx.Commit();
                db.CloseDatabase();
                this.TheSelectedValue = theDefault;
            }
            catch (System.Exception)
            {
            }
        }


		public override void PopulateKey()
		{
			try
			{
                PageCommon pageCommon = this.PageContext;
				LoggedInDetails login = pageCommon.CurrentLogin;
				int organisation = this.PageContext.Mode.DbKeys.Organisation;
				int customer = this.PageContext.Mode.DbKeys.Customer;
				int person = this.PageContext.Mode.DbKeys.Person;

                // Users are listed only when both the organisation and customer keys are above
                // zero; otherwise the list holds just the select entry added below.
                if (organisation > 0 && customer > 0)
                {
                    this.Items.Clear();
                    UserDatabase db = new UserDatabase();
                    db.OpenDatabase();
                    IDbTransaction tx = db.BeginTransaction();
                    IDataReader Users = db.GetUserList(login, organisation, customer, person);
                    DoPopulate(Users);
                    Users.Close();
                    tx.Commit();
                    db.CloseDatabase();
                }
                else
                {
                    // empty list
                    this.Items.Clear();
                }

                this.AddSelectEntry();

                string s = (string) this.ViewState[this.ID + "PREV"];

                // On a first request the page's person key is selected. On a postback, the text
                // saved under ID + "PREV" is compared with the selected item's text; if they
                // differ the selection becomes "0", otherwise the person key again.
                this.TheSelectedValue = (this.Page.IsPostBack && (s !=  this.SelectedItem.ToString()))
                    ? "0" : person.ToString();

                // Saved after the reassignment, so the next postback compares against the text
                // selected at the end of this one.
                this.ViewState[this.ID + "PREV"] = this.SelectedItem.ToString();

			}
			catch (System.Exception)
			{
			}
		}

		
		/// <summary>
		///	Populate the list with the users and their access status
		/// </summary>
		protected int DoPopulate(IDataReader users)
		{
			int count = 0;

			// Each row must enumerate as a DbDataRecord, or the foreach cast throws. Every row is
			// counted, whatever its status.
			foreach (System.Data.Common.DbDataRecord rec in users as System.Collections.IEnumerable)
			{
				count++;
				string status = rec["ACCESS_STATUS_DOMAIN_CODE"].ToString();
				ListItem item;

				// ENABLED and VALID rows show the plain name; DISABLED, DELETED and any other
				// status prefix it. For example, a DELETED row with name N and id 7 gives text
				// "DELETED N" and value "7", plus an inline style. The value is PERSON_ID in every
				// case.
				switch (status)
				{
					case "ENABLED":
					case "VALID":
						item = new ListItem(rec["FULL_NAME"].ToString(), rec["PERSON_ID"].ToString());
						break;
					case "DISABLED":
						item = new ListItem("DISABLED " + rec["FULL_NAME"].ToString(), rec["PERSON_ID"].ToString());
						item.Attributes.Add("Style", "color:white;background-color: #000000;");
						break;
					case "DELETED":
						item = new ListItem("DELETED " + rec["FULL_NAME"].ToString(), rec["PERSON_ID"].ToString());
						item.Attributes.Add("Style", "color:red;background-color: #000000;");
						break;
					default:
						item = new ListItem("?status? " + rec["FULL_NAME"].ToString(), rec["PERSON_ID"].ToString());
						break;
				}

				this.Items.Add(item);
			}

			return count;
		}
	}

	[ToolboxData("<{0}:BtDropDownTicketOwner runat=server></{0}:BtDropDownTicketOwner>")]
	[DefaultProperty("Text")]
	public class BtDropDownTicketOwner : BtDropDownUser
	{
        /// <summary>
        /// Left empty, so this list is filled only through PopulateKey.
        /// </summary>
        public override void PopulateNonKey()
        {//nothing to be done
        }


        public override void PopulateKey()
        {
          try
            {
                PageCommon pageCommon = this.PageContext;
                LoggedInDetails login = pageCommon.CurrentLogin;
                int organisation = this.PageContext.Mode.DbKeys.Organisation;
                int customer = this.PageContext.Mode.DbKeys.Customer;
                // The owner key, not the person key, is both passed to the query and selected
                // below.
                int person = this.PageContext.Mode.DbKeys.Owner;

                // Unlike BtDropDownUser.PopulateKey, this queries without checking that
                // organisation and customer are above zero.
                this.Items.Clear();
                UserDatabase db = new UserDatabase();
                db.OpenDatabase();
                IDbTransaction tx = db.BeginTransaction();
                IDataReader Users = db.GetSupporterListExtended(login, organisation, customer, person);
                DoPopulate(Users);
                Users.Close();
                tx.Commit();
                db.CloseDatabase();
                this.AddSelectEntry();

                string s = (string) this.ViewState[this.ID + "PREV"];

                this.TheSelectedValue = (this.Page.IsPostBack && (s !=  this.SelectedItem.ToString()))
                    ? "0" : person.ToString();

                this.ViewState[this.ID + "PREV"] = this.SelectedItem.ToString();
            }
            catch (System.Exception ex)
            {
                // Errors are logged at Critical and not rethrown.
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "BtDropDownUser.PopulateKey() ERROR - " + ex.Message);
            }
		}
	}
	
    [ToolboxData("<{0}:BtDropDownTimeZones runat=server></{0}:BtDropDownTimeZones>")]
	[DefaultProperty("Text")]
	public class BtDropDownTimeZones : BtDropDownList
	{
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Filled in OnInit, before view state and posted data are loaded, so a posted value
            // finds its item.
            PopulateKey();
        }

        protected override void Render(HtmlTextWriter output)
        {
            // Key is forced to "No" on every render; Legend gets the translated default only when
            // none was given.
            this.Key = "No";

            if (this.Legend == "")
            {
                this.Legend = solsania.components.LanguageLoader.Translate("Time Zone");
            }

            base.Render(output);

        }

        public override void PopulateNonKey()
        { //nothing to be done
        }


        public override void PopulateKey()
        {
            try
            {
                this.Items.Clear();

                // The first item has the value "99" and the text "use default". The rest are
                // whole-hour offsets from -12 to +12 with signed integer values, 26 items in all.
                ListItem li = new ListItem("use default", "99");
                this.Items.Add(li);
                
                li = new ListItem("GMT-12", "-12");
                this.Items.Add(li);
                li = new ListItem("GMT-11", "-11");
                this.Items.Add(li);
                li = new ListItem("GMT-10", "-10");
                this.Items.Add(li);
                li = new ListItem("GMT-9", "-9");
                this.Items.Add(li);
                li = new ListItem("GMT-8", "-8");
                this.Items.Add(li);
                li = new ListItem("GMT-7", "-7");
                this.Items.Add(li);
                li = new ListItem("GMT-6", "-6");
                this.Items.Add(li);
                li = new ListItem("GMT-5", "-5");
                this.Items.Add(li);
                li = new ListItem("GMT-4", "-4");
                this.Items.Add(li);
                li = new ListItem("GMT-3", "-3");
                this.Items.Add(li);
                li = new ListItem("GMT-2", "-2");
                this.Items.Add(li);
                li = new ListItem("GMT-1", "-1");
                this.Items.Add(li);
                li = new ListItem("GMT", "0");
                this.Items.Add(li);
                li = new ListItem("GMT+1", "1");
                this.Items.Add(li);
                li = new ListItem("GMT+2", "2");
                this.Items.Add(li);
                li = new ListItem("GMT+3", "3");
                this.Items.Add(li);
                li = new ListItem("GMT+4", "4");
                this.Items.Add(li);
                li = new ListItem("GMT+5", "5");
                this.Items.Add(li);
                li = new ListItem("GMT+6", "6");
                this.Items.Add(li);
                li = new ListItem("GMT+7", "7");
                this.Items.Add(li);
                li = new ListItem("GMT+8", "8");
                this.Items.Add(li);
                li = new ListItem("GMT+9", "9");
                this.Items.Add(li);
                li = new ListItem("GMT+10", "10");
                this.Items.Add(li);
                li = new ListItem("GMT+11", "11");
                this.Items.Add(li);
                li = new ListItem("GMT+12", "12");
                this.Items.Add(li);

            }
            catch (System.Exception ex)
            {
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Debug, "---> " + ex.Message);
            }
        }
      
	}

    [ToolboxData("<{0}:BtDropDownTrueFalse runat=server></{0}:BtDropDownTrueFalse>")]
	[DefaultProperty("Text")]
	public class BtDropDownTrueFalse : BtDropDownList
	{
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Filled in OnInit for the same reason as the hour list, so a posted value finds its
            // item.
            PopulateKey();
        }

        protected override void Render(HtmlTextWriter output)
        {
            this.Key = "No";

            if (this.Legend == "")
            {
                this.Legend = solsania.components.LanguageLoader.Translate("Time Zone");
            }

            base.Render(output);
        }

        public override void PopulateNonKey()
        { //nothing to be done
        }


        public override void PopulateKey()
        {
            try
            {
                this.Items.Clear();

                // The not-set entry has an empty value; the other two carry "TRUE" and "FALSE".
                ListItem li = new ListItem("<- not set ->", "");
                this.Items.Add(li);

                li = new ListItem("Yes (true)", "TRUE");
                this.Items.Add(li);
                li = new ListItem("No (false)", "FALSE");
                this.Items.Add(li);
            }
            catch (System.Exception ex)
            {
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Debug, "---> " + ex.Message);
            }
        }
    }

    public class BtDropDownUploadTypes : BtDropDownList
    {
        /// <summary>
        /// Static, so once loaded the parsed XML is shared by every instance and request.
        /// </summary>
        private static DataSet uploadTypes = null;

        public BtDropDownUploadTypes()
        {
        }

        /// <summary>
        /// On Init
        /// </summary> 
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            PopulateNonKey();
        }

        protected override void Render(HtmlTextWriter output)
        {
            this.Key = "No";
            this.Legend = solsania.components.LanguageLoader.Translate("Tier2");

            base.Render(output);
        }

        private static DataSet UploadTypes
        {
            get
            {
         
                // After a successful read the file is not read again; until then each access
                // retries.
                if (uploadTypes != null)
                {
                    return uploadTypes;
                }

                string path = galraria.rma.Utils.ConfigPath;
                // A path without a trailing separator gets one, so the file name joins onto it.
                if (!path.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
                {
                    path += System.IO.Path.DirectorySeparatorChar;
                }


                DataSet xd = new DataSet();

                try
                {
                    xd.ReadXml(path + "UploadTypes.xml");
                    // A data set with errors is not cached, and null is returned.
                    if (xd.HasErrors)
                    {
                        return uploadTypes; // null
                    }
                    uploadTypes = xd;
                }
                catch (Exception )
                {
                }

                // Null when the file could not be read, leaving the cache empty for the next
                // access.
                return uploadTypes;

            }
        }

        public override void PopulateKey()
        {
            
        }

        public override void PopulateNonKey()
        {
            try
            {
                bool FirstEntry = false;
                
                // When UploadTypes is null this line throws, and the catch leaves the list as it
                // was.
                foreach (DataTable t in UploadTypes.Tables)
                {
                    // The table named REFLECTION, in any letter case, is skipped.
                    if (t.TableName.ToUpper() == "REFLECTION") continue;

                    // Every other table becomes an item valued by its name and shown with dots as
                    // spaces, e.g. "Serial.Numbers" shows as "Serial Numbers".
                    ListItem li = new ListItem(t.TableName.Replace(".", " "), t.TableName);
                    if (!FirstEntry)
                    {
                        FirstEntry = true;
                        // Only the first item added is preselected.
                        li.Selected = true;
                    }
                    this.Items.Add(li);
                }    
            }
            catch (Exception )
            {
            }
        }


    }
}
