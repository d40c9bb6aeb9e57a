namespace solsania.components
{
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
    using System.Web.UI.WebControls;


	/// <summary>
	///	BtSpacerRow provides a spacer row to seperate rows on a PAD. As opposed to normal
	///	spacer rows, it will include a heading as for a heading row.
	/// </summary>
	[DefaultProperty("Text"), 
		ToolboxData("<{0}:BtTableRowSpacer runat=server></{0}:BtTableRowSpacer>")]
	public class BtTableRowSpacer : BtTextBox
	{
		/// <summary>
		/// Renders a spacer for a nominated object.
		/// </summary>
		protected override void Render(HtmlTextWriter output) 
        {
            // create a handler to do the rendering.
            BtRowFormatBaseClass f = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output,
                this.Legend, this);

            // This draws a separator that still carries the legend, unlike a plain spacer row.
            f.BtSectionSeparator(output);
        }

    
	}
}
