namespace SYRETIA.WebControls {
	using System.Collections;

	/// <summary>
	/// One group of an OptGroupListBox: a GroupName shown as the optgroup label and the ListItems
	/// listed under it.
	/// </summary>
	public class GroupItem {
		string _groupName = string.Empty;
		ArrayList _items = new ArrayList();

		public string GroupName {
			get { return _groupName; }
			set { _groupName = value; }
		}

		/// <summary>
		/// The SYRETIA.WebControls.ListItem entries of the group, in the order they are shown.
		/// </summary>
		public ArrayList Items {
			get { return _items; }
		}
	}
}
