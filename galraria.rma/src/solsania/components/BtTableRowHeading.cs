namespace solsania.components
{
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
    using System.Web.UI.WebControls;


	/// <summary>
	///	Row heading types a heading for a row (name/value pair text area) on a PAD.
	/// </summary>
	[DefaultProperty("Text"), 
		ToolboxData("<{0}:BtTableRowHeading runat=server></{0}:BtTableRowHeading>")]
	public class BtTableRowHeading : BtTextBox
	{
		/// <summary>
        /// Renders a heading for a panel.
		/// </summary>
		protected override void Render(HtmlTextWriter output) 
        {
            // create a handler to do the rendering.
            BtRowFormatBaseClass f = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output,
                this.Legend, this);

            // Only the legend and this control go to the row formatter, so the heading's look
            // comes from the formatter and not from this class.
            f.BtSectionHeading(output);
        }
	}
}
