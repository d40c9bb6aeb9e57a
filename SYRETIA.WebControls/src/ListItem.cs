/*
 * Holds a list entry's text, value and selected flag, and supports markup parsing and view state.
 * Parsing copies the fields from a parsed child ListItem. View state saves all three fields in one
 * Triplet and restores them by position, so the save and load orders must match.
 */
namespace SYRETIA.WebControls {
	using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;

	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class ListItem : IParserAccessor, IStateManager {
		[DefaultValue("Text")]
		string _text;
		string _value;
		bool _selected;
		/// <summary>
		/// Starts true, so the item reports tracking from construction.
		/// </summary>
		bool _isTrackingViewState = true;
		public ListItem() {
			Text = string.Empty;
			Value = string.Empty;
			Selected = false;
		}

		/// <summary>
		/// Uses the text as the value too: new ListItem("A") gives Text and Value both "A".
		/// </summary>
		public ListItem(string itemText) {
			Text =  itemText;
			Value = itemText;
			Selected = false;
		}

        public ListItem(string itemText, string itemValue) {
			Text = itemText;
            Value = itemValue;
            Selected = false;
		}

		public ListItem(string itemText, string itemValue, bool itemSelected) {
			Text = itemText;
			Value = itemValue;
			Selected = itemSelected;
		}

		///
		/// Called after the object has been parsed but before it is added to 
		/// the collection.
		///
		public void AddParsedSubObject(object obj) {
			// Other child objects, such as literal text, are ignored.
			if (obj is ListItem) {
				Text = ((ListItem)obj).Text;
				Value = ((ListItem)obj).Value;
				Selected = ((ListItem)obj).Selected;
			}			
		}

		public string Text {
			get { return _text; }
			set { _text = value; }
		}

		public string Value {
			get { return _value; }
			set { _value = value; }
		}

		public bool Selected {
			get { return _selected; }
			set { _selected = value; }
		}


		#region IStateManager Members

		object IStateManager.SaveViewState() {
			return new Triplet(Text, Value, Selected);
		}

		void IStateManager.LoadViewState(object savedState) {
			// A null state keeps the current fields; the casts throw if the Triplet holds other
			// types.
			if (savedState != null) {
				Triplet t = (Triplet)savedState;
				Text = (string)t.First;
				Value = (string)t.Second;
				Selected = (bool)t.Third;
			}
		}

		bool IStateManager.IsTrackingViewState {
			get { return _isTrackingViewState;}
		}

		void IStateManager.TrackViewState() {
			_isTrackingViewState = true;
		}
		#endregion
	}
}
