using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using SYRETIA.WebControls;
using ListItem = SYRETIA.WebControls.ListItem;

namespace solsania.components
{
	/// <summary>
	/// Grouped list box that adds a "please select" group, or a "noEntries" group when the list is
	/// empty.
	/// </summary>
	[
	DefaultProperty("Text"),
	ToolboxData("<{0}:BtGroupListBox runat=server></{0}:BtGroupListBox>")
	]
	public class BtGroupListBox : OptGroupListBox
	{
		private string _selectEntryText = "";
		private string panelItemType = "";
		private string _messageCode = "";
		private string legend;
		private string key;
		private string instruction;

		/// <summary>
		/// Gets or sets the standard message code of the list for access to fixed language content.
		/// </summary>
		[
		DefaultValue(""),
		Bindable(true),
		Category("Appearance")
		]
		public string MessageCode
		{
			get
			{
				return _messageCode;
			}
			set
			{
				// Stored lower-cased; a null value throws.
				_messageCode = value.ToLower();
			}
		}
		
		/// <summary>
		/// Gets or sets the text of the 'Please Select' entry on this list.
		/// </summary>
		[
		DefaultValue(""),
		Category("Appearance"),
		Bindable(true)
		]
		public string SelectEntryText
		{
			get
			{
				return _selectEntryText;
			}
			set
			{
				_selectEntryText = value;
			}
		}
		
		/// <summary>
		/// Gets or sets Panels properties when this control is used inside a panel.
		/// </summary>
		[
		DefaultValue(""),
		Bindable(true),
		Category("Appearance")
		]
		public string PanelItemType
		{
			get
			{
				return panelItemType;
			}
			set
			{
				panelItemType = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the instruction code of this control.
		/// </summary>
		/// <remarks>
		/// This is auto-uppercased by the set() code.
		/// </remarks>
		[
		DefaultValue(""),
		Bindable(true),
		Category("Appearance")
		]
		public string Instruction
		{
			get
			{
				return instruction;
			}
			set
			{
				instruction = value.ToUpper();
			}
		}

		/// <summary>
		/// Gets or sets the legend associated with this control.
		/// </summary>
		[
		DefaultValue(""),
		Bindable(true),
		Category("Appearance")
		]
		public string Legend
		{
			get
			{
				return legend;
			}
			set
			{
				// Write-once: only the first assignment is translated and kept, and later sets are
				// ignored.
				legend = (legend==null)?LanguageLoader.Translate(value):legend;
			}
		}
		
		/// <summary>
		/// Gets or sets the key associated with this control
		/// </summary>
		[
		DefaultValue(""),
		Bindable(true),
		Category("Appearance")
		]
		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				// Write-once and upper-cased; later sets are ignored.
				key = (key == null)?value.ToUpper():key;
			}
		}

		/// <summary>
		/// get the mode of this list box.
		/// </summary>
		public PageMode UseMode
		{
			get	{ return PageContext.Mode; }
		}

		/// <summary>
		/// get the pagecontext that this list box is running in
		/// </summary>
		public PageCommon PageContext
		{
			// Throws InvalidCastException if the hosting page is not a PageCommon.
			get { return (PageCommon)Page.Page; }
		}
		
		/// <summary>
		/// INTERNAL: Adds the Please select entry to the list.
		/// </summary>
		protected void AddSelectEntry()
		{
			// The literal text "false", in any case, turns the entry off. A null SelectEntryText
			// throws here.
			if(SelectEntryText.ToLower()=="false") return; // print not 'Please Select' when these auto generated lists know that the list is empty or has an otherwise less straightforeward calling path

			int size = this.Groups.Count;
			// The added group goes after the existing groups, and its item has the value "0".
			if(size>=1)
			{
				GroupItem group = null;
				ListItem item = null;
				
				// An empty text means the translated default entry is used under a "Please Select"
				// group heading.
				if(SelectEntryText=="")
				{
					item = new ListItem(LanguageLoader.Translate("ddlDefaultSelectEntry"), "0");
					group = new GroupItem();
					group.GroupName = "Please Select";
				}
				else
				{
					item = new ListItem(SelectEntryText, "0");
					group = new GroupItem();
					group.GroupName = "";
				}

				group.Items.Add(item);
				this.Groups.Add(group);
			}
			else if(size==0)
			{
				GroupItem group = new GroupItem();
				group.GroupName = "noEntries";
				ListItem item = new ListItem("noEntries", "0");
				group.Items.Add(item);
				this.Groups.Add(group);
			}
		}
		
		/// <summary>
		/// OnLoad - also looks up the data field of this control.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			string dataField = GuiLoader.GetDataField (PageContext, this);
		}

		/// <summary>
		/// Returns 0 when the selected value is empty or not a number, which is the same as the
		/// value of the select entry.
		/// </summary>
		public int SelectedValueAsInt()
		{
			string val = this.SelectedValue;
			try
			{
				return Convert.ToInt32(val);
			}
			catch
			{
				return 0;
			}
		}
	}
}
