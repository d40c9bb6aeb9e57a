// Stand-in for iTextSharp.text.Color of the original iTextSharp 4.x, whose LGPL port
// (iTextSharp.LGPLv2.Core) names that class BaseColor. Only the members the reports call.
namespace iTextSharp.text
{
	public class Color : BaseColor
	{
		public static readonly Color WHITE = new Color(White.R, White.G, White.B);
		public static readonly Color PINK = new Color(Pink.R, Pink.G, Pink.B);
		public static readonly Color YELLOW = new Color(Yellow.R, Yellow.G, Yellow.B);

		public Color(int red, int green, int blue) : base(red, green, blue)
		{
		}

		public Color(System.Drawing.Color color) : base(color)
		{
		}
	}
}
