/*
 * Client-side HTML buttons that open pages from script instead of posting back. The base class
 * builds a URL from FileToLoad, Mode and QueryString. It sets an onclick that navigates the
 * detailFrame frame, but only when no onclick was set already. Subclasses fill in FileToLoad,
 * QueryString or their own onclick before calling the base Render. The profile button targets the
 * current login's user pane, and the popup button opens a window.open popup, optionally wrapped in
 * a legend table row. The float and help buttons preset the popup's target and size.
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
  //The BT HTML button base class
  [DefaultProperty("Text")]
  [ToolboxData("<{0}:BtHtmlButtonBaseClass runat=server></{0}:BtHtmlButtonBaseClass>")]
  public class BtHtmlButtonBaseClass : System.Web.UI.HtmlControls.HtmlInputButton
  {
    string fileToLoad = "";
    string querystring = "";
    string legend = "";
    string mode = "Read";

    [Category("Appearance")]
    [DefaultValue("")]
    [Bindable(true)]
    public string FileToLoad
    {
      get
      {
        return fileToLoad;
      }

      set
      {
        fileToLoad = value;
      }
    }

    [Bindable(true)]
    [DefaultValue("")]
    [Category("Appearance")]
    public string QueryString
    {
      get
      {
        return querystring;
      }

      set
      {
        querystring = value;
      }
    }

    [Category("Appearance")]
    [Bindable(true)]
    [DefaultValue("")]
    public string Mode
    {
      get
      {
        return mode;
      }

      set
      {
        mode = value;
      }
    
    }

    [Category("Appearance")]
    [Bindable(true)]
    [DefaultValue("")]
    public string Legend
    {
      get
      {
        return legend;
      }

      set
      {
        legend = LanguageLoader.Translate(value);
      }
    }

    public PageMode UseMode
    {
      get
      {
        return PageContext.Mode;
      }
    }

    public PageCommon PageContext
    {
      get
      {
        return (PageCommon) Page.Page;
      }
    }
  

   protected override void Render(System.Web.UI.HtmlTextWriter output)
  {
  	string url =  FileToLoad; 
  
    // Example: FileToLoad "list.aspx", Mode "Read" and QueryString "Id=4" give
    // "list.aspx?Mode=Read&Id=4", followed by whatever Utils.UrlTickArg appends.
    url +=  "?Mode=" +Mode +"&" + QueryString +Utils.UrlTickArg();
  
  // An onclick set in markup or by a subclass is kept. BtPopupButton depends on this, since it
  // sets its window.open script before calling this method.
  if(Attributes["OnClick"] == null  || Attributes["OnClick"] == "")
  {
    Attributes["OnClick"] = "MM_goToURL('parent.frames[\\'detailFrame\\']','"
    +url+"');"
    +"return document.MM_returnValue"; 
  }

  Attributes["Type"] ="button";
  Attributes["Class"] = "Button";

  // With an empty Legend the button keeps whatever Value it already had.
  if(Legend != "")
    Attributes["Value"] = LanguageLoader.Translate(Legend);
  
  
  
    
  base.Render(output);
  }
  }

  //The Update Profile PANE button
  [DefaultProperty("Text")]
  [ToolboxData("<{0}:BtHtmlUpdateProfileButton runat=server></{0}:BtHtmlUpdateProfileButton>")]
  public class BtHtmlUpdateProfileButton : BtHtmlButtonBaseClass
  {


   protected override void Render(System.Web.UI.HtmlTextWriter output)
	{
    LoggedInDetails lv = PageContext.CurrentLogin;
          		
    // FileToLoad and QueryString are overwritten on every render, so values given in markup have
    // no effect.
    FileToLoad = "../Configuration/viewUserPane.aspx";

  	// Example: ClientId 5, SiteId 7 and PersonId 9 with the default Read mode give
  	// "../Configuration/viewUserPane.aspx?Mode=Read&Organisation=5&Customer=7&Person=9" plus the
  	// tick argument.
  	QueryString =  "Organisation=" + lv.ClientId;
  	QueryString +=  "&Customer=" + lv.SiteId;
  	QueryString +=  "&Person=" + lv.PersonId;
  
			
	  base.Render(output);

	}
  }

  //POPUP BUTTON
  [DefaultProperty("Text"),
    ToolboxData("<{0}:BtPopupButton runat=server></{0}:BtPopupButton>")]
  public class BtPopupButton : BtHtmlButtonBaseClass
  {

    /// <summary>
    /// Popup sizes in pixels, kept as strings and inserted as-is into the window.open feature list.
    /// </summary>
    string popupHeight = "300";
    string popupWidth = "1000";
    string _withPanel = "TRUE";
    string _scrollbar = "FALSE";
    [Bindable(true), 
    Category("Appearance"), 
    DefaultValue("")]
    public string PopupHeight {
      get { return popupHeight; }
      set { popupHeight = value; }
    }

    [Bindable(true),
    DefaultValue(""),
    Category("Appearance")]
    public string PopupWidth {
      get { return popupWidth; }
      set { popupWidth = value; }
    }

    public string WithPanel {
     get { return _withPanel ; } 
      set { _withPanel = value.ToUpper(); }
       }

    [Category("Appearance"), 
    DefaultValue(""), 
    Bindable(true) ]
    public string Scrollbar {
      // Upper-cased on read, so "True" or "true" also turns scrollbars on.
      get { return _scrollbar.ToUpper() ; }
      set { _scrollbar = value; }
    }

    string _pageName = "Popup";
    [DefaultValue(""),
    Bindable(true),
    Category("Appearance")]
    public string PageName {
      get { return _pageName; }
      set { _pageName = value; }
    }

    protected override void Render(System.Web.UI.HtmlTextWriter output)
    {
     // The query string built from the page's current database keys is appended straight after
     // FileToLoad, with no separator added here.
     string stringToCall = PageContext.Mode.DbKeys.GenerateQueryString();


     // With WithPanel "FALSE" only the bare button is written. Any other value, the default "TRUE"
     // included, wraps the button in a table row with a translated legend cell, so that case must
     // sit inside a table.
     if(WithPanel == "FALSE")
     {
      // Example: FileToLoad "p.aspx" with the defaults gives
      // window.open('p.aspx<keys>','Popup','resizable=yes,width=1000,height=300');. Scrollbar
      // "TRUE" adds ",scrollbars=yes".
      this.Attributes["OnClick"] = "window.open('" 
        + FileToLoad 
        + stringToCall 
        + "','" + PageName + "','resizable=yes,width=" 
        + PopupWidth +",height=" + PopupHeight
        + (Scrollbar == "TRUE" ? ",scrollbars=yes" : "") 
        + "');";
        
      Attributes["Type"] ="button";
      Attributes["Class"] ="button";
    
      base.Render(output);
      return;
     
    }

    this.Attributes["OnClick"] = "window.open('" 
      + FileToLoad 
      + stringToCall 
      + "','" + PageName + "','resizable=yes,width=" 
      + PopupWidth +",height=" + PopupHeight
      + (Scrollbar == "TRUE" ? ",scrollbars=yes" : "") 
      + "');";

    Attributes["Type"] ="button";
    Attributes["Class"] ="button";

    output.Write("<tr>\n");
    output.Write("<td class=\"Legend\">" 
      + LanguageLoader.Translate(Legend) 
      + "</td>\n");
    output.Write("<td>");

    // now write the button


    base.Render(output);
    output.Write("</td>");
    output.Write("</tr>\n");
    output.Write("<td></td>\n");
  }
  }//BtPopupButton

  //POPUP Float button
  [DefaultProperty("Text"),
    ToolboxData("<{0}:BtPopupFloatPane runat=server></{0}:BtPopupFloatPane>")]
  public class BtPopupFloatPane : BtPopupButton
  {
    protected override void Render(System.Web.UI.HtmlTextWriter output)
    {
      // Offered only in READ mode; in other modes nothing is written.
      if(UseMode.Mode != PageMode.PageModes.READ) 
        return;
      
      FileToLoad = HttpContext.Current.Request.FilePath.ToString() + "?Mode=Read";
      
      // window.open with a name already in use reuses that window, so each ticket gets one
      // floating window. For example, CallId 42 targets "Ticket42".
      PageName = "Ticket" + UseMode.DbKeys.CallId.ToString();

      Scrollbar = "True";
      PopupHeight = "700";
      PopupWidth = "430";
      Legend = "Float";
      base.Render(output);
    }
  }

  
  //POPUP Help
  [DefaultProperty("Text"),
    ToolboxData("<{0}:BtPopupHelpButton runat=server></{0}:BtPopupHelpButton>")]
  public class BtPopupHelpButton : BtPopupButton
  {
		string _topic = "";
  	string _section = "";
    string _article = "";

		public string Topic{ get { return _topic; } set { _topic = value; } }
    public string Section{ get { return _section; }set { _section = value; } }
    public string Article{ get { return _article; }set { _article = value; } }

    protected override void Render(System.Web.UI.HtmlTextWriter output)
    {
      // The popup opens Frame.aspx under the site's htm subfolder, passing the help page's path as
      // its QS argument, sized 700 by 500.
      FileToLoad = Utils.RelativeSitePath + "/"+Utils.HtmSubSubfolder +"/Frame.aspx?QS="+Utils.RelativeSitePath+"/rma_htm/panes/btforum/helpPopup.aspx";
      
      PopupHeight = "500";
      PopupWidth = "700";
      Legend = "Help";
      base.Render(output);
    }
  }
} 
