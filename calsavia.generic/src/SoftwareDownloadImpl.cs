using System;
using Microsoft.Web.UI.WebControls;
using System.Data;
using solsania.components;

namespace calsavia.generic
{
	public class SoftwareDownloadImpl : IReleaseTree
	{
		private IReleaseSpecifier release;

		public IReleaseSpecifier ReleaseSpecifier 
		{ 
			get { return release; }
			set { release = value;}
		}

		public string Classification
		{
			get { return classification; }
			set { classification = value;}
		}
		private string classification = "";


		public SoftwareDownloadImpl()
		{
		}

		/// <summary>
		/// This registers the node types that nodes refer to by Type name. Documentation and
		/// software share one style, and permissions use the contrasting style.
		/// </summary>
		public void Page_Init(TreeView tv, object sender, EventArgs e) 
		{
			if (tv != null)
			{
				CssCollection css = new CssCollection();
				css.Add("table-background","blue");
				css.Add("color","black");
				css.Add("font-family","verdana");
				css.Add("fond-size","11");

				CssCollection cssContrast = new CssCollection();
				cssContrast.Add("table-background","white");
				cssContrast.Add("color","black");
				cssContrast.Add("font-familty","verdana");
				cssContrast.Add("fond-size","11");

				TreeNodeType nodeType = new TreeNodeType();
				nodeType.Type = "software";
				nodeType.DefaultStyle = css;
				nodeType.SelectedStyle = css;
				tv.TreeNodeTypes.Add(nodeType);

				nodeType = new TreeNodeType();
				nodeType.Type = "documentation";
				nodeType.DefaultStyle = css;
				nodeType.SelectedStyle = css;
				tv.TreeNodeTypes.Add(nodeType);

				nodeType = new TreeNodeType();
				nodeType.Type = "permissions";
				nodeType.DefaultStyle = cssContrast;
				nodeType.SelectedStyle = cssContrast;
				tv.TreeNodeTypes.Add(nodeType);
			}
		}

		public void PopulateNodes(solsania.components.LoggedInDetails login, PageCommon pageContext, TreeView tv)
		{	
			DownloadsDatabase dlDB = new DownloadsDatabase();
			dlDB.OpenDatabase();
			DataSet set =  dlDB.GetReleases(login, "", Classification, true);


			TreeNodeCollection nodes = tv.Nodes;
			DataTable	table = set.Tables[0];

			IReleaseSpecifier prev = null;

			foreach (DataRow r in table.Rows)
			{
				// get the specifier for the current dataset row
				IReleaseSpecifier rs = calsavia.generic.ReleaseSpecifier.Create(r);
				bool founded = false;

				//check wether the current parent node match the current dataset row
				foreach(BtTreeNodeReleaseDownload Parentnode in nodes){

					// Prefix matching means the first existing parent whose release is a prefix of
					// this row's release takes the row. The order of nodes therefore decides where
					// ambiguous releases go.
					if (rs.FullString.StartsWith(Parentnode.Release)){

						//the current dataset row match, let's add it
						//of course no more parent will be founded for this node
						Parentnode.AddDataRow(pageContext,r,rs);
						founded = true;
						break;
					}
					
				}

				//first create a new parent node for the release
				//then add the row as chield node		
				if (!founded){
					// first create a Parent Node using id
					BtTreeNodeReleasePartial parentNode = new BtTreeNodeReleasePartial(pageContext, r, rs, 0);
					nodes.Add(parentNode);
					
					//then add the dateset row that match the Parent node icon (version)
					parentNode.AddDataRow(pageContext,r,rs);
				}

				// Only the last row's specifier is kept, to pick the insert page for the add-new
				// link.
				prev = rs;
				
			}			
			
			// add new options - find the view that we are showing so I know what to add
			BtTreeNodeAddNew tnAddNew = new BtTreeNodeAddNew(pageContext, Classification, "");
			
			tnAddNew.NavigateUrl = string.Format(
				"{0}?&Mode=Insert&CLASSIFICATION={1}&",
				(prev == null ? calsavia.generic.ReleaseSpecifier.GetDefaultInsertUrl(Classification) : prev.InsertUrl), 
				Classification);
			nodes.Add(tnAddNew);
			
			// The database is only closed here, so an exception above leaves it open.
			dlDB.CloseDatabase();
		}
    }
}
