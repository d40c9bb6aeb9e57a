using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	public class ConfigTabCommon : PageCommon
	{
		/*
		 * ONINIT
		 */
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
		}
		/*
		 * ONLOAD 
		 */
		protected void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);
			// on a postback DatabaseKeys reads the keys from the pane's drop-downs: a pane without
			// them keeps its keys in its address (the ticket list buttons read them)
			if (IsPostBack && FindControl("ddlOrganisation") == null)
			{
				Mode.DbKeys.Organisation = QueryKey("organisation");
				Mode.DbKeys.Customer = QueryKey("customer");
				Mode.DbKeys.Person = QueryKey("person");
			}
			if (CheckLogin())
			{
				string rip = Request.ServerVariables["REMOTE_ADDR"].ToString(); 
				if (!solsania.components.LoginLease.RegisterOrUpdateLogin(Convert.ToInt32(AgentId), CurrentLogin.RealName, CurrentLogin.UserName, rip, CurrentLogin.AccessLevel, CurrentLogin.PersonId) && !IsRestrictedAccess)
				{
					Session.Abandon(); // no login free for this user: signed out, as at a refused sign-in
					HttpContext.Current.Response.Redirect("../common/session.aspx");
				}
			}
			else
			{
				HttpContext.Current.Response.Redirect("../common/session.aspx");
			}
		}

		/*
		 * The record keys of the query string (a postback keeps them there); keys named as
		 * DatabaseKeys does not read them (client, factory, supportingOrg) are read the same way
		 */
		protected int QueryKey(string name)
		{
			return Utils.ToInt(Request.QueryString[name]);
		}

		/*
		 * Adds the value of a control the page's mode lets the user change (guiConfig) to an insert
		 * or update procedure under its DataField; the procedure keeps what is not sent
		 */
		protected void AddField(IStoredProcedureBuilder cmd, string id)
		{
			WebControl ctrl = (WebControl)FindControl(id);
			if (Mode.IsRead(ctrl) || !Mode.IsVisible(ctrl))
				return;
			string field = GuiLoader.GetDataField(this, ctrl);
			if (ctrl is BtDropDownTimeZones || ctrl is BtDropDownUser)
				cmd.AddINParameter(field, DbType.Int32).Value = GetDDlSelectionAsInt(id);
			else if (ctrl is BtDropDownList)
				cmd.AddINParameter(field, DbType.String).Value = GetDdlSelection(id);
			else
				cmd.AddINParameter(field, DbType.String).Value = GetTextBoxChar(id);
		}
	}
}
