/*
 * Fills a drop-down with supporting organisations for the organisation key in the page mode, using
 * SITE_NAME as the text and SITE_ID as the value, then calls AddSelectEntry. PopulateNonKey keeps
 * the user's current choice across the reload, while PopulateKey selects the supporting
 * organisation key from the page mode. Both follow the same order: open the database, begin a
 * transaction, read the list, close the reader, commit, close the database. PopulateKey swallows
 * any error.
 */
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
    /// <summary>
    /// Supporting organisation drop-down for the organisation key held in the page mode.
    /// </summary>
    [DefaultProperty("Text"),
    ToolboxData("<{0}:BtDropDownSupportingOrg runat=server></{0}:BtDropDownSupportingOrg>")]
    public class BtDropDownSupportingOrg : BtDropDownList
    {
        public BtDropDownSupportingOrg() { }


        /// <summary>
        /// The legend is set and translated on every render, so any Legend set earlier is replaced.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            Legend = LanguageLoader.Translate("Supporting Org");
            base.Render(output);
        }

        /// <summary>
        /// The inner braces form a plain block; this only calls LoadSupportingOrgsNonKey.
        /// </summary>
        public override void PopulateNonKey()
        {
            {
                LoadSupportingOrgsNonKey();
            }
        }

        private void LoadSupportingOrgsNonKey()
        {

            LoggedInDetails login = PageContext.CurrentLogin;
            int clientId = PageContext.Mode.DbKeys.Organisation;
            // Read before Items.Clear, which would lose the choice; with nothing selected "0" is
            // used.
            string currentValue = (SelectedItem != null) ? SelectedItem.Value : "0";
            UserDatabase dbo = new UserDatabase();
            dbo.OpenDatabase();
            IDbTransaction idt = dbo.BeginTransaction();
            // Nothing here catches errors; a failure goes to the caller with the database left
            // open.
            IDataReader list = dbo.GetSupportingOrgList(login, clientId);
            // The items are cleared only after the query returns, so a failing query leaves the
            // old items in place.
            Items.Clear();
            int x = 0;
            foreach (DbDataRecord record in (IEnumerable)list)
            {
                x++;
                ListItem si = new ListItem(record["SITE_NAME"].ToString(), record["SITE_ID"].ToString());
                Items.Add(si);
            }
            list.Close();
            idt.Commit();
            dbo.CloseDatabase();
            AddSelectEntry();
            // This restores the value read before the clear, for example "0" when nothing had been
            // selected.
            TheSelectedValue = currentValue;
        }

        public override void PopulateKey()
        {
            PageCommon pc = PageContext;
            int KeyOrgId = PageContext.Mode.DbKeys.Organisation;
            // PopulateKey selects the supporting organisation key instead of the current choice.
            int keySupportingOrgId = PageContext.Mode.DbKeys.SupportingOrg;
            try
            {
                LoggedInDetails login = pc.CurrentLogin;
                UserDatabase dbo = new UserDatabase();
                dbo.OpenDatabase();
                IDbTransaction idt = dbo.BeginTransaction();
                IDataReader list = dbo.GetSupportingOrgList(login, KeyOrgId);
                // If the query throws, the catch below leaves the previous items unchanged.
                Items.Clear();
                int x = 0;
                foreach (DbDataRecord record in (IEnumerable)list)
                {
                    x++;
                    ListItem si = new ListItem(record["SITE_NAME"].ToString(), record["SITE_ID"].ToString());
                    Items.Add(si);
                }
                list.Close();
                idt.Commit();
                dbo.CloseDatabase();
                AddSelectEntry();
                // The key is selected as text, for example a SupportingOrg key of 0 selects "0".
                TheSelectedValue = keySupportingOrgId.ToString();
            }
            catch { }
        }
    }
}
