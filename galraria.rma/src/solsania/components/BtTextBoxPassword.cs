/*
 * A password variant of BtTextBox that sets its flags and text mode just before the base render
 * reads them. In UPDATE mode on the logged-in person's own record it forces the box visible and
 * enabled. Outside INSERT it renders masked and empty; in INSERT it renders as plain text, filled
 * on the first request with a random password when AutoSet is TRUE.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace solsania.components
{
    [ToolboxData("<{0}:BtTextBoxPassword runat=server></{0}:BtTextBoxPassword>")]
    [DefaultProperty("Text")]
	public class BtTextBoxPassword : BtTextBox
	{
		private string _autoSet        = "FALSE";
		
		public string AutoSet
		{
			get { return _autoSet; }
			set { _autoSet = value.ToUpper(); }
		}


		protected override void Render(HtmlTextWriter output)
		{
            try
            {
			    // First, figure out how to render and if this control is visible
				if(this.UseMode.Mode==PageMode.PageModes.UPDATE && PageContext.CurrentLogin.PersonId==PageContext.Mode.DbKeys.Person)
				{
					// The base setters upper-case "True", so it matches their "TRUE" checks.
					EnableRegardless  = "True";
					VisibleRegardless = "True";
				}
				if(this.UseMode.Mode!=PageMode.PageModes.INSERT)
				{
					this.TextMode = TextBoxMode.Password;
					// Clearing Text means no value is written into the masked field.
					base.Text        = "";
				}
				else
				{
					this.TextMode = TextBoxMode.SingleLine;
					if(!this.Page.IsPostBack && this.AutoSet.ToUpper()=="TRUE")
					{
						// Written as a Value attribute, not through Text, which BtTextBox's render
						// replaces with the template default on a first INSERT request.
						this.Attributes["Value"] = galraria.rma.Utils.RandomPassword();
					}
				}
				base.Render(output);
            }
            catch(Exception)
            {
            }
		}
	}
}
