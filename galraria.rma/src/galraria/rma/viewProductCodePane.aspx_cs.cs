using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The elements and their product codes (panes/rma/viewProductCodePane.aspx): a new product
	/// code of an element, offered then in the product code drop-down; the code chosen there is
	/// updated.
	/// </summary>
	public class ViewProductCodePane : RmaTabCommon
	{
		protected BtDropDownList ddlElement;
		protected BtDropDownList ddlProductCode;
		protected BtTextBox txtProductCode;
		protected BtTextBox txtManufCode;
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

		protected override bool PageLoad_Update()
		{
			PageLoad_Read();
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetIndividualProductCode(CurrentLogin, 0, Mode.DbKeys.ProductCode);
			if (reader.Read())
			{
				// Modify is a postback, where a text box keeps its posted text rather than TheText
				SetDdl(ddlElement, reader["ELEMENT_ID"].ToString());
				txtProductCode.Text = reader["PRODUCT_CODE"].ToString();
				txtManufCode.Text = reader["MANUF_CODE"].ToString();
			}
			reader.Close();
			db.CloseDatabase();
			return true;
		}

		void AddFields(IStoredProcedureBuilder spb)
		{
			spb.AddINParameter("PRODUCT_CODE", DbType.String).Value = GetTextBoxChar("txtProductCode");
			spb.AddINParameter("MANUF_CODE", DbType.String).Value = GetTextBoxChar("txtManufCode");
		}

		protected override bool Command_ConfirmInsert()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.InsertProductCode(CurrentLogin, GetDDlSelectionAsInt("ddlElement"));
			AddFields(spb);
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.UpdateProductCode(CurrentLogin, GetDDlSelectionAsInt("ddlElement"), Mode.DbKeys.ProductCode);
			AddFields(spb);
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			return true;
		}
	}
}
