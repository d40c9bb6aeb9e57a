/*
 * Fills a tree node collection with one node per customer site of the current organisation, with
 * each customer's users beneath it, and then an entry that opens the insert form for a new
 * customer. PopulateNodes opens a database and a transaction, picks the list query or the
 * single-customer query from Keys, and hands each record to CustomerNode. CustomerNode writes the
 * row's site id into Keys and clears the factory and supporting-organisation ids. It then builds a
 * nested BtListUsers over the new node's children. Render is left empty, so the list's output is
 * only the nodes it places in TheNodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtListCustomers runat=server></{0}:BtListCustomers>")]
    public class BtListCustomers : BtListBaseClass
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

                // A nonzero organisation lists all of its customers; with zero, a single customer
                // is looked up by Keys.Customer instead.
                if (Keys.Organisation != 0)
                {
                    data = d.GetCustomerList(login, Keys.Organisation);
                }
                else
                {
                    data = d.GetIndividualCustomer(login, Keys.Organisation, Keys.Customer);
                }
                // Populate the TreeView with the DataReader object.
                foreach (DbDataRecord r in (System.Collections.IEnumerable)data)
                {
                    this.CustomerNode(TheNodes, login, r);
                }
                // Add New Customer
                BtTreeNode node2 = new BtTreeNode();
                node2.Text = "+ add details for a new Customer";
                node2.Target = "detailFrame";
                node2.NavigateUrl = "../configuration/viewCustomerPane.aspx?Mode=Insert&organisation=" + Keys.Organisation;
                TheNodes.Add(node2);
                // close the dataReader object.
                data.Close();
                iTransaction.Commit();
                d.CloseDatabase();
            }
            catch (Exception ex)
            {
                // Any failure, including one from opening the database or from the reader cast, is
                // logged as Critical and ends population; nodes added before it stay in place.
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "BtListCustomers::PopulateNodes() " + ex.Message + "\n" + ex.StackTrace);
            }

        }


        protected override void Render(HtmlTextWriter output)
        {
        }

        void CustomerNode(TreeNodeCollection nodes, LoggedInDetails login, DbDataRecord r)
        {
            // Get the Organisation table values.
            Keys.Customer = Convert.ToInt32(r["SITE_ID"]);
            // With these zeroed, BtListUsers runs only its customer query and takes the customer
            // branch for its add entry and its links.
            Keys.Factory = 0;
            Keys.SupportingOrg = 0;
            string siteName = HttpUtility.HtmlEncode(r["SITE_NAME"].ToString());

            // Create the tree node for the Site node.
            BtTreeNode myNode = new BtTreeNode();
            myNode.Text = "<strong><i>Customer</i></strong> " + siteName;
            myNode.Target = "detailFrame";
            // With organisation 5 and SITE_ID 12 this gives
            // ...Mode=Read&organisation=5&customer=12.
            myNode.NavigateUrl = "../configuration/viewCustomerPane.aspx?Mode=Read&organisation=" + Keys.Organisation + "&customer=" + Keys.Customer;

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
