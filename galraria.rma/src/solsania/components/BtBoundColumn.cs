/*
 * A data-grid bound column that shows itself only in grids whose list selector it names, and can
 * clip its item cells' link text to a fixed width. InitializeCell sets visibility from the owning
 * BtDataGrid and hooks each item cell's PreRender to ItemDataBinding, which does the clipping.
 * DataField is kept in view state next to the base column state, and HeaderText is translated on
 * each read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Data.SqlClient;

using galraria.rma;

using CalsaVia.Common;
using CalsaVia.Interfaces;

namespace solsania.components
{
	/// <summary>
	/// Summary description for BtBoundColumn.
	/// </summary>
	[ToolboxData("<{0}:BtBoundColumn runat=server></{0}:BtBoundColumn>"),
		DefaultProperty("Text")]
	public class BtBoundColumn : BoundColumn, ICalsaViaControl
	{
		private string  id;
		string wrapWidth = "";
		string _ttListSelector = "";
		string persistAsDataField;

		/// <summary>
		/// Constructor
		/// </summary>
		public BtBoundColumn()
		{
		}

		// Properties...
		public string ID
		{
			get
			{ 
                if( id != null) 
					return id;
				
                return "";
			}
			set{ id = value; }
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

		public string WrapWidth
		{
			get
			{ 
				return wrapWidth;
			}
			set
			{ 
				wrapWidth = value; 
			}
		}
		public override string DataField 
		{
			get {return persistAsDataField;}
			set {persistAsDataField = value;}
		}


		/// <summary>
		///	Override for the itemDataBinding event
		/// </summary>
		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
            // Any exception is discarded after the base cell set-up has run. This includes a
            // failed cast when the owner is not a BtDataGrid, which leaves Visible unchanged and
            // attaches no handler.
            try
            {
                base.InitializeCell(cell, columnIndex, itemType);
           
                // Make sure we're only registering for events on items!
                BtDataGrid grid = (BtDataGrid)this.Owner;

                // The column shows when it has no selector, or when the grid's selector occurs
                // anywhere in this column's upper-cased one. For example, column "STANDARD,ADMIN"
                // with grid "ADMIN" gives IndexOf 9 and is shown, while grid "SALES" gives -1 and
                // is hidden.
                this.Visible = (TtListSelector == "") || (TtListSelector.IndexOf(grid.TtListSelector) != -1);

                if (this.Visible)
                {
                    Control c = null;

                    switch (itemType)
                    {
                        case ListItemType.Item:
                        case ListItemType.AlternatingItem:
                            c = cell;
                            break;
                    }

                    if (c != null)
                    {
                        c.PreRender += new EventHandler(ItemDataBinding);
                    }
                }
            }
            catch
            {
            }
		}


		/// <summary>
		/// Handler for the Local Databinding event.
		/// </summary> 
		private void ItemDataBinding(System.Object sender, EventArgs e)
		{
			System.Web.UI.WebControls.TableCell thisControl = sender as TableCell;

			if (thisControl.Controls.Count == 0) return;

			if (this.WrapWidth != "")
			{
				DataGridItem gridItem = (DataGridItem) thisControl.NamingContainer;
				HyperLink lnk = thisControl.Controls[0] as HyperLink;
				thisControl.ToolTip = "";

				// Keeps the link text on one line and cuts it at the given width. For example,
				// WrapWidth "120px" gives width:120px with hidden overflow, so long text no longer
				// widens the column.
				lnk.Text = "<div style=\"width:" + this.WrapWidth + ";overflow-x:hidden;white-space:nowrap;overflow:-moz-scrollbars-none ;\">" + lnk.Text + "</div>";
			}

		}

		/// <summary>
		/// Expects the array SaveViewState builds: slot 0 holds the base state and slot 1 holds
		/// DataField, so both methods must keep this layout.
		/// </summary>
		protected override void LoadViewState(object previouslySaved)
		{
			object[] vals = (object[]) previouslySaved;
			base.LoadViewState(vals[0]);
			DataField = (string) vals[1];
		}

		protected override object SaveViewState()
		{
			object[] vals = new object[2];
			vals[0] = base.SaveViewState();
			vals[1] = DataField;
			return vals;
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

        /// <summary>
        /// Stores the untranslated text and translates it on every read, so the setter should get
        /// source text.
        /// </summary>
        public override string HeaderText
        {
            get
            {
                 return LanguageLoader.Translate(base.HeaderText);
            }
            set
            {
                base.HeaderText = value;
            }
        }

	}
}
