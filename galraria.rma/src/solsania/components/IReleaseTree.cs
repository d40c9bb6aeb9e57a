using System;
using System.Web.UI.WebControls;
using solsania;
using CalsaVia;
using CalsaVia.Interfaces;

namespace solsania.components
{
    /// <summary>
    /// provides base style functionality for the tree-like release structure
    /// 
    /// Stucture laid out in the SP release tables is the main concern.  
    /// </summary>
    public interface IReleaseTree
    {
        IReleaseSpecifier ReleaseSpecifier { get; set; }
        string Classification { get; set; }
        /// <summary>
        /// The TreeView is passed in, so one implementation can drive more than one tree.
        /// </summary>
        void Page_Init(TreeView tv, object sender, EventArgs e);
        /// <summary>
        /// Fills the tree for the given login, so the nodes shown can depend on that user.
        /// </summary>
        void PopulateNodes(LoggedInDetails login, PageCommon pageContext, TreeView tv);
    }
}
