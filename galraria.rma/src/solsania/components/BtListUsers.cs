/*
 * Adds a node for each user of the site named in Keys to whatever collection TheNodes points at,
 * plus an entry that opens the user insert form for that site. The customer, factory and
 * supporting-organisation lists create one of these per site node. PopulateNodes runs up to three
 * user queries, one for each nonzero site id, each in its own transaction on a single open
 * database. UserNode turns each record into a link whose query string depends on which site id is
 * set. The database is closed in the finally block whether or not population succeeds, and Render
 * draws only while Enabled.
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
    [DefaultProperty("Text"), ToolboxData("<{0}:BtListUsers runat=server></{0}:BtListUsers>")]
    public class BtListUsers : BtListBaseClass
    {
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
            // Declared outside the try so the finally block can close the database; it stays null
            // if the constructor throws, which the null check covers.
            UserDatabase d = null;
            try
            {
                LoggedInDetails login = PageContext.CurrentLogin;
                IDataReader data = null;

                d = new UserDatabase();
                d.OpenDatabase();
                IDbTransaction iTransaction = null;


                // The three blocks are independent ifs, not a chain. When more than one site id is
                // set, supporting-organisation users come first, then customer users, then factory
                // users, each from its own query and transaction.
                if (Keys.Organisation != 0 && Keys.SupportingOrg != 0)
                {
                    #region
                    iTransaction = d.BeginTransaction();
                    data = d.GetUserList(login, Keys.Organisation, Keys.SupportingOrg);

                    // Populate the TreeView with the DataReader object.
                    foreach (DbDataRecord r in (System.Collections.IEnumerable)data)
                    {
                        UserNode(TheNodes, login, r);
                    }

                    // close the dataReader object.
                    data.Close();
                    iTransaction.Commit();
                }
                #endregion
                if (Keys.Organisation != 0 && Keys.Customer != 0)
                {
                    #region
                    iTransaction = d.BeginTransaction();
                    data = d.GetUserList(login, Keys.Organisation, Keys.Customer);

                    // Populate the TreeView with the DataReader object.
                    foreach (DbDataRecord r in (System.Collections.IEnumerable)data)
                    {
                        UserNode(TheNodes, login, r);
                    }

                    // close the dataReader object.
                    data.Close();
                    iTransaction.Commit();
                }
                #endregion
                if (Keys.Organisation != 0 && Keys.Factory != 0)
                {
                    #region
                    iTransaction = d.BeginTransaction();
                    data = d.GetUserList(login, Keys.Organisation, Keys.Factory);

                    // Populate the TreeView with the DataReader object.
                    foreach (DbDataRecord r in (System.Collections.IEnumerable)data)
                    {
                        UserNode(TheNodes, login, r);
                    }

                    // close the dataReader object.
                    data.Close();
                    iTransaction.Commit();
                }


                #endregion
                // Add New Users
                #region
                BtTreeNode node2 = new BtTreeNode();
                node2.Target = "detailFrame";
                // Customer takes precedence over factory, and factory over supporting
                // organisation; with none of them positive the entry is still added, with a target
                // but no text or link.
                if (Keys.Customer > 0)
                {
                    // The label is the translated AddNew followed by Customer and User in lower
                    // case, so translations Add, Customer and User give "+ Add customer user".
                    node2.Text = "+ " + LanguageLoader.Translate("AddNew") + " " + LanguageLoader.Translate("Customer").ToLower() + " " + LanguageLoader.Translate("User").ToLower();
                    node2.NavigateUrl = "../configuration/viewUserPane.aspx?Mode=Insert&Context=Customer&organisation=" + Keys.Organisation + "&customer=" + Keys.Customer;
                }
                else if (Keys.Factory > 0)
                {
                    node2.Text = "+ " + LanguageLoader.Translate("AddNew") + " " + LanguageLoader.Translate("Factory").ToLower() + " " + LanguageLoader.Translate("User").ToLower();
                    node2.NavigateUrl = "../configuration/viewUserPane.aspx?Mode=Insert&Context=Factory&organisation=" + Keys.Organisation + "&factory=" + Keys.Factory;
                }
                else if (Keys.SupportingOrg > 0)
                {
                    node2.Text = "+ " + LanguageLoader.Translate("AddNew") + " " + LanguageLoader.Translate("Support").ToLower() + " " + LanguageLoader.Translate("User").ToLower();
                    node2.NavigateUrl = "../configuration/viewUserPane.aspx?Mode=Insert&Context=SupportingOrg&organisation=" + Keys.Organisation + "&supportingOrg=" + Keys.SupportingOrg;
                }
                TheNodes.Add(node2);
                #endregion
            }
            catch (Exception ex)
            {
                // Failures are logged at Error severity and not rethrown, so the caller keeps
                // whatever nodes were added before the error.
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtListCustomers::PopulateNodes() " + ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                if (d != null)
                {
                    d.CloseDatabase();
                }
            }

        }

        /// <summary>
        /// Keys.Person is overwritten by each record, so after the loop it holds the last user's
        /// id.
        /// </summary>
        void UserNode(TreeNodeCollection nodes, LoggedInDetails login, DbDataRecord r)
        {
            // Get the User details.
            Keys.Person = Convert.ToInt32(r["PERSON_ID"]);
            // The whole name string is encoded before the bold label is prepended, so forenames X,
            // last name Y and username Z show as "X Y (Z)", and any markup characters in them
            // display as text.
            string myUsername = HttpUtility.HtmlEncode(r["FORENAMES"].ToString() + " " + r["LAST_NAME"] + " ("+ r["USERNAME"] + ")");


            // Create the tree node for the Site node.
            BtTreeNode myNode = new BtTreeNode();
            myNode.Text = "<strong><i>user</i></strong> " + myUsername;
            myNode.Target = "detailFrame";
            // This follows the same precedence as the add entry. With organisation 5, customer 12
            // and PERSON_ID 30 the link ends &organisation=5&customer=12&person=30, and with no
            // positive site id the node gets no link.
            if (Keys.Customer > 0)
            {
                myNode.NavigateUrl = "../configuration/viewUserPane.aspx?Mode=Read&Context=Customer&organisation=" + Keys.Organisation
                    + "&customer=" + Keys.Customer + "&person=" + Keys.Person;
            }
            else if (Keys.Factory > 0)
            {
                myNode.NavigateUrl = "../configuration/viewUserPane.aspx?Mode=Read&Context=Factory&organisation=" + Keys.Organisation
                    + "&factory=" + Keys.Factory + "&person=" + Keys.Person;
            }
            else if (Keys.SupportingOrg > 0)
            {
                myNode.NavigateUrl = "../configuration/viewUserPane.aspx?Mode=Read&Context=SupportingOrg&organisation=" + Keys.Organisation
                    + "&supportingOrg=" + Keys.SupportingOrg + "&person=" + Keys.Person;
            }
            // Finally add the node to the main tree structure.                
            nodes.Add(myNode);
        }


    }
}
