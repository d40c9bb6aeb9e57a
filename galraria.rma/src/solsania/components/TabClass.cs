/*
 * Holds a tab's legend, URL and last query string. ID and Legend read and write the same field, so
 * setting either changes both.
 */
using System.Web.UI;

namespace solsania.components
{
	public class TabClass
	{
		private string            _legend;
		private string            _url;
		private string            _lastQS;
		public string ID
		{
			get {return _legend;}
			set {_legend = value;}
		}
		public string Legend
		{
			get {return _legend;}
			set {_legend = value;}
		}
		public string URL
		{
			get {return _url;}
			set {_url = value;}
		}
		public string LastQS
		{
			get {return _lastQS;}
			set {_lastQS = value;}
		}
		public TabClass(string _l, string _u) {
			Legend          = _l;
			URL             = _u;
		}

	}
}
