/*
 * Serves a file download for a page request. Page_Load reads the "magic_version3" cookie and
 * passes it to DownloadsDatabase.FromCookie to get a stream, deserializes a string array from that
 * stream, and resolves the requested file under the configured root directory. OnPreRender then,
 * if that file exists, sets content headers from the file extension, streams the bytes to the
 * response in chunks and ends the response. The two methods share state through the file and
 * fileName fields, so Page_Load must run first. A nested binder limits deserialization to strings
 * and string arrays.
 */
namespace solsania.components
{
  using System;
  using System.IO;
  using System.Runtime.Serialization.Formatters.Binary;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Summary description for PageDownload.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class PageDownload : PageCommon
  {
    /// <summary>
    /// the main directory path
    /// </summary>
    private string rootDir = null;

    /// <summary>
    /// the actual file
    /// </summary>
    private FileInfo file;

    /// <summary>
    /// the file name
    /// </summary>
    private string fileName;

    /// <summary>
    /// the type of file
    /// </summary>
    private string uploadType;

    /// <summary>
    /// the release name e.g. 5.3 release
    /// </summary>
    private string release;

    public PageDownload()
    {
    }


    /// <summary>
    /// This method is called by the .net framework when this page loads.
    /// </summary>
    /// <param name="sender">source of this call</param>
    /// <param name="e">event paramerters</param>
    protected void Page_Load( object sender, EventArgs e )
    {
      // If the cookie is missing, the loop below has an empty body, so a null cookie goes on to
      // FromCookie.
      System.Web.HttpCookie downloadCookie = System.Web.HttpContext.Current.Request.Cookies[ "magic_version3" ];
      if ( downloadCookie == null )
      {
        // there should always be a download cookie..
        foreach ( System.Web.HttpCookie c in this.Request.Cookies )
        {
        }
      }

      var downloadsDb = new DownloadsDatabase();
      var unpickledCookieStream = downloadsDb.FromCookie( downloadCookie );
      // Rewinds to the start so the formatter reads the serialized array from its first byte,
      // whatever position FromCookie left the stream at.
      unpickledCookieStream.Seek( 0, System.IO.SeekOrigin.Begin );
      BinaryFormatter deserializer = new BinaryFormatter();
      // The binder makes Deserialize throw SerializationException for any type other than string
      // or string[], instead of loading the type named in the cookie data.
      deserializer.Binder = new StringArrayBinder();
      string[] args = null;
      try
      {
        args = deserializer.Deserialize( unpickledCookieStream ) as string[];
      }
      catch ( Exception )
      {
        // Deserialization errors, including binder rejections, propagate to the caller unchanged.
        throw;
      }
      // The array must carry at least four entries in this order: file name, folder type used in
      // the path, release, and upload type.
      this.fileName = args[ 0 ];
      string type = args[ 1 ];
      this.release = args[ 2 ];
      this.uploadType = args[ 3 ];
      string[] paths = { this.RootDirectory, this.uploadType, this.release, this.fileName };
      // The path is root, folder type and file name joined by the platform separator. For example,
      // root "D:\files", type "docs" and name "a.pdf" give "D:\files\docs\a.pdf"; release is not
      // part of it.
      string strAbsFilepath = this.RootDirectory;
      strAbsFilepath += System.IO.Path.DirectorySeparatorChar;
      strAbsFilepath += type;
      strAbsFilepath += System.IO.Path.DirectorySeparatorChar;
      strAbsFilepath += this.fileName;
      try
      {
        // Both paths are normalized with GetFullPath so ".." segments are resolved before
        // comparing. The root gets a trailing separator so a sibling folder such as "D:\files2"
        // fails the prefix test. For example, name "..\..\web.config" under type "docs" resolves
        // to "D:\web.config" and is rejected.
        string rootFullPath = System.IO.Path.GetFullPath( this.RootDirectory + System.IO.Path.DirectorySeparatorChar );
        string fileFullPath = System.IO.Path.GetFullPath( strAbsFilepath );
        if ( !fileFullPath.StartsWith( rootFullPath, StringComparison.OrdinalIgnoreCase ) )
        {
          throw new UnauthorizedAccessException( "Requested file is outside the download directory." );
        }
        // The FileInfo is only stored here; its existence is checked in OnPreRender.
        file = new FileInfo( fileFullPath );
        // see below for the rest of the download functionality
      }
      catch ( Exception )
      {
        // Any failure here, including the outside-root rejection, redirects to a URL made from the
        // raw query string. The one-argument Redirect ends the response, so the later render step
        // is not reached.
        string filename2 = this.Request.QueryString.ToString();
        this.Response.Redirect( filename2 );
      }
    }


    /// <summary>
    /// This method is called by the .net framework by the parent control framework.
    /// In this case we handle our own custom data download..
    /// </summary>
    /// <param name="e">parameter data from the event</param>
    protected override void OnPreRender( EventArgs e )
    {
      // Runs the base pre-render first; when the file does not exist the method returns here and
      // the page renders as normal HTML.
      base.OnPreRender( e );
      if ( !this.file.Exists )
      {
        return;
      }
      // The $ anchor allows at most one match, the final extension, so the loop below runs once or
      // not at all. IgnoreCase lets "A.PDF" match, and ToLower then maps it to the ".pdf" case.
      var rx = new Regex( "\\.(tgz|gz|zip|tar|pdf|rtf|doc|txt)$", RegexOptions.IgnoreCase );
      MatchCollection matches = rx.Matches( this.fileName );
      // Removes any headers already set before the download headers are appended.
      System.Web.HttpContext.Current.Response.ClearHeaders();
      foreach ( Match match in matches )
      {
        // Only a response whose type is still text/html gets a new type and Content-Disposition,
        // so a type set elsewhere is kept.
        if ( System.Web.HttpContext.Current.Response.ContentType != "text/html" )
        {
          break;
        }
        // rtf, doc and txt are sent with an attachment disposition; gz, tgz, tar and pdf are sent
        // inline; each carries the stored file name.
        switch ( match.Value.ToLower() )
        {
        case ".zip":
          System.Web.HttpContext.Current.Response.ContentType = "application/x-zip-compressed";
          System.Web.HttpContext.Current.Response.AppendHeader(
              "Content-Disposition",
              "attachement; filename=\"" + this.fileName + "\"" );
          break;
        case ".tgz":
        case ".gz":
          System.Web.HttpContext.Current.Response.ContentType = "application/x-gzip";
          System.Web.HttpContext.Current.Response.AppendHeader(
              "Content-Disposition",
              "inline; filename=\"" + this.fileName + "\"" );
          break;
        case ".tar":
          System.Web.HttpContext.Current.Response.ContentType = "application/x-tar";
          System.Web.HttpContext.Current.Response.AppendHeader(
              "Content-Disposition",
              "inline; filename=\"" + this.fileName + "\"" );
          break;
        case ".pdf":
          System.Web.HttpContext.Current.Response.ContentType = "application/pdf";
          System.Web.HttpContext.Current.Response.AppendHeader(
              "Content-Disposition",
              "inline; filename=\"" + this.fileName + "\"" );
          break;
        case ".rtf":
          System.Web.HttpContext.Current.Response.ContentType = "application/richtext";
          System.Web.HttpContext.Current.Response.AppendHeader(
              "Content-Disposition",
              "attachment; filename=\"" + this.fileName + "\"" );
          break;
        case ".doc":
          System.Web.HttpContext.Current.Response.ContentType = "application/octet-stream";
          System.Web.HttpContext.Current.Response.AppendHeader(
              "Content-Disposition",
              "attachment; filename=\"" + this.fileName + "\"" );
          break;
        case ".txt":
          System.Web.HttpContext.Current.Response.ContentType = "application/txt";
          System.Web.HttpContext.Current.Response.AppendHeader(
              "Content-Disposition",
              "attachment; filename=\"" + this.fileName + "\"" );
          break;
        default:
          System.Web.HttpContext.Current.Response.ContentType = "application/octet-stream";
          System.Web.HttpContext.Current.Response.AppendHeader(
              "Content-Disposition",
              "attachment; filename=\"" + this.fileName + "\"" );
          break;
        }
      }

      // Content-Length is the file size from the FileInfo, written as a decimal string.
      System.Web.HttpContext.Current.Response.AppendHeader( "Content-Length", Convert.ToString( this.file.Length ) );

      try
      {
        Stream stream = new FileStream( this.file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read );
        // Copies in 50000-byte chunks and flushes after each one, so the whole file is never held
        // in memory. For example, a 120000-byte file is read as 50000, 50000 and 20000 bytes, then
        // a read of 0 ends the loop.
        var readBytes = new byte[ 50000 ];
        var pending = true;
        while ( pending )
        {
          int read = stream.Read( readBytes, 0, 50000 );
          if ( read > 0 )
          {
            // Writes only the bytes actually read, since the last chunk is usually shorter than
            // the buffer.
            System.Web.HttpContext.Current.Response.OutputStream.Write( readBytes, 0, read );
            System.Web.HttpContext.Current.Response.Flush();
          }
          else
          {
            pending = false;
          }
        }
        stream.Close();
      }
      catch ( Exception )
      {
      }

      // Errors while streaming are ignored. End then stops the page so no HTML markup is appended
      // after the file bytes.
      System.Web.HttpContext.Current.Response.End();
    }


    /// <summary>
    /// The save directory for all the uploaded files
    /// </summary>
    public string RootDirectory
    {
      get
      {
        // Reads the ROOTDIR app setting once and keeps it in rootDir. If the setting is absent,
        // the value stays null and is looked up again on each access.
        if ( this.rootDir == null )
        {
          this.rootDir = System.Configuration.ConfigurationManager.AppSettings[ "ROOTDIR" ];
        }
        return this.rootDir;
      }
    }


    /// <summary>
    /// Restricts the download cookie to a plain array of strings.
    /// </summary>
    private sealed class StringArrayBinder : System.Runtime.Serialization.SerializationBinder
    {
      /// <summary>
      /// Returns a type only when typeName is exactly the full name of string or string[]; the
      /// assembly name is not consulted. Any other type throws SerializationException, which aborts
      /// Deserialize.
      /// </summary>
      public override Type BindToType( string assemblyName, string typeName )
      {
        if ( typeName == typeof( string[] ).FullName || typeName == typeof( string ).FullName )
        {
          // Type.GetType resolves these core type names without an assembly qualifier.
          return Type.GetType( typeName );
        }
        throw new System.Runtime.Serialization.SerializationException( "Unexpected type in download cookie: " + typeName );
      }
    }
  }
}
