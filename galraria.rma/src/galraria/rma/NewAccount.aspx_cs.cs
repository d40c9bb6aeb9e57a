/*
 * Handles a posted sign-up form. It reads the contact and login fields, creates an agent record
 * through UserDatabase, sends a confirmation and then redirects the browser. Any failure lands in
 * the catch: a missing field, a database error or a non-positive id. The catch logs the error and
 * sends the browser to the error page. On success the browser goes to the return page with the new
 * id appended.
 */
using System;
using System.Web;
using solsania.components;

namespace galraria.rma
{
	public class NewAccount : solsania.components.PageCommon
	{
		protected override void OnLoad(System.EventArgs e) {
			base.OnLoad(e);
			string RedirectAddress = "";
			string RedirectErrorAddress = "";
			string Name = "";
			string Organisation = "";
			string EmailAddress = "";
			string PhoneNumber = "";
			string Address = "";
			string PostCode = "";
			string UserName = "";
			string PassWord = "";
			string Referrer = "";
			
			Int32 AgentID = 0;
			try {
				#region Section A
				// get the fields from the form... they will be posted by the browser
				RedirectAddress = Request.Form["ReturnAddress"];
				// When the form names no return page, a fixed portal page is used, so a redirect
				// target exists before any later step can fail.
				if (RedirectAddress!=null) { RedirectAddress = Request.Form["ReturnAddress"].ToString(); 
				} else {	RedirectAddress = "http://www.vendor.example/portal/main/?Section=Services&SubSect=21 RazorDesk - Free Six Month Evaluation&Story=_Ta"; }
				
				RedirectErrorAddress = Request.Form["ReturnErrorAddress"];
				if (RedirectErrorAddress!=null) { RedirectErrorAddress = Request.Form["ReturnErrorAddress"].ToString(); 
				} else {	RedirectErrorAddress = "http://www.vendor.example/portal/main/?Section=Services&SubSect=21 RazorDesk - Free Six Month Evaluation&Story=_Error"; }

				// Each required field is checked only for presence. An empty value passes and is
				// stored as posted, while a missing one throws and stops the reading here.
				if (Request.Form["Name"] == null) { throw new Exception("No Name field has been provided"); }
				Name = Request.Form["Name"].ToString();
				
				if (Request.Form["Company Name"] == null) { throw new Exception("No Company Name field has been provided"); }
				Organisation  = Request.Form["Company Name"].ToString();
				
				if (Request.Form["Email"] == null) { throw new Exception("No Email field has been provided"); }
				EmailAddress = Request.Form["Email"].ToString();
				
				if (Request.Form["Phone"] == null) { throw new Exception("No Phone field has been provided"); }
				PhoneNumber = Request.Form["Phone"].ToString();
				
				if (Request.Form["Address"] == null) { throw new Exception("No Address field has been provided"); }
				Address     = Request.Form["Address"].ToString();
				
				if (Request.Form["Post Code"] == null) { throw new Exception("No PostCode field has been provided"); }
				PostCode = Request.Form["Post Code"].ToString();
				
				if (Request.Form["UserName"] == null) { throw new Exception("No UserName field has been provided"); }
				UserName = Request.Form["UserName"].ToString();  

				if (Request.Form["PassWord"] == null) { throw new Exception("No PassWord field has been provided"); }
				PassWord = Request.Form["PassWord"].ToString();  

				// ReferrerPath is optional and is stored as "UNKNOWN" when absent.
				if (Request.Form["ReferrerPath"] == null) { Referrer = "UNKNOWN"; }
				else { Referrer  = Request.Form["ReferrerPath"].ToString(); }
				#endregion
				#region Section B
				solsania.components.UserDatabase userDb               = new solsania.components.UserDatabase();
				userDb.OpenDatabase();
				AgentID                            = userDb.CreateNewAgent(Name, Organisation, Address, PostCode, EmailAddress, PhoneNumber, UserName, PassWord, Referrer);
				// An id of zero or less counts as a failed creation, so no confirmation is sent
				// for it.
				if (AgentID <= 0) { throw new Exception("Unable to create account for " + UserName + " AgentId=" + AgentID);}
				userDb.CloseDatabase();
				// Runs only once the account exists, using the id just returned.
				solsania.components.Agent.SendNewAgentConfirmation(AgentID, Name, EmailAddress, UserName, PassWord);
			}
			catch (Exception ex)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "Registration", "Error user trying to login " + ex.Message);
				// Response.Redirect ends the request by default, so the success redirect below is
				// not reached after an error. The Error parameter is left empty, which keeps the
				// exception text out of the address.
				Response.Redirect(RedirectErrorAddress + "&Error=");
			}
			// Values are appended as they stand. For id 42 the query gains
			// "&AgentId=42&Name=...&Email=...".
			Response.Redirect(RedirectAddress + "&AgentId=" + AgentID + "&Name=" + Name + "&Email=" + EmailAddress);
			#endregion
		}
	}
}
