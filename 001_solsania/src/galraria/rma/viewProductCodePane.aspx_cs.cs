using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The elements and their product codes (panes/rma/viewProductCodePane.aspx): a new product
	/// code of an element, offered then in the product code drop-down.
	/// </summary>
	public class ViewProductCodePane : RmaTabCommon
	{
		protected BtDropDownList ddlElement;
		protected BtDropDownList ddlProductCode;
		protected BtDataGrid grdElements;

		protected override bool PageLoad_Read()
		{
			ddlElement.PopulateKey();
			ddlProductCode.PopulateKey();
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetElementList(CurrentLogin);
			grdElements.DataSource = reader;
			grdElements.DataBind();
			reader.Close();
			db.CloseDatabase();
			return true;
		}

		protected override bool PageLoad_Insert()
		{
			return PageLoad_Read();
		}

		protected override bool Command_ConfirmInsert()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.InsertProductCode(CurrentLogin, GetDDlSelectionAsInt("ddlElement"));
			spb.AddINParameter("PRODUCT_CODE", DbType.String).Value = GetTextBoxChar("txtProductCode");
			spb.AddINParameter("MANUF_CODE", DbType.String).Value = GetTextBoxChar("txtManufCode");
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			return true;
		}
	}
}
