/*
 * Radio list offering Month, Week and Day with values MONTH, WEEK and DAY, rebuilding the three
 * items on every load and keeping the user's choice across postbacks.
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
    [ToolboxData("<{0}:BtTextBox runat=server></{0}:BtTextBox>"), DefaultProperty("Text")] 
    public class BtRadioButtonListReportPeriod : BtRadioButtonList
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
 			// The posted choice is read before the items are rebuilt
 			string currentSelection=this.SelectedValue;
            Items.Clear();
 		    ListItem item;
		    
            item = new ListItem("Month", "MONTH");
			Items.Add(item);
            item = new ListItem("Week", "WEEK");
            Items.Add(item);
            item = new ListItem("Day", "DAY");
            Items.Add(item);
            // A fresh load always starts on MONTH.
            if (!Page.IsPostBack)
            {
                             this.SelectedValue="MONTH";
            }
            else
            {
                 // An empty or "0" posted value leaves the rebuilt list with nothing selected.
                 if(!(currentSelection=="0" || currentSelection==""))
                {
                    this.SelectedValue=currentSelection;
                }
            }   
       }

        protected override void Render(HtmlTextWriter output)
        {
            base.Render(output);
        }
    }
}
