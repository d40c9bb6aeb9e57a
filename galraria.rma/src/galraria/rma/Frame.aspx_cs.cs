using System;

namespace galraria.rma
{
	/// <summary>
	/// rma_htm/Frame.aspx?QS=page: the page in a frame, for the popups of BtPopupHelpButton and
	/// BtTextBoxWithButton. Their page is written after QS= as it is, keys appended with '&amp;'.
	/// </summary>
	public class Frame : System.Web.UI.Page
	{
		/// <summary>Everything after QS=, its first '&amp;' made the '?' when the page has no query of its own</summary>
		protected string Source
		{
			get
			{
				string source = Request.Url.Query.Substring(Request.Url.Query.IndexOf("QS=") + 3);
				int keys = source.IndexOf('&');
				if (source.IndexOf('?') < 0 && keys >= 0)
					source = source.Substring(0, keys) + "?" + source.Substring(keys + 1);
				return source;
			}
		}
	}
}
