/*
 * A dropdown of service elements for the organisation in DbKeys.Organisation, read from
 * UserDatabase. The list is left empty when that key is not positive, for example after the
 * organisation list reset it to 0. The select entry is always added. The previous selected text is
 * saved in ViewState under ID+"PREV" so that a changed choice on postback resets the selection to
 * "0". Otherwise DbKeys.ServElem is selected.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
    [DefaultProperty("Text"),
    ToolboxData("<{0}:BtDropDownServElem runat=server></{0}:BtDropDownServElem>")]
    public class BtDropDownServElem : BtDropDownList
    {
        public BtDropDownServElem() { }

        protected override void Render(HtmlTextWriter output)
        {
            Legend = LanguageLoader.Translate("ServElem");
            base.Render(output);
        }

        public override void PopulateNonKey()
        {
            // Dispatches only for PCDETAILS; a null Instruction throws here, outside any try.
            switch (Instruction.ToUpper())
            {
                case "PCDETAILS":
                    LoadServElemsNonKey();
                    break;
                default:
                    break;
            }
        }

        private void LoadServElemsNonKey()
        {

        }

        public override void PopulateKey()
        {
            try
            {
                PageCommon pc = PageContext;
                LoggedInDetails login = pc.CurrentLogin;
                int KeyOrgId = PageContext.Mode.DbKeys.Organisation;
                int KeyCustomerId = PageContext.Mode.DbKeys.Customer;
                int KeyServelemId = PageContext.Mode.DbKeys.ServElem;

                // Queries only for a positive organisation key; 0, set when the organisation
                // choice changed, gives a list holding just the select entry.
                if (KeyOrgId > 0)
                {
                    Items.Clear();
                    UserDatabase dbo = new UserDatabase();
                    dbo.OpenDatabase();
                    IDbTransaction idt = dbo.BeginTransaction();
                    IDataReader list = dbo.GetServElemsList(login, KeyOrgId);
                    int x = 0;
                    foreach (DbDataRecord record in (IEnumerable)list)
                    {
                        x++;
                        // Each record becomes one option, with SERVICE_ELEMENT_NAME as the text
                        // and SERVICE_ELEMENT_ID as the value.
                        ListItem ei = new ListItem(record["SERVICE_ELEMENT_NAME"].ToString(), record["SERVICE_ELEMENT_ID"].ToString());
                        Items.Add(ei);
                    }
                    list.Close();
                    idt.Commit();
                    dbo.CloseDatabase();
                }
                else
                {
                    Items.Clear();
                }
                AddSelectEntry();
                {
                    string viewstatename = (string)ViewState[ID + "PREV"];
                    // On postback, if the text saved last time was "X" and the selection now reads
                    // "Y", the selection is reset to "0". On first load, or when the text is
                    // unchanged, the stored service element key is selected.
                    if (Page.IsPostBack == true && viewstatename != SelectedItem.ToString())
                    {
                        TheSelectedValue = "0";
                    }
                    else
                    {
                        TheSelectedValue = KeyServelemId.ToString();
                    }
                    // Saved for the next postback's comparison; a null SelectedItem throws here
                    // and is logged by the catch.
                    ViewState[ID + "PREV"] = SelectedItem.ToString();
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed, leaving the list as far as it got.
                Utils.DebugTrace(Utils.Severity.Critical, "BtDropDownServElem.PopulateKey() ERROR - " + ex.Message);
            }
        }
    }
}
