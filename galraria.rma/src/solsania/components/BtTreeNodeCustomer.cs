/*
 * Customer node under an organisation, built from a site record. The constructor reads the id,
 * status and name, formats the node through Init, loads the customer's users as children at once,
 * and restores its expanded state from the session. PopulateNodes enumerates TheData, or a fresh
 * user query when none was set, into BtTreeNodeUser children. It then offers a new-user entry to
 * system administrators with organisation, all or site access.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;




namespace solsania.components
{
    public class BtTreeNodeCustomer : BtTreeNode
    {
        public BtTreeNodeCustomer() 
        {
        }
        public BtTreeNodeCustomer(PageCommon _pContext, DatabaseKeys _keys, DbDataRecord r)

        {	// Get the Organisation table values.
            // This writes into the caller's keys before Init builds this node's own copy, so an
            // organisation node that passes its Keys is left holding the last customer's id.
            _keys.Customer = Convert.ToInt32(r["SITE_ID"].ToString());
            string status = r["SITE_STATUS"].ToString();
            string custName = HttpUtility.HtmlEncode(r["SITE_NAME"].ToString());
            string siteSummary = "customer";

            // Create the tree node for the Organisation node.
            Init(_pContext, _keys, status, custName, siteSummary);
            SelectAction = TreeNodeSelectAction.Select;
            Target = "detailFrame";
            ImageUrl = this.PageContext.SkinPathCommon + "icon_config/CustomerIcon.gif";
            NavigateUrl = "../configuration/viewCustomerPane.aspx?Mode=Read&organisation="+_keys.Organisation+"&customer=" +_keys.Customer;
            // Population runs here, so every customer node that is constructed costs a user query
            // and a transaction.
            PopulateNodes();
            Expanded = IsExpanded;
        }
        public override void PopulateNodes()
        {
                    TreeNodeCollection userNodes = ChildNodes;
                    UserDatabase db = new UserDatabase();
                    IDbTransaction iTransaction=null;

                    db.OpenDatabase();
                    try
                    {
                        iTransaction = db.BeginTransaction();
                        if (this.TheData == null)
                        {
                            LoggedInDetails login = this.PageContext.CurrentLogin;
                            this.TheData = db.GetUserList(login,Keys.Organisation, Keys.Customer);
                        }
                        foreach (DbDataRecord r in (System.Collections.IEnumerable)TheData)
                        {
                            userNodes.Add(new BtTreeNodeUser(this.PageContext, this.Keys, r));
                        }
                        // The reader is closed before the commit so the connection is no longer
                        // busy with it.
                        this.TheData.Close();
                        iTransaction.Commit();
                        db.CloseDatabase();

                        BtTreeNode node;
                        if ((galraria.rma.Utils.ProfileOrgAccess ||
                                              galraria.rma.Utils.ProfileAllAccess ||
                                              galraria.rma.Utils.ProfileSiteAccess))
                        {
                            if (galraria.rma.Utils.IsSysAdmin)
                            {
                                node = new BtTreeNode();
                                node.Text = "+ " + LanguageLoader.Translate("AddNew") +" " + LanguageLoader.Translate("User").ToLower();
                                node.Target = "detailFrame";
                                node.NavigateUrl = "../configuration/viewUserPane.aspx?Mode=Insert&organisation=" + Keys.Organisation + "&customer=" + Keys.Customer;
                                userNodes.Add(node);

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged at Warning with the message only, and the database is
                        // closed; children added before the error stay.
                        galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Warning, "","BtTreeNodeCustomer Error - " + ex.Message);
                        db.CloseDatabase();
                    }
                }
    

        public override void ReleaseNodes()
        {
            // Clears the session flag, so the node also starts collapsed on later requests, unlike
            // the organisation node's ReleaseNodes.
            IsExpanded = false;
        }
    }
}
