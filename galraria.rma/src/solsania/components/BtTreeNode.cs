/*
 * Base tree node for the configuration tree, holding a page context, a DatabaseKeys object, an
 * optional data reader to enumerate, and display helpers shared by the typed nodes. Subclasses
 * call one of the Init overloads to set keys, name and formatted text. They then override
 * PopulateNodes and ReleaseNodes, which do nothing here. Expanded state is kept in the session per
 * value path so that it lasts between requests.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web;

namespace solsania.components
{
    public class BtTreeNode : TreeNode
    {
        public BtTreeNode()
        {
        }
        public BtTreeNode(PageCommon _page)
        {
            _pageContext = _page;
        }
      
        public DatabaseKeys keys;
        private PageCommon _pageContext;
        private string instruction = "";
        private string name = "";
        /// <summary>
        /// When preset through TheData, the subclasses enumerate this reader instead of running
        /// their own query.
        /// </summary>
        private IDataReader sdr;

        public IDataReader TheData
        {
            set { sdr = value; }
            get { return sdr; }
        }
        public bool IsExpanded
        {
            get
            {
                bool exp = false;
                // The entry is keyed by value path, e.g. value path 5/12 reads session entry
                // Exp5/12, and no entry counts as collapsed; this needs a current HTTP request
                // with session state.
                if (HttpContext.Current.Session["Exp"+ValuePath] != null)
                {
                    exp = (bool)(HttpContext.Current.Session["Exp" + ValuePath]);
                }

                return exp;
            }
            set
            {
                HttpContext.Current.Session["Exp" + ValuePath] = value;
            }
        }
        public PageCommon PageContext
        {
            // a node built without its page (a service element's components) takes the page of the request
            get { return _pageContext ?? HttpContext.Current.Handler as PageCommon; }
            set { _pageContext = value; }
        }
        public DatabaseKeys Keys
        {
            // Stores a new DatabaseKeys built from the value rather than the caller's object; the
            // public keys field bypasses this.
            set { keys = new DatabaseKeys(value); }
            get { return keys; }
        }
        [Category("Appearance"), DefaultValue(""), Bindable(true)]
        public string Instruction
        {
            // The value is stored upper-cased, and a null value throws here.
            set { instruction = value.ToUpper(); }
            get { return instruction; }
        }
        [Category("Appearance"), Bindable(true), DefaultValue("")]
        public string Name
        {
            set { name = value; }
            get { return name; }
        }
 
        public virtual void PopulateNodes()
        {

        }
        public virtual void ReleaseNodes()
        {

        }

        protected void Init(PageCommon _pContext, DatabaseKeys _keys, string _name, string _type)
        {
            Keys = _keys;
            Name = _name;
            _pageContext = _pContext;
            Text = "&nbsp;" + ((Name != "") ? Name : "????");
        }
        protected void Init(PageCommon _pContext, DatabaseKeys _keys, string _status, string _name, string _type)
        {
            Keys = _keys;
            Name = _name;
            _pageContext = _pContext;
            Text = "&nbsp;" + ((Name != "") ? Name : "????");
            // Matching ignores case, and VALID is treated like ENABLED. For example, name North
            // with status disabled becomes a light-gray &nbsp;North followed by the translated
            // Disabled in small red brackets. Any other status keeps the plain text, and an empty
            // name shows as ????.
            switch (_status.ToUpper())
            {
                case "VALID":
                case "ENABLED":
                    Text = "<font color='black'>" + Text + "</font>&nbsp;<font color='green' size='1'>(" + LanguageLoader.Translate("Enabled") + ")</font>";
                    break;
                case "DISABLED":
                    Text = "<font color='lightgray'>" + Text + "</font>&nbsp;<font color='red' size='1'>(" + LanguageLoader.Translate("Disabled") + ")</font>";
                    break;
                case "DELETED":
                    Text = "<font color='red'>" + Text + "</font>&nbsp;<font color='gray' size='1'>(" + LanguageLoader.Translate("Deleted") + ")</font>";
                    break;
                default:
                    break;
            }
        }
        public BtTreeNode(DatabaseKeys _keys)
        {
            Keys = _keys;
        }
    }
}
