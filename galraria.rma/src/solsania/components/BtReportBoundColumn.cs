/*
 * Defines a grid column that binds one data field. Each constructor sets DataField and puts the
 * header through LanguageLoader.Translate; the longer overloads also set the item width and a
 * DataFormatString.
 */
using System.ComponentModel;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
	[DefaultProperty("Text"), 
	ToolboxData("<{0}:BtReportBoundColumn runat=server></{0}:BtChartBaseClass>")]
	public class BtReportBoundColumn : BoundColumn
	{

		public BtReportBoundColumn(String dataColumn , String header )
		{
			DataField = dataColumn;
			HeaderText = LanguageLoader.Translate(header);
		}

		public BtReportBoundColumn(String dataColumn , String header , int width )
		{
			DataField = dataColumn;
			HeaderText = LanguageLoader.Translate(header);
			ItemStyle.Width = width;
		}

		/// <summary>
		/// The format is applied to the bound value; e.g. "{0:yyyy/MM/dd}" shows a date as year,
		/// month and day.
		/// </summary>
		public BtReportBoundColumn(String dataColumn , String header , int width , String format )
		{
			DataField = dataColumn;
			HeaderText = LanguageLoader.Translate(header);
			ItemStyle.Width = width;
			DataFormatString = format;
		}

		public override void Initialize()
		{
			base.Initialize ();
		}
	}
}
