/*
 * Builds the per-session list of tabs from tabConfig.xml in the config folder. The static
 * constructor loads the XML once for the process, and LoadTabSession loads it again only if the
 * shared document is still null. LoadTabSession keeps each Tab element that has an AllowUser child
 * naming the user's access level, and stores the result in the session under TabList. Tabs reads
 * that list back and throws if it was never set. Changed is a one-shot flag that reading clears.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Web;
using galraria.rma;


namespace solsania.components
{
	public class TabLoader
	{
		/// <summary>
		/// Shared by all sessions. It is assigned before Load runs, so a failed load leaves it
		/// non-null and LoadTabSession does not try again.
		/// </summary>
		static private XmlDataDocument xmlData;
		static private bool _changed;

		static TabLoader()
		{
			Utils.DebugTrace(Utils.Severity.Trace, "TabLoader() >>>>");
			try
			{
				string path = Utils.ConfigPath + Path.DirectorySeparatorChar + "tabConfig.xml";
				Utils.DebugTrace(Utils.Severity.Debug, "TabLoader() xmlDataPath:" + path);
				xmlData = new XmlDataDocument();
				xmlData.Load( path );
			}
			catch(XmlException ex)
			{
				// XML errors are only logged, and the constructor goes on to set Changed; any
				// other error returns before that point.
				Utils.DebugTrace(Utils.Severity.Critical, "TabLoader::TabLoader() - xml error:" + ex.Message);
				Utils.DebugTrace(Utils.Severity.Critical, "TabLoader::TabLoader() - path:" + Utils.ConfigPath);
			}
			catch(Exception ex)
			{
				Utils.DebugTrace(Utils.Severity.Critical, "TabLoader::TabLoader() - error " + ex.Message);
				Utils.DebugTrace(Utils.Severity.Critical, "TabLoader::TabLoader() - path:" + Utils.ConfigPath);
				return;
			}
			TabLoader.Changed = true;
			Utils.DebugTrace(Utils.Severity.Debug, "TabLoader() <<<<");
		}

		static public void LoadTabSession

			(LoggedInDetails login)
		{

            Utils.DebugTrace(Utils.Severity.Debug, "LoadTabSession() >>>>");
			try
			{
				if (TabLoader.xmlData==null)
				{
                    TabLoader.xmlData = new XmlDataDocument();
                    string xmlDataPath = Utils.ConfigPath + Path.DirectorySeparatorChar + "tabConfig.xml";
					TabLoader.xmlData.Load( xmlDataPath );
                    Utils.DebugTrace(Utils.Severity.Debug, "LoadTabSession - Load(" + xmlDataPath + ")");
				}

				// The previous list is cleared before any early return. A null login, or a config
				// with no Tab nodes, therefore leaves TabList null, and a later Tabs() call
				// throws.
				HttpContext.Current.Session["TabList"] = null;
				
				if (login == null)
				{
					Utils.DebugTrace(Utils.Severity.Debug, "LoadTabSession - Login was null, no tabs");
					return; 
				}

				ArrayList tabList = new ArrayList();

				if (TabLoader.xmlData==null)
					throw new Exception("xmlData==null: Cannot find XML data for tabconfig.xml");
				if (xmlData.DocumentElement == null)
					throw new Exception("xmlData.DocumentElement==null: Cannot find XML data for tabconfig.xml");


                XmlNodeList nodeList = xmlData.DocumentElement.SelectNodes("/TabSettings/Tab");
				

				if (nodeList != null)
                    Utils.DebugTrace(Utils.Severity.Debug, "LoadTabSession - XmlNodeList is not null");
				else
					throw new Exception("NodeList is zero, cannot find /TabSettings/Tab in tabconfig.xml");

				if (nodeList.Count == 0) // the config file must be invalid
				{
					Utils.DebugTrace(Utils.Severity.Trace, "Trace", "LoadTabSession:LoadTabSession() - No tabs could be found in tabConfig.xml");
					return;
				}

				
				foreach(XmlNode node in nodeList)
				{
					XmlElement tabElement = (XmlElement) node;

					string tabLegend = tabElement.GetAttribute("Legend");
					string tabUrl = tabElement.GetAttribute("Url");

                    Utils.DebugTrace(Utils.Severity.Debug, "LoadTabSession - Loading legend " + tabLegend);

					// Include the tab if it allows the current users access level
                    XmlNode searchNode = tabElement.SelectSingleNode("./AllowUser[ @Profile = '" + login.AccessLevel.ToUpper() + "' ]");
					// The access level is upper-cased and placed straight into the XPath, so a
					// Profile attribute only matches when it is written in upper case. Kept tabs
					// stay in document order.
					if (searchNode != null)
					{
						TabClass t = new TabClass(tabLegend, tabUrl);
						tabList.Add(t);
                    }
                }
                HttpContext.Current.Session["TabList"] = tabList;
				TabLoader.Changed = true;
			}
			catch(Exception ex)
			{
                Utils.DebugTrace(Utils.Severity.Critical, "LoadTabSession() ERROR " + ex.Message);
				// Every failure, including the throws above, is rethrown as a new exception
				// without the original as its inner exception. Its message carries HTML line
				// breaks, the stack trace and the config path.
				throw new Exception("Error loading tabs<br><br>" + ex.Message + "<br><br>"+ex.StackTrace + "<br><br>ConfigPath = " + Utils.ConfigPath);
			}
			Utils.DebugTrace(Utils.Severity.Debug, "LoadTabSession() <<<<");
		}

		static public ArrayList Tabs()
		{
			if (HttpContext.Current.Session["TabList"] == null)
			{
				throw new Exception("Unable to initialise Tabs, probably a setup problem - see Razordesk Logs [config path " + Utils.ConfigPath+ Path.DirectorySeparatorChar + "tabConfig.xml]");
			}
			return (ArrayList)HttpContext.Current.Session["TabList"];
		}

		/// <summary>
		/// Reading returns the stored value and resets it to false, so only the first reader after
		/// a set sees true. The constructor and each successful LoadTabSession set it.
		/// </summary>
		static public bool Changed
		{
			get 
			{ 
				bool returnValue= _changed;
				TabLoader.Changed = false;
				return returnValue;
			}
			set { _changed = value; }
		}

	}
}
