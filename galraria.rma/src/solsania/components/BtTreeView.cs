/*
 * A TreeView subclass whose only addition is designer attributes for its toolbox markup.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
	[
	DefaultProperty("Text"),
	ToolboxData("<{0}:BtTreeView runat=server></{0}:BtTreeView>")
	]
	public class BtTreeView : TreeView
	{
		public BtTreeView() : base()
		{}
	}
}
