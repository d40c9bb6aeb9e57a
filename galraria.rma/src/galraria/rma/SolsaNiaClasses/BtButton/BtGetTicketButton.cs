/*
 * A composite web control that renders a ticket-number text box and a get-ticket button inside one
 * outer tag named after its UniqueID. CreateChildControls adds the two public child fields, so
 * they must be assigned before child controls are created. It takes part in postback data
 * handling, but LoadPostData always reports a change and RaisePostDataChangedEvent does nothing.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace galraria.rma.SolsaNiaClasses.BtButton
{
	public class BtGetTicketButton: System.Web.UI.WebControls.WebControl, INamingContainer, IPostBackDataHandler  
	{
    public TextBox txtTicketNo;
    public Button btnGetTicket;

    public BtGetTicketButton()
    { 
    }

    


    protected override void OnInit(EventArgs e) 
    {
    }


    protected override void CreateChildControls() 
    {
      Controls.Add(txtTicketNo);
      Controls.Add(btnGetTicket);
    }

    protected override void OnPreRender(EventArgs e) 
    {
    } 

    protected override void Render(HtmlTextWriter output) 
    {
      // Adding the name before RenderBeginTag puts it on the outer element, so a posted field
      // keyed by UniqueID is routed to LoadPostData.
      output.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
      RenderBeginTag(output);

      txtTicketNo.RenderControl(output);
      btnGetTicket.RenderControl(output);

      RenderEndTag(output);
    }

    /// <summary>
    /// Hides Control.RenderControl rather than overriding it. Calls through a BtGetTicketButton
    /// reference go straight to Render; calls through a Control reference still use the base
    /// method.
    /// </summary>
    public void RenderControl(HtmlTextWriter output) 
    {   
      Render(output);
    }

    public void RaisePostDataChangedEvent() 
    {
    } 

    public bool LoadPostData(string postDataKey, NameValueCollection postCollection) 
    {
      // Returning true makes the framework call RaisePostDataChangedEvent on every postback that
      // carries this control's key.
      return (true);
    }

	}// BtGetTicketButton
}// galraria.rma.SolsaNiaClasses.BtButton
