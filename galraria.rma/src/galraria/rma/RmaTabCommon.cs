/*
 * Base page for returns tabs. Init and load both depend on CheckLogin, and load also renews the
 * login lease from the remote address. ParseUploadFile saves an uploaded list and copies its
 * longer lines into a serial-number text box.
 */
using System;
using System.IO;
using System.Web;
using System.Configuration;
using System.Web.Security;
using System.Web.UI;
using solsania.components;

namespace galraria.rma
{
	public class RmaTabCommon : PageCommon
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);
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
		protected override void OnInit(EventArgs e)
		{
			// Without a login, base initialisation is skipped, so the Init event is not raised for
			// this page.
			if (CheckLogin()) { base.OnInit(e); }
		}

		/// <summary>
		/// Returns the count of lines read, short ones included. It returns 0 on any failure,
		/// including a null argument or a missing ElementUploadPath setting.
		/// </summary>
		protected uint ParseUploadFile(BtTextBox txtSerialNumbers, BtDropDownList ddlElement, BtDropDownList ddlProductCode, System.Web.UI.HtmlControls.HtmlInputFile txtElementLoad)
		{
			uint returnValue = 0;
			try {
				if (txtElementLoad==null || txtSerialNumbers==null || ddlElement==null) { throw new Exception("One of the arguments is incorrect");}
				
				// get config setting
				string path = System.Configuration.ConfigurationManager.AppSettings["ElementUploadPath"];
				if (path==null) { throw new Exception("ElementUploadPath is not set");}

				string strProductCode = ddlProductCode.SelectedValue.ToString();
				string strElement     = ddlElement.SelectedValue.ToString();
				string strFileName   = txtElementLoad.PostedFile.FileName;
				string ticks        = DateTime.Now.Ticks.ToString();
				// The setting is prefixed directly to the name, so it must end with a path
				// separator. Ticks give each upload its own file name.
				string dataLoadFile = path + ticks + ".txt";

				// save file in the upload folder with .txt extension
				txtElementLoad.PostedFile.SaveAs(dataLoadFile);

				// read one line at a time and insert into SerialNumbers textbox
				string line;

				using (StreamReader r = new StreamReader(dataLoadFile))   
				{
					while ((line = r.ReadLine()) != null)   
					{
						returnValue+=1;
						// Only lines longer than five characters are appended. For example, lines
						// "SN12345", "AB" and "" return 3 and append only "SN12345\n".
						if (line.Length>5) { 
							txtSerialNumbers.Text += line + "\n";
						} 
					}
				}
			} catch (Exception) {
				returnValue = 0;
			}
			return returnValue;
		}
	}
}
