/*
 * Answers GUI permission and data-binding questions for a page by running XPath queries against
 * one shared XML configuration document loaded from the config directory. A page is matched by its
 * mode's page name, then a profile by the login's access level, then a row by the widget ID. A
 * profile that lacks the row can name another profile to fall back to. Results go into three
 * static caches keyed by page, profile and widget. OnChanged swaps in a freshly loaded document
 * and empties all three caches together, and every query and the swap run under the same lock on
 * the type.
 */
using System;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections;
using System.IO;
using System.Data.SqlClient;
using galraria.rma;

namespace solsania.components
{
    public class GuiLoader
    {
        /// <summary>
        /// The parsed configuration that every lookup queries. It is null when the static
        /// constructor failed to load it, and OnChanged replaces it as a whole rather than editing
        /// it in place.
        /// </summary>
        static XmlDataDocument xmlData;
        /// <summary>
        /// Maps "page_accessLevel" to a page permission string. Only non-empty values are ever
        /// served from it.
        /// </summary>
        static Hashtable PageSettingCache;
        /// <summary>
        /// Maps "page_profile_widgetId" to a DataField value. Both the WebControl and the
        /// ICalsaViaControl lookups share it, so two widgets with the same ID and profile on the
        /// same page read the same entry.
        /// </summary>
        static Hashtable DataFieldCache;
        /// <summary>
        /// Uses the same key format as DataFieldCache but holds permission letter strings. Both
        /// widget overloads read and write it.
        /// </summary>
        static Hashtable WidgetPermissionsCache;

        /// <summary>
        /// Runs once before the first use of the class. The caches are created before the load so
        /// they exist even when loading fails. On any load failure the error is traced and xmlData
        /// stays null; after that, lookups that catch exceptions return empty strings, and
        /// PageSetting, which has no catch, lets the null reference escape on a cache miss.
        /// </summary>
        static GuiLoader()
        {
            Utils.DebugTrace(Utils.Severity.Debug, "GuiLoader() >>>>");

            PageSettingCache = new Hashtable();
            DataFieldCache = new Hashtable();
            WidgetPermissionsCache = new Hashtable();

            try
            {
                string dataDir = Utils.ConfigPath;

                xmlData = new XmlDataDocument();
                xmlData.Load(dataDir + "/guiConfig.xml");
            }
            catch (System.Xml.XmlException e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "GuiLoader() ERROR " + e.Message);
                xmlData = null;
            }
            catch (System.Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "GuiLoader() ERROR " + e.Message);
                xmlData = null;
            }

        }

        /// <summary>
        /// Has the shape of a FileSystemWatcher change handler. The new file is parsed into a
        /// separate document first, so a parse or I/O failure is traced and returns with the old
        /// document and caches untouched. Only after a successful load are the document and all
        /// three caches replaced together under the lock, so entries computed from the old document
        /// are dropped along with it.
        /// </summary>
        public static void OnChanged(object source, FileSystemEventArgs e)
        {
            //give the saving process time to finish writing the file before reloading it
            System.Threading.Thread.Sleep(1000);

            string dataDir = Utils.ConfigPath;
            string guiConfigPath = dataDir + @"\GuiConfig.xml";

            XmlDataDocument newData = new XmlDataDocument();
            try
            {
                newData.Load(guiConfigPath);
            }
            catch (System.Exception ex)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "GuiLoader.OnChanged() ERROR " + ex.Message);
                return;
            }

            lock (typeof(GuiLoader))
            {
                xmlData = newData;

                PageSettingCache = new Hashtable();
                DataFieldCache = new Hashtable();
                WidgetPermissionsCache = new Hashtable();
            }
        }

        /// <summary>
        /// Returns page-level permission letters for the login's access level in the fixed order R,
        /// U, I, D, one letter per attribute whose value is YES in any letter case. Example:
        /// PageRead="yes", PageUpdate="No", PageInsert="YES" and no PageDelete yield "RI". A page
        /// absent from the configuration gives "RUDI+", and a page with no profile for the access
        /// level gives "RUDI-"; neither is cached. Returns "" when Utils.CurrentLogin is null.
        /// </summary>
        public static string PageSetting(PageCommon pageContext)
        {
            PageMode pm = pageContext.Mode;

            if (Utils.CurrentLogin == null)
                return "";

            // Example key: page "Orders" with access level "Admin" gives "Orders_Admin". An empty
            // result is stored but never returned from the cache, so that case is recomputed on
            // every call.
            string CacheKey = pm.PageName + "_" + pageContext.CurrentLogin.AccessLevel;
            string settings = (string)PageSettingCache[CacheKey];
            if (null != settings && "" != settings)
            {
                return settings;
            }
            settings = "";

            lock (typeof(GuiLoader))
            {
                XmlNode n = xmlData.SelectSingleNode("/GuiSettings/Panes/Pane[ @Name = '" + pm.PageName + "' ]");

                if (null == n)
                {
                    return "RUDI+";
                }

                String p = pageContext.CurrentLogin.AccessLevel;
                XmlElement m = (XmlElement)n.SelectSingleNode("./Profile[ @ProfileId = '" + p + "' ]");

                if (m == null)
                {
                    return "RUDI-";
                }

                if (m.GetAttribute("PageRead").ToUpper() == "YES")
                    settings += "R";
                if (m.GetAttribute("PageUpdate").ToUpper() == "YES")
                    settings += "U";
                if (m.GetAttribute("PageInsert").ToUpper() == "YES")
                    settings += "I";
                if (m.GetAttribute("PageDelete").ToUpper() == "YES")
                    settings += "D";

                PageSettingCache[CacheKey] = settings;
            }
            return settings;
        }

        /// <summary>
        /// Picks the procedure name from the pane attribute matching the page mode: SqlRead,
        /// SqlInsert, SqlUpdate or SqlDelete. Returns "" when there is no login, no matching pane,
        /// a missing attribute, a mode outside those four, or any exception. Nothing is cached, so
        /// each call queries the document under the lock.
        /// </summary>
        public static string GetDataProc(PageCommon pageContext)
        {
            string proc = "";
            try
            {
                if (pageContext.CurrentLogin == null)
                    return "";

                lock (typeof(GuiLoader))
                {
                    XmlElement pane = (XmlElement)xmlData.SelectSingleNode("/GuiSettings/Panes/Pane[ @Name = '" + pageContext.Mode.PageName + "' ]");

                    if (null == pane)
                        return "";

                    switch (pageContext.Mode.Mode)
                    {
                        case PageMode.PageModes.READ:
                            proc = pane.GetAttribute("SqlRead").ToString();
                            break;
                        case PageMode.PageModes.INSERT:
                            proc = pane.GetAttribute("SqlInsert").ToString();
                            break;
                        case PageMode.PageModes.UPDATE:
                            proc = pane.GetAttribute("SqlUpdate").ToString();
                            break;
                        case PageMode.PageModes.DELETE:
                            proc = pane.GetAttribute("SqlDelete").ToString();
                            break;
                    }
                }
            }
            catch { }

            return proc;
        }

        /// <summary>
        /// Entry point for WebControl widgets. It starts the profile walk at the login's access
        /// level with depth 0, or returns "" when there is no login.
        /// </summary>
        public static string GetDataField(PageCommon pageContext, WebControl widget)
        {
            if (pageContext.CurrentLogin == null)
                return "";

            string profileId = pageContext.CurrentLogin.AccessLevel;

            string rval = GetDataField_B(pageContext, widget, profileId, 0);

            return rval;
        }

        /// <summary>
        /// Finds the Row whose Id equals the widget's ID under this page's profile and returns its
        /// DataField. When the profile has no such row, the lookup repeats one level deeper with
        /// the profile named by InheritsProfile. Depth 10 ends the walk with "", so at most ten
        /// profiles are tried, which also stops an inheritance cycle. Example: profile A lacks the
        /// row and inherits B, which has DataField="Cost". "Cost" is cached under B's key only, so
        /// later calls for A still query A before hitting B's entry. Any exception yields "".
        /// </summary>
        public static string GetDataField_B(PageCommon pageContext, WebControl widget, string ProfileId, uint RecursionDepth)
        {
            try
            {
                if (RecursionDepth >= 10)
                    return "";

                string CacheKey = pageContext.Mode.PageName + "_" + ProfileId + "_" + widget.ID;
                string datafield = (string)DataFieldCache[CacheKey];
                if (null != datafield && "" != datafield)
                {
                    return datafield;
                }

                // The cache check above runs outside the lock, while the document query and the
                // cache write run inside it.
                lock (typeof(GuiLoader))
                {
                    XmlNode pane = xmlData.SelectSingleNode("/GuiSettings/Panes/Pane[ @Name = '" + pageContext.Mode.PageName + "' ]");
                    if (pane == null)
                        return "";

                    XmlNode profile = pane.SelectSingleNode("./Profile[ @ProfileId = '" + ProfileId + "' ]");
                    if (profile == null)
                        return "";

                    XmlElement n = (XmlElement)profile.SelectSingleNode("./Row[ @Id = '" + widget.ID + "' ]");

                    if (null == n)
                    {
                        string InheritsProfile = ((XmlElement)profile).GetAttribute("InheritsProfile");
                        // XmlElement.GetAttribute gives "" for a missing attribute, so both an
                        // absent and an empty InheritsProfile end the walk here.
                        if (null == InheritsProfile || "" == InheritsProfile)
                            return "";

                        return GetDataField_B(pageContext, widget, InheritsProfile, RecursionDepth + 1);
                    }
                    // A row with an empty DataField is cached as "". The cache check ignores that
                    // value, so such rows are looked up again each time.
                    datafield = n.GetAttribute("DataField");
                    DataFieldCache[CacheKey] = datafield;
                    return datafield;
                }
            }
            catch (System.Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Same as the WebControl overload but for ICalsaViaControl widgets, starting the
        /// GetDataField_C walk at the login's access level.
        /// </summary>
        public static string GetDataField(PageCommon pageContext, CalsaVia.Interfaces.ICalsaViaControl widget)
        {
            if (pageContext.CurrentLogin == null)
                return "";

            string profileId = pageContext.CurrentLogin.AccessLevel;

            string rval = GetDataField_C(pageContext, widget, profileId, 0);

            return rval;
        }

        /// <summary>
        /// Performs the same lookup, inheritance walk, depth limit and exception handling as
        /// GetDataField_B, for an ICalsaViaControl. It shares DataFieldCache and its key format.
        /// </summary>
        public static string GetDataField_C(PageCommon pageContext, CalsaVia.Interfaces.ICalsaViaControl widget, string ProfileId, uint RecursionDepth)
        {
            try
            {
                if (RecursionDepth >= 10)
                    return "";

                string CacheKey = pageContext.Mode.PageName + "_" + ProfileId + "_" + widget.ID;
                string datafield = (string)DataFieldCache[CacheKey];
                if (null != datafield && "" != datafield)
                {
                    return datafield;
                }

                lock (typeof(GuiLoader))
                {
                    string pagename = "/GuiSettings/Panes/Pane[ @Name = '" + pageContext.Mode.PageName + "' ]";
                    XmlNode pane = xmlData.SelectSingleNode(pagename);
                    if (pane == null)
                        return "";

                    string accessname = "./Profile[ @ProfileId = '" + ProfileId + "' ]";
                    XmlNode profile = pane.SelectSingleNode(accessname);
                    if (profile == null)
                        return "";

                    string widgetname = "./Row[ @Id = '" + widget.ID + "' ]";
                    XmlElement n = (XmlElement)profile.SelectSingleNode(widgetname);

                    if (null == n)
                    {
                        string InheritsProfile = ((XmlElement)profile).GetAttribute("InheritsProfile");
                        // Only null stops the walk here. An empty value is passed on as the next
                        // profile id, and the walk then ends at the profile lookup unless some
                        // Profile has an empty ProfileId.
                        if (null == InheritsProfile)
                            return "";
                        return GetDataField_C(pageContext, widget, InheritsProfile, RecursionDepth + 1);
                    }

                    DataFieldCache[CacheKey] = n.GetAttribute("DataField");
                    return (string)DataFieldCache[CacheKey];
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Entry point for WebControl widgets. It starts the permission walk at the login's access
        /// level, or returns "" when there is no login.
        /// </summary>
        public static string WidgetPermissions(PageCommon pageContext, WebControl widget)
        {
            if (pageContext.CurrentLogin == null)
                return "";

            string profileId = pageContext.CurrentLogin.AccessLevel;

            string rval = WidgetPermissions_B(pageContext, widget, profileId, 0);

            return rval;
        }

        public static string WidgetPermissions_B(PageCommon pageContext, WebControl widget, string ProfileId, uint RecursionDepth)
        {
            if (RecursionDepth >= 10)
                return "";

            string PermissionsStr = "";

            try
            {
                string CacheKey = pageContext.Mode.PageName + "_" + ProfileId + "_" + widget.ID;
                string CachedPermissionStr = (string)WidgetPermissionsCache[CacheKey];
                if (null != CachedPermissionStr && "" != CachedPermissionStr)
                {
                    return CachedPermissionStr;
                }

                lock (typeof(GuiLoader))
                {
                    XmlNode pane = xmlData.SelectSingleNode("/GuiSettings/Panes/Pane[ @Name = '" + pageContext.Mode.PageName + "' ]");
                    if (pane == null)
                        return "RUDI+";

                    XmlNode profile = pane.SelectSingleNode("./Profile[ @ProfileId = '" + ProfileId + "' ]");
                    if (profile == null)
                        return "RUDI-";

                    XmlElement n = (XmlElement)profile.SelectSingleNode("./Row[ @Id = '" + widget.ID + "' ]");

                    if (null == n)
                    {
                        string InheritsProfile = ((XmlElement)profile).GetAttribute("InheritsProfile");

                        // An empty InheritsProfile still recurses here, in the same way as in
                        // GetDataField_C.
                        if (null == InheritsProfile)
                            return "";
                        return WidgetPermissions_B(pageContext, widget, InheritsProfile, RecursionDepth + 1);
                    }
                    string read = n.GetAttribute("Read").ToUpper();
                    if (read == "YES")
                        PermissionsStr += "R";

                    string insert = n.GetAttribute("Insert").ToUpper();
                    if (insert == "YES")
                        PermissionsStr += "I";
                    else if (insert == "READONLY")
                        PermissionsStr += "i";

                    string update = n.GetAttribute("Update").ToUpper();
                    if (update == "YES")
                        PermissionsStr += "U";
                    else if (update == "READONLY")
                        PermissionsStr += "u";

                    string delete = n.GetAttribute("Delete").ToUpper();
                    if (delete == "YES")
                        PermissionsStr += "D";
                    else if (delete == "READONLY")
                        PermissionsStr += "d";

                    // Only non-empty strings are cached, so a row that grants nothing is re-read
                    // on every call.
                    if ("" != PermissionsStr)
                    {
                        WidgetPermissionsCache[CacheKey] = PermissionsStr;
                    }
                }
            }
            catch
            {
            }
            return PermissionsStr;
        }

        /// <summary>
        /// Entry point for ICalsaViaControl widgets. It starts WidgetPermissions_C at the login's
        /// access level, or returns "" when there is no login.
        /// </summary>
        public static string WidgetPermissions(PageCommon pageContext, CalsaVia.Interfaces.ICalsaViaControl widget)
        {
            if (pageContext.CurrentLogin == null)
                return "";

            string profileId = pageContext.CurrentLogin.AccessLevel;

            string rval = WidgetPermissions_C(pageContext, widget, profileId, 0);
            return rval;
        }

        public static string WidgetPermissions_C(PageCommon pageContext, CalsaVia.Interfaces.ICalsaViaControl widget, string ProfileId, uint RecursionDepth)
        {
            if (RecursionDepth >= 10)
                return "";

            string PermissionsStr = "";

            try
            {
                string CacheKey = pageContext.Mode.PageName + "_" + ProfileId + "_" + widget.ID;
                string CachedPermissionStr = (string)WidgetPermissionsCache[CacheKey];
                if (null != CachedPermissionStr && "" != CachedPermissionStr)
                {
                    return CachedPermissionStr;
                }

                lock (typeof(GuiLoader))
                {
                    XmlNode pane = xmlData.SelectSingleNode("/GuiSettings/Panes/Pane[ @Name = '" + pageContext.Mode.PageName + "' ]");
                    if (pane == null)
                        return "RUDI+";

                    XmlNode profile = pane.SelectSingleNode("./Profile[ @ProfileId = '" + ProfileId + "' ]");
                    if (profile == null)
                        return "RUDI-";

                    XmlElement n = (XmlElement)profile.SelectSingleNode("./Row[ @Id = '" + widget.ID + "' ]");

                    if (null == n)
                    {
                        string InheritsProfile = ((XmlElement)profile).GetAttribute("InheritsProfile");

                        if (null == InheritsProfile)
                            return "";
                        return WidgetPermissions_C(pageContext, widget, InheritsProfile, RecursionDepth + 1);
                    }
                    string read = n.GetAttribute("Read").ToUpper();
                    if (read == "YES")
                        PermissionsStr += "R";

                    string insert = n.GetAttribute("Insert").ToUpper();
                    if (insert == "YES")
                        PermissionsStr += "I";
                    else if (insert == "READONLY")
                        PermissionsStr += "i";

                    string update = n.GetAttribute("Update").ToUpper();
                    if (update == "YES")
                        PermissionsStr += "U";
                    else if (update == "READONLY")
                        PermissionsStr += "u";

                    if ("" != PermissionsStr)
                    {
                        WidgetPermissionsCache[CacheKey] = PermissionsStr;
                    }
                }
            }
            catch
            {
            }
            return PermissionsStr;
        }

    }
}
