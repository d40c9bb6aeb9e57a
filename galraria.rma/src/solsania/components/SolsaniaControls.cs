/*
 * BtDropDownGeneric fills a drop-down from an XML file in the configuration folder, reading the
 * "domain" table's value, label, category, authority, qualifier and qualifier2 columns. Setting
 * XmlDataSource loads the file into a DataView, binds label and value, and stores the view in
 * Application state under "XmlDataSource_" plus the file name, which the DataSource getter
 * prefers. At pre-render the view is filtered by the current selection, the logged-in access level
 * and the qualifiers, and the items are rebuilt with translated labels. Static helpers create a
 * temporary instance to look up a value's category or label, caching results in static hashtables,
 * or to list the values in a category. BtDropDownCallStatus uses its own selected value as the
 * qualifier.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web.UI.WebControls.WebParts;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using System.Xml.Schema;
using System.IO;
 

 
 
namespace solsania.components
{
  	[DefaultProperty("Text"), ToolboxData("<{0}:BtDropDownGeneric runat=server></{0}:BtDropDownGeneric>")]
	public class BtDropDownGeneric : BtDropDownList
	{
		#region "Extended Properties"
		private string selectedItems;
        public string SelectedItems
        {
            get { return selectedItems; }
            set { selectedItems = value; }
        }

		/// <summary>
		/// When non-empty, OnPreRender keeps only rows whose comma-separated qualifier column is
		/// empty or contains this value.
		/// </summary>
		private string qualifier = null;
		public string Qualifier
		{
			get {return qualifier;}
			set {qualifier = value;}		
		}
		/// <summary>
		/// Applied like Qualifier, but against the qualifier2 column.
		/// </summary>
		private string qualifier2 =null;
		public string Qualifier2
		{
			get {return qualifier2;}
			set {qualifier2 = value;}		
		}
		#endregion

        /// <summary>
        /// Shared by all instances and requests; keys combine the upper-cased file name and value.
        /// </summary>
        private static Hashtable categoryCache;
        /// <summary>
        /// Keys also carry LoginUserLanguage, so a label translated for one language is not
        /// returned for another.
        /// </summary>
        private static Hashtable labelCache;

		#region "XmlDataSource Properties"
		private System.Data.DataView xmlDataSource = null;
		private string xmlDataSourceFile=null;
		public string XmlDataSource
		{
			get {return xmlDataSourceFile;}
			set 
			{
                // if this file is already loaded, no need to reload
              if( value == xmlDataSourceFile )
                  return;

              // The suffix check ignores case. A null value returns early above only when no file
              // is loaded; otherwise ToLower throws here.
              if (!value.ToLower().EndsWith(".xml"))
                  throw new Exception("File must be an xml file (ends with .xml)");


              System.Data.DataSet DS = new System.Data.DataSet();
              // Appends the directory separator when the configured path lacks one, so the file
              // name is joined as a child of that folder.
              string f_filepath = galraria.rma.Utils.ConfigPath;
              if (f_filepath.EndsWith(Convert.ToString(Path.DirectorySeparatorChar)) == false)
                  f_filepath += Path.DirectorySeparatorChar;
              try
              {
                  // The name is set before reading so the error message uses it. On any failure,
                  // both fields are reset to null and the exception is rethrown.
                  xmlDataSourceFile = value;
                  DS.ReadXml(f_filepath + xmlDataSourceFile);
                  // throw  error - no point of continuing if the file is faulty.
                  if (DS.HasErrors)
                      throw new Exception("The Xml file " + f_filepath + xmlDataSourceFile + " has errors");
                  xmlDataSource = new System.Data.DataView(DS.Tables["domain"]);
              }
              catch
              {
                  xmlDataSourceFile = null;
                  xmlDataSource = null;
                  throw;
              }

                // Reached only after a successful load. A later load of the same file name
                // replaces the shared Application entry.
                base.DataSource = xmlDataSource;
				base.DataTextField="label";
				base.DataValueField="value";

                System.Web.HttpContext.Current.Application["XmlDataSource_" + xmlDataSourceFile] = xmlDataSource;
			}
		}		

   
		#endregion
         // translate domain legend, if possible
        protected string TranslateLegend(string itemValue, string  itemLabel)
        {
            // Builds the message key from the file name without ".xml", a hyphen and the value;
            // for example, "status.xml" with value "OPEN" gives "status-OPEN". If the translation
            // returns that key or an empty string, or throws (as when no file is set), the
            // original label is returned.
            try
            {
                // Load from language table, try defaults
                string msgKey = this.xmlDataSourceFile.Replace(".xml", "") + "-" + itemValue;
                string itemTrans = LanguageLoader.Translate(msgKey);
           
                if (itemTrans == msgKey || itemTrans=="")
                    itemTrans = itemLabel;  // default untranslated label
                return itemTrans;
            }
            catch
            {
                 return itemLabel;
            }

            
        }


        /// <summary>
        ///  Helper function to lookup the category from a value
        ///  Checks a static category cache first
        /// </summary>
        /// <returns>The category</returns>
        public static string CategoryFromXmlFile(string XmlFile, string theValue)
        {

            // Stays "" when an exception is logged; "?" means the value is not in the file.
            string category = "";

            if (categoryCache == null)
                categoryCache = new Hashtable();


            try
            {
                // The file is loaded before the cache is checked, so a missing or faulty file ends
                // in the catch even for a cached value.
                BtDropDownGeneric t = new BtDropDownGeneric();
                t.XmlDataSource = XmlFile;

                // look in the cache first
                string cacheKey = "CLASS_" + XmlFile.ToUpper() + "_"  + theValue.ToUpper();
                // For example, "status.xml" with "open" gives the key "CLASS_STATUS.XML_OPEN", so
                // lookups ignore case.
                object item = categoryCache[cacheKey];
                if (item != null)
                {
                    category = item.ToString();
                }
                else
                {

                    // otherwise use the normal lookup to find the value
                    string rowFilter = string.Format("value = '{0}'", theValue.Replace("'", "''"));
                    // Filters on an exact value match with single quotes doubled, so O'Neil
                    // becomes value = 'O''Neil'.
                    t.xmlDataSource.RowFilter = "";
                    t.xmlDataSource.RowFilter = rowFilter;
                    if (t.xmlDataSource.Count >= 1)
                    {

                        // If several rows share the value, only the first is used.
                        DataRowView r = t.xmlDataSource[0];
                        string val = r["value"].ToString();
                        string cat = r["category"].ToString();
                       
                        // save lookup to cache
                        lock (categoryCache.SyncRoot)
                        {
                            // Checked again inside the lock because another request may have added
                            // the key after the miss above.
                            if (!categoryCache.ContainsKey(cacheKey))
                                categoryCache.Add(cacheKey, cat);
                        }
                        category = cat;
                    }
                    else
                        category = "?";
                }

                return category;

            }
            catch (Exception e1)
            {

                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "BtDropDownGeneric.CategoryFromXmlFile ERROR - " + e1.Message + "\n" + e1.StackTrace);
            }
            return category;


        }


        // =================================================================================
        // static function to lookup domain value (label) from given value
        // =================================================================================
        public static string LabelFromXmlFile(string XmlFile, string theValue)
        {
            string label = ""; // default result


            if (labelCache == null)
                labelCache = new Hashtable();

             

            try
            {
                BtDropDownGeneric t = new BtDropDownGeneric();

                t.XmlDataSource = XmlFile;

                // look in the cache first
                string cacheKey = galraria.rma.Utils.LoginUserLanguage + "_LABEL_" + XmlFile.ToUpper() + "_" + theValue.ToUpper();
                object item = labelCache[cacheKey];
                if (item != null)
                {
                    label = item.ToString();
                }
                else
                {

                    // otherwise use the normal lookup to find the value
                    string rowFilter = string.Format("value = '{0}'", theValue.Replace("'", "''"));
                    t.xmlDataSource.RowFilter = "";
                    t.xmlDataSource.RowFilter = rowFilter;
                    if (t.xmlDataSource.Count >= 1)
                    {

                        DataRowView r = t.xmlDataSource[0];
                        string val = r["value"].ToString();
                        string lbl = r["label"].ToString();
                        // The cached text is the translated label, not the raw one from the file.
                        string lbl_1 = t.TranslateLegend(val, lbl);

                        // save lookup to cache
                        if (!labelCache.ContainsKey(cacheKey))
                            labelCache.Add(cacheKey, lbl_1);

                        label = lbl_1;
                    }
                    else
                        label = "?";
                }


                return label;

            }
            catch (Exception e1)
            {

                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "BtDropDownGeneric.LegendFromXmlFile ERROR - " + e1.Message + "\n" + e1.StackTrace);
            }
            return label;
        }



        /// <summary>
        /// Returns the shared Application view first, then this instance's own view, then the base
        /// source. The setter clears both XML fields, so the getter then looks up the key
        /// "XmlDataSource_" alone and falls back to the base source when that entry is absent.
        /// </summary>
        public override object DataSource
		{
			get 
			{
				// get session data if available
				System.Data.DataView AppXmlDataSource = (System.Data.DataView)System.Web.HttpContext.Current.Application["XmlDataSource_" + xmlDataSourceFile];
				if (AppXmlDataSource != null)
					return  AppXmlDataSource;
				if(xmlDataSourceFile != null && xmlDataSource != null)
					return xmlDataSource;

				return base.DataSource;
			}
			set 
			{
				base.DataSource = value;
                xmlDataSource = null;
                xmlDataSourceFile = null;
			}
		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Copies the posted value so OnPreRender keeps the selected row in its filter.
            if (Page.IsPostBack)
                TheSelectedValue = SelectedValue;
        }

		#region "Utils to return certain ordered objects"
		public string ItemsInCategory(string category)
		{
			return ItemsInCategory(category,",");
		}
		/// <summary>
		/// Joins the distinct trimmed values whose category matches case-insensitively, in view
		/// order. For example, rows A, B and A in category "X" give "A,B". Returns "" when no file
		/// is loaded or no one is logged in.
		/// </summary>
		public string ItemsInCategory(string category, string delimiter)
		{
			category= category.ToUpper();
			string ret = "";
			string del = "";
			try
			{
				// hash table to check if specific item already exists		
				Hashtable tmp = new Hashtable();
				if (xmlDataSource != null && galraria.rma.Utils.CurrentLogin != null)
				{
					foreach (DataRowView rowView in xmlDataSource ) 
					{
						// filter category	
						string XMLDataCategory = rowView["category"].ToString().ToUpper();
						if (category == XMLDataCategory)
						{
							string val = rowView["value"].ToString().Trim();
							// only add item if it doesn't exist
							if (!tmp.ContainsKey(val))
							{
								// del is empty for the first value, so the result has no leading
								// delimiter.
								ret = ret + del + val;
								tmp[val] = ("Y");
								del=delimiter;
							}
						}
					}
				}	
			}
			catch(Exception ex1)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "ItemsInCategory ERROR - " + ex1.Message);				
			}
			return ret;
		}
		// static method - so does not depend on this instance
		public static string ItemsInCategory(string XmlFile, string category, string delimiter)
		{
			// A null or empty delimiter falls back to a comma.
			if (delimiter=="" || delimiter==null)
				delimiter =",";
			BtDropDownGeneric t = new BtDropDownGeneric();
			using(t)
			{
				t.XmlDataSource = XmlFile;
				return t.ItemsInCategory(category, delimiter);
			}
		}
		#endregion

		protected override void OnPreRender(EventArgs e)
		{
			try
			{
				// The items are rebuilt only when a file is loaded and a login exists; otherwise
				// the existing items render as they are.
				if (xmlDataSource != null && galraria.rma.Utils.CurrentLogin != null) 
				{	
					base.DataTextField="label";
					base.DataValueField="value";

                   
					// allow for current selectedvalue - need it in case of paging
					string f_rowFilter = "";
					// The selected value is matched first so a posted selection stays in the list,
					// even if authority or the qualifiers would hide it.
					f_rowFilter += String.Format("value = '{0}'", (TheSelectedValue ?? "").Replace("'", "''"));

						if (System.Web.HttpContext.Current.Session["LoggedInDetails"] != null)
						{
							// Both sides are wrapped in commas so LIKE matches whole entries.
							// Authority "1,3" becomes ",1,3,", which matches level 3 through
							// "*,3,*" but not level 13. An empty authority shows the row to
							// everyone.
							f_rowFilter += String.Format(" OR IIF(authority='',true, (','+authority+',' ) LIKE '*,{0},*' )", ((LoggedInDetails)System.Web.HttpContext.Current.Session["LoggedInDetails"]).AccessLevel);
						}
						else
						{
							// Without login details in the session, the literal NOLOGIN is matched
							// against authority.
							f_rowFilter += String.Format(" OR IIF(authority='',true, (','+authority+',' ) LIKE '*,{0},*' )", "NOLOGIN");
						}

					if (qualifier != null && qualifier != "")
					{
						// AND binds tighter than OR in a DataView filter, so the qualifier tests
						// narrow only the authority branch; the selected-value row passes
						// regardless.
						f_rowFilter += String.Format(" AND IIF( qualifier = '', true, ( ','+qualifier+',' ) LIKE '*,{0},*' )", qualifier.Replace("'", "''"));
					} 
					if (qualifier2 != null && qualifier2 != "")
					{
						f_rowFilter += String.Format(" AND IIF( qualifier2 = '', true, ( ','+qualifier2+',' ) LIKE '*,{0},*' )", qualifier2.Replace("'", "''"));
					} 

					xmlDataSource.RowFilter=f_rowFilter;   



					this.Items.Clear();
			

					foreach (DataRowView rowView in xmlDataSource ) 
					{
                        // use legend differently to allow translation
                         string itemTrans = TranslateLegend( rowView["value"].ToString(), rowView["label"].ToString());
                                                
                      ListItem itemTmp = new ListItem(itemTrans, rowView["value"].ToString());

						// only add item if it doesn't exist
						if (!this.Items.Contains(itemTmp))
							this.Items.Add(itemTmp);
					}   

					// The select entry is added only when SelectEntryText is non-empty.
					if (SelectEntryText != "")
							AddSelectEntry();
				}
				base.OnPreRender(e);
			}
			catch(Exception ex1)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical, "BtDropDownListGeneric.OnPreRender - ERROR " + ex1.Message);
			}
		}


        #region "Construct"

		public BtDropDownGeneric()
		{

        }

        #endregion

        #region "DataBind"
		/// <summary>
		/// The Databind method will trigger the page rendering to grab the datasource (above). This also allows the control to be bound to any datasource dynamically regardless of what is specficied in the below properties.
		/// </summary>
		public override void DataBind()
		{
			// Raises DataBinding, clears child controls and child view state, marks the children
			// as created and starts view-state tracking. No items are bound here; an XML-backed
			// list is filled in OnPreRender.
			OnDataBinding(EventArgs.Empty); 
			// Reset the control's state.
			this.Controls.Clear();
			if (HasChildViewState)
				ClearChildViewState();
			ChildControlsCreated = true;
			if (!IsTrackingViewState)
				TrackViewState();
		}
        #endregion

        #region "Override"
		/// <summary>
		/// Special over-ridden method to control when and how the element is rendered on the client... when it's databound.
		/// </summary>
		/// <param name="output"></param>
		protected override void Render(HtmlTextWriter output)
		{
			base.Render(output);
		}

      #endregion

        #region "Populate Key and NonKey"
	
      
		/// <summary>
		/// Both do nothing; the items come from the XML file.
		/// </summary>
		public override void PopulateNonKey() {}
		public override void PopulateKey() {}
        #endregion

		#region "Script Delivery"
		#endregion
	}
	
	


	[ToolboxData("<{0}:BtDropCallStatus runat=server></{0}:BtDropCallStatus>"),DefaultProperty("Text")]
	public class BtDropDownCallStatus : BtDropDownGeneric
    {
        protected override void OnPreRender(EventArgs e)
		{
			// Must be set before the base filter is built. Besides the selected row, only rows
			// whose qualifier list is empty or contains the selected value remain; for example, a
			// selection of "OPEN" shows rows qualified for OPEN.
			this.Qualifier = TheSelectedValue;
			base.OnPreRender(e);
		}
	}

	
}
