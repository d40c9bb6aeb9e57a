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
	/// Summary description for BtButtonColumn.
	/// </summary>
	[ToolboxData("<{0}:BtButtonColumn runat=server></{0}:BtButtonColumn>"),
		DefaultProperty("Text")]
	public class BtButtonColumn : ButtonColumn, ICalsaViaControl
	{
		private string  id;
		/// <summary>
		/// The default selector is "STANDARD"; values are compared in upper case.
		/// </summary>
		string _ttListSelector = "STANDARD";
		/// <summary>
		/// Constructor
		/// </summary>
		public BtButtonColumn()
		{
		}

		// Properties...
		public string DataField
		{
			// DataField is another name for DataTextField, so both always hold the same value.
			get { return this.DataTextField; }
			set { this.DataTextField = value; }
		}

		public string ID
		{
			get { return id; }
			set { id = value; }
		}

		public string TtListSelector
		{
			get
			{ 
				return _ttListSelector.ToUpper();
			}
			set
			{ 
				_ttListSelector = value; 
			}
		}


		public override void Initialize()
		{
			base.Initialize ();
			// Make sure we're only registering for events on items!
			BtDataGrid grid = (BtDataGrid)this.Owner;

			// Unlike BtBoundColumn, an empty selector hides the column, since IndexOf on an empty
			// string returns -1 for a non-empty grid selector.
			this.Visible = (TtListSelector.IndexOf(grid.TtListSelector) != -1);
		}

		// Event...
		public event EventHandler DataBinding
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
		public virtual void OnDataBinding (EventArgs e) 
		{
			if (localDataBinding != null) 
			{
				localDataBinding (this, e);
			}
		}



		// Method to init this control manualy!
		// No method here! as we are creatign a special control

		EventHandler localDataBinding;

	}
}
