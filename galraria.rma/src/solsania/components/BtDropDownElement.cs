/*
 * A dropdown of elements fetched from RmaDatabase for the logged-in user, with the element stored
 * in the page mode's DbKeys.Element preselected. The legend is forced to the translated "Element"
 * on every render. Only the key population path fills the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
    [DefaultProperty("Text"),
 ToolboxData("<{0}:BtDropDownElement runat=server></{0}:BtDropDownElement>")]
    public class BtDropDownElement : BtDropDownList
    {
        public BtDropDownElement() { }

        protected override void Render(HtmlTextWriter output)
        {
            Legend = LanguageLoader.Translate("Element");
            base.Render(output);
        }
        /// <summary>
        /// Non-key population leaves the list as it is.
        /// </summary>
        public override void PopulateNonKey()
        {
        }
        public override void PopulateKey()
        {
            PageCommon pc = PageContext;
            // Read before the try, so a failure to reach the page context or mode is not caught
            // here.
            int KeyElementId = PageContext.Mode.DbKeys.Element;
            try
            {
                LoggedInDetails login = pc.CurrentLogin;
                RmaDatabase dbo = new RmaDatabase();
                dbo.OpenDatabase();
                IDbTransaction idt = dbo.BeginTransaction();
                IDataReader list = dbo.GetElementList(login);
                Items.Clear();
                int x = 0;
                foreach (DbDataRecord record in (IEnumerable)list)
                {
                    x++;
                    // Each record becomes one option, with ELEMENT_NAME as the text and ELEMENT_ID
                    // as the value.
                    ListItem ei = new ListItem(record["ELEMENT_NAME"].ToString(), record["ELEMENT_ID"].ToString());
                    Items.Add(ei);
                }
                list.Close();
                idt.Commit();
                dbo.CloseDatabase();
                // The select entry is added after the database rows, and the stored key is applied
                // only once every option exists.
                AddSelectEntry();
                TheSelectedValue = KeyElementId.ToString();
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed, leaving whatever options were added before the
                // failure.
                Utils.DebugTrace(Utils.Severity.Critical, "---> " + ex.Message);
            }
        }
    }
}
