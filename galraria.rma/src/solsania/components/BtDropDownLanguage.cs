/*
 * A language selector built on BtDropDownGeneric. OnInit names LanguageOptions.xml as its XML
 * source. PopulateKey instead adds a fixed list: Default (value "default") followed by English,
 * German and French with their two-letter codes, and then the select entry. The control is always
 * drawn as non-key and uses a translated "Language" legend unless one was set.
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
    ToolboxData("<{0}:BtDropDownLanguage runat=server></{0}:BtDropDownLanguage>")]
    public class BtDropDownLanguage : BtDropDownGeneric
    {
        public BtDropDownLanguage() { }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Assigned after base.OnInit, so the base class's own initialisation runs before the
            // file name is known.
            XmlDataSource = "LanguageOptions.xml";
        }

        protected override void Render(HtmlTextWriter output)
        {
            Key = "No";
            if (Legend == "")
            {
                Legend = LanguageLoader.Translate("Language");
            }
            base.Render(output);
        }

        public override void PopulateNonKey()
        {
        }

        public override void PopulateKey()
        {
            try
            {
                Items.Clear();

                // Entry for default statement
                ListItem ls = new ListItem("Default", "default");
                Items.Add(ls);

                // English (UK)
                ls = new ListItem("English (UK)", "en");
                Items.Add(ls);

                // German
                ls = new ListItem("Deutsch", "de");
                Items.Add(ls);

                ls = new ListItem("Français", "fr");
                Items.Add(ls);


                // The select entry is added last, after the fixed languages.
                AddSelectEntry();
            }
            catch (System.Exception ex)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "---> " + ex.Message);
            }
        }
    }
}
