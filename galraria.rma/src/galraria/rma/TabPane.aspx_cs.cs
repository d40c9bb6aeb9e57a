using System;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The tab page of a skin (skins/&lt;skin&gt;/tabpane.aspx): the sign-in form while nobody is
	/// logged in, else the tabs the user's access level allows, the selected tab's pane in the
	/// iframe and the sign-out button.
	/// </summary>
	public class TabPane : solsania.components.PageCommon
	{
		protected TabSet tabSet;
		protected Panel pnlLogin;
		protected Panel pnlTabs;
		protected TextBox txtUserName;
		protected TextBox txtPassword;
		protected CheckBox chkRemember;
		protected Label lblMessage;
		protected Button btnLogin;
		protected Button btnLogout;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);
			// the "remember me" choice signs the user in as soon as the page opens
			if (!CurrentLogin.IsLoggedIn && !IsPostBack && GetBrowserPreference("LoginPrefs") == "IMMEDIATELY")
				Login(GetBrowserPreference("UserName"), GetBrowserPassword());

			if (!IsPostBack)
				txtUserName.Text = GetBrowserPreference("UserName");
			btnLogin.Text = Translate("SignIn");
			btnLogout.Text = Translate("SignOut");
			pnlLogin.Visible = !CurrentLogin.IsLoggedIn;
			pnlTabs.Visible = CurrentLogin.IsLoggedIn;

			tabSet.Items.Clear();
			foreach (TabClass tab in TabLoader.Tabs())
				tabSet.Items.Add(new ListItem(tab.Legend, tab.URL));
		}

		protected void btnLogin_Click(object sender, System.EventArgs e)
		{
			if (!Login(txtUserName.Text, txtPassword.Text))
				return;
			SetBrowserPreference("LoginPrefs", chkRemember.Checked ? "IMMEDIATELY" : "USERNAME");
			SetBrowserPreference("UserName", txtUserName.Text);
			SetBrowserPassword(chkRemember.Checked ? txtPassword.Text : "");
			SaveBrowserPreferences();
			Response.Redirect(Request.RawUrl);
		}

		/// <summary>Signs the user in and loads the tabs of their access level; shows the refusal</summary>
		private bool Login(string user, string password)
		{
			try
			{
				if (!LoggedInDetails.AttemptLogin(Agent.EstablishAgentId(), user, password, Request.ServerVariables["REMOTE_ADDR"]))
					return false;
				TabLoader.LoadTabSession(CurrentLogin);
				return true;
			}
			catch (Exception ex)
			{
				lblMessage.Text = ex.Message;
				return false;
			}
		}
	}
}
