/*
 * Adapts the tree list to a release-tree implementation obtained from DownloadsDatabase,
 * forwarding the release, the classification, initialisation and node population to it. Page_Init
 * runs from OnPreRender and again at the start of PopulateNodes, so the implementation is
 * initialised before it is asked for nodes.
 */
using System;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.WebControls;



namespace solsania.components
{
    public class BtListSoftwareDownload : BtListBaseClass
    {
        IReleaseTree myImplementation;
        public IReleaseSpecifier Release
        {
            get { return myImplementation.ReleaseSpecifier; }
            set { myImplementation.ReleaseSpecifier = value; }
            }
        public string Classification
        {
            get { return myImplementation.Classification; }
            set { myImplementation.Classification = value; }
        }
        public BtListSoftwareDownload()
        {

            DownloadsDatabase d = new DownloadsDatabase();
            // The as cast gives null when the object is not an IReleaseTree, and every member
            // below uses myImplementation.
            myImplementation = d.ReleaseTreeImplementation as IReleaseTree;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.Page_Init(this, new EventArgs());
        }
        protected override void Page_Init(object sender, EventArgs e)
        {
            base.Page_Init(sender, e);
            myImplementation.Page_Init(this, sender, e);
        }
        public void PopulateNodes()
        {
            LoggedInDetails myLogin = PageContext.CurrentLogin;
            Page_Init(this, new EventArgs());
            myImplementation.PopulateNodes(PageContext.CurrentLogin, PageContext, this);
        }

 
        /// <summary>
        /// Both overrides are empty, so expanding or collapsing a node runs none of the base
        /// class's handling.
        /// </summary>
        protected override void OnTreeNodeCollapsed(TreeNodeEventArgs e)
        {
        }
        protected override void OnTreeNodeExpanded(TreeNodeEventArgs e)
        {
        }
    }
}
