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
	/// Summary description for BtTemplateColumn.
	/// </summary>
	[ToolboxData("<{0}:BtTemplateColumn runat=server></{0}:BtTemplateColumn>"),
		DefaultProperty("Text")]
	public class BtTemplateColumn : TemplateColumn, ICalsaViaControl
	{
		/// <summary>
		/// Template column whose ID and DataField are plain fields, with its own DataBinding event.
		/// </summary>
		private string  id;
		string dataTextField;

		/// <summary>
		/// Constructor
		/// </summary>
		public BtTemplateColumn()
		{
		}

		// Properties...
		public string ID
		{
			get
			{
                // A null ID is returned as "".
                if( id != null) 
					return id;
				
                return "";
			}
			set{ id = value; }
		}

		/// <summary>
		/// DataField is kept here only; the template does not read it.
		/// </summary>
		public string DataField
		{
			get{ return dataTextField;}
			set{ dataTextField = value;}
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
