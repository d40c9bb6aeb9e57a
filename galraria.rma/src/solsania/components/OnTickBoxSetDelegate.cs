using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using galraria.rma;
using solsania;

namespace solsania.components {
    /// <summary>
    /// as the form transitions the encapsulated piece are used by a delegate which sets
    /// them static and horizontal or vertical - so teh delegate has sender and arg.
    /// 
    /// The delegate provides the validation logic.
    /// </summary>
    public delegate void OnTickBoxSetDelegate(BtTickBoxSet sender, string selection);

}
