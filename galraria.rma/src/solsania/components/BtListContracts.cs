/*
 * Builds the tree from the contract list for the current login: one contract node per row, then a
 * final link node for adding a contract. The list is queried with the current organisation key.
 * Rendering is skipped entirely while the control is disabled.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using System.Collections;
using solsania;
using CalsaVia.Interfaces;
using System.Data.Common;
using galraria.rma;

namespace solsania.components 
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:BtListContracts runat=server></{0}:BtListContracts>")]
    public class BtListContracts : BtListBaseClass 
    {

        // CHILD CONTROLS ---------------------------------------------------
        protected override void CreateChildControls() 
        {
            base.CreateChildControls();
        }

        protected override void Render(HtmlTextWriter output) 
        {
            if (this.Enabled )
                base.Render(output);
        }

        public void PopulateNodes() 
        {
            LoggedInDetails user = PageContext.CurrentLogin;
            IDataReader reader = null;
            UserDatabase db = new UserDatabase();

            db.OpenDatabase();
            IDbTransaction instance = db.BeginTransaction();
            // Rows go into the control's own Nodes rather than TheNodes, so an alternate
            // collection assigned to TheNodes is not filled here.
            TreeNodeCollection nodes = Nodes;
            InitNodeTypes();

            if (keys.Organisation == 0)
                reader = (IDataReader)db.GetContractList(user, 0, 0);
            else
                reader = (IDataReader)db.GetContractList(user, keys.Organisation, 0);
        
            try { 
                foreach (DbDataRecord dataItem in (IEnumerable)reader) {
                    // Each row overwrites keys.Contract before its node is built, and the same
                    // keys object is handed to every node. After the loop, keys holds the last
                    // row's contract id.
                    int k_contract = Convert.ToInt32(dataItem["CONTRACT_ID"]); keys.Contract = k_contract;
                    string name = dataItem["CONTRACT_NAME"].ToString(); 
                    string description = dataItem["DESCRIPTION"].ToString();
                    string statusX = dataItem["STATUS"].ToString().ToUpper();
                    BtTreeNodeContract bnode = new BtTreeNodeContract(PageContext, keys, statusX, name, description);
                    nodes.Add(bnode);
                    // A node that is already marked expanded is filled at once instead of waiting
                    // for an expand event.
                    if (bnode.IsExpanded) { bnode.PopulateNodes(); }

                }
            } 
            catch (System.Exception ex) {
                // The error is logged as critical and then rethrown to the caller.
                Utils.DebugTrace(Utils.Severity.Critical, "", "BtListContracts::PopulateNodes " + ex.Message);
                throw ex;
            }
            // The reader is closed before the transaction commits and the connection closes.
            reader.Close();
            instance.Commit();
            db.CloseDatabase();

            // Add the new Contract node
            {
                BtTreeNode node = new BtTreeNode();;
                // The add node is appended after all contract rows, so it is the last node in the
                // list. Its text is "+ " followed by the translated AddNew and the lower-cased
                // translated Contract.
                node.Text = "+ " + LanguageLoader.Translate("AddNew") + " " + LanguageLoader.Translate("Contract").ToLower(); 
                node.Target = "detailFrame";
                // The link opens the contract pane in insert mode inside the detailFrame target.
                node.NavigateUrl = "../configuration/viewContractPane.aspx?Mode=Insert";
                nodes.Add(node);
            }
        }

    }
}
