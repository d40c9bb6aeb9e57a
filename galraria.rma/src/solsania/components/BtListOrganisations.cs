/*
 * Shows the organisations visible to the current login as the tree's top-level nodes. Each is a
 * BtTreeNodeOrganisation, which loads its own customers and their users as it is constructed.
 * PopulateNodes opens a database and a transaction, queries either all organisations or just the
 * one in Keys, and adds a node per record. It then closes the reader, commits and closes the
 * database. System administrators with all-access profiles also get an entry for inserting a new
 * organisation, and Render draws the tree only while Enabled.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtListOrganisations runat=server></{0}:BtListOrganisations>")]
    public class BtListOrganisations : BtListBaseClass
    {
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        protected override void Render(HtmlTextWriter output)
        {
            // if we're enabled draw myself
            if (Enabled)
            {
                base.Render(output);
            }
        }

        public void PopulateNodes()
        {
            //create top Node for children.
            LoggedInDetails login = PageContext.CurrentLogin;
            IDataReader data = null;

            UserDatabase d = new UserDatabase();
            d.OpenDatabase();
            IDbTransaction iTransaction = d.BeginTransaction();

            TreeNodeCollection _nodes = Nodes;

            // Select the node types we want.
            InitNodeTypes();
            // Zero means no organisation has been chosen, so every organisation available to the
            // login is listed; the customer, factory and supporting-organisation lists use the
            // opposite test.
            if (Keys.Organisation == 0)
            {
                data = d.GetOrganisationList(login);
            }
            else
            {
                data = d.GetIndividualOrganisation(login, Keys.Organisation);
            }
            // Populate the TreeView with the DataReader object.
            try
            {
                foreach (DbDataRecord r in (System.Collections.IEnumerable)data)
                {
                    _nodes.Add(new BtTreeNodeOrganisation(PageContext, Keys, r));
                }

            }
            catch (System.Exception ex)
            {
                // A failure while adding nodes is logged as Error, and the reader is still closed
                // and the transaction committed; errors raised before this try reach the caller.
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtListOrganisations::PopulateNodes ERROR - " + ex + "\n" + ex.StackTrace);
            }

            // close the dataReader object.
            data.Close();
            iTransaction.Commit();
            d.CloseDatabase();

            // Add New Organisation
            if (galraria.rma.Utils.ProfileAllAccess && galraria.rma.Utils.IsSysAdmin)
            {
                BtTreeNode node2 = new BtTreeNode();
                node2.Text = "+ " + LanguageLoader.Translate("AddNew") + " " + LanguageLoader.Translate("Tier1").ToLower();
                node2.Target = "detailFrame";
                node2.NavigateUrl = "../configuration/viewOrganisationPane.aspx?Mode=Insert";
                _nodes.Add(node2);
            }
        }
       

    }
}
