using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
    /// <summary>
    /// Tree control meant to list service elements for a customer. At present it adds only an
    /// insert entry.
    /// </summary>
    [DefaultProperty("Text"), ToolboxData("<{0}:BtListServElems runat=server></{0}:BtListServElems>")]
    public class BtListServElems : BtListBaseClass
    {
        public void PopulateNodes()
        {
            //create top Node for children.
            try
            {
                LoggedInDetails login = PageContext.CurrentLogin;
                IDataReader data = null;

                UserDatabase d = new UserDatabase();
                // The second construction replaces the first instance.
                d = new UserDatabase();
                d.OpenDatabase();
                IDbTransaction iTransaction = d.BeginTransaction();
                // The query runs only when both organisation and customer are set. The reader is
                // closed straight away, without any node being built.
                if (Keys.Organisation != 0 && Keys.Customer != 0)
                {
                    data = d.GetServElemsList(login, Keys.Organisation);
                    // close the dataReader object.
                    data.Close();
                }
                iTransaction.Commit();
                d.CloseDatabase();


                //Add New pc item
                BtTreeNode node2 = new BtTreeNode();
                node2.Target = "detailFrame";
                // The entry adds an element to the organisation; without one it has no text and no link.
                if (Keys.Organisation > 0)
                {
                    node2.Text = "+ " + LanguageLoader.Translate("AddNew") + " pc item";
                    node2.NavigateUrl = "../configuration/viewServElemsPane.aspx?Mode=Insert&Context=Customer&organisation=" + Keys.Organisation + "&customer=" + Keys.Customer;
                }
                // The node is added even when it has no text or link set.
                TheNodes.Add(node2);


            }
            catch (Exception)
            {
            }

        }

        protected override void Render(HtmlTextWriter output)
        {
        }






        /// <summary>
        /// Builds one service element node. The Read link is added only for a positive element id.
        /// </summary>
        void ServElemsNode(TreeNodeCollection nodes, LoggedInDetails login, DbDataRecord r)
        {
            // Get the Site table values.
            Keys.ServElem = Convert.ToInt32(r["SERVICE_ELEMENT_ID"].ToString());
            string serv_elemName = HttpUtility.HtmlEncode(r["SERVICE_ELEMENT_NAME"].ToString());

            // Create the tree node for the Site node.
            BtTreeNode myNode = new BtTreeNode();
            myNode.Text = "<strong><i>Service ELement </i></strong> " + serv_elemName;
            myNode.Target = "detailFrame";
            if (Keys.ServElem > 0)
            {
                // The link passes Keys.Person, which holds whatever the last user listing left
                // there.
                myNode.NavigateUrl = "../configuration/viewServElemsPane.aspx?Mode=Read&Context=Customer&organisation="
                    + Keys.Organisation + "&customer=" + Keys.Customer + "&person=" + Keys.Person;
            }

            // Finally add the node to the main tree structure.                
            nodes.Add(myNode);
        }

    }
}
