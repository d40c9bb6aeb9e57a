namespace solsania.components
{
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;


    /// <summary>
    ///	BtHeadingSubheading provides a subheading for a nominated object. It can
    ///	also be added to a set of columns, where more resources can be provided.
    /// </summary>
    [DefaultProperty("Text"), 
        ToolboxData("<{0}:BtTableRowSubHeading runat=server></{0}:BtTableRowSubHeading>")]
    public class BtTableRowSubHeading : BtTextBox
    {
        /// <summary>
        /// Renders a subheading for a nominated object.
        /// </summary>
        protected override void Render(HtmlTextWriter output) 
        {
            // create a handler to do the rendering.
            BtRowFormatBaseClass f = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output,
                this.Legend, this);

            // The legend goes to the row formatter, which draws it as a subheading and not as a
            // full section heading.
            f.BtSectionSubHeading(output);
        }
    }
}
