using System;
using System.Data;
using System.Data.Common;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The Config tab's tree (panes/configuration/configListPane.aspx, the listFrame): each
	/// organisation with its customers and their users, its factories and supporting
	/// organisations with their users and its service elements; the support contracts; links to
	/// the system pane.
	/// </summary>
	public class ConfigListPane : ConfigTabCommon
	{
		protected BtListOrganisations tvOrganisations;
		protected BtListContracts tvContracts;

		protected override bool PageLoad_Read()
		{
			tvOrganisations.PopulateNodes();
			foreach (TreeNode node in tvOrganisations.Nodes)
			{
				BtTreeNodeOrganisation org = node as BtTreeNodeOrganisation;
				if (org == null)
					continue;

				BtListFactories factories = new BtListFactories();
				factories.Page = Page;
				factories.Keys = new DatabaseKeys(org.Keys);
				factories.TheNodes = org.ChildNodes;
				factories.PopulateNodes();

				BtListSupportingOrg supportingOrgs = new BtListSupportingOrg();
				supportingOrgs.Page = Page;
				supportingOrgs.Keys = new DatabaseKeys(org.Keys);
				supportingOrgs.TheNodes = org.ChildNodes;
				supportingOrgs.PopulateNodes();

				PopulateServElems(org);
			}
			tvContracts.PopulateNodes();
			return true;
		}

		void PopulateServElems(BtTreeNodeOrganisation org)
		{
			DatabaseKeys keys = new DatabaseKeys(org.Keys);
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IDataReader data = db.GetServElemsList(CurrentLogin, keys.Organisation);
			foreach (DbDataRecord r in (System.Collections.IEnumerable)data)
			{
				keys.ServElem = Convert.ToInt32(r["SERVICE_ELEMENT_ID"]);
				// its components are loaded when it is built, as an organisation or customer node loads its children
				BtTreeNodeServElem servElem = new BtTreeNodeServElem(this, keys, r, r["SERVICE_ELEMENT_NAME"].ToString(), "servElem", r["STATUS"].ToString());
				servElem.PopulateNodes();
				servElem.Expanded = servElem.IsExpanded;
				org.ChildNodes.Add(servElem);
			}
			data.Close();
			db.CloseDatabase();

			BtTreeNode node = new BtTreeNode();
			node.Text = "+ " + LanguageLoader.Translate("AddNew") + " " + LanguageLoader.Translate("ServElem").ToLower();
			node.Target = "detailFrame";
			node.NavigateUrl = "../configuration/viewServElemsPane.aspx?Mode=Insert&organisation=" + keys.Organisation;
			org.ChildNodes.Add(node);
		}
	}
}
