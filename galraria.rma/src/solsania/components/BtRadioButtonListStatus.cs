/*
 * Radio list offering translated Enabled, Disabled and Delete choices with values 1, 2 and 9,
 * rebuilt on every load.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace solsania.components
{
    [ToolboxData("<{0}:BtTextBox runat=server></{0}:BtTextBox>"), DefaultProperty("Text")] 
    public class BtRadioButtonListStatus : BtRadioButtonList
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The posted choice is read before the items are rebuilt
            string currentSelection=this.SelectedValue;
            
            Items.Clear();
            
		    ListItem item;
		    
            // Labels go through LanguageLoader while the values stay fixed for callers.
            item = new ListItem(LanguageLoader.Translate("Enabled"), "1");
			Items.Add(item);
            item = new ListItem(LanguageLoader.Translate("Disabled"), "2");
            Items.Add(item);
			item = new ListItem(LanguageLoader.Translate("Delete"), "9");         
            Items.Add(item);
            // The posted choice is restored unless it is empty or "0"; there is no first-load
            // default, so only a carried-over value ends up selected.
            if(!(currentSelection=="0" || currentSelection==""))
            {
                this.SelectedValue=currentSelection;
            }
       }

        protected override void Render(HtmlTextWriter output)
        {
             base.Render(output);
        }


    }
}
