/*
 * A dropdown of fixed RF frequency choices, filled during OnInit and always drawn as a non-key
 * list. A "Not applicable" entry with value "0" comes first, followed by three frequencies whose
 * text and value are the same string.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;


namespace solsania.components
{
    [DefaultProperty("Text"),
    ToolboxData("<{0}:BtDropDownFrequencies runat=server></{0}:BtDropDownFrequencies>")]
    public class BtDropDownFrequencies : BtDropDownList
    {
        public BtDropDownFrequencies() { }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Filling the list in OnInit puts the options in place before ASP.NET loads view state
            // and posted data, so a posted value can match an existing option.
            PopulateKey();

        }

        protected override void Render(HtmlTextWriter output)
        {
            // Marked non-key before the base render runs.
            Key = "No";
            // Only supplies the default legend when the page has not set one.
            if (Legend == "")
            {
                Legend = LanguageLoader.Translate("Frequency");
            }
            base.Render(output);
        }
        public override void PopulateNonKey()
        {
        }

        public override void PopulateKey()
        {
            try
            {
                Items.Clear();

                // Entry for not applicable statement
                ListItem ls = new ListItem("Not applicable", "0");
                Items.Add(ls);

                // RF Frequencies

                ls = new ListItem("1.3GHz", "1.3GHz");
                Items.Add(ls);

                ls = new ListItem("1.8GHz", "1.8GHz");
                Items.Add(ls);

                ls = new ListItem("2.4GHz", "2.4GHz");
                Items.Add(ls);
            }
            catch (System.Exception ex)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "---> " + ex.Message);
            }
        }
    }
}
