/*
 * Runs the same sign-up flow as a posted form, plus three optional choices: plan option, email
 * integration and payment interval. These choices are folded into the referrer value stored with
 * the new agent and summarised in a comment text. That text goes out in two confirmations, one to
 * the applicant and one to a fixed internal mailbox. The option is also passed back on the success
 * redirect.
 */
using System;
using System.Web;
using solsania.components;

namespace galraria.rma
{
	public class NewAccount2 : solsania.components.PageCommon
	{
		protected void Page_Load(object sender, System.EventArgs e) {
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
			string Option = "";
			string Email = "";
			string Payment = "";
			
			Int32 AgentID = 0;
			try {
				#region Section A
				// get the fields from the form... they will be posted by the browser
				RedirectAddress = Request.Form["ReturnAddress"];
				// When the form names no return or error page, fixed portal pages are used
				// instead.
				if (RedirectAddress!=null) { RedirectAddress = Request.Form["ReturnAddress"].ToString(); 
				} else {	RedirectAddress = "http://www.helpdesk.example/portal/main/?Section=Introduction&SubSect=22&Story=_Ta"; }
				
				RedirectErrorAddress = Request.Form["ReturnErrorAddress"];
				if (RedirectErrorAddress!=null) { RedirectErrorAddress = Request.Form["ReturnErrorAddress"].ToString(); 
				} else {	RedirectErrorAddress = "http://www.helpdesk.example/portal/main/?Section=Services&SubSect=22&Story=_Error"; }

				// Required fields are checked for presence only. An empty value is accepted, and a
				// missing one throws into the catch below.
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

				if (Request.Form["ReferrerPath"] == null) { Referrer = "UNKNOWN"; }
				else { Referrer  = Request.Form["ReferrerPath"].ToString(); }

				// Missing optional choices become "-", which later marks them as not chosen.
				Option = (Request.Form["Option"] == null) ? "-" : Request.Form["Option"].ToString();
				Email = (Request.Form["EmailIntegration"] == null) ? "-" : Request.Form["EmailIntegration"].ToString();
				Payment = (Request.Form["PaymentInterval"] == null) ? "-" : Request.Form["PaymentInterval"].ToString();

				#endregion
				#region Section B
				solsania.components.UserDatabase userDb = new solsania.components.UserDatabase();
				userDb.OpenDatabase();
				// The last argument packs four values into one comma-separated string. With no
				// ReferrerPath, Option "B" and the other two absent, it is "UNKNOWN,B,-,-".
				AgentID = userDb.CreateNewAgent(Name, Organisation, Address, PostCode, EmailAddress, PhoneNumber, UserName, PassWord, Referrer + "," + Option + "," + Email + "," + Payment);
				// A non-positive id is treated as failure, so neither confirmation goes out.
				if (AgentID <= 0) { throw new Exception("Unable to create account for " + UserName + " AgentId=" + AgentID);}
				userDb.CloseDatabase();
				string comments = "You selected Option " + Option;
				// Only the "-" default counts as not requested, so any posted EmailIntegration
				// value, even an empty one, adds the integration line.
				if (Email!="-") { comments+= "\nYou have requested optional inbound email integration"; }
				solsania.components.Agent.SendNewAgentConfirmation2(AgentID, Name, comments, EmailAddress, UserName, PassWord);
				// The second copy goes to a fixed internal mailbox with an empty string in place
				// of the password.
				solsania.components.Agent.SendNewAgentConfirmation2(AgentID, Name, comments, "info@vendor.example", UserName, "");
			}
			catch (Exception ex)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "Registration", "Error user trying to login " + ex.Message);
				// Redirect ends the request by default, so after an error the success redirect
				// below is not reached.
				Response.Redirect(RedirectErrorAddress + "&Error=");
			}
			// Option is echoed back, as "-" when none was posted.
			Response.Redirect(RedirectAddress + "&AgentId=" + AgentID + "&Name=" + Name + "&Email=" + EmailAddress + "&Option=" + Option);
			#endregion
		}
	}
}
