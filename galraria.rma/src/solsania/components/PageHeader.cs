/*
 * Renders a page header as a table row whose CSS class follows the page's current mode. A cell
 * spanning three columns holds an inner table: child controls, an optional image, the translated
 * text and extra text sit on the left, and two optional images sit on the right. The hosting page
 * must be a PageCommon, which supplies the mode, the skin path for images and the default width.
 */
namespace solsania.components
{
  using System.ComponentModel;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;

  [DefaultProperty("Text"),
  ToolboxData("<{0}:PageHeader runat=server></{0}:PageHeader>")]
  public class PageHeader : System.Web.UI.WebControls.WebControl
  {
    private string text = "";
    private string extraText = "";
    private string image = "";
    private string image2 = "";
    private string image3 = "";

    /// <summary>
    /// Write-only: each assignment appends the control to Controls, and Render outputs it before
    /// the header text.
    /// </summary>
    public HtmlGenericControl div
    {
      set
      {
        this.Controls.Add( value );
      }
    }

    /// <summary>
    /// Same as div: every set adds another child control.
    /// </summary>
    public HtmlGenericControl span
    {
      set
      {
        this.Controls.Add( value );
      }
    }

    public PageMode UseMode
    {
      get
      {
        return PageContext.Mode;
      }
    }

    /// <summary>
    /// The cast throws InvalidCastException if the hosting page is not a PageCommon.
    /// </summary>
    public PageCommon PageContext => (PageCommon)this.Page.Page;

    [
    Bindable(true),
    Category("Appearance"),
    DefaultValue("")
    ]
    public string Text
    {
      get
      {
        return this.text;
      }

      set
      {
        this.text = value;
      }
    }

    [
    Bindable(true),
    Category("Appearance"),
    DefaultValue("")
    ]
    public string ExtraText
    {
      get
      {
        return this.extraText;
      }

      set
      {
        this.extraText = value;
      }
    }

    [
    Bindable(true),
    Category("Appearance"),
    DefaultValue("")
    ]
    public string Image
    {
      get
      {
        // An empty name yields no markup. Otherwise the name is appended to the skin's common path
        // inside an image tag, e.g. SkinPathCommon "skins/" and "x.gif" give src "skins/x.gif".
        if ( this.image != "" )
        {
          return " <image border=\"0\" hspace=\"0\" vspace=\"0\" src=\"" + this.PageContext.SkinPathCommon + this.image + "\">";
        }
        else
        {
          return "";
        }
      }

      set
      {
        this.image = value;
      }
    }

    [
    Bindable(true),
    Category("Appearance"),
    DefaultValue("")
    ]
    public string Image2
    {
      get
      {
        if ( this.image2 != "" )
        {
          // Same as Image but with vspace 1 and no hspace.
          return " <image border=\"0\" vspace=\"1\" src=\"" + this.PageContext.SkinPathCommon + this.image2 + "\">";
        }
        else
        {
          return "";
        }
      }

      set
      {
        this.image2 = value;
      }
    }

    [
    Bindable(true),
    Category("Appearance"),
    DefaultValue("")
    ]
    public string Image3
    {
      get
      {
        if ( this.image3 != "" )
        {
          return " <image border=\"0\" vspace=\"1\" src=\"" + this.PageContext.SkinPathCommon + this.image3 + "\">";
        }
        else
        {
          return "";
        }
      }

      set
      {
        this.image3 = value;
      }
    }

    /// <summary>
    /// Replaces the default rendering entirely, so WebControl writes no tag of its own and child
    /// controls appear only through the loop below.
    /// </summary>
    protected override void Render( HtmlTextWriter output )
    {
      // Any exception is swallowed; output already written stays and the rest of the row is
      // dropped.
      try
      {
        // A zero Width falls back to the page's DefaultTableRowWidth. The outer cell is 4 wider,
        // e.g. 600 renders width "604".
        double tableWidth = this.Width.Value != 0 ? ( (double)this.Width.Value ) : ( (PageCommon)Page ).DefaultTableRowWidth;

        output.Write( "<tr>\n" );
        output.Write( "<td valign=middle width=\"" + ( tableWidth + 4 ) + "\" height='16' colspan='3' class='" + this.UseMode.HeaderCssClass() + "'>\n" );
        output.Write( "<table class='" + this.UseMode.HeaderCssClass() + "' border=0 width=\"100%\" cellpadding=\"0\" cellspacing=\"0\">" );
        output.Write( "<tr><td valign=\"middle\" align=\"left\" >" );

        foreach ( Control c in this.Controls )
        {
          c.RenderControl( output );
        }

        // Text goes through LanguageLoader.Translate, while ExtraText is written as given.
        output.Write( this.Image + " " + LanguageLoader.Translate( this.Text ) + " " + this.ExtraText );

        BtPopupFloatPane popup = new BtPopupFloatPane();

        output.Write( "</td><td valign=\"middle\" align=\"right\">" + this.Image2 + this.Image3 + "</td>\n" );
        output.Write( "</tr></table>\n" );
        output.Write( "</td></tr>\n" );
      }
      catch
      { /* ignored */ }
    }
  }
}
