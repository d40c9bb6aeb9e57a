using System;
using System.Data;
using System.Web.UI.WebControls;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The system pane (panes/configuration/viewSystemPane.aspx): the system parameters (controls
	/// named after them), factory defaults, the agent's global options, the licence in force with
	/// key entry, and the workflow matrix.
	/// </summary>
	public class ViewSystemPane : ConfigTabCommon
	{
		protected TextBox txtLicenceKey;

		protected override bool PageLoad_Read()
		{
			if (!IsPostBack)
			{
				LoadSystemParameters();
				UserDatabase db = new UserDatabase();
				db.OpenDatabase();
				IDataReader r = db.GetGlobalOptions(CurrentLogin);
				if (r.Read())
				{
					SetTextBox((BtTextBox)FindControl("AGENT_NAME"), r["AGENT_NAME"].ToString());
					SetTextBox((BtTextBox)FindControl("SUPPORT_EMAIL"), r["SUPPORT_EMAIL"].ToString());
					SetTextBox((BtTextBox)FindControl("SUPPORT_PHONE"), r["SUPPORT_PHONE"].ToString());
				}
				r.Close();
				db.CloseDatabase();
			}
			return true;
		}

		protected override bool PageLoad_Update()
		{
			return PageLoad_Read();
		}

		protected override bool Command_ConfirmUpdate()
		{
			SaveSystemParameters();
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.UpdateGlobalOptions(CurrentLogin);
			cmd.AddINParameter("AGENT_NAME", DbType.String).Value = GetTextBoxChar("AGENT_NAME");
			cmd.AddINParameter("SUPPORT_EMAIL", DbType.String).Value = GetTextBoxChar("SUPPORT_EMAIL");
			cmd.AddINParameter("SUPPORT_PHONE", DbType.String).Value = GetTextBoxChar("SUPPORT_PHONE");
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			RefreshPage();
			return true;
		}

		protected void btnFactoryReset_Click(object sender, EventArgs e)
		{
			Agent.ResetFactoryDefaults();
			RefreshPage();
		}

		/*
		 * A licence key is kept as a system parameter "KEY n", which the licence plugin reads; only
		 * a key of a kind the plugin loads (A or D) whose check digit is right is kept
		 */
		protected void btnAddKey_Click(object sender, EventArgs e)
		{
			LicenceKey key = new LicenceKey(txtLicenceKey.Text.Trim().ToUpper());
			if (!(key.IsTypeAKey || key.IsTypeDKey) || !key.CheckDigit())
			{
				SetErrorMessage(Translate("LicenceKeyInvalid"));
				return;
			}
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			int keys = 0;
			IDataReader r = db.GetLicenceKeys();
			while (r.Read())
				keys++;
			r.Close();
			IStoredProcedureBuilder cmd = db.UpdateSystemParameter(CurrentLogin, 0, 0, 0, "KEY " + (keys + 1), key.KeyString);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			ResetLicences();
			RefreshPage();
		}
	}
}
