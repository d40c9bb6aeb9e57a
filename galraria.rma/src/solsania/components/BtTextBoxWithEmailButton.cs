namespace solsania.components
{
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.ComponentModel;
    using CalsaVia;
    using galraria.rma;

    /// <summary> 
    ///	An extension of the BtTextBoxWithButtonBase that is hardcoded to send an email.
    /// </summary>
    [DefaultProperty("Text"), 
    ToolboxData("<{0}:BtTextBoxWithEmailButton runat=server></{0}:BtTextBoxWithEmailButton>")]    
    public class BtTextBoxWithEmailButton : BtTextBoxWithButtonBase
    {
        /// <summary>
        /// Render this control to the output parameter specified.
        /// </summary>
        /// <param name="output"> The HTML writer to write out to </param>
        protected override void Render(HtmlTextWriter output) 
        {            
            // These values overwrite anything set in markup every time the control renders.
            Url           = "";    
            // The box text is encoded because it goes inside a single-quoted script string as the
            // mailto address.
            OnClickCode ="window.open('mailto:" + HttpUtility.JavaScriptStringEncode(TheText) + "')";
            ButtonText = "send";
            ButtonWidth = "40";
            ButtonEnabled = TheText.Length > 6 ;
            
            base.Render(output);             
        }
    }
}
