/*
 * A months drop-down offering 1 to 12 months plus 18 and 24. Render forces Key to "No" and
 * supplies a translated "Months" legend when none is set. It then regenerates the items and
 * reselects the earlier value. PopulateNonKey does nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Data.SqlClient;

using galraria.rma;


namespace solsania.components
{
	[DefaultProperty("Text")]
    [ToolboxData("<{0}:BtDropDownWaranteePeriod runat=server></{0}:BtDropDownWaranteePeriod>")]
    public class BtDropDownWaranteePeriod : BtDropDownList
	{
        protected override void Render(HtmlTextWriter output)
        {
            this.Key = "No";

            if (this.Legend == "")
            {
                this.Legend = solsania.components.LanguageLoader.Translate("Months");
            }

            // The items are rebuilt on every render, after Legend is set and before the base
            // renders; the period chosen or read stays selected.
            string months = this.SelectedValue;
            // PopulateKey clears the items and with them the selection, so the value must be read
            // before this call. For example, "18" read above is found again among the rebuilt
            // items; a value not in the list leaves nothing explicitly selected.
            this.PopulateKey();
            ListItem chosen = this.Items.FindByValue(months);
            if (chosen != null)
                chosen.Selected = true;

            base.Render(output);

        }

        public override void PopulateNonKey()
        { //nothing to be done
        }

        public override void PopulateKey()
        {
            try
            {
                this.Items.Clear();

                ListItem li = new ListItem("(1) One month", "1");
                this.Items.Add(li);

                li = new ListItem("(2) Two months", "2");
                this.Items.Add(li);

                li = new ListItem("(3) Three months", "3");
                this.Items.Add(li);
                li = new ListItem("(4) Four months", "4");
                this.Items.Add(li);
                li = new ListItem("(5) Five months", "5");
                this.Items.Add(li);
                li = new ListItem("(6) Six months", "6");
                this.Items.Add(li);
                li = new ListItem("(7) Seven months", "7");
                this.Items.Add(li);
                li = new ListItem("(8) Eight months", "8");
                this.Items.Add(li);
                li = new ListItem("(9) Nine months", "9");
                this.Items.Add(li);
                li = new ListItem("(10) Ten months", "10");
                this.Items.Add(li);
                li = new ListItem("(11) Eleven months", "11");
                this.Items.Add(li);
                li = new ListItem("(12) Twelve months", "12");
                this.Items.Add(li);
                li = new ListItem("(18) Eighteen months", "18");
                this.Items.Add(li);
                li = new ListItem("(24) Twenty-four months", "24");
                this.Items.Add(li);
              
                // The select entry is added after the 14 month items are in place.
                this.AddSelectEntry();
            }
            catch (System.Exception ex)
            {
                // Errors are logged at Critical and not rethrown.
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "---> " + ex.Message);
            }
        }


	}
}
