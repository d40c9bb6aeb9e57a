/*
 * A TreeView that wraps its view state in a one-element array. SaveViewState stores the base state
 * at index 0 and LoadViewState unwraps it, so the two must keep the same layout.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
	public class TestNode : TreeView
	{
		protected override object SaveViewState ()
		{
			object[] state = new object[1];
			state[0] = base.SaveViewState ();
			return state;
		}

		protected override void LoadViewState (object savedState)
		{
			object[] state = (object[]) savedState;
			base.LoadViewState (state[0]);
		}

	}
}
