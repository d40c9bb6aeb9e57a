/*
 * A leaf tree node for one user. It builds an HTML label from the record: the access-level icon,
 * the encoded name, the level label from UserAuthoritySettings.xml and, for a valid address, a
 * mailto button. It then links to the user pane with organisation, customer and person keys.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using galraria.rma;
using System.Data.Common;

namespace solsania.components
{
	public class BtTreeNodeUser : BtTreeNode
	{
		public BtTreeNodeUser() : base() {}

        public BtTreeNodeUser(PageCommon _pContext, DatabaseKeys _keys, DbDataRecord r) : base()
		{
			PageContext = _pContext;
			// Writes the person id into the caller's _keys object before Init and before the URL
			// is built, so both carry it.
			_keys.Person = Convert.ToInt32(r["PERSON_ID"]);

			string fullName = r["FULL_NAME"].ToString();
			string statusCode = r["ACCESS_STATUS_DOMAIN_CODE"].ToString();
			string levelCode = r["ACCESS_LEVEL_DOMAIN_CODE"].ToString();
            string email = r["EMAIL"].ToString();

			// levelCode selects the icon file name under icon_users; the level code and the name
			// are HTML-encoded.
			fullName = "<img height='17' border='0' src='" + PageContext.SkinPathCommon +
				"icon_users/" + HttpUtility.HtmlEncode(levelCode) + ".gif'></img>" + " " + HttpUtility.HtmlEncode(fullName);

            fullName = fullName +  " " + BtDropDownGeneric.LabelFromXmlFile("UserAuthoritySettings.xml", levelCode);

            // The mailto button is added only when Utils.ValidEmailAddress accepts the address.
            if (galraria.rma.Utils.ValidEmailAddress(email))
            {
                fullName = fullName +  " <a class='Button' href='mailto:" + HttpUtility.HtmlEncode(email) + "'>EMail</a>";
            }

            Init(_pContext, _keys, statusCode, fullName, "user");
			SelectAction = TreeNodeSelectAction.Select;
			Target = "detailFrame";
            
			ImageUrl = _pContext.SkinPathCommon + "/icon_config/UserIcon.gif";

			NavigateUrl = "../configuration/viewUserPane.aspx"
				+ "?Mode=" + "Read"
				+ "&organisation=" + _keys.Organisation
				+ "&customer=" + _keys.Customer
				+ "&person=" + _keys.Person;
			
			// Expanded takes its value from IsExpanded, which ReleaseNodes sets to false.
			Expanded = IsExpanded;
		}
        
		public override void PopulateNodes()
		{
			// a leaf node ...
		}

		public override void ReleaseNodes()
		{
			IsExpanded = false;
		}
	}
}
