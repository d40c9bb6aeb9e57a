/*
 * A TreeView subclass that puts a translated header above the tree and fills or empties BtTreeNode
 * children as nodes open and close. Expanding a node marks it expanded and then asks it to
 * populate its children. Collapsing a node releases its children and clears the flag. Page context
 * and mode are read from the hosting page cast to PageCommon. The public keys field carries
 * database keys to derived lists.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.ComponentModel;
using solsania;
using CalsaVia.Interfaces;

namespace solsania.components 
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:BtListBaseClass runat=server></{0}:BtListBaseClass>")]
    public class BtListBaseClass : TreeView 
    {
		private TreeNodeCollection nodes;

		#region Attributes
		public string Header 
		{
			get { return header; }
			set { header = value; }
		}

		public DatabaseKeys Keys 
		{
			get { return keys; }
			set { keys = value; }
		}

		private string instruction = "";
		[
		DefaultValue(""), 
		Bindable(true), 
		Category("Appearance")
		]
		public string Instruction 
		{
			get { return instruction; }
			// The value is stored upper-cased, so callers can compare it against upper-case words
			// whatever case was set in markup. Assigning null throws here.
			set { instruction = value.ToUpper(); }
		}

		public PageMode UseMode 
		{
			get 
			{
				return PageContext.Mode;
			}
		}

        public PageCommon PageContext 
        {
            // The hosting page is cast to PageCommon, which throws InvalidCastException when the
            // page is any other type.
            get { return (PageCommon)this.Page.Page; }
        }

        public BtListBaseClass TheTree 
        {
            get { return this; }
        }
        /// <summary>
        /// This field is public and shared with derived lists. BtListContracts overwrites its
        /// Contract value for each row before it builds that row's node.
        /// </summary>
        public DatabaseKeys keys = new DatabaseKeys();

        public TreeNodeCollection TheNodes 
        {
            get 
            {
                // The control's own Nodes are returned until another collection has been assigned.
                if (nodes == null) 
                {
                    return TheTree.Nodes;
                }
                return nodes; 
            }
            set { nodes = value; }
        }

		private string header = "";
		#endregion

        protected virtual void Page_Init(object sender, System.EventArgs e) 
        {
            InitNodeTypes();
        }
        protected void InitNodeTypes() 
        {
        }

        protected override void OnInit(EventArgs e) 
        {
            base.OnInit(e);
        }

        protected override object SaveViewState() 
        {
            // The base state is wrapped in a one-element array. LoadViewState below expects
            // exactly this shape and unwraps index 0.
            object[] state = new object[1];
            state[0] = base.SaveViewState();
            return state;
        }
        protected override void LoadViewState(object savedState) 
        {
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);
        }

        protected override void Render(HtmlTextWriter output) 
		{
			// Only the header text goes through the translator. The class attribute is the fixed
			// word Header.
			string text = "<div class=\"" + "Header" + "\">" + LanguageLoader.Translate(this.Header) + "</div>";
            output.Write(text);
            base.Render(output);
        }
        protected override void OnTreeNodeCollapsed(TreeNodeEventArgs e) 
        {
            // The cast assumes every node in this tree is a BtTreeNode; a node of any other type
            // throws here.
            BtTreeNode node = (BtTreeNode)e.Node;
            base.OnTreeNodeCollapsed(e);
            // Children are released only after the base has raised the collapse event, so handlers
            // can still see them.
            node.ReleaseNodes();
            node.IsExpanded = false;
        }
        protected override void OnTreeNodeExpanded(TreeNodeEventArgs e) 
        {
            BtTreeNode node = (BtTreeNode)e.Node;
            base.OnTreeNodeExpanded(e);
            // The node is flagged expanded before PopulateNodes runs, so it already counts as
            // expanded while it fills its children.
            node.IsExpanded = true;
            node.PopulateNodes();
        }
        protected override void OnSelectedNodeChanged(EventArgs e) 
        {
            base.OnSelectedNodeChanged(e);
        }

    }
}
