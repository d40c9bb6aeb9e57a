/*
 * A postback button whose label, visibility and enabled state follow the hosting PageCommon page's
 * mode and the button's Type. Render starts hidden and walks an if-else chain. The first branch
 * whose mode, Type and page permission all match sets the text and renders the button; that text
 * is usually a translated default unless DisplayText is set. If no branch matches, nothing is
 * written. OnClick drops repeat clicks on anti-bounce buttons using a session timestamp keyed by
 * the control ID. OnLoad can add client script that disables the button once it is pressed.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using galraria.rma;

namespace solsania.components
{
  //-------------------------------------------------------------------------------
  // <summary>
  //  Generic command button
  // </summary>
  //-------------------------------------------------------------------------------
  [ToolboxData("<{0}:BtCommandButton runat=server></{0}:BtCommandButton>")]
	[DefaultProperty("Text")]
	public class BtCommandButton:System.Web.UI.WebControls.Button
	{
    string type = "";
    string antiBounce = "NO";
    /// <summary>
    /// Read from the site parameter when each instance is constructed, defaulting to "FALSE".
    /// OnLoad turns the client-side disable on only for the exact value "TRUE".
    /// </summary>
    string disableWhenPressed = Utils.sParameter("DisableWhenPressed", "FALSE");

    /// <summary>
    /// Filled by the AntiBounce setter from the parsed value, or 2 when parsing fails.
    /// </summary>
    int antiBounceDelay = 0;
    string displayText = null;
    
    #region Event Handling Code
    // override onload event
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // attach and client-side disable attribute
    if(DisableWhenPressed == "TRUE")
    {
      // A disabled button is not submitted with the form, so the script calls the postback
      // reference itself after disabling the button. Without that call the click would never reach
      // the server.
      Attributes["onclick"] = "this.disabled=true; " + Page.GetPostBackEventReference(this) + ";";
    }

    }
    #endregion

    #region Properties
    [DefaultValue("")]
    [Bindable(true)]
    [Category("Appearance")]
    public PageMode UseMode
    {
      get
      {
        return PageContext.Mode;
      }
    }

    /// <summary>
    /// Requires the hosting page to derive from PageCommon. On any other page this cast throws
    /// InvalidCastException, and so does everything that uses UseMode or KeysSatisfied.
    /// </summary>
    public PageCommon PageContext
    {
      get
      {
        return (PageCommon) Page.Page;
      }
    }

    [Category("Appearance")]
    [DefaultValue("")]
    [Bindable(true)]
    public string Type
    {
      get
      {
        return type;
      }

      set
      {
        // Stored upper-cased, so markup may write Type="insert" and still match the "INSERT"
        // branch in Render.
        type = value.ToUpper();
      }
    }

    public string DisplayText
    {
      get
      {
        return displayText;
      }

      set
      {
        displayText = value;
      }

    }

    public string DisableWhenPressed
    {
      get
      {
        return disableWhenPressed;
      }

      set
      {
        disableWhenPressed = value.ToUpper();
      }
    }

    [DefaultValue("")]
    [Bindable(true)]
    [Category("Appearance")]
    public string AntiBounce
    {
      get
      {
        return antiBounce;
      }

      set
      {
        // Any value other than "NO" arms the click filter. A number such as "3" is parsed into
        // antiBounceDelay; anything else, for example "YES", falls back to 2.
        antiBounce = value.ToUpper();
        try
        {
          antiBounceDelay = Convert.ToInt32(antiBounce);
        }
        catch
        {
          antiBounceDelay = 2;
        }
      }
    }
    #endregion Properties

    protected override void OnClick(EventArgs e)
    {
      // A click is dropped when anti-bounce is on and the previous click stored for this control
      // ID is under four seconds old. For example, with two clicks three seconds apart only the
      // first reaches the click handlers.
      if(AntiBounce != "NO" && HttpContext.Current.Session[this.ID.ToString()] != null)
      {
        DateTime antiBounceInTime = (DateTime)HttpContext.Current.Session[this.ID.ToString()];
        if(DateTime.Now - antiBounceInTime < TimeSpan.FromSeconds(4))
        {
          return;
        }
      }

      // Every accepted click records its time, even with anti-bounce off. The key is the control
      // ID, so buttons with the same ID on different pages of one session share the entry.
      HttpContext.Current.Session[this.ID.ToString()] = DateTime.Now;
      
      base.OnClick(e);
    }

    protected override void Render(HtmlTextWriter output)
    {
      // An exception anywhere in the chain, such as the page cast failing, is swallowed, and the
      // button writes nothing more.
      try
      {
        // Starts hidden, so a Type and mode combination that matches no branch below renders
        // nothing.
        Visible = false;

        // Translating first means GENERAL, ADDCUSTOMER and POPUP buttons show their own Text
        // translated, while the other branches replace it.
        Text = LanguageLoader.Translate(Text);
             
        // Insert Mode

        if(UseMode.Mode == PageMode.PageModes.READ && Type == "INSERT" && UseMode.PageAllowsInsert)
        {        
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("Create");
          Visible = true;
          CssClass = "Button";
          base.Render(output);
        }
        // Update Mode
        
        else
          if(UseMode.Mode == PageMode.PageModes.READ && Type == "UPDATE" && UseMode.PageAllowsUpdate)
        {
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("Modify"); ;
          Visible = true;
          // The page's KeysSatisfied result decides whether record-bound buttons can be clicked.
          // Create, Cancel, popup and general buttons are not gated by it.
          Enabled = PageContext.KeysSatisfied();
          CssClass = "Button";
          base.Render(output);
        }
        // Updateconfirm Mode
        
        else
          if(UseMode.Mode == PageMode.PageModes.UPDATE && Type == "UPDATECONFIRM" && UseMode.PageAllowsUpdate)
        {
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("Apply"); ;
          Visible = true;
          Enabled = PageContext.KeysSatisfied();
          CssClass = "Button";
          base.Render(output);
        }
        // Insertconfirm Mode
        
        else
          if(UseMode.Mode == PageMode.PageModes.INSERT && Type == "INSERTCONFIRM" && UseMode.PageAllowsInsert)
        {
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("Apply"); ;
          Visible = true;
          Enabled = PageContext.KeysSatisfied();
          CssClass = "Button";
          base.Render(output);
        }
        //DeleteConfirm Mode
        
        else
          if(UseMode.Mode == PageMode.PageModes.DELETE && Type == "DELETECONFIRM" && UseMode.PageAllowsDelete)
        {
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("Delete"); ;
          Visible = true;
          Enabled = PageContext.KeysSatisfied();
          CssClass = "Button";
          base.Render(output);
        }	
        //Abort Mode
        
        else
          if(Type == "ABORT" && (UseMode.Mode == PageMode.PageModes.INSERT || UseMode.Mode == PageMode.PageModes.UPDATE ||  UseMode.Mode == PageMode.PageModes.DELETE))
        {
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("Cancel");
          Visible = true;
          CssClass = "Button";
          base.Render(output);
        }
        //Popup Mode
        
        else
          if(Type == "POPUP")
        {
          if(UseMode.Mode == PageMode.PageModes.READ && UseMode.PageAllowsUpdate)
          {
            Visible = true;
            Type = "button";
            CssClass = "Button";
            base.Render(output);
          }
        }	
        
        //General Mode
        
        else
          if(Type == "GENERAL" || Type =="")
        {
          Visible = true;
          CssClass = "Button";
          base.Render(output);
        }
        
        else
          if(Type == "ADDCUSTOMER")
        {
          Visible = true;
          CssClass = "Button";
          base.Render(output);
        }
        //Download
        
        else
          if(UseMode.Mode == PageMode.PageModes.READ && Type == "DOWNLOAD")
        {
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("Download");
          Visible = true;
          Enabled = PageContext.KeysSatisfied();
          CssClass = "Button";
          base.Render(output);
        }	
          else
            if(UseMode.Mode == PageMode.PageModes.READ && Type == "DOWNLOADLOG" && PageContext.CurrentLogin.AccessLevel.ToUpper() == "SYSADM")
          {
            Text = DisplayText != null? DisplayText : LanguageLoader.Translate("DownloadLog");
            Visible = true;
            Enabled = PageContext.KeysSatisfied();
            CssClass = "Button";
            base.Render(output);
          }	
        //Upload
        
        else
          if(UseMode.Mode == PageMode.PageModes.READ && Type == "UPLOAD")
        {
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("UploadTool"); ;
          Visible = true;
          Enabled = PageContext.KeysSatisfied();
          CssClass = "Button";
          base.Render(output);
        }		
        // DELETE MODE
        
        else
          if(UseMode.Mode == PageMode.PageModes.DELETE && Type =="DELETE")
        {
          Text = DisplayText != null? DisplayText : LanguageLoader.Translate("Delete/Restore");
          Visible = true;
          Enabled = PageContext.KeysSatisfied();
          CssClass = "Button";
          base.Render(output);
        }
        
      }//try
      catch
      {
      } 
    }//Render

  }//BtCommandButton 
}//solsania.components
