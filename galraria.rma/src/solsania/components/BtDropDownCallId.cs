/*
 * Drop-down for a call id that sets a translated CallId legend, turns Enabled off and applies the
 * DDLRma class before the base Render runs. The base Render then recomputes Enabled, keeping it
 * off only when the page mode hides the list, or when Key is YES and EnableRegardless is not TRUE.
 * Key population reads the organisation, customer and call id keys and opens an RMA database,
 * logging any failure as critical.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
	[ToolboxData("<{0}:BtDropDownCallId runat=server></{0}:BtDropDownCallId>"), DefaultProperty("Text")] 
	public class BtDropDownCallId : BtDropDownList
	{
        protected override void Render(HtmlTextWriter output)
        {
            // This takes effect only if no legend was set earlier, because the Legend setter keeps
            // the first value it is given.
            Legend=LanguageLoader.Translate("CallId");
            base.Enabled=false;
            base.CssClass="DDLRma";
    
            base.Render(output);
        }


		public override void PopulateNonKey()
		{
        }

        public override void PopulateKey()
		{
            PageCommon page=PageContext;
            int siteId=PageContext.Mode.DbKeys.Organisation;

            int custId=PageContext.Mode.DbKeys.Customer;
            int serviceId=PageContext.Mode.DbKeys.CallId;
            
			try
			{

                LoggedInDetails login=page.CurrentLogin;
  
                RmaDatabase db= new RmaDatabase();
                db.OpenDatabase();
				
			}
			catch(Exception e)
			{
				Utils.DebugTrace(Utils.Severity.Critical, "---> "+e.Message);
			}
        }

	}
}
