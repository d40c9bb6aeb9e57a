using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace CalsaVia.graphs
{
	/// <summary>
	/// Text and font are private; only the constructor sets them from outside.
	/// </summary>
	public class GraphTitle
	{
		/// <summary>
		/// Title constructor with parameters
		/// </summary>
		/// <param name="t">Title</param>
		public GraphTitle(string t) 
		{
			this.font = new Font(FontFamily.GenericSansSerif, 10);
			this.title = t;
		}

		#region Properties
		/// <summary>
		/// Title string
		/// </summary>
		private string Text
		{
			get { return this.title; }
			set { this.title = value;}
		}
		/// <summary>
		/// TextFont
		/// </summary>
		private Font TextFont
		{
			get { return this.font; }
			set { this.font = value; }
		}
		#endregion

		#region Private Members
		private string title;
		private Font   font;
		#endregion
}
}
