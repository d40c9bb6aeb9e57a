/*
 * Base page for shipment tabs: base initialisation runs only when CheckLogin succeeds, and load
 * defers to the base.
 */
using System;
using System.Web;
using solsania.components;

namespace galraria.rma
{
	public class ShipmentsTabCommon : PageCommon
	{
		protected override void OnInit(EventArgs e)
		{
			if (CheckLogin()) { base.OnInit(e); }
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);
		}
	}
}
