/*
 * A dropdown of factory sites for an organisation, read from UserDatabase as SITE_NAME text and
 * SITE_ID values. Both population paths query by the organisation held in the page mode's DbKeys.
 * PopulateNonKey keeps whatever the user had selected, while PopulateKey selects DbKeys.Factory.
 * The non-key path lets exceptions reach its caller; the key path swallows them.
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
    [DefaultProperty("Text"),
    ToolboxData("<{0}:BtDropDownFactory runat=server></{0}:BtDropDownFactory>")]
    public class BtDropDownFactory : BtDropDownList
    {
        public BtDropDownFactory() { }

        protected override void Render(HtmlTextWriter output)
        {
            Legend = LanguageLoader.Translate("Factory");
            base.Render(output);
        }

        public override void PopulateNonKey()
        {
            Utils.DebugTrace(Utils.Severity.Debug, "PopulateNonKey() factories");
            LoadFactoriesNonKey();
        }
        /// <summary>
        /// Has no try block, so a database or context failure propagates to whoever called
        /// PopulateNonKey.
        /// </summary>
        private void LoadFactoriesNonKey()
        {

            LoggedInDetails login = PageContext.CurrentLogin;
            int clientId = PageContext.Mode.DbKeys.Organisation;
            // Captured before Items.Clear, because clearing discards the current selection; "0" is
            // used when nothing was selected.
            string currentValue = (SelectedItem != null) ? SelectedItem.Value : "0";
            UserDatabase dbo = new UserDatabase();
            dbo.OpenDatabase();
            IDbTransaction idt = dbo.BeginTransaction();
            // The organisation filter comes from DbKeys.Organisation, not from this list's
            // selection.
            IDataReader list = dbo.GetFactoryList(login, clientId);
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
            // The select entry is added first so that restoring the earlier value can also land on
            // it.
            AddSelectEntry();
            TheSelectedValue = currentValue;
        }

        public override void PopulateKey()
        {
            PageCommon pc = PageContext;
            int KeyOrgId = PageContext.Mode.DbKeys.Organisation;
            // Both keys are read before the try, so a failure to reach the mode is not swallowed
            // by the empty catch below.
            int KeyManufId = PageContext.Mode.DbKeys.Factory;
            try
            {
                LoggedInDetails login = pc.CurrentLogin;
                UserDatabase dbo = new UserDatabase();
                dbo.OpenDatabase();
                IDbTransaction idt = dbo.BeginTransaction();
                IDataReader list = dbo.GetFactoryList(login, KeyOrgId);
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
                // Selects the factory stored in DbKeys.Factory. Any failure above falls into the
                // empty catch, leaving a partly filled list.
                TheSelectedValue = KeyManufId.ToString();

            }
            catch { }
        }
    }
}
