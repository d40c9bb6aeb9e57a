/*
 * Contract node that links to the contract read pane, using the contract id in the keys copied by
 * Init, and adds no child nodes of its own.
 */
using System;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
    public class BtTreeNodeContract : BtTreeNode
    {
        public BtTreeNodeContract() 
        {
        }
        public BtTreeNodeContract(PageCommon _pContext, DatabaseKeys _keys, String _status, string _name, String _description)
        {
            Init(_pContext, _keys, _status, _name, "contract");
            SelectAction = TreeNodeSelectAction.SelectExpand;
            Target = "detailFrame";
            ImageUrl = this.PageContext.SkinPathCommon + "/icon_contract/ContractIcon.gif";
            NavigateUrl = "../configuration/viewContractPane.aspx?Mode=Read&contractId=" + Keys.Contract;
        }
        public override void PopulateNodes()
        {
            TreeNodeCollection custNodes = this.ChildNodes;
        }
        public override void ReleaseNodes()
        {
            // Collapses the node for this response only; the session flag read by IsExpanded is
            // left unchanged.
            Expanded = false;
        }
    }
}
