/*
 * Builds a tree of release downloads from data rows. Each row is routed down a chain of
 * partial-release nodes, one per depth of its release string, until it reaches the node whose
 * release equals the full string, where it becomes a file leaf.
 * BtTreeNodeReleasePartial.AddDataRow does this routing: at each level it reuses the child whose
 * Release matches the next partial string, or creates one, and then recurses. The add-new,
 * delete/restore, permissions and file nodes are leaves whose AddDataRow ignores the row. The base
 * constructor rejects any depth above six.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Data;
using galraria.rma;

namespace solsania.components
{
	public abstract class BtTreeNodeReleaseDownload : BtTreeNode
	{
		/// <summary>
		/// The release string cut to this node's depth by PartialString; it is empty for nodes
		/// built without a row.
		/// </summary>
		protected string forRelease;
		protected int depth;

		/// <summary>
		/// Places row r somewhere in this node's subtree; leaf subclasses do nothing with it.
		/// </summary>
		public abstract void AddDataRow(PageCommon _p, DataRow r, IReleaseSpecifier rel);
		
		public BtTreeNodeReleaseDownload() : base()
		{
		}

		public int Depth { get { return depth; } }
		/// <summary>
		/// PartialString(_depth) runs before the depth check, so a depth of 7 or more still calls
		/// it and then throws ArgumentException.
		/// </summary>
		public BtTreeNodeReleaseDownload(PageCommon _page, DataRow r, IReleaseSpecifier rel, int _depth) : base(_page) 
		{
			forRelease = rel.PartialString (_depth);
			depth = _depth; 

			if(depth > 6) throw new ArgumentException("depth exceeds preset limit of 6");
		}

		/// <summary>
		/// Used for action nodes that have no row: Release is "" and Depth is 0.
		/// </summary>
		public BtTreeNodeReleaseDownload(PageCommon _page) : base(_page) 
		{
			forRelease = ""; depth = 0; 
		}

		public string Release { get { return forRelease;} }

		public override void PopulateNodes()
		{}

		/// <summary>
		/// Only collapses the node; its children stay in ChildNodes.
		/// </summary>
		public override void ReleaseNodes()
		{
			Expanded = false;
		}
	}

	//---------------------------------------------------------------

	public class BtTreeNodeAddNew : BtTreeNodeReleaseDownload
	{
		public BtTreeNodeAddNew(PageCommon _page, DataRow r, IReleaseSpecifier rel, int depth) : base(_page, r, rel, depth) 
		{
			Text = " + " + LanguageLoader.Translate("AddNew") + " release under " + HttpUtility.HtmlEncode(rel.PartialString(depth));
			Target = "viewUploadDetailsFrame";
			// The query passes the partial release string and the row's CLASSIFICATION, and opens
			// the target page in Read mode inside viewUploadDetailsFrame.
			NavigateUrl = string.Format(@"{0}?RELEASE_STRING={1}&CLASSIFICATION={2}&Mode=Read", 
				rel.NewUrl,
				rel.PartialString(depth),
				r["CLASSIFICATION"]);
				
			Expanded = false;
		}

		/// <summary>
		/// Row-less variant: the link carries only the classification, so it offers a new release
		/// at the top of that classification.
		/// </summary>
		public BtTreeNodeAddNew(PageCommon _page, string classification, string newUrl) : base(_page) 
		{
			Text = " + create new release";
			Target = "viewUploadDetailsFrame";
			NavigateUrl = string.Format(@"{0}?CLASSIFICATION={1}&Mode=Read", 
				newUrl, classification);

			Expanded = false;
		}

		public override void AddDataRow(PageCommon _p, DataRow r, IReleaseSpecifier rel)
		{
			// we don't add a row from da manuh belly.
		}
	}

	//---------------------------------------------------------------

	public class BtTreeNodeDeleteRelease : BtTreeNodeReleaseDownload
	{
		public BtTreeNodeDeleteRelease(PageCommon _page, string classification, string deleteUrl) : base(_page) 
		{
			Text = " x delete/restore release";
			Target = "viewUploadDetailsFrame";
			NavigateUrl = string.Format(@"{0}?CLASSIFICATION={1}&Mode=Read", 
				deleteUrl, classification);

			Expanded = false;
		}

		public override void AddDataRow(PageCommon _p, DataRow r, IReleaseSpecifier rel)
		{
			// we don't add a row from da manuh belly.
		}
	}

	//---------------------------------------------------------------

	public class BtTreeNodeReleasePartial : BtTreeNodeReleaseDownload
	{
		bool showPermissions = false;
		bool hasAddNew = false;

		public BtTreeNodeReleasePartial(PageCommon _page, DataRow r, IReleaseSpecifier rel, int _depth) : base(_page, r, rel, _depth) 
		{
			// Depth 0 gives the fixed root label, depth 1 prefixes "Release", and deeper levels
			// show only the encoded partial string.
			if(Depth==0)
			{
				Text = "Release Number";
			}else if(Depth==1) {
				Text = "Release " + HttpUtility.HtmlEncode(Release);
			}else{
				Text = HttpUtility.HtmlEncode(Release);
			}
			// Only the depth 0 and depth 1 levels start expanded.
			Expanded = Depth < 2;

			showPermissions = rel.DisplayPermissions(depth);
		}

		public override void AddDataRow(PageCommon _page, DataRow r, IReleaseSpecifier rel)
		{
			// A row whose full release string equals this node's partial string belongs here as a
			// file; any other row has to go further down.
			if(Release==rel.FullString)
			{
				// The hasAddNew flag means a node gets at most one add-new child, and only for
				// support users. That child is appended and then kept last.
				if(!hasAddNew && _page.IsSupportUser)
				{
					hasAddNew = true;
					BtTreeNodeAddNew an = new BtTreeNodeAddNew(_page, r, rel, Depth);
					an.Text = " + " + LanguageLoader.Translate("AddNew") + " elements to '" + HttpUtility.HtmlEncode(Release) + "'";
					an.NavigateUrl += @"&newelements=true&RELEASE_ID=" + r["ID"];

					this.ChildNodes.Add(an);
				}
				// When an add-new child exists, inserting at Count-1 places the file before it, so
				// the add-new entry stays at the bottom. The file node sits one level deeper.
				this.ChildNodes.AddAt((hasAddNew)?ChildNodes.Count-1:ChildNodes.Count, new BtTreeNodeReleaseFile(_page, r, rel, depth+1));
			}else{
				// The foreach casts every child to BtTreeNodeReleaseDownload, so a child of any
				// other TreeNode type would throw InvalidCastException.
				foreach(BtTreeNodeReleaseDownload tn in this.ChildNodes)
					if(tn.Release==rel.PartialString(depth+1))
					{
						// A matching child takes over the row, and the search ends at the first
						// match.
						tn.AddDataRow(_page, r, rel);
						return;
					}

				// With no match, a partial node one level deeper is inserted ahead of any add-new
				// entry and receives the same row. Because each step adds one to depth, a row that
				// has not reached its full string by depth 6 makes the constructor throw.
				BtTreeNodeReleasePartial newTn = new BtTreeNodeReleasePartial(_page, r, rel, depth + 1);
				ChildNodes.AddAt((hasAddNew)?ChildNodes.Count-1:ChildNodes.Count, newTn);
				newTn.AddDataRow(_page, r, rel);
			}
		}
	}

	//---------------------------------------------------------------


	public class BtTreeNodePermissions : BtTreeNodeReleaseDownload
	{
		public BtTreeNodePermissions(PageCommon _page, DataRow r, IReleaseSpecifier rel, int depth) : base(_page, r, rel, depth) 
		{
			// Links by the row's ID to the upload details page, not to the release's own view URL.
			ImageUrl = PageContext.SkinPathCommon + "/icon_download/download_permissions.gif";
			Target = "viewUploadDetailsFrame";
			NavigateUrl = string.Format(@"viewUploadDetails.aspx?ID={0}&Mode=Read", r["ID"]);
			Text = "permissions for " + HttpUtility.HtmlEncode(rel.FullString);

			Expanded = false;
		}

		public override void AddDataRow(PageCommon _p, DataRow r, IReleaseSpecifier rel)
		{
			// we don't add a row from da manuh belly.
		}
	}

	public class BtTreeNodeReleaseFile : BtTreeNodeReleaseDownload
	{
		public BtTreeNodeReleaseFile(PageCommon _page, DataRow r, IReleaseSpecifier rel, int depth) : base(_page, r, rel, depth) 
		{
			// Text, icon file and link all come from rel, so this node shows whatever the release
			// specifier reports.
			Text = rel.DisplayHtml;
			ImageUrl = PageContext.SkinPathCommon + "/icon_download/" + rel.Icon;
			Target = "viewUploadDetailsFrame";
			NavigateUrl = rel.ViewUrl;
			Expanded = false;
		}

		public override void AddDataRow(PageCommon _page, DataRow r, IReleaseSpecifier rel)
		{
			// we don't add a row from da manuh belly.
		}
	}

	//---------------------------------------------------------------
}
