namespace SYRETIA.WebControls {
	using System;
	using System.Collections;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	/// A list box whose options are shown in optgroup elements, one per GroupItem in Groups. DataBind
	/// fills Groups from a DataSet: one group per row of the DataParentMember table, holding the rows of
	/// the DataChildMember table whose DataChildRelation column equals the parent's DataParentRelation
	/// column.
	/// </summary>
	public class OptGroupListBox : ListBox {
		ArrayList _groups = new ArrayList();
		string _dataParentMember = string.Empty;
		string _dataParentRelation = string.Empty;
		string _dataParentGroupName = string.Empty;
		string _dataChildMember = string.Empty;
		string _dataChildRelation = string.Empty;
		string _dataChildText = string.Empty;
		string _dataChildValue = string.Empty;

		/// <summary>
		/// The GroupItem entries rendered as optgroups, in order.
		/// </summary>
		public ArrayList Groups {
			get { return _groups; }
		}

		/// <summary>
		/// Name of the table in the DataSet holding one row per group.
		/// </summary>
		public string DataParentMember {
			get { return _dataParentMember; }
			set { _dataParentMember = value; }
		}

		/// <summary>
		/// Column of the parent table that the child rows are matched on.
		/// </summary>
		public string DataParentRelation {
			get { return _dataParentRelation; }
			set { _dataParentRelation = value; }
		}

		/// <summary>
		/// Column of the parent table shown as the group's label.
		/// </summary>
		public string DataParentGroupName {
			get { return _dataParentGroupName; }
			set { _dataParentGroupName = value; }
		}

		/// <summary>
		/// Name of the table in the DataSet holding one row per option.
		/// </summary>
		public string DataChildMember {
			get { return _dataChildMember; }
			set { _dataChildMember = value; }
		}

		/// <summary>
		/// Column of the child table naming the group a row belongs to.
		/// </summary>
		public string DataChildRelation {
			get { return _dataChildRelation; }
			set { _dataChildRelation = value; }
		}

		/// <summary>
		/// Column of the child table shown as the option's text.
		/// </summary>
		public string DataChildText {
			get { return _dataChildText; }
			set { _dataChildText = value; }
		}

		/// <summary>
		/// Column of the child table posted as the option's value.
		/// </summary>
		public string DataChildValue {
			get { return _dataChildValue; }
			set { _dataChildValue = value; }
		}

		/// <summary>
		/// Rebuilds Groups from the DataSource DataSet. A parent row with no child rows adds no group, so
		/// an empty list has no groups; a DataSource that is not a DataSet leaves Groups empty.
		/// </summary>
		public override void DataBind() {
			_groups.Clear();

			DataSet data = DataSource as DataSet;
			if (data == null) {
				return;
			}

			DataTable children = data.Tables[DataChildMember];
			foreach (DataRow parent in data.Tables[DataParentMember].Rows) {
				GroupItem group = new GroupItem();
				group.GroupName = Convert.ToString(parent[DataParentGroupName]);

				string key = Convert.ToString(parent[DataParentRelation]);
				foreach (DataRow child in children.Rows) {
					if (Convert.ToString(child[DataChildRelation]) == key) {
						group.Items.Add(new ListItem(Convert.ToString(child[DataChildText]), Convert.ToString(child[DataChildValue])));
					}
				}

				if (group.Items.Count > 0) {
					_groups.Add(group);
				}
			}
		}

		/// <summary>
		/// The options live in Groups, not in Items, so the posted values are left to the form (Mono's
		/// ListBox throws on a posted value it holds no item for).
		/// </summary>
		protected override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection) {
			return false;
		}

		/// <summary>
		/// Writes one optgroup per group with its items as options inside the select element.
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer) {
			foreach (GroupItem group in _groups) {
				writer.WriteBeginTag("optgroup");
				writer.WriteAttribute("label", group.GroupName, true);
				writer.Write(HtmlTextWriter.TagRightChar);
				writer.WriteLine();

				foreach (ListItem item in group.Items) {
					writer.WriteBeginTag("option");
					if (item.Selected) {
						writer.WriteAttribute("selected", "selected");
					}
					writer.WriteAttribute("value", item.Value, true);
					writer.Write(HtmlTextWriter.TagRightChar);
					HttpUtility.HtmlEncode(item.Text, writer);
					writer.WriteEndTag("option");
					writer.WriteLine();
				}

				writer.WriteEndTag("optgroup");
				writer.WriteLine();
			}
		}
	}
}
