/*
 * A BtDropDownGeneric set up only by its constructor, which points XmlDataSource at
 * "UserProfileSettings.xml"; everything else comes from the base class.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Data.SqlClient;

using galraria.rma;

namespace solsania.components
{
    [ToolboxData("<{0}:BtDropDownUserAuth runat=server></{0}:BtDropDownUserAuth>")]
    [DefaultProperty("Text")]
    public class BtDropDownUserProfile : BtDropDownGeneric
    {
        public BtDropDownUserProfile()
        {
            this.XmlDataSource = "UserProfileSettings.xml";
        }
    }
}
