/*
 * A dropdown holding exactly one option, the forum message id from DbKeys, used as both text and
 * value and selected. Render delegates to the base without setting a legend.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;


namespace solsania.components
{
    [DefaultProperty("Text"),
    ToolboxData("<{0}:BtDropDownForum runat=server></{0}:BtDropDownForum>")]
    public class BtDropDownForumMessage : BtDropDownList
    {
        public BtDropDownForumMessage() { }

        protected override void Render(HtmlTextWriter output)
        {
            base.Render(output);
        }
        public override void PopulateNonKey()
        {
        }
        public override void PopulateKey()
        {
            PageCommon pc = PageContext;
            // A string key, so it is used directly as both text and value.
            string forumMessageId = PageContext.Mode.DbKeys.ForumMessageId;

            try
            {
                Items.Clear();
                ListItem ei = new ListItem(forumMessageId, forumMessageId);
                Items.Add(ei);
                // If the id is null, calling ToString throws NullReferenceException, and the catch
                // logs it.
                TheSelectedValue = forumMessageId.ToString();
            }
            catch (System.Exception ex)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "---> " + ex.Message);
            }
        }
    }
}
