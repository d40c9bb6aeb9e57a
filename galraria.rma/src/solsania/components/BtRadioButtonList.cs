/*
 * A radio-button list that draws itself as one labelled form row and can fill its items from an
 * XML file in the config folder. Setting XmlDataSource loads the file's "domain" table into a
 * DataView; OnInit then filters its rows by the user's access level and an optional qualifier, and
 * binds them. OnPreRender replaces item texts with translations keyed on the file name and item
 * value, then applies TheSelectedValue. Render hides the list, shows it as read-only text, or
 * draws the inputs inside a BtRowFormatBaseClass row. Which one depends on the page mode and the
 * VisibleRegardless and ShowAsTextInReadMode switches.
 */
using System;
using System.IO;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using galraria.rma;



namespace solsania.components
{
  /// The BT RadioButtonList control.  
  [DefaultProperty("Text")]
  [ToolboxData("<{0}:BtRadioButtonList runat=server></{0}:BtRadioButtonList>")]
  public class BtRadioButtonList : System.Web.UI.WebControls.RadioButtonList
  {


    string panelItemType = "";
    
    string legend;
    string _messageCode="";
    /// <summary>
    /// The value to select. It is applied to SelectedValue only in OnPreRender, after the items
    /// have been bound.
    /// </summary>
    string _selectedValue = "";
    string _visibleRegardless = "";
    string _enableRegardless = "";
    string _showAsTextInReadMode = "FALSE";
    /// <summary>
    /// DataView over the XML file's "domain" table; its RowFilter is set in OnInit.
    /// </summary>
    DataView xmlDataSource = null;
    string xmlDataSourceFile = null;
    string qualifier = null;

    public string HelpText = "";

    public string TheSelectedValue
    {
      get
      {
        return _selectedValue;
      }

      set
      {
        _selectedValue = value;
      }
    }

    [DefaultValue(""),
    Bindable(true),
    Category("Appearance")]
    public string MessageCode
    {
      get
      {
        return  _messageCode;
      }
      set
      {
        _messageCode= value.ToLower();
      }
    }


    [Category("Appearance"),
    DefaultValue(""),
    Bindable(true)]
    public string PanelItemType
    {
      get
      {
        return panelItemType;
      }
      set
      {
        panelItemType = value;
      }
    }


    [Bindable(true),
    DefaultValue(""),
    Category("Appearance")]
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

    [DefaultValue(""),
    Bindable(true),
    Category("Appearance")]
    public string ShowAsTextInReadMode
    {
      get
      {
        return _showAsTextInReadMode;
      }
      set
      {
        _showAsTextInReadMode = value.ToUpper();
      }
    }

    [DefaultValue(""),
    Category("Appearance"),
    Bindable(true)]
    public string VisibleRegardless
    {
      get
      {
        return _visibleRegardless;
      }
      set
      {
        _visibleRegardless= value.ToUpper();
      }
    }

    [Category("Appearance"),
    DefaultValue(""),
    Bindable(true)]
    public string EnableRegardless
    {
      get
      {
        return _enableRegardless;
      }
      set
      {
        _enableRegardless= value.ToUpper();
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

    public string Qualifier{
      get {
        return qualifier; 
      }
      set {
        qualifier = value; 
      }
    }

    public string XmlDataSource{
      get{
        return xmlDataSourceFile;
      }
      set{

        // Only the suffix is checked, and case-sensitively, so "list.XML" is rejected.
        if(value.EndsWith(".xml") == false)
           throw new Exception("File must be an xml file (ends with .xml)");

        string folder = Utils.ConfigPath;
        
        // Makes sure a separator sits between folder and file; for example, a config path "C:\cfg"
        // and "status.xml" read "C:\cfg\status.xml" on Windows.
        if(folder.EndsWith(Convert.ToString(Path.DirectorySeparatorChar)) == false)
          folder += Path.DirectorySeparatorChar;    
        

        DataSet  ds = new DataSet();
        
        try
        {


        //Remember the file name
        xmlDataSourceFile = value;

          ds.ReadXml( folder + xmlDataSourceFile);

          if(ds.HasErrors)
          {
            throw new Exception("The Xml file " + folder + xmlDataSourceFile + " has errors");
          }

          // The file needs a "domain" table with label and value columns for the bindings below.
          // The OnInit filter also reads its authority and qualifier columns.
          xmlDataSource =	new DataView(ds.Tables["domain"]);
      
        }
        catch(Exception )
        {
          // On any failure both fields are reset before the exception is rethrown, so the control
          // never keeps a half-loaded source.
          xmlDataSourceFile = null;  //Failed :(
          xmlDataSource = null;
          throw;
        }

        base.DataSource=xmlDataSource;
        base.DataTextField = "label";
        base.DataValueField = "value";

      }

    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      foreach(ListItem li in Items)
      {
        // Runs after base.OnPreRender, on the items already filled by binding.
        li.Text = TranslateLegend(li.Value,li.Text);
      }

      // Assigning a value that is not among the items throws. The error is logged and the
      // selection is left as it was.
      if(TheSelectedValue != null && TheSelectedValue != "")
        try
        {
          SelectedValue = TheSelectedValue;
        }
        catch
        {
          Utils.DebugTrace(Utils.Severity.Error, "ERROR unable to assign [" + TheSelectedValue +"] to " + this.ID);
        }
    }

    protected string TranslateLegend(string itemValue, string itemLabel)
    {
      try
      {
        // Example: file "status.xml" and item value "2" look up the key "status-2". If Translate
        // returns the key itself or an empty string, the original label is kept. Without an XML
        // source the null file name throws, and the label is returned as well.
        string xx = xmlDataSourceFile.Replace(".xml", "") +  "-" + itemValue;
        string s = LanguageLoader.Translate(xx);
        if(s == xx || s == "" )
          s = itemLabel; 

        return s;
      }
      catch
      {

        return itemLabel;
      }
    }

    public override object DataSource{
      get{

        // Both fields are cleared together on failure and on plain assignment, so the XML view is
        // returned only while an XML source is loaded.
        if(xmlDataSourceFile != null && xmlDataSource != null)
        return xmlDataSource;

        return base.DataSource;

      }
      set{

        // Assigning an ordinary data source drops any XML source, so the getter stops returning
        // it.
        base.DataSource=value;
        xmlDataSource = null;
        xmlDataSourceFile = null;
      }
    }

    protected override void OnInit(EventArgs e)
    {
      // Any exception here is swallowed, leaving the list unbound with no log entry.
      try
      {
        // Acts only when XmlDataSource was set before Init, as declarative attributes are.
        if(xmlDataSource != null)
        {
          base.DataSource = xmlDataSource;

          base.DataTextField = "label";
          base.DataValueField = "value";

          string rowFilter = "";
          // Rows with an empty authority are shown to everyone; otherwise the authority must
          // contain the user's access level. For example, "SYSADM" gives IIF( authority = '',
          // true, ( authority ) LIKE '*SYSADM*' ). Without a login in the session, the level
          // "NOLOGIN" is used.
          if(HttpContext.Current.Session["LoggedInDetails"] != null) 
            rowFilter = string.Format("IIF( authority = '', true,  ( authority ) LIKE '*{0}*' )", (HttpContext.Current.Session["LoggedInDetails"] as LoggedInDetails).AccessLevel);
          else
            rowFilter = string.Format("IIF( authority = '', true,  ( authority ) LIKE '*{0}*' )", "NOLOGIN");

          if(qualifier != null)
          {
            // The qualifier narrows the rows the same way, and rows with an empty qualifier always
            // pass.
            rowFilter += string.Format(" AND IIF( qualifier = '', true, ( qualifier ) LIKE '*{0}*' )", qualifier);
          }

          this.xmlDataSource.RowFilter = rowFilter;

          base.DataBind();
        }

      }
      catch
      {
      }
    }
    
    /// <summary>
    /// Replaces Control.DataBind. It fills Items through OnDataBinding, then discards child
    /// controls and their view state and marks the children as created, without data-binding any
    /// child control.
    /// </summary>
    public override void DataBind()
    {
      base.OnDataBinding(EventArgs.Empty);
      this.Controls.Clear();
      if(base.HasChildViewState)
        this.ClearChildViewState();
      
      this.ChildControlsCreated = true;
      
      if(!this.IsTrackingViewState)
        this.TrackViewState();
    }

    protected override void Render(System.Web.UI.HtmlTextWriter output)
    {
      // it is the page's resposibility to drawcontrols, and especially since the page knows what is readonly and what isn't
      // eg they could be for a diferent page mode
      if(!UseMode.IsVisible(this) && VisibleRegardless != "TRUE")
      {
        return;
      }
      
      // set the default value since we are the first time in
      if(Page.IsPostBack == false && UseMode.Mode == PageMode.PageModes.INSERT && (TheSelectedValue == null || TheSelectedValue == ""))
      {
        // On the first load of an insert page with no preset value, the first item is preselected.
        this.SelectedIndex = 0;
      }
      
      // show as text treatment

      if(ShowAsTextInReadMode == "TRUE" && UseMode.IsPageRead)  //If we want to translate the text, and it is read only....
      {     
        BtValidator btValidator=new BtValidator(MessageCode);
        BtRowFormatBaseClass btRowFormat =BtRowFormatBaseClass.NewBtRowFormatBaseClass
          (
          output,
          PanelItemType,
          btValidator,
          Legend,
          "",
          LanguageLoader.Translate(HelpText),
          this
          );
        // send the rowheight across
        btRowFormat.Height=20;
      
        // open up the row
        btRowFormat.RenderRowTop(output);	

        // write the string
     
        output.Write(RenderAsTextString());

        // close the row
        btRowFormat.RenderRowBottom(output);

        // don't draw the inputs if it is read mode  
        return;
      }
      
      // set the initial values
      BtValidator theValidator=new BtValidator(MessageCode);
    
      // check if we are read only
      // set enabled before rendering the row if read only.

      // disable if just a read page and this item is inactive or it is regardless disabled
      Enabled=!UseMode.IsReadOnly && Enabled;
      
      // By this point Enabled has been cleared on read-only pages; a control already disabled
      // stays disabled.
      BtRowFormatBaseClass rfc = BtRowFormatBaseClass.NewBtRowFormatBaseClass
        (
        output,
        PanelItemType,
        theValidator,
        Legend,
        "",
        LanguageLoader.Translate(HelpText),
        this
        );
      
      // send the rowheight across
      rfc.Height=20;

      // RenderRowTop and RenderRowBottom frame the radio inputs with the row's legend, translated
      // help text and validator.
      rfc.RenderRowTop(output);	
     
      base.Render(output);

      rfc.RenderRowBottom(output);
    }

    //-----------------------
    // Render as text string
    //-----------------------
    string RenderAsTextString()
    {
      // Selected texts are joined with commas; for example, one selected item "Open" gives "Open",
      // and no selection gives "None selected". If iterating throws, the exception message is
      // shown instead.
      string text="";
      
      try
      {
        string separator="";

        foreach(ListItem listItem in this.Items)
        {
          if(listItem.Selected)
          {
            text=text + separator + listItem.Text;
            separator=",";
          }
        }

      }
      catch(Exception e)
      {
        text=e.Message;
      }
      if(text == "")
      {
        text="None selected";
      }

      return text;
    }

  }
}
