namespace solsania.components
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.ComponentModel;
    using CalsaVia;
    using galraria.rma;

    /// <summary> 
    ///	An extension of the BtTextBoxWithButtonBase that will automatically create a popup window based on ButtonText and embed a frame with the Url
    /// </summary>
    [DefaultProperty("Text"), 
    ToolboxData("<{0}:BtTextBox runat=server></{0}:BtTextBox>")]    
    public class BtTextBoxWithButton : BtTextBoxWithButtonBase
    {
        /// <summary>
        /// Render this control to the output parameter specified.
        /// </summary>
        /// <param name="output"> The HTML writer to write out to </param>
        protected override void Render(HtmlTextWriter output) 
        {
            // Each "{0}" in Url is replaced by the box text. This must come before the frame
            // prefix is added.
            Url = Url.Replace("{0}", HttpUtility.UrlEncode(TheText));
            // Rendering rewrites Url in place, so rendering the same instance twice would prefix
            // it twice.
            Url = Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/Frame.aspx?QS=" + Url;
            // The URL is JavaScript-string encoded because it is placed inside a single-quoted
            // window.open argument.
            OnClickCode ="window.open('" + HttpUtility.JavaScriptStringEncode(Url) + "','pop','resizable=yes,width=" + PopupWidth + ",height=" + PopupHeight + "');";
            
            base.Render(output);             
        }
    }
}
