/*
 * A dropdown filled from Forums.xml in the configured path, reading rows of its "domain" table
 * with "label" as text and "value" as value. The forum stored in DbKeys.ForumId is preselected.
 * Any failure, including a malformed file, is swallowed and leaves the list empty.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;


namespace solsania.components
{
    [DefaultProperty("Text"),
    ToolboxData("<{0}:BtDropDownForum runat=server></{0}:BtDropDownForum>")]
    public class BtDropDownForum : BtDropDownList
    {
        public BtDropDownForum() { }

        protected override void Render(HtmlTextWriter output)
        {
            Legend = LanguageLoader.Translate("Forum");
            base.Render(output);
        }



        public override void PopulateNonKey()
        {
        }
        public override void PopulateKey()
        {
            PageCommon pc = PageContext;
            int KeyElementId = PageContext.Mode.DbKeys.Element;

            try
            {
                int KeyForumid = PageContext.Mode.DbKeys.ForumId;
                // Cleared before reading the file, so an error while loading leaves the list empty
                // rather than stale.
                Items.Clear();

                string pth = Utils.ConfigPath + "/Forums.xml";
                DataSet ds = new DataSet();
                ds.ReadXml(pth);
                if (ds.HasErrors)
                {
                    // Raised only to reach the empty catch below, so the message itself is never
                    // shown or logged.
                    throw (new Exception("The Xml file " + pth + " has errors"));
                }

                DataView dv = new DataView(ds.Tables["domain"]);
                DataSource = dv;
                DataTextField = "label";
                DataValueField = "value";
                DataBind();
                // Applied after DataBind, because binding replaces the options that the selection
                // must match.
                TheSelectedValue = KeyForumid.ToString();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
