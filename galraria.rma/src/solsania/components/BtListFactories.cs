/*
 * Fills a tree node collection with one node per factory site of the current organisation, each
 * with its users nested under it, and then adds an entry that opens the insert form for a new
 * factory site. PopulateNodes chooses between the list query and the single-factory query from
 * Keys and passes each record to FactoryNode. FactoryNode sets Keys.Factory to the row's site id
 * and zeroes the customer and supporting-organisation ids before a nested BtListUsers fills the
 * node's children. Any exception is caught without logging, so population stops where it failed.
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
    [DefaultProperty("Text"), ToolboxData("<{0}:BtListFactories runat=server></{0}:BtListFactories>")]
    public class BtListFactories : BtListBaseClass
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

                // A nonzero organisation lists every factory for it; zero falls back to a single
                // factory chosen by Keys.Factory.
                if (Keys.Organisation != 0)
                {
                    data = d.GetFactoryList(login, Keys.Organisation);
                }
                else
                {
                    data = d.GetIndividualFactory(login, Keys.Organisation, Keys.Factory);
                }

                // Populate the TreeView with the DataReader object.
                foreach (DbDataRecord r in (System.Collections.IEnumerable)data)
                {
                    this.FactoryNode(TheNodes, login, r);
                }

                // Add New Factory
                BtTreeNode node2 = new BtTreeNode();
                node2.Text = "+ add details for factory site";
                node2.Target = "detailFrame";
                node2.NavigateUrl = "../configuration/viewFactoryPane.aspx?Mode=Insert&client=" + Keys.Organisation;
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

        void FactoryNode(TreeNodeCollection nodes, LoggedInDetails login, DbDataRecord r)
        {
            // Get the Organisation table values.
            Keys.Factory = Convert.ToInt32(r["SITE_ID"]);
            // Clearing these leaves only the factory id set, so BtListUsers queries factory users
            // and builds factory links.
            Keys.Customer = 0;
            Keys.SupportingOrg = 0;
            string siteName = HttpUtility.HtmlEncode(r["SITE_NAME"].ToString());

            // Create the tree node for the Site node.
            BtTreeNode myNode = new BtTreeNode();
            // Keys.Customer was just set to 0, so a SITE_NAME of North with SITE_ID 7 reads "North
            // 0#7" after the bold Factory label.
            myNode.Text = "<strong><i>Factory</i></strong> " + siteName + " " + Keys.Customer + "#" + Keys.Factory;
            myNode.Target = "detailFrame";
            myNode.NavigateUrl = "../configuration/viewFactoryPane.aspx?Mode=Read&client=" + Keys.Organisation + "&factory=" + Keys.Factory;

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
