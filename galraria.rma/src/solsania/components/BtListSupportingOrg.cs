/*
 * Lists the supporting organisations of the current organisation as tree nodes, each with its
 * users beneath it, and ends with an entry that opens the insert form for another one.
 * PopulateNodes picks the list query or the single-record query from Keys and hands each record to
 * SupportingOrgNode. SupportingOrgNode stores the row's site id in Keys.SupportingOrg and zeroes
 * the factory and customer ids before a nested BtListUsers fills the node's children. Exceptions
 * are caught without logging, leaving whatever nodes were added before the failure.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtListSupportingOrg runat=server></{0}:BtListSupportingOrg>")]
    public class BtListSupportingOrg : BtListBaseClass
    {
        public void PopulateNodes()
        {
            //create top Node for children.
            try
            {
                LoggedInDetails login = PageContext.CurrentLogin;
                IDataReader data = null;

                UserDatabase d = new UserDatabase();
                d.OpenDatabase();
                IDbTransaction iTransaction = d.BeginTransaction();

                // A nonzero organisation lists all of its supporting organisations; zero asks for
                // the single one in Keys.SupportingOrg.
                if (Keys.Organisation != 0)
                {
                    data = d.GetSupportingOrgList(login, Keys.Organisation);
                }
                else
                {
                    data = d.GetIndividualSupportingOrg(login, Keys.Organisation, Keys.SupportingOrg);
                }

                // Populate the TreeView with the DataReader object.
                foreach (DbDataRecord r in (System.Collections.IEnumerable)data)
                {
                    this.SupportingOrgNode(TheNodes, login, r);
                }

                // Add New Supporting Organisation
                BtTreeNode node2 = new BtTreeNode();
                node2.Text = "+ add details for supporting organisation";
                node2.Target = "detailFrame";
                node2.NavigateUrl = "../configuration/viewSupportingOrgPane.aspx?Mode=Insert&client=" + Keys.Organisation;
                TheNodes.Add(node2);

                // close the dataReader object.
                data.Close();
                iTransaction.Commit();
                d.CloseDatabase();

            }
            catch (Exception)
            {
            }


        }

        protected override void Render(HtmlTextWriter output)
        {
        }

        void SupportingOrgNode(TreeNodeCollection nodes, LoggedInDetails login, DbDataRecord r)
        {
            // Get the Organisation table values.
            Keys.SupportingOrg = Convert.ToInt32(r["SITE_ID"]);
            // With only SupportingOrg set, BtListUsers skips its customer and factory queries and
            // falls through to the supporting-organisation add entry and links.
            Keys.Factory = 0;
            Keys.Customer = 0;
            string siteName = HttpUtility.HtmlEncode(r["SITE_NAME"].ToString());

            // Create the tree node for the Site node.
            BtTreeNode myNode = new BtTreeNode();
            myNode.Text = siteName;
            myNode.Target = "detailFrame";
            // Organisation 5 and SITE_ID 9 give ...Mode=Read&client=5&supportingOrg=9; the node
            // text is the encoded site name alone, with no label.
            myNode.NavigateUrl = "../configuration/viewSupportingOrgPane.aspx?Mode=Read&client=" + Keys.Organisation + "&supportingOrg=" + Keys.SupportingOrg;

            // Now the users
            BtListUsers userList = new BtListUsers();
            userList.TheNodes = myNode.ChildNodes;
            userList.Keys = Keys;
            userList.Page = Page;
            userList.PopulateNodes();

            // Finally add the node to the main tree structure.                
            nodes.Add(myNode);
        }




    }
}
