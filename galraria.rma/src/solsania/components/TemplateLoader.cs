/*
 * Looks up row template text by page and row id in Templates.xml from the configuration path,
 * loaded once by the static constructor. Each template found is cached in a shared table keyed by
 * the upper-cased page and id. RowTemplate carries the text and an AutoDelete flag.
 */
namespace solsania.components
{
  using System;
  using System.Collections;
  using System.Xml;


  public class RowTemplate
  {
    public string Text = "";
    public bool AutoDelete;

    public RowTemplate()
    {
      this.Text = "";
      this.AutoDelete = false;
    }

    public RowTemplate( string _Text )
    {
      this.Text = _Text;
      this.AutoDelete = false;
    }

    public RowTemplate( string _Text, bool _AutoDelete )
    {
      this.Text = _Text;
      this.AutoDelete = _AutoDelete;
    }
  }



  public class TemplateLoader
  {
    static private XmlDataDocument xmlData;
    static private Hashtable templateCache;
    static private readonly object cacheLock = new object();

    static TemplateLoader()
    {
      galraria.rma.Utils.DebugTrace( galraria.rma.Utils.Severity.Debug, "TemplateLoader() >>>>" );
      try
      {
        xmlData = new XmlDataDocument();
        xmlData.XmlResolver = null;
        // With XmlResolver set to null, external resources referenced by the file are not fetched
        // during Load.
        xmlData.Load( galraria.rma.Utils.ConfigPath + "/Templates.xml" );
      }
      catch ( XmlException e )
      {
        // Load errors are only traced; the type still initializes.
        galraria.rma.Utils.DebugTrace( galraria.rma.Utils.Severity.Debug, "TemplateLoader() ERROR " + e.Message );
      }
      catch ( Exception e )
      {
        galraria.rma.Utils.DebugTrace( galraria.rma.Utils.Severity.Debug, "TemplateLoader() ERROR " + e.Message );
        return;
      }
      galraria.rma.Utils.DebugTrace( galraria.rma.Utils.Severity.Debug, "TemplateLoader() <<<<" );
    }

    static public RowTemplate GetTemplate( string pageName, string id )
    {
      RowTemplate rowTemplate = null;

      pageName = pageName.ToUpper();
      id = id.ToUpper();

      // The lock only guards creating the table and writing to it; the read below runs outside it.
      lock ( cacheLock )
      {
        if ( templateCache == null )
        {
          templateCache = new Hashtable();
        }
      }
      // The key joins the upper-cased names, e.g. ("viewUserPane", "name") gives
      // "VIEWUSERPANE_NAME".
      string key = pageName + '_' + id;

      rowTemplate = (RowTemplate)templateCache[ key ];
      if ( ( rowTemplate != null ) )
      {
        // A hit returns the shared cached instance, so changes a caller makes to it are seen by
        // later callers.
        return rowTemplate;
      }

      // translate upper-cases the Name attribute to match the upper-cased pageName, making the
      // lookup case-insensitive for ASCII letters.
      String xpath = "/Panes/Pane[ translate(@Name,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')" +
                                        " = '" + pageName + "']";

      XmlNode pageNode = xmlData.SelectSingleNode( xpath );

      if ( pageNode == null )
      {
        // Misses are not cached: each returns a new empty template and repeats the XPath search
        // next time.
        return new RowTemplate( "" );
      }

      xpath = "./Row[" +
              "translate(@Id,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')" +
              "='" + id + "']";

      XmlNode fieldNode = pageNode.SelectSingleNode( xpath );

      if ( fieldNode == null )
      {
        return new RowTemplate( "" );
      }

      rowTemplate = new RowTemplate( fieldNode.InnerText );
      lock ( cacheLock )
      {
        templateCache[ key ] = rowTemplate;
      }

      return rowTemplate;
    }
  }
}
