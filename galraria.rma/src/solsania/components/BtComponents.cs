/*
 * Two drop-down controls derived from BtDropDownList fill their items from UserDatabase queries
 * and keep the page context's database keys in step with the selection across postbacks. Each load
 * opens the database, starts a transaction, reads a list, commits, closes the database and then
 * calls AddSelectEntry. On the first request an empty or "0" selection is set from the current
 * key. On postback the text of the selected item is compared with the text saved in ViewState
 * under ID+"PREV" to pick the key, and the current text is saved again for the next request. The
 * customer list loads only when an organisation key is above zero, and it marks sites by their
 * status.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Data.OleDb;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Common;

namespace solsania.components
{
	[DefaultProperty("Text"),ToolboxData("<{0}:BtDropDownContract runat=server></{0}:BtDropDownContract>")]
	public class BtDropDownContract : BtDropDownList
	{
		protected override void Render(HtmlTextWriter output)
		{
			this.Legend=LanguageLoader.Translate("Contract");
			base.Render (output);
		}

		public override void PopulateNonKey()
		{
			Populate(0);
		}
		public override void PopulateKey()
		{
			// Passes the contract key already held in the page context, so an unchanged selection
			// on postback keeps that key.
			Populate(PageContext.Mode.DbKeys.Contract);
		}

		public void Populate(int contract)
		{
			try
			{
				PageCommon f_keyContext = PageContext;
				LoggedInDetails f_loginDetails = f_keyContext.CurrentLogin;

				Items.Clear();
				UserDatabase f_db = new UserDatabase();
				f_db.OpenDatabase();
				IDbTransaction f_t = f_db.BeginTransaction();

				IDataReader f_contracts = f_db.GetContractList(f_loginDetails, 0, 0);
				foreach (DbDataRecord row in (IEnumerable)f_contracts)
				{
					// CONTRACT_NAME becomes the visible text and CONTRACT_ID the posted value.
					ListItem s = new ListItem(row["CONTRACT_NAME"].ToString(), row["CONTRACT_ID"].ToString());
					Items.Add(s);
				}
				f_contracts.Close();

				f_t.Commit();
				f_db.CloseDatabase();

				AddSelectEntry();

				if (!Page.IsPostBack)
				{
					if (TheSelectedValue == "" || TheSelectedValue == "0")
						TheSelectedValue=PageContext.Mode.DbKeys.Contract.ToString();
				}
				else
				{
					// ListItem.ToString returns the item's text, so the comparison uses the
					// displayed name. If the text differs from the one saved on the last request,
					// the key is reset to 0; otherwise it takes the contract argument, which is 0
					// when reached from PopulateNonKey.
					string f_prevValue = (string)ViewState[ID + "PREV"];
					// if contract was changed, use new contract - otherwise load persisted contract in pagecontext
					PageContext.Mode.DbKeys.Contract = (f_prevValue != this.SelectedItem.ToString()? 0 : contract);
					TheSelectedValue=PageContext.Mode.DbKeys.Contract.ToString();
				}
				// save the selected item 
				ViewState[ID + "PREV"] = this.SelectedItem.ToString();
			}
			catch (Exception e1)
			{
				// Failures are logged and not rethrown, so the list may be left partly filled.
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "ERROR " + e1.Message);
			}
		}
	}
  
	[DefaultProperty("Text"),ToolboxData("<{0}:BtDropDownCustomer runat=server></{0}:BtDropDownCustomer>")]
	public class BtDropDownCustomer : BtDropDownList
	{
	

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
		}

		protected override void Render(HtmlTextWriter output)
		{
			this.Legend=LanguageLoader.Translate("Tier2");
			base.Render (output);
		}

		public override void PopulateNonKey()
		{
		}
		public override void PopulateKey()
		{
			try
			{
			
				PageCommon f_keyContext = PageContext;
				LoggedInDetails f_loginDetails = f_keyContext.CurrentLogin;
				int f_organisation = PageContext.Mode.DbKeys.Organisation;
				// Read before the postback branch overwrites DbKeys.Customer, so an unchanged
				// selection restores this earlier value.
				int f_customer = PageContext.Mode.DbKeys.Customer;

				// With no organisation key (0 or below), the list holds only the select entry
				// added below.
				if (f_organisation > 0)
				{
					Items.Clear();
					UserDatabase f_db = new UserDatabase();
					f_db.OpenDatabase();
					IDbTransaction f_t = f_db.BeginTransaction();
			
					IDataReader f_customers = f_db.GetCustomerList(f_loginDetails, f_organisation);
					DoPopulateCustomer(f_customers);
					f_customers.Close();

					f_t.Commit();
					f_db.CloseDatabase();
				
				}
				else
				{
					Items.Clear();
				}

				AddSelectEntry();

				if (!Page.IsPostBack)
				{	
					if (TheSelectedValue == "" || TheSelectedValue == "0")
						TheSelectedValue=PageContext.Mode.DbKeys.Customer.ToString();
				}
				else
				{
					// paging
					string f_prevValue = (string)ViewState[ID + "PREV"];
					// if customer was changed, use new customer - otherwise load persisted customer in pagecontext
					PageContext.Mode.DbKeys.Customer = (f_prevValue != this.SelectedItem.ToString()? 0 : f_customer);
					// otherwise specify saved customer
					TheSelectedValue=PageContext.Mode.DbKeys.Customer.ToString();

				}
				// save the selected item 
				ViewState[ID + "PREV"] = this.SelectedItem.ToString();
				
			}
			catch (Exception e1)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtDropDownCustomer.PopulateKey ERROR - " + e1.Message);
			}
		}
		/// <summary>
		/// Adds one item per site row, with SITE_ID as the value, and returns the number of rows
		/// read. For example, status "DELETED" with name "North" shows "DELETED North" in red on
		/// black, and an unlisted status gets a "?status?" prefix.
		/// </summary>
		private int DoPopulateCustomer(IDataReader sites)
		{
			int f_countSites=0;
			foreach (DbDataRecord row in (IEnumerable)sites)
			{
				f_countSites ++;
				string status = row["SITE_STATUS"].ToString();

				ListItem s = null;
				switch (status)
				{
					case "ENABLED":
					case "VALID":
							s = new ListItem(row["SITE_NAME"].ToString(), row["SITE_ID"].ToString());
						break;
					case "DISABLED":
						s = new ListItem("DISABLED " + row["SITE_NAME"].ToString(), row["SITE_ID"].ToString());
						s.Attributes.Add("Style", "color:white;background-color: #000000;");
						break;
					case "DELETED":
							s = new ListItem("DELETED " + row["SITE_NAME"].ToString(), row["SITE_ID"].ToString());
						s.Attributes.Add("Style", "color:red;background-color: #000000;");
						break;
						
					default:
							s = new ListItem("?status? " + row["SITE_NAME"].ToString(), row["SITE_ID"].ToString());
						
						break;

				}
				if(s != null)
					Items.Add(s);
			} //foreach
			return f_countSites;
		}
		#region "Script Delivery"
		#endregion		
	}

}
