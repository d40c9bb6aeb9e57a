/*
 * Fills an ASP.NET TreeView with release or KPI rows read from the downloads database. Each row
 * becomes a release specifier. The row goes under the first existing top-level node whose release
 * that specifier encapsulates, or else it starts a new partial-release node. KPI trees always end
 * with an "add new" node. Other classifications get add and delete nodes only for support users.
 * ReleaseSpecifier and Classification must be set before PopulateNodes runs, because
 * Classification selects both the query and the URLs.
 */
namespace galraria.rma.LordaLiaUK
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using CalsaVia.Common;
    using System.Data;
    using System.Data.SqlTypes;
    using solsania.components;

    public class BtListSoftwareDownloadImpl : CalsaVia.Common.CalsaViaDatabase
            , IReleaseTree
    {
        private IReleaseSpecifier release;
        /// <summary>
        /// This is compared exactly with "kpi". Any other value, including null, is passed as the
        /// classification filter to GetReleases.
        /// </summary>
        private string classification;

        public BtListSoftwareDownloadImpl()
        {
        }

        public IReleaseSpecifier ReleaseSpecifier 
        {
            set { this.release = value; }
            get { return this.release; }
        }

        public string Classification
        {
            set { this.classification = value; }
            get { return this.classification; }
        }


        public void Page_Init(TreeView tv, object sender, EventArgs e)
        {
        }
        
        public void PopulateNodes(LoggedInDetails login, PageCommon pageContext,
            TreeView tv)
        {
            // Create a new instance of the database.
            DownloadsDatabase dd = new DownloadsDatabase();
            // The database is opened once for the whole call, and each branch closes it after its
            // last query.
            dd.OpenDatabase();

            // The match is case-sensitive, so "KPI" follows the release branch.
            if (this.Classification == "kpi")
            {
                DataSet ds = dd.GetKeyPerformanceIndicators(login);
                TreeNodeCollection tnc = tv.Nodes;
                DataTable dt = ds.Tables[0];
                IReleaseSpecifier rs = null;

                foreach (DataRow dr in dt.Rows) 
                {
                    // A specifier is built from each row and then compared against the nodes
                    // already in the tree.
                    rs = galraria.rma.LordaLiaUK.ReleaseSpecifier.Create(dr);

                    bool bDataRowAdded = false;
                    // Only top-level nodes are searched, and the search stops at the first node
                    // the specifier encapsulates. Example: if row 1 created node N and row 2's
                    // specifier encapsulates N's release, row 2 is added under N and no new node
                    // is made.
                    foreach (BtTreeNodeReleaseDownload node in tnc) 
                    {  
                        if (rs.Encapsulates(node.Release)) 
                        {
                            node.AddDataRow(pageContext, dr, rs);
                            bDataRowAdded = true;
                            break;
                        }
                    }
                    if (!bDataRowAdded) 
                    {
                        // The new node is added to the collection before its row is attached, so
                        // later rows in the loop can match it.
                        BtTreeNodeReleasePartial node =
                            new BtTreeNodeReleasePartial(pageContext, dr, rs,0);
                        tnc.Add(node);
                        node.AddDataRow(pageContext, dr, rs); 
                    }
                }
            
                // This node is appended after all release nodes, so it always comes last in a KPI
                // tree.
                BtTreeNodeAddNew newNode = new BtTreeNodeAddNew(pageContext, this.Classification, "viewKpiNew.aspx");
                newNode.NavigateUrl = String.Format("{0}&CLASSIFICATION={1}&", 
                    "viewKpiDetails.aspx?Mode=Insert", this.Classification);

                tnc.Add(newNode);   

                dd.CloseDatabase();
            }
            // code for other classifications
            else 
            {
                // These are the release rows for this classification, and they pass through the
                // same grouping loop as the KPI branch.
                DataSet ds = dd.GetReleases(login, "", this.Classification, true);
                TreeNodeCollection tnc = tv.Nodes;
                DataTable dt = ds.Tables[0];
                IReleaseSpecifier rs = null;
                
                foreach (DataRow dr in dt.Rows) 
                {
                    rs = galraria.rma.LordaLiaUK.ReleaseSpecifier.Create(dr);

                    bool bDataRowAdded = false;
                    foreach (BtTreeNodeReleaseDownload node in tnc) 
                    {  
                        if (rs.Encapsulates(node.Release)) 
                        {
                            node.AddDataRow(pageContext, dr, rs);
                            bDataRowAdded = true;
                            break;
                        }
                    }
                    if (!bDataRowAdded) 
                    {
                        BtTreeNodeReleasePartial node =
                            new BtTreeNodeReleasePartial(pageContext, dr, rs,0);
                        tnc.Add(node);
                        node.AddDataRow(pageContext, dr, rs); 
                    }
                }

                // Non-support users see only the release nodes, with no add or delete entries.
                if (pageContext.IsSupportUser) 
                {            
                    BtTreeNodeAddNew newNode = new BtTreeNodeAddNew(pageContext, this.Classification, UrlDictionary.DownloadReleasesPage);
                    // After the loop, rs holds the specifier of the last row. It is null only when
                    // the table had no rows, and then the classification's default insert URL is
                    // used instead.
                    newNode.NavigateUrl = String.Format("{0}?&Mode=Insert&CLASSIFICATION={1}&",
                        (rs == null ? galraria.rma.LordaLiaUK.ReleaseSpecifier.GetDefaultInsertUrl(this.Classification) : rs.InsertUrl),
                        this.Classification);
                    tnc.Add(newNode);   

                    BtTreeNodeDeleteRelease deleteNode = new BtTreeNodeDeleteRelease(pageContext, this.Classification, UrlDictionary.DownloadReleasesPage);
                    // The delete URL always comes from the classification default and never from a
                    // row's specifier.
                    deleteNode.NavigateUrl = String.Format("{0}?&Mode=Delete&CLASSIFICATION={1}", 
                        galraria.rma.LordaLiaUK.ReleaseSpecifier.GetDefaultDeleteReleaseUrl(this.Classification),
                        this.Classification);
                    tnc.Add(deleteNode);   
                }
                dd.CloseDatabase();
            }
        }    
    }
}
