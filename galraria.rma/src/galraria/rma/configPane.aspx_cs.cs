using System;

namespace galraria.rma
{
	/// <summary>
	/// The Config tab's pane (panes/configuration/configPane.aspx): the configuration tree in
	/// listFrame, the record panes its nodes open in detailFrame.
	/// </summary>
	public class ConfigPane : ConfigTabCommon
	{
	}
}
