/*
 * A dropdown of product codes for the element in DbKeys.Element, read from RmaDatabase, with
 * DbKeys.ProductCode preselected. Each option's text joins ELEMENT_NAME, a dash, PRODUCT_CODE, a
 * space and MANUF_CODE. For example, element "E1", code "100" and maker code "M9" give "E1-100
 * M9", with PRODUCTCODE_ID as the value. The legend is forced to the translated "Product Code" on
 * every render.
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
    ToolboxData("<{0}:BtDropDownProductCode runat=server></{0}:BtDropDownProductCode>")]
    public class BtDropDownProductCode : BtDropDownList
    {
        public BtDropDownProductCode() { }

        protected override void Render(HtmlTextWriter output)
        {
            Legend = LanguageLoader.Translate("Product Code");
            base.Render(output);
        }

        public override void PopulateNonKey()
        {
        }

        public override void PopulateKey()
        {
            PageCommon pc = PageContext;
            int KeyElementId = PageContext.Mode.DbKeys.Element;
            // Both keys are read before the try, so failures in reaching the page mode are not
            // caught here.
            int KeyProductCodeId = PageContext.Mode.DbKeys.ProductCode;

            try
            {
                LoggedInDetails login = pc.CurrentLogin;
                RmaDatabase dbo = new RmaDatabase();
                dbo.OpenDatabase();
                IDbTransaction idt = dbo.BeginTransaction();
                // The query is limited to the element stored in the page mode, not one picked in
                // this control.
                IDataReader list = dbo.GetProductCodeList(login, KeyElementId);
                Items.Clear();
                int x = 0;
                foreach (DbDataRecord record in (IEnumerable)list)
                {
                    x++;
                    ListItem pc2 = new ListItem(
                        record["ELEMENT_NAME"].ToString() + "-" + record["PRODUCT_CODE"].ToString() + " " + record["MANUF_CODE"].ToString()
                        , record["PRODUCTCODE_ID"].ToString());
                    // Adds a "color" attribute with value red to every option.
                    pc2.Attributes.Add("color", "red");
                    Items.Add(pc2);
                }
                list.Close();
                idt.Commit();
                dbo.CloseDatabase();
                // The select entry is added after all product rows and before the stored key is
                // selected.
                AddSelectEntry();
                TheSelectedValue = KeyProductCodeId.ToString();
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed, leaving any options added before the failure.
                Utils.DebugTrace(Utils.Severity.Critical, "---> " + ex.Message);
            }
        }
    }
}
