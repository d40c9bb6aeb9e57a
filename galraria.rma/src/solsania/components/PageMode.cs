/*
 * Holds the mode a page is displayed in (read, insert, update, delete or hidden) and answers from
 * it how the page and each widget should look and behave. The mode comes from the action object
 * passed to the constructor, which also sets up the page's DatabaseKeys. Widget checks combine the
 * mode with a letter string from GuiLoader.WidgetPermissions, and page checks look for the same
 * letters R, I, U and D in PagePermissions. It also keeps a string map of page options.
 */
namespace solsania.components
{
  using System;
  using System.Collections;
  using System.Web.UI.WebControls;

  /// <summary>
  /// Summary description for PageMode.
  /// </summary>
  public class PageMode
  {
    public enum PageModes
    {
      READ,
      UPDATE,
      INSERT,
      HIDDEN,
      DELETE
    }

    /// <summary>
    /// Created on the first SetPageOption; null means no option has been set yet.
    /// </summary>
    protected Hashtable pageOptions;

    protected DatabaseKeys dbKeys;

    public DatabaseKeys DbKeys
    {
      get
      {
        return this.dbKeys;
      }
    }

    private PageCommon pageContext;

    private PageModes _mode;

    public bool CommandIssued
    {
      get
      {
        return this._commandIssued;
      }

      set
      {
        this._commandIssued = value;
      }
    }

    public bool NoRefresh
    {
      get
      {
        return this._noRefresh;
      }

      set
      {
        this._noRefresh = value;
      }
    }

    private string _pageName;
    private bool _commandIssued;
    private bool _noRefresh;

    private string _overallPageSettings;    // e.g. must be non-readonly to be a guest..

    public PageCommon PageContext
    {
      get
      {
        return pageContext;
      }
    }

    public string PagePermissions
    {
      get
      {
        return this._overallPageSettings;
      }

      set
      {
        this._overallPageSettings = value;
      }
    }

    public PageModes Mode
    {
      get
      {
        return this._mode;
      }

      set
      {
        this._mode = value;
      }
    }

    public string PageName
    {
      get
      {
        return this._pageName;
      }

      set
      {
        // Stored upper-cased; a null name throws NullReferenceException.
        this._pageName = value.ToUpper();
      }
    }

    public bool IsReadOnly
    {
      get
      {
        if ( this.Mode == PageModes.READ )
        {
          return true;
        }

        return false;
      }
    }

    public bool IsRead( WebControl widget )
    {
      // A widget is read-only when the page is in READ, or when the widget's permission string
      // lacks the letter for the current mode. For example, permissions "RU" in INSERT mode give
      // true. HIDDEN and DELETE modes give false here, and letters are matched case-sensitively,
      // unlike IsVisible.
      string widgetAllow = GuiLoader.WidgetPermissions( this.PageContext, widget );

      if ( this.Mode == PageModes.READ )
      {
        return true;
      }
      if ( ( widgetAllow.IndexOf( "I" ) == -1 && ( this.Mode == PageModes.INSERT ) )
          || ( widgetAllow.IndexOf( "U" ) == -1 && ( this.Mode == PageModes.UPDATE ) ) )
      {
        return true;
      }

      return false;
    }

    public bool IsPageInsert
    {
      get
      {
        return this.Mode == PageModes.INSERT;
      }
    }

    public bool IsPageUpdate
    {
      get
      {
        return this.Mode == PageModes.UPDATE;
      }
    }

    public bool IsPageRead
    {
      get
      {
        return this.Mode == PageModes.READ;
      }
    }

    public bool IsPageDelete
    {
      get
      {
        return this.Mode == PageModes.DELETE;
      }
    }

    public bool IsVisible( WebControl widget )
    {
      // Compares the upper-cased type name against this fixed string; a match is visible in every
      // mode without a permission lookup.
      if ( widget.GetType().ToString().ToUpper() == "BTTEXBOXINFO" )
      {
        return true;        // don't know how to handle..
      }

      // A widget is visible when its upper-cased permission string contains the letter for the
      // current mode. HIDDEN matches no branch and gives false.
      string widgetAllow = GuiLoader.WidgetPermissions( this.PageContext, widget );

      if ( ( this.Mode == PageModes.READ ) && ( widgetAllow.ToUpper().IndexOf( "R" ) != -1 ) )
      {
        return true;
      }

      if ( ( this.Mode == PageModes.INSERT ) && ( widgetAllow.ToUpper().IndexOf( "I" ) != -1 ) )
      {
        return true;
      }

      if ( ( this.Mode == PageModes.UPDATE ) && ( widgetAllow.ToUpper().IndexOf( "U" ) != -1 ) )
      {
        return true;
      }

      if ( ( this.Mode == PageModes.DELETE ) && ( widgetAllow.ToUpper().IndexOf( "D" ) != -1 ) )
      {
        return true;
      }

      return false;
    }

    public bool IsInsertable
    {
      get
      {
        return true;
      }
    }

    public bool PageAllowsRead
    {
      get
      {
        // Page permission checks are case-insensitive; a null PagePermissions throws.
        if ( this.PagePermissions.ToUpper().IndexOf( "R" ) == -1 )
        {
          return false;
        }

        return true;
      }
    }

    public bool PageAllowsInsert
    {
      get
      {
        if ( this.PagePermissions.ToUpper().IndexOf( "I" ) == -1 )
        {
          return false;
        }

        return true;
      }
    }

    public bool PageAllowsUpdate
    {
      get
      {
        // Update is allowed by a U in the page permissions, or on the viewuserpane page when the
        // logged-in person is the person in the page's database keys.
        var isSettingPrimaryToUpdate = this.PagePermissions.ToUpper().IndexOf( "U" ) != -1;
        // PageName is stored upper-case, so it is lowered before comparing with the lower-case
        // literal.
        var isViewingOwnerProfile = this.PageName.ToLower() == "viewuserpane" &&
                                    this.PageContext.CurrentLogin.PersonId == this.PageContext.Mode.DbKeys.Person;

        return isSettingPrimaryToUpdate || isViewingOwnerProfile;
      }
    }

    public bool PageAllowsDelete
    {
      get
      {
        if ( this.PagePermissions.ToUpper().IndexOf( "D" ) == -1 )
        {
          return false;
        }

        return true;
      }
    }


    public bool IsUpdateable
    {
      get
      {
        return true;
      }
    }

    public bool IsDeleteable
    {
      get
      {
        return true;
      }
    }

    public string HeaderCssClass()
    {
      // HIDDEN has no case and keeps this HeaderRead default.
      string cssClass = "HeaderRead";

      switch ( this.Mode )
      {
      case PageModes.READ:
        cssClass = "HeaderRead";
        break;
      case PageModes.INSERT:
        cssClass = "HeaderInsert";
        break;
      case PageModes.UPDATE:
        cssClass = "HeaderUpdate";
        break;
      case PageModes.DELETE:
        cssClass = "HeaderDelete";
        break;
      }

      return cssClass;
    }

    public string BoxCssClass( WebControl widget, bool readOnly )
    {
      string widgetAllow = GuiLoader.WidgetPermissions( this.PageContext, widget );
      string cssClass = "BoxRead";

      // readOnly forces BoxRead before the mode is consulted.
      if ( readOnly )
      {
        return cssClass;
      }

      // In INSERT, UPDATE or DELETE, the mode's class is used only when the widget's permissions
      // contain its letter; e.g. UPDATE with "RI" stays BoxRead. HIDDEN takes the default.
      switch ( Mode )
      {
      case PageModes.READ:
        cssClass = "BoxRead";
        break;
      case PageModes.INSERT:
        if ( widgetAllow.IndexOf( "I" ) != -1 )
        {
          cssClass = "BoxInsert";
        }

        break;
      case PageModes.UPDATE:
        if ( widgetAllow.IndexOf( "U" ) != -1 )
        {
          cssClass = "BoxUpdate";
        }

        break;
      case PageModes.DELETE:
        if ( widgetAllow.IndexOf( "D" ) != -1 )
        {
          cssClass = "BoxDelete";
        }

        break;
      default:
        cssClass = "BoxRead";
        break;
      }

      return cssClass;
    }

    public string DdlCssClass( WebControl widget )
    {
      string widgetAllow = GuiLoader.WidgetPermissions( this.PageContext, widget );
      string cssClass = "DDlRead";

      // Same rule as BoxCssClass but without a readOnly flag. HIDDEN gives "BoxRead", and a
      // missing letter keeps "DDlRead".
      switch ( this.Mode )
      {
      case PageModes.READ:
        cssClass = "DDlRead";
        break;
      case PageModes.INSERT:
        if ( widgetAllow.IndexOf( "I" ) != -1 )
        {
          cssClass = "DDlInsert";
        }

        break;
      case PageModes.UPDATE:
        if ( widgetAllow.IndexOf( "U" ) != -1 )
        {
          cssClass = "DDlUpdate";
        }

        break;
      case PageModes.DELETE:
        if ( widgetAllow.IndexOf( "D" ) != -1 )
        {
          cssClass = "DDlDelete";
        }

        break;
      default:
        cssClass = "BoxRead";
        break;
      }

      return cssClass;
    }

    /// <summary>
    /// default constructor
    /// </summary>
    public PageMode()
    {
      // Only Mode is set; the page context, name and DbKeys stay null.
      this.Mode = PageModes.READ;
    }

    /// <summary>
    /// constructs a pagemdoe
    /// </summary>
    /// <param name="pageContext">the page this mode belongs to</param>
    /// <param name="pageName">the page name we are running in</param>
    /// <param name="sender">an object that might be an action command</param>
    public PageMode( PageCommon pageContext, String pageName, Object sender )
    {
      this.PageName = pageName;
      this.pageContext = pageContext;
      this.NoRefresh = false;
      // DbKeys are initialized from the page before the mode is decided, so they exist even for a
      // hidden page.
      dbKeys = new DatabaseKeys();
      dbKeys.InitDatabaseKeys( pageContext );

      // No action object means the page is hidden.
      if ( sender == null )
      {
        this.Mode = PageModes.HIDDEN;
        return;
      }

      // The action's text is matched case-insensitively, e.g. "update" gives UPDATE; any
      // unrecognized text falls back to READ.
      string mode = sender.ToString().ToUpper();

      if ( mode == "INSERT" )
      {
        this.Mode = PageModes.INSERT;
      }
      else if ( mode == "UPDATE" )
      {
        this.Mode = PageModes.UPDATE;
      }
      else if ( mode == "READ" )
      {
        this.Mode = PageModes.READ;
      }
      else if ( mode == "DELETE" )
      {
        Mode = PageModes.DELETE;
      }
      else
      {
        this.Mode = PageModes.READ;
      }
    }

    public void SetPageOption( String option, String theValue )
    {
      if ( pageOptions == null )
      {
        pageOptions = new Hashtable();
      }
      // A repeated option name overwrites the earlier value.
      pageOptions[ option ] = theValue;
    }

    public string GetPageOption( String option )
    {
      if ( pageOptions == null )
      {
        return "";
      }

      // Missing options, and options stored as null, read as the empty string.
      if ( pageOptions[ option ] == null )
      {
        return "";
      }

      // The as cast returns null for a non-string value placed directly in pageOptions.
      string val = pageOptions[ option ] as string;
      return val;
    }
  }
}
