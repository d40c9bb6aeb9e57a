/*
 * An Image control that draws its graph during Render and serves it on a later request. Render
 * builds a 400×400 graph and keeps the bytes in Session under the control's hash code. It records
 * that key, a content type and the length in a cookie named after the page path. When a request
 * carries that cookie, OnInit writes the stored bytes and ends the response.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.IO;

namespace CalsaVia.graphs
{
	public class StaticImageGraphControl : System.Web.UI.WebControls.Image
	{
		public StaticImageGraphControl() 
		{
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

				HttpCookie c = HttpContext.Current.Request.Cookies[this.CookieName];

				if (c != null) 
				{
					// Expires the response at once so the image is not cached.
					HttpContext.Current.Response.ExpiresAbsolute = DateTime.Now;

					if (c.Values != null && c.Values["FileType"] != null && c.Values["SessionIdentifier"] != null)
					{
						HttpContext.Current.Response.ContentType = c.Values["FileType"];
						byte[] buffer = HttpContext.Current.Session[c.Values["SessionIdentifier"]] as byte[];
						// The cookie is expired in the response before the bytes are written.
						HttpContext.Current.Response.Cookies.Remove(CookieName);
						HttpContext.Current.Response.Cookies[CookieName].Expires = DateTime.Now.AddDays(-1);

						// With no bytes in Session the page carries on and renders normally.
						if (buffer != null) 
						{
							HttpContext.Current.Response.OutputStream.Write(buffer, 0, buffer.Length);
							HttpContext.Current.Response.End();
	
						}
					}
					
				}
		}

		public override String ImageUrl
		{
			get 
			{
				UriBuilder builder = new UriBuilder(HttpContext.Current.Request.Url);
				builder.Query = "image=staticImageGraph";
				return builder.Uri.ToString();
			}
			set {
				base.ImageUrl = value;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render (writer);

			GraphBuilder builder = new GraphBuilder("testgraph");

			builder.Width = 400;
			builder.Height = 400;

	    MemoryStream ms = new MemoryStream();
	    builder.GenerateGraph(ms);
			byte[] b = ms.ToArray();

			HttpCookie c = HttpContext.Current.Response.Cookies[this.CookieName];
			c.Values["SessionIdentifier"] = Convert.ToString(this.GetHashCode());
			c.Values["FileType"] = "image/wmf";
			c.Values["FileLength"] = Convert.ToString(b.Length);

			HttpContext.Current.Session[Convert.ToString(this.GetHashCode())] = b;
			ms.Close();

		}

		private string CookieName
		{
			get
			{
				// One cookie per page path, e.g. StaticImageControl::/Default.aspx.
				return "StaticImageControl::" + HttpContext.Current.Request.FilePath;
			}
		}
	}
}
