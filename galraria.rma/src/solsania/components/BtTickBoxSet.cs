/*
 * Checkbox list drawn inside a row formatter row, whose items can come from an XML file in the
 * configuration folder. Assigning XmlDataSource reads the file's domain table into a DataView
 * bound by label and value. OnInit then filters that view by the logged-in access level and an
 * optional Qualifier and performs the actual data binding, since the public DataBind override only
 * resets child state. OnPreRender translates each label and, when SelectedItems is set, ticks
 * items from it; Render hides, disables or shows the list as text according to the page mode.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Runtime.CompilerServices;
using System.Xml;
using galraria.rma;

namespace solsania.components
{
    [ ToolboxData("<{0}:BtTickBoxSet runat=server></{0}:BtTickBoxSet>"), DefaultProperty("Text")] 
    public class BtTickBoxSet : CheckBoxList
    {
        private string _messageCode="";
        private string _showAsTextInReadMode="FALSE";
        private string panelItemType="";
        private string legend=null;
        private string legend2=null;
        
        /// <summary>
        /// Null leaves the ticks as bound or posted; otherwise OnPreRender sets each item's
        /// Selected from Utils.Contains(value, SelectedItems).
        /// </summary>
        private string selectedItems;

        /// <summary>
        /// The view and its file name are set and cleared together; DataSource and TranslateLegend
        /// check the file name.
        /// </summary>
        private DataView xmlDataSource = null;
        private string xmlDataSourceFile = null;
        private string qualifier=null;
        
 
        public string SelectedItems
        {
          get { return selectedItems; }
          set { selectedItems = value; } 
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string MessageCode
        {
            get { return _messageCode; }
            set { _messageCode = value.ToLower(); }
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string ShowAsTextInReadMode
        {
            get { return _showAsTextInReadMode; }
            set { _showAsTextInReadMode = value.ToUpper(); }
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string PanelItemType
        {
            get { return panelItemType; }
            set { panelItemType = value; }
        }
        
        public string Qualifier 
        {
            get { return qualifier; }
            set { qualifier = value; }
        }
        
        public string XmlDataSource
        {
          get { return  xmlDataSourceFile; }
          set 
          {
                // The check is case-sensitive, so a name ending in .XML is rejected before any
                // read.
                if (!value.EndsWith(".xml"))
                    throw new Exception("File must be an xml file (ends with .xml)");
            
                string path=Utils.ConfigPath;
                // A separator is added only if ConfigPath lacks one, so conf and conf/ both lead
                // to conf/name.xml where / is the separator.
                if(!path.EndsWith(Convert.ToString(Path.DirectorySeparatorChar)))
                {
                  path+=Path.DirectorySeparatorChar;
                }
            
                DataSet ds=new DataSet();
                try
                {
                    xmlDataSourceFile = value;
                    ds.ReadXml(path + xmlDataSourceFile);
                    if(ds.HasErrors)
                    {
                        throw new Exception("The Xml file " + path + xmlDataSourceFile + " has errors");
                    }
                
                    // Only the table named domain is used; its label and value columns feed the
                    // items.
                    xmlDataSource = new DataView(ds.Tables["domain"]);

                }
				catch(Exception e)
				{
					// A failed read or a file with errors leaves no XML source set, logs both the
					// path and the message as critical, and rethrows to the assigning code.
					xmlDataSourceFile = null;
					xmlDataSource = null;
					Utils.DebugTrace(Utils.Severity.Critical, "BtTickBoxSet::XmlDataSource() could not read " + path+xmlDataSourceFile);
					Utils.DebugTrace(Utils.Severity.Critical, "BtTickBoxSet::XmlDataSource() " + e.Message);
					throw;
				}
                // set also the DataSource and the Binding fields
                base.DataSource      = xmlDataSource;
                base.DataTextField   = "label";
                base.DataValueField  = "value";

          }
        }
        
        protected string TranslateLegend(string itemValue,string itemLabel)
        {
            try
            {
                // The key is the file name without .xml plus a hyphen and the value, so status.xml
                // and 3 give status-3; with no XML file set, the null name throws and the label is
                // kept.
                string ItemId = xmlDataSourceFile.Replace(".xml", "") + "-" + itemValue;
                string trans = LanguageLoader.Translate(ItemId);
                if(trans == ItemId || trans=="")
                {
                    trans = itemLabel;
                }
                return trans;
            }
            catch{}
            
            return itemLabel;
        }
        
        public override object DataSource 
        {
            get 
            {
                // The XML view is returned only while both fields are set; assigning DataSource
                // drops the XML source entirely.
                if(xmlDataSourceFile != null && xmlDataSource != null)
                    return xmlDataSource;
                else
                    return base.DataSource;
            }
            set 
            {
                base.DataSource = value;
                xmlDataSource=null;
                xmlDataSourceFile=null;
            }
        }
        
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string Legend
        {
            get { return legend; }
            // Translated on every assignment, so the last value set wins.
            set { legend = LanguageLoader.Translate(value);  }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string ExtraText
        {
            get { return legend2; }
            set { legend2 = LanguageLoader.Translate(value); }
        }

        public string HelpText = "";

        public PageMode UseMode
        {
            get { return PageContext.Mode; }
        }
        
        public PageCommon PageContext
        {
            get { return (PageCommon)this.Page.Page; }
        }
        
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Filtering and binding happen only if XmlDataSource was assigned before
            // initialisation; any error here is swallowed without logging.
            if(xmlDataSource != null)
            {
                try
                {
                    // set also the DataSource and the Binding fields
                    base.DataSource      = xmlDataSource;
                    base.DataTextField   = "label";
                    base.DataValueField  = "value";
                    string strRowFilter;
                    if (System.Web.HttpContext.Current.Session["LoggedInDetails"] != null)
                    {
                        // Rows with an empty authority always pass; others must contain the access
                        // level as a substring, so level ADMIN keeps authority USER,ADMIN and
                        // drops USER.
                        strRowFilter = "IIF( authority = '', true,  ( authority ) LIKE '*" + ((LoggedInDetails)System.Web.HttpContext.Current.Session["LoggedInDetails"]).AccessLevel + "*' )";
                    }
                    else
                    {
                        // Without a login in session, only rows naming NOLOGIN, or with no
                        // authority, pass.
                        strRowFilter = "IIF( authority = '', true,  ( authority ) LIKE '*NOLOGIN*' )";
                    }
                    if (qualifier != null)
                    {
                        // The qualifier narrows the rows the same way: rows with an empty
                        // qualifier pass, and others must contain it.
                        strRowFilter += " AND IIF( qualifier = '', true, ( qualifier ) LIKE '*" + qualifier + "*' )";
                    }
                
                    xmlDataSource.RowFilter = strRowFilter;
                    base.DataBind();
                }
                catch{}
            }
        }
        
        public override void DataBind()
        {
            // Raises DataBinding and resets child controls and child view state without calling
            // the base binding, so calling DataBind does not rebuild items from DataSource.
            OnDataBinding(EventArgs.Empty);
            Controls.Clear();

            if (HasChildViewState) 
            {
                ClearChildViewState();
            }
            ChildControlsCreated = true;

            if (!IsTrackingViewState)
                TrackViewState();
        }

        
        // from Control
        protected static readonly object EventPreRender = new object();
        public event EventHandler PreRender 
        {
            // Handlers attached here go straight to the inherited PreRender event, so both names
            // reach the same handler list.
            add { base.PreRender += value; }
            remove { base.PreRender -= value; }
        }
        
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Labels are translated on every request, before ticks are applied.
            foreach(ListItem item in this.Items)
            {
                item.Text = TranslateLegend(item.Value, item.Text);
            }
            
            if(SelectedItems == null)
                return;

            try
            {
                foreach(ListItem item in this.Items)
                {
                    item.Selected = Utils.Contains(item.Value, SelectedItems);
                }
            }
            catch
            {
                // A failure is logged at trace level, and items already processed keep their new
                // ticks.
                Utils.DebugTrace(Utils.Severity.Trace, "BtTickBoxSet - ERROR unable to assign ["+this.Items+"] to "+this.Items);
            }
        }
        
        protected override void Render(HtmlTextWriter output)
        {    
            // When the page mode or Visible hides the list, nothing is written, not even the row.
            if (!UseMode.IsVisible(this) || !this.Visible)
            {
                return;
            }
            base.CssClass = "ListItemText";
            base.Height = 10;
            // The list is editable only when the page mode is not read-only.
            base.Enabled = !(UseMode.IsReadOnly);
            BtValidator btValidator= new BtValidator(MessageCode);
            BtRowFormatBaseClass btRowFormatter = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output, PanelItemType, btValidator, Legend, ExtraText, LanguageLoader.Translate(HelpText), (Control)this);
            btRowFormatter.Height = 20;
            
            btRowFormatter.RenderRowTop(output);
            // In read mode with ShowAsTextInReadMode set to TRUE, the selected labels are written
            // as text in place of the checkboxes.
            if (ShowAsTextInReadMode=="TRUE" && UseMode.IsPageRead)
            {
                output.Write(RenderAsTextString());
                
            }
            else
            {
                base.Render(output);
            }
            btRowFormatter.RenderRowBottom(output);
        }
        
        /// <summary>
        /// Joins the selected labels with ", "; no selection gives "None selected", and an
        /// exception gives its message.
        /// </summary>
        public string RenderAsTextString()
        {
            string result="";
            
            try
            {
                string sep="";
                
                
                foreach(ListItem item in Items)
                {
                    if(item.Selected)
                    {
                        result +=  sep + item.Text;
                        sep=", ";
                    }
                }
                
            }
            catch (Exception c)
            {
                result = c.Message;
            }

            if(result =="")
            {
                result="None selected";
            }
            
            return result;
            
        }

    }
}
