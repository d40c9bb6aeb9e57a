/*
 * Base grid column whose visibility comes from matching its own selector list against the owning
 * BtDataGrid's TtListSelector, and whose header text is translated through LanguageLoader on each
 * read.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CalsaVia.Interfaces;

namespace solsania.components
{
	/// <summary>
	/// BtDataGridColumn
	///
	/// Base for common properties and methods
	/// </summary>
	[ToolboxData("<{0}:BtDataGridColumn runat=server></{0}:BtDataGridColumn>")]
	[DefaultProperty("Text")] 
	public class BtDataGridColumn : DataGridColumn
	{
		private string _ttListSelector="";
		public string TtListSelector
		{
			get {return _ttListSelector.ToUpper();}
			set {_ttListSelector=value;}
		}

		public PageMode UseMode
		{
			get {return this.PageContext.Mode;}
		}

		public PageCommon PageContext
		{
			get {return (PageCommon)this.Owner.Page;}
		}

		public override void Initialize()
		{
			base.Initialize ();

			BtDataGrid grid = (BtDataGrid)this.Owner;

			// An empty selector always shows the column; otherwise a case-insensitive substring
			// match decides, so column "STANDARD,SHORT" with grid "SHORT" is visible. The owner
			// must be a BtDataGrid or the cast throws.
			this.Visible = TtListSelector == "" || this.TtListSelector.ToUpper().IndexOf(grid.TtListSelector.ToUpper()) != -1;
		}
		
		public override string HeaderText
		{
			get
			{
				// The stored header is the untranslated key; translation happens on every get.
				return LanguageLoader.Translate(base.HeaderText);
			}
			set
			{
				base.HeaderText = value;
			}
		}	
	}
}
