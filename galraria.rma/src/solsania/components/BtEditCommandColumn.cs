/*
 * Edit command column that implements ICalsaViaControl, so BtDataGrid can apply widget permissions
 * to it, fill its DataField and notify it as each row is bound.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
	/// <summary>
	/// Edit command column that takes part in the widget permissions.
	/// </summary>
	[ToolboxData("<{0}:BtEditCommandColumn runat=server></{0}:BtEditCommandColumn>")]
	[DefaultProperty("Text")] 
	public class BtEditCommandColumn : EditCommandColumn,

		CalsaVia.Interfaces.ICalsaViaControl
	{
		private string dataTextField;
		public string DataField
		{
			get {return dataTextField;}
			set {dataTextField=value;}
		}
	
		private string id;
		public string ID
		{
			get { return id; }
			set { id = value; }
		}
	
		/// <summary>
		/// Backing delegate for the DataBinding event. OnDataBinding invokes it with the column as
		/// sender and does nothing while no handler is attached.
		/// </summary>
		private EventHandler DataBindingEvent;
		public event EventHandler DataBinding
		{
			add { DataBindingEvent+=value; }
			remove { DataBindingEvent-=value; }
		}
		
		public virtual void OnDataBinding(EventArgs e)
		{
			if( DataBindingEvent != null )
				DataBindingEvent(this,e);
		}
	}
}
