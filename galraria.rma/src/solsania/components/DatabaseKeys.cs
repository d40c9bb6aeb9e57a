/*
 * Keeps a page's numeric and string identifiers in one name-keyed table. On the first request the
 * table is filled from request values, and on postbacks from the matching dropdowns and text
 * boxes. InitDatabaseKeys calls InitDatabaseKey for each known name, and each call records in a
 * shared static table which control id feeds which key name. SetKey and SetStrKey use that table
 * to turn a dropdown id into its key name. The typed properties read values back through GetKey
 * and GetStrKey, and GenerateQueryString turns the nonzero numeric keys back into request
 * arguments.
 */
using System;
using System.Security.Principal;
using System.Collections;
using Utils = galraria.rma.Utils;

namespace solsania.components
{
    /// <summary>
    /// Holds the database keys of a page, loaded from the URL or from the page controls.
    /// </summary>
    public class DatabaseKeys
    {

        /// <summary>
        /// Hashtable keys are case-sensitive. Every property, request argument name and lookup
        /// entry must therefore use exactly the same spelling, such as "servElem" or "contractId".
        /// </summary>
        private Hashtable keys;

        public DatabaseKeys()
        {
            if (keys == null)
            {
                keys = new Hashtable();
            }
        }
        
        /// <summary>
        /// Values are copied through the typed properties, so each one passes through GetKey or
        /// GetStrKey. A missing number is stored as 0 and a missing ForumMessageId as the text
        /// "ERROR". Factory, Element, ProductCode and the site key are not copied and start empty.
        /// </summary>
        public DatabaseKeys(DatabaseKeys k)
        {
            if (keys == null)
            {
                keys = new Hashtable();
            }

            Organisation = k.Organisation;
            Customer = k.Customer;
            Person = k.Person;
            CallId = k.CallId;
            Notice = k.Notice;
            CallHistoryId = k.CallHistoryId;
            ForumId = k.ForumId;
            ForumMessageId = k.ForumMessageId;
            ServElem = k.ServElem;
            SupportingOrg = k.SupportingOrg;
            Contract = k.Contract;
            Owner = k.Owner;
            GenericId = k.GenericId;
        }

        /// <summary>
        /// A name that starts with "DDL", in any case, is treated as a control id and renamed
        /// through IdToKeyLookup; if no mapping exists, the value is dropped. For example, after
        /// InitDatabaseKey(p, "organisation", "ddlOrganisation"), SetKey("ddlOrganisation", 5)
        /// stores 5 under "organisation". Any other name is stored as given.
        /// </summary>
        public void SetKey(string key, int value)
        {
            if (key.ToUpper().StartsWith("DDL"))
            {
                if (IdToKeyLookup != null && IdToKeyLookup[key] != null)
                {
                    key = IdToKeyLookup[key].ToString();
                    keys[key] = value;
                }
            }
            else
            {
                keys[key] = value;
            }
        }

        /// <summary>
        /// Unlike SetKey, a "DDL" name is renamed only once the lookup table exists. Before any
        /// InitDatabaseKey call, it is stored under the control id itself. Once the table exists
        /// but holds no mapping for that id, the value is dropped.
        /// </summary>
        public void SetStrKey(string key, string value)
        {
            if (IdToKeyLookup != null && key.ToUpper().StartsWith("DDL"))
            {
                if (IdToKeyLookup[key] != null)
                {
                    key = IdToKeyLookup[key].ToString();
                    keys[key] = value;
                }

            }
            else
            {
                keys[key] = value;
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns a missing entry into 0, and a value that cannot be converted, such
        /// as non-numeric text, also reads as 0. Callers therefore cannot tell an unset key from a
        /// zero one.
        /// </summary>
        private int GetKey(string key)
        {
            int n = 0;
            try
            {
                n = Convert.ToInt32(keys[key]);
            }
            catch
            {
                n = 0;
            }

            return n;
        }

        /// <summary>
        /// A missing entry reads as the text "ERROR", not as an empty string or null.
        /// </summary>
        private string GetStrKey(string key)
        {
            string n = "";
            try
            {
                n = keys[key] == null ? "ERROR" : keys[key].ToString();
            }
            catch (Exception e)
            {
                n = "Error ["+key+"] "+ e.Message;

            }

            return n;
        }

        public int Organisation
        {
            get
            {
                return GetKey("organisation");
            }
            set
            {
                SetKey("organisation", value);
            }
        }


        public int Customer
        {
            get
            {
                return GetKey("customer");
            }
            set
            {
                SetKey("customer", value);
            }
        }

        public int SupportingOrg
        {
            get
            {
                return GetKey("supportingOrg");
            }
            set
            {
                SetKey("supportingOrg", value);
            }
        }

        public int Factory
        {
            get
            {
                return GetKey("factory");
            }
            set
            {
                SetKey("factory", value);
            }
        }

        public int Person
        {
            get {    return GetKey("person");     }
            set {      SetKey("person", value);  }
        }        

        public int Owner
        {
            get {    return GetKey("owner");     }
            set {      SetKey("owner", value);  }
        }        
        
        public int CallId
        {
            get {    return GetKey("callid");     }
            set {      SetKey("callid", value);  }
        }        

        public int CallHistoryId
        {
            get  {   return GetKey("callhistoryid");   }
            set { SetKey("callhistoryid", value); }
        }

        public int Element
        {
            get
            {
                return GetKey("element");
            }
            set
            {
                SetKey("element", value);
            }
        }

        public int ProductCode
        {
            get
            {
                return GetKey("productcode");
            }
            set
            {
                SetKey("productcode", value);
            }
        }

        public int Notice
        {
            get {  return GetKey("notice");  }
            set { SetKey("notice", value);  }
        }

        public int ServElem
        {
            get {   return GetKey("servElem");  }
            set { SetKey("servElem", value);    }
        }

        public int ForumId
        {
            get { return GetKey("forumId"); }
            set { SetKey("forumId", value); }
        }

        public string ForumMessageId
        {
            get { return GetStrKey("forumMessageId"); }
            set { SetStrKey("forumMessageId", value); }
        }

        /// <summary>
        /// The table key is "contractId" so that it matches the argument name InitDatabaseKeys
        /// reads from the request and GenerateQueryString writes.
        /// </summary>
        public int Contract
        {
            get { return GetKey("contractId"); }
            set { SetKey("contractId", value); }
        }

        public int GenericId
        {
            get { return GetKey("id"); }
            set { SetKey("id", value); }
        }

        private PageCommon PageContext;

        /// <summary>
        /// The source is chosen per request. On the first load, unless a non-empty ForceReload
        /// value is present, the value comes from the request argument named argName. On postbacks
        /// or forced reloads it comes from the page control with the given id.
        /// </summary>
        public void InitDatabaseKey(PageCommon p, string argName, string id)
        {
            string forceReload = System.Web.HttpContext.Current.Request["ForceReload"];
            if (forceReload == null)
            {
                forceReload = "";
            }

            System.Web.UI.Control c = p.Page.FindControl(id);

            // Load the key from the URL
            if (!p.IsPostBack && forceReload == "")
            {
                {
                    // An absent argument leaves the key as it was, and a present value that
                    // Utils.IsNumeric rejects sets it to 0.
                    if (System.Web.HttpContext.Current.Request[argName] != null)
                    {
                        if (Utils.IsNumeric(System.Web.HttpContext.Current.Request[argName]))
                        {
                            SetKey(argName, Convert.ToInt32(System.Web.HttpContext.Current.Request[argName]));
                        }
                        else
                        {
                            SetKey(argName, 0);
                        }
                    }
                }
            }

            // Load the key from the page dropdown
            else
            {
                try
                {
                    // Only controls whose ids begin with DDL or TXT are read; any other control
                    // leaves the key unchanged. A missing control, a control of another type, or
                    // text that is not a whole number throws and ends in the catch, which stores
                    // 0.
                    if (c.ID.ToUpper().IndexOf("DDL") == 0)
                    {
                        SetKey(argName, c != null ? ((BtDropDownList)c).SelectedValueAsInt() : 0);
                    }
                    else if (c.ID.ToUpper().IndexOf("TXT") == 0)
                    {
                        BtTextBox txt = (c as BtTextBox);

                        int avalue = Convert.ToInt32(txt.Text);
                        SetKey(argName, c != null ? avalue : 0);
                    }
                }
                catch
                {
                    SetKey(argName, 0);
                }
            }

            // mark the drop down control with this argument name so we can use the same argname for validation
            if (IdToKeyLookup == null) IdToKeyLookup = new Hashtable();
            // The mapping is static, so every instance shares it once any instance has run this.
            // SetKey and SetStrKey use it only for ids starting with DDL, so entries such as
            // txtCallId are recorded but never used for renaming.
            IdToKeyLookup[id] = argName;
        }

        /// <summary>
        /// Uses the same two sources as InitDatabaseKey, but keeps the value as text without a
        /// numeric check. The fallback is "0", and no control mapping is registered.
        /// </summary>
        public void InitStrDatabaseKey(PageCommon p, string argName, string id)
        {
            string forceReload = System.Web.HttpContext.Current.Request["ForceReload"];
            if (forceReload == null)
            {
                forceReload = "";
            }

            System.Web.UI.Control c = p.Page.FindControl(id);

            // Load the key from the URL
            if (!p.IsPostBack && forceReload == "")
            {
                {
                    if (System.Web.HttpContext.Current.Request[argName] != null)
                    {
                        String Value = System.Web.HttpContext.Current.Request[argName].ToString();
                        SetStrKey(argName, Value);
                    }
                }
            }

            // Load the key from the page dropdown
            else
            {
                try
                {
                    if (c.ID.ToUpper().IndexOf("DDL") == 0)
                    {
                        SetStrKey(argName, c != null ? ((BtDropDownList)c).SelectedValue : "0");
                    }
                    else if (c.ID.ToUpper().IndexOf("TXT") == 0)
                    {
                        BtTextBox txt = (c as BtTextBox);

                        String svalue = txt.Text.ToString();
                        SetStrKey(argName, c != null ? svalue : "0");
                    }
                }
                catch
                {
                    SetStrKey(argName, "0");
                }
            }
        }

        // Maps a datasource id to a key name
        // ie txtCallId maps to callid
        private static Hashtable IdToKeyLookup;

        /// <summary>
        /// One time init of paging page . Checks and loads all databases keys with data
        /// from the URL or checks page for changes
        /// </summary>
        /// <param name="p"></param>
        public void InitDatabaseKeys(PageCommon p)
        {
            PageContext = p;

            // Each call pairs a key name with its control id. The "site" key is loaded under its
            // own name even though no property reads it. The notice, callid, callhistoryid and id
            // keys come from text boxes rather than dropdowns.
            InitDatabaseKey(p,"organisation", "ddlOrganisation");
            InitDatabaseKey(p, "site", "ddlSite");
            InitDatabaseKey(p, "customer", "ddlCustomer");
            InitDatabaseKey(p, "person", "ddlPerson");
            InitDatabaseKey(p, "owner", "ddlFilterOwner");
            InitDatabaseKey(p, "notice", "txtNoticeId");
            InitDatabaseKey(p, "contractId", "ddlContract");
            InitDatabaseKey(p, "callid", "txtCallId");
            InitDatabaseKey(p, "callhistoryid", "txtCallHistoryId");
            InitDatabaseKey(p, "servElem", "ddlServElem");
            InitDatabaseKey(p, "productcode", "ddlProductCode");
            InitDatabaseKey(p, "id", "txtId");
            InitDatabaseKey(p, "forumId", "ddlForumId");
            InitStrDatabaseKey(p, "forumMessageId", "ddlForumMessageId");
        
          }

        /// <summary>
        /// Each nonzero numeric key becomes "&amp;name=value", so the result starts with "&amp;"
        /// and is meant to be appended to an existing query string. With Organisation 3, CallId 17
        /// and everything else zero, it returns "&amp;organisation=3&amp;callid=17". Owner,
        /// CallHistoryId, Element, ProductCode, ForumMessageId and site are never written.
        /// </summary>
        public string GenerateQueryString()
        {
            string s = "";

            if (Organisation != 0) s += "&organisation=" + Organisation;
            if (Customer != 0) s += "&customer=" + Customer;
            if (SupportingOrg != 0) s += "&supportingOrg=" + SupportingOrg;
            if (Factory != 0) s += "&factory=" + Factory;
            if (Person != 0) s += "&person=" + Person;
            if (CallId != 0) s += "&callid=" + CallId;
            if (Notice != 0) s += "&notice=" + Notice;        
            if (ServElem != 0) s += "&servElem=" + ServElem;
            if (Contract != 0) s += "&contractId=" + Contract;
            if (ForumId != 0) s += "&forumId=" + ForumId;
            if (GenericId != 0) s += "&id=" + GenericId;
            return s;
        }

    }
}
