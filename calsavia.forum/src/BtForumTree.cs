/*
 * Builds a forum's message tree for a web page. BtForumTree loads the messages that pass its date
 * filter through ForumDatabase.GetMessages with no parent, adds one BtTreeNodeForumMessage per row
 * and ends the list with a BtTreeNodeNewTopic link. Each message node loads its replies the same
 * way: it passes its own identifier as the parent, inherits the filter date and recurses into
 * children that report themselves expanded. ForumId and ForumMessageId are kept on the hosting
 * page, not in the control.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;

using System.Web.UI.WebControls;

using CalsaVia.Interfaces;

using solsania.components;
using galraria.rma;


namespace calsavia.forum {
	public class BtForumTree : BtListBaseClass {

		public BtForumTree() : base() {
			InitNodeTypes();
		}

		/// <summary>
		/// Reads and writes the page's Mode.DbKeys, so the value is shared with anything else on
		/// the page that uses those keys. A page that is not a PageCommon throws an
		/// InvalidCastException here.
		/// </summary>
		public int ForumId {
			set {
				((PageCommon)this.Page).Mode.DbKeys.ForumId = value;
			}
			get {
				return ((PageCommon)this.Page).Mode.DbKeys.ForumId;
			}
		}
		public string ForumMessageId {
			set {
				((PageCommon)this.Page).Mode.DbKeys.ForumMessageId = value;
			}
			get {
				return ((PageCommon)this.Page).Mode.DbKeys.ForumMessageId;
			}
		}

		string dateFilter = null;
		/// <summary>
		/// SORT-QUARTER, SORT-MONTH and SORT-WEEK narrow the listing. Null or any other value uses
		/// DateTime.MinValue as the start date.
		/// </summary>
		public string DateFilter {
			get { return dateFilter; }
			set { dateFilter = value; }
		}

		protected override void CreateChildControls() {
			base.CreateChildControls ();
		}

		protected override void Render(HtmlTextWriter output) {
			base.Render(output);
		}


		/// <summary>
		/// Rebuilds the top-level nodes inside one transaction. Errors only go to debug output. The
		/// reader is closed and the transaction committed even after a caught error, so the tree
		/// keeps whatever nodes were added before the failure.
		/// </summary>
		public void PopulateNodes() {
			LoggedInDetails myDetails = base.PageContext.CurrentLogin;

			ForumDatabase db = new ForumDatabase();
			IDataReader rdr = null;

			db.OpenDatabase();
			IDbTransaction tran = db.BeginTransaction();

			TreeNodeCollection nodes = this.Nodes;
			try {

				DateTime startDate = DateTime.Now;

				// With SORT-WEEK the start date is seven days before now. With SORT-MONTH it is
				// one calendar month back, and with SORT-QUARTER three.
				switch (DateFilter) {
					case "SORT-QUARTER":
						startDate = startDate.AddMonths(-3);
						break;

					case "SORT-MONTH":
						startDate = startDate.AddMonths(-1);
						break;

					case "SORT-WEEK":
						startDate = startDate.AddDays(-7);
						break;
			
					default:
						startDate = DateTime.MinValue;
						break;
				}
	
				// Null message and parent identifiers put no parent restriction on the query. A
				// failed query returns a null reader; the loop below then throws, and the catch
				// logs it.
				rdr = db.GetMessages(myDetails, this.ForumId, null, null, startDate);
				nodes.Clear() ;

				// Each section node item in the top level list
				//
				foreach(DbDataRecord dr in rdr as System.Collections.IEnumerable) {
					BtTreeNodeForumMessage n = new BtTreeNodeForumMessage(base.PageContext, this.ForumId, dr["MESSAGE_IDENTIFIER"] as string, dr["SUBJECT"] as string, dr["AUTHOR"] as string, Convert.ToDateTime(dr["DATED"]), dr["TYPE"] as string );
					n.DateFilter = startDate;
					nodes.Add((TreeNode)n);

					// A child that reports itself expanded has its replies loaded now, so every
					// expanded branch is rebuilt in this one pass.
					if (n.IsExpanded)
						n.PopulateNodes();
				}


				// Added after the messages, so the create-new-topic link comes after them.
				BtTreeNodeNewTopic newTopic = new BtTreeNodeNewTopic(base.PageContext, this.ForumId);
				nodes.Add((TreeNode)newTopic);

			} catch (Exception e) {
				System.Diagnostics.Debug.WriteLine("BtForumTree::PopulateNodes()" + e.Message+")");

				System.Diagnostics.Debug.WriteLine(e.StackTrace.ToString());
			}

			if (rdr != null)
				rdr.Close();
			tran.Commit();
			db.CloseDatabase();
		}

	}



	public class BtTreeNodeForumMessage : BtTreeNode {

		int forumId;
		string messageId;
		string messageType;


		DateTime dateFilter;
		public DateTime DateFilter {
			get { return dateFilter; }
			set { dateFilter = value; }
		}

		public BtTreeNodeForumMessage(PageCommon _pContext, int _forumId, string _messageId, string subject, string _author, DateTime dated, string _type ) : base(_pContext) {
			try {
				forumId = _forumId;
				messageId = _messageId;
				messageType = _type;

				PageCommon p =_pContext;

				// HELP rows link to the help viewer and show only the encoded subject. Every other
				// type links to the message viewer.
				switch (_type) {
					case "HELP" :
					// for correct icon
						this.PopulateOnDemand = false;
						this.Target = "viewForumMessageFrame";
						this.NavigateUrl = "viewHelpMessage.aspx?Mode=Read&forumId="+forumId+"&forumMessageId="+messageId;
						this.Text = HttpUtility.HtmlEncode(subject);
					break;

					default :
					// expandable auto - so it looks like a message (no plus symbol)
						this.PopulateOnDemand = false;
						this.Target = "viewForumMessageFrame";
						this.NavigateUrl = "viewForumMessage.aspx?Mode=Read&forumId="+forumId+"&forumMessageId="+messageId;
						// An identifier without a dot, such as "12", shows the bold subject plus
						// the author and date. A dotted one, such as "12.3", shows only the author
						// and date. Subject and author are HTML-encoded because Text is written
						// out as markup.
						if (messageId.IndexOf('.') < 0)
							this.Text = "<b>"+(subject==null ? "No subject given" : HttpUtility.HtmlEncode(subject))+"</b><font color='red'> "+ HttpUtility.HtmlEncode(_author) + "</font> ("+ dated.ToString() +")";
						else
							this.Text = "<font color='red'>"+ HttpUtility.HtmlEncode(_author) + "</font> ("+ dated.ToString() +")";
					break;

				}

				SetIcon(false);
					
			} catch (Exception e) {
				Utils.DebugTrace(Utils.Severity.Error, "", "BtTreeNodeForumMessage " +e.Message);
			}
		}

		/// <summary>
		/// Changes only HELP nodes, after splitting the identifier on dots. One or two parts (for
		/// example "4" or "4.1") clear the link and use icon A when collapsed or B when expanded.
		/// Three or more parts ("4.1.2") turn on populate-on-demand and use icon C in both states.
		/// </summary>
		void SetIcon(bool Expand) {
			string[] msgId;
			if (Expand) {
				if (messageType=="HELP") {
					msgId = messageId.Split('.');
					switch (msgId.Length) {
						case 1: 
							this.NavigateUrl = null ;
							this.ImageUrl = Utils.SkinPathCommon + @"/icon_help/helpIconB.gif";
							break;
						case 2: 
							this.NavigateUrl = null ;
							this.ImageUrl = Utils.SkinPathCommon + @"/icon_help/helpIconB.gif";
							break;
						default: 
							this.PopulateOnDemand = true;
							this.ImageUrl = Utils.SkinPathCommon + @"/icon_help/helpIconC.gif"; 
							break;
					}
				}
			} else {
				if (messageType=="HELP") {
					msgId =messageId.Split('.');
					switch (msgId.Length) {
						case 1: 
							this.NavigateUrl = null ;
							this.ImageUrl = Utils.SkinPathCommon + @"/icon_help/helpIconA.gif"; 
							break;
						case 2: 
							this.NavigateUrl = null ;
							this.ImageUrl = Utils.SkinPathCommon + @"/icon_help/helpIconA.gif"; 
							break;
						default: 
							this.PopulateOnDemand = true;
							this.ImageUrl = Utils.SkinPathCommon + @"/icon_help/helpIconC.gif"; 
							break;
					}
				}
			}
		}



		/// <summary>
		/// Loads this message's replies by passing its identifier as the parent. On success it
		/// marks the node expanded and sets the expanded icon. On any error it only closes the
		/// database, so the node stays collapsed.
		/// </summary>
		public override void PopulateNodes() {

			TreeNodeCollection nodes = this.ChildNodes;
	
			// Connect to the Database proper
			//
			ForumDatabase db = new ForumDatabase();
			db.OpenDatabase();

			IDataReader rdr = null;
			IDbTransaction tran = null;
			try {
				rdr = db.GetMessages(base.PageContext.CurrentLogin, this.forumId, null, this.messageId, this.DateFilter);

				nodes.Clear () ;
				tran = db.BeginTransaction();
				rdr = db.GetMessages(base.PageContext.CurrentLogin, this.forumId, null, this.messageId, this.DateFilter);
				
				foreach(DbDataRecord dr in rdr as System.Collections.IEnumerable) {
					BtTreeNodeForumMessage n = new BtTreeNodeForumMessage(base.PageContext, this.forumId, dr["MESSAGE_IDENTIFIER"] as string, dr["SUBJECT"] as string, dr["AUTHOR"] as string, Convert.ToDateTime(dr["DATED"]), dr["TYPE"] as string);
					n.DateFilter = this.DateFilter;
					nodes.Add((TreeNode)n);
					if (n.IsExpanded)
						n.PopulateNodes();
				}
				rdr.Close();
				tran.Commit();
				
				db.CloseDatabase();
				this.Expanded = true;
				SetIcon(true);

			} catch {
				db.CloseDatabase();
			}
		}


		/// <summary>
		/// Collapses the node and restores the collapsed icon. The child nodes already added stay
		/// in place.
		/// </summary>
		public override void ReleaseNodes() {
			try {
				this.Expanded = false;
				SetIcon(false);
			} catch (Exception e) {
				Utils.DebugTrace(Utils.Severity.Error, "", "BtTreeNodeForumMessage.ReleaseNodes " +e.Message);
			}
		}
	}



	public class BtTreeNodeNewTopic : BtTreeNode {
		/// <summary>
		/// Opens the message page in Insert mode for this forum with an empty message identifier,
		/// in the same frame as the message links.
		/// </summary>
		public BtTreeNodeNewTopic(PageCommon _pageContext, int forumId) {
			Debug.WriteLine("BtTreeNodeNewTopic::BtTreeNodeNewTopic()");

			pageContext = _pageContext;
			this.Target = "viewForumMessageFrame";
			this.NavigateUrl = "viewForumMessage.aspx?Mode=Insert&forumId=" + forumId + "&forumMessageId=";
			this.Text = " + create new topic";
		}
		PageCommon pageContext;
	}



}
