/*
 * Organisation node built from a client record. The constructor labels it by organisation type and
 * status, links it to the organisation read pane, loads its customers as children at once and
 * restores its expanded state from the session. Each customer child in turn loads its users, so
 * building one organisation node runs a customer query plus one user query per customer. System
 * administrators with organisation or all access also get an entry for adding a new customer.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
    public class BtTreeNodeOrganisation : BtTreeNode
    {
        public BtTreeNodeOrganisation() 
        {
        }
        /// <summary>
        /// Writes the record's CLIENT_ID into the caller's keys (the list's Keys when built by
        /// BtListOrganisations) before Init gives this node its own copy.
        /// </summary>
        public BtTreeNodeOrganisation(PageCommon _pContext, DatabaseKeys _keys, DbDataRecord r) 
        {	
            // Get the Organisation table values.
            _keys.Organisation = Convert.ToInt32(r["CLIENT_ID"]);
            string status = r["STATUS"].ToString();
            // Only the name is encoded, and this happens before the typed prefix is added, so the
            // prefix's font tag still renders as markup.
            string siteName = HttpUtility.HtmlEncode(r["CLIENT_NAME"].ToString());
            string type = r["TYPE"].ToString().ToUpper();

            // Create the tree node for the Organisation node.
            switch (type.ToUpper())
            {
                // SUPP, CUSTOMER and MANUF get a coloured, translated prefix. For example, TYPE
                // manuf with name North gives an orange translated Factory label, a colon, a space
                // and North, which Init then wraps by status; any other type shows the name alone.
                case "SUPP":
                    Init(_pContext, _keys, status, "<font color="+ "red" +">" +LanguageLoader.Translate("Support") +":</font>&nbsp;" + siteName, "organisation");
                    break;
                case "CUSTOMER":
                    Init(_pContext, _keys, status, "<font color="+ "blue" +">" + LanguageLoader.Translate("Customer") +":</font>&nbsp;" + siteName, "organisation");
                    break;
                case "MANUF":
                    Init(_pContext, _keys, status, "<font color=" + "orange" + ">" + LanguageLoader.Translate("Factory") + ":</font>&nbsp;" + siteName, "organisation");
                    break;
                default:
                    Init(_pContext, _keys, status, siteName, LanguageLoader.Translate("Tier1"));
                    break;
            }
            SelectAction = TreeNodeSelectAction.Select;
            Target = "detailFrame";
            ImageUrl = this.PageContext.SkinPathCommon + "/icon_config/OrganisationIcon.gif";
            NavigateUrl = "../configuration/viewOrganisationPane.aspx?Mode=Read&organisation="+_keys.Organisation;
            PopulateNodes();
            Expanded = IsExpanded;
        }
       

        public override void PopulateNodes()
        {
            TreeNodeCollection custNodes = ChildNodes;

            try
            {

                UserDatabase db = new UserDatabase();
                db.OpenDatabase();
                IDbTransaction iTransaction = db.BeginTransaction();

                // A reader preset in TheData is used as given; otherwise the current login's
                // customers of this organisation are queried.
                if (TheData == null)
                {
                    LoggedInDetails login = PageContext.CurrentLogin;
                    TheData = db.GetCustomerList(login, Keys.Organisation);
                }
                foreach (DbDataRecord r in (System.Collections.IEnumerable)TheData)
                {
                    // Each customer node opens its own UserDatabase and queries users while this
                    // reader is still being enumerated, and it sets Keys.Customer on this node's
                    // keys.
                    BtTreeNodeCustomer _myNode = new BtTreeNodeCustomer(this.PageContext, this.Keys, r);
                    custNodes.Add(_myNode);
                }
                iTransaction.Commit();
                db.CloseDatabase();

                BtTreeNode node;
                if (galraria.rma.Utils.ProfileOrgAccess ||
                                  galraria.rma.Utils.ProfileAllAccess)
                {
                    if (galraria.rma.Utils.IsSysAdmin)
                    {
                        node = new BtTreeNode();
                        node.Text = "+ "+LanguageLoader.Translate("AddNew") +" " + LanguageLoader.Translate("Tier2");
                        node.Target = "detailFrame";
                        node.NavigateUrl = "../configuration/viewCustomerPane.aspx?Mode=Insert&Organisation=" + Keys.Organisation;
                        custNodes.Add(node);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Warning with the message only; children added before the
                // error stay.
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Warning, "", "BtTreeNodeOrganisation Error - " + ex.Message);
            }
        }
        public override void ReleaseNodes()
        {
            Expanded = false;
        }

    }
}
