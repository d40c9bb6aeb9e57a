/*
 * Radio list that, while rendering, replaces each item's label with a translation looked up by
 * control ID and item value, and wraps the selected item's label in a red font tag.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
    [ToolboxData("<{0}:BtRadioButtonListSimple runat=server></{0}:BtRadioButtonListSimple>"), DefaultProperty("Text")] 
    public class BtRadioButtonListSimple : RadioButtonList
    {
        protected string TranslateLegend(string itemValue, string itemLabel)
        {
            try
            {
                // The key is the ID, a hyphen and the value, so rblType and 2 give rblType-2; a
                // translation equal to the key or empty, or any exception, keeps the given label.
                string ItemId = this.ID + "-" + itemValue;
                string trans = LanguageLoader.Translate(ItemId);
                if(trans == ItemId || trans=="")
                {
                    trans = itemLabel;
                }
                return trans;
            }
            catch{}
            
            return itemLabel;
        }

        protected override void Render(HtmlTextWriter writer)
        {
           foreach(ListItem item in this.Items)
           {
               if(item.Selected)
               {
                    item.Text = "<font color='red'>" + TranslateLegend( item.Value, item.Text) + "</font>";
               }
               else
               {
                    item.Text = TranslateLegend( item.Value, item.Text);
               }
           }
           base.Render(writer);
        }
    }
}
