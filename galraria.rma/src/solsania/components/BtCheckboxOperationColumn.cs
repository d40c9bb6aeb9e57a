/*
 * A template column that adds a checkbox with the ID "checkBox" to each item and alternating-item
 * cell after the base template has filled it; header, footer and other rows get none. It also
 * keeps its own DataBinding subscriber list.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Data.SqlClient;

using galraria.rma;

using CalsaVia;
using CalsaVia.Common;
using CalsaVia.Interfaces;

namespace solsania.components
{
	/// <summary>
	/// Summary description for BtCheckboxOperationColumn.
	/// </summary>
	[ToolboxData("<{0}:BtTicketAbstractColumn runat=server></{0}:BtTicketAbstractColumn>"),
		DefaultProperty("Text")]
	public class BtCheckboxOperationColumn : BtTemplateColumn, ICalsaViaControl
	{
		// Event...
		public new event EventHandler DataBinding
		{
			add
			{
				localDataBinding += value;
			}
			remove
			{
				localDataBinding -= value;
			}
		}
		
		/// <summary>
		///	Event publisher/deligate...
		/// </summary>
		public override void OnDataBinding (EventArgs e) 
		{
			// Handlers live in this class's own field, separate from the base column's, so only
			// handlers added through this class's DataBinding are raised here.
			if (localDataBinding != null) 
			{
				localDataBinding (this, e);
			}
		}



		// Method to init this control manualy!
		// No method here! as we are creatign a special control

		EventHandler localDataBinding;

		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType liType)
		{
			try 
			{
				base.InitializeCell (cell, columnIndex, liType);

				Control ctrl = null;
				switch (liType)
				{
					case ListItemType.Item:
					case ListItemType.AlternatingItem:
						ctrl = cell;
						break;
					default:
						break;
				}
				if (ctrl != null)
				{
					CheckBox checkBox    = new CheckBox();
					// Every row's box has the same ID; each DataGridItem is a naming container,
					// which keeps the rendered IDs distinct.
					checkBox.ID = "checkBox";
					ctrl.Controls.Add(checkBox);
				}
			}
			catch (System.Exception ex) 
			{
				throw ex;
			}
		}

	}
}
