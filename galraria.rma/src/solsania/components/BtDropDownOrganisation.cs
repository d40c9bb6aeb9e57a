/*
 * A dropdown of organisations from UserDatabase, filtered by Instruction: FACTORIES passes
 * "MANUF", CUSTOMERS passes "CUSTOMER", and anything else passes "ALL". Both population paths go
 * through PopulateWithFilter. The non-key path passes the current selection and the key path
 * passes DbKeys.Organisation. The method keeps the previous selected text in ViewState under
 * ID+"PREV" to detect a changed choice on postback. It also writes the result back into
 * DbKeys.Organisation, which the factory and service-element lists then read. Options are labelled
 * and styled by record status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
    [DefaultProperty("Text"),
    ToolboxData("<{0}:BtDropDownOrganisation runat=server></{0}:BtDropDownOrganisation>")]
    public class BtDropDownOrganisation : BtDropDownList
    {
        public BtDropDownOrganisation() { }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
        protected override void Render(HtmlTextWriter output)
        {
            Legend = LanguageLoader.Translate("Tier1");
            base.Render(output);
        }


        /// <summary>
        /// Loads the list, then decides the selection and the shared organisation key. First load
        /// keeps an existing non-zero selection; postback compares against the saved previous text.
        /// </summary>
        private void PopulateWithFilter(int client, string filter)
        {
            PageCommon pc = PageContext;
            LoggedInDetails login = pc.CurrentLogin;

            // Both start as null so the finally block closes the database only if it was created.
            IDbTransaction idt=null;
            UserDatabase dbo = null;

            try
            {
                Items.Clear();
                dbo = new UserDatabase();
                dbo.OpenDatabase();
                idt = dbo.BeginTransaction();
                IDataReader clients = dbo.GetOrganisationList(login, 0, client, filter);
                this.DoPopulateOrganisations(clients);
                clients.Close();
                idt.Commit();
                // Added after the records and before any selection is applied.
                AddSelectEntry();

                if (Page.IsPostBack == false)
                {
                    // On first load an empty or "0" selection falls back to the organisation key
                    // held in the page mode.
                    if (TheSelectedValue == "" || TheSelectedValue == "0")
                    {
                        TheSelectedValue = PageContext.Mode.DbKeys.Organisation.ToString();
                    }
                }
                else
                {
                    // ListItem.ToString returns the option text. If the saved text is "A" and the
                    // selection now reads "B", the shared key becomes 0 and the list selects "0".
                    // If the texts match, the key becomes client. A null SelectedItem throws, and
                    // the catch logs it.
                    string viewstatename = (string)ViewState[ID + "PREV"];
                    PageContext.Mode.DbKeys.Organisation = (viewstatename != SelectedItem.ToString()) ? 0 : client;
                    TheSelectedValue = PageContext.Mode.DbKeys.Organisation.ToString();
                }
                // Saved for the next postback's comparison.
                ViewState[ID + "PREV"] = SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; if the failure came before Commit, the
                // transaction is never committed.
                Utils.DebugTrace(Utils.Severity.Critical, "", "PopulateOrganisationsNonKey - ERROR " + ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed either way.
                if (dbo != null) dbo.CloseDatabase();
            }
        }

        public override void PopulateNonKey()
        {
            // The current selection, as an integer, becomes the client passed to the query.
            int client = SelectedValueAsInt();
            // Instruction is checked for null before ToUpper, and an unmatched or null instruction
            // falls through to "ALL".
            if (Instruction != null && Instruction.ToUpper() == "FACTORIES")
            {
                PopulateWithFilter(client, "MANUF");
            }
            else if (Instruction != null && Instruction.ToUpper() == "CUSTOMERS")
            {
                PopulateWithFilter(client, "CUSTOMER");
            }
            else
            {
                PopulateWithFilter(client, "ALL");
            }
        }

        public override void PopulateKey()
        {
            try
            {
                // Uses the stored organisation key rather than the user's current selection.
                int KeyClientId = PageContext.Mode.DbKeys.Organisation;
                if (Instruction != null && Instruction.ToUpper() == "FACTORIES")
                {
                    PopulateWithFilter(KeyClientId, "MANUF");
                }
                else if (Instruction != null && Instruction.ToUpper() == "CUSTOMERS")
                {
                    PopulateWithFilter(KeyClientId, "CUSTOMER");
                }
                else
                {
                    PopulateWithFilter(KeyClientId, "ALL");
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds one option per record and returns the number of records read. ENABLED and VALID
        /// rows show the plain CLIENT_NAME. DISABLED rows get a prefix and white-on-black style,
        /// DELETED rows get a prefix and red-on-black style, and any other status gets a "?status?"
        /// prefix. Every value is CLIENT_ID.
        /// </summary>
        private int DoPopulateOrganisations(IDataReader clients)
        {
            int x = 0;
            foreach (DbDataRecord record in (IEnumerable)clients)
            {
                x++;
                string status = record["STATUS"].ToString();

                ListItem si = null;
                switch (status)
                {
                    case "ENABLED":
                    case "VALID":
                        si = new ListItem(record["CLIENT_NAME"].ToString(), record["CLIENT_ID"].ToString());
                        break;
                    case "DISABLED":
                        si = new ListItem("DISABLED " + record["CLIENT_NAME"].ToString(), record["CLIENT_ID"].ToString());
                        si.Attributes.Add("Style", "color:white;background-color: #000000;");
                        break;
                    case "DELETED":
                        si = new ListItem("DELETED " + record["CLIENT_NAME"].ToString(), record["CLIENT_ID"].ToString());
                        si.Attributes.Add("Style", "color:red;background-color: #000000;");
                        break;
                    default:
                        si = new ListItem("?status? " + record["CLIENT_NAME"].ToString(), record["CLIENT_ID"].ToString());
                        break;
                }
                if (si != null)
                {
                    Items.Add(si);
                }
            }
            return (x);

        }
    }
}
