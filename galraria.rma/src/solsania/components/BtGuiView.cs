namespace solsania.components
{    
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using CalsaVia;
    using CalsaVia.Common;
    using galraria.rma;

    /// <summary>
    /// A filtered view over the SD_DOMAINS table
    /// </summary>
    public class BtGuiView : DataView
    {
        /// <summary>
        /// This data set is shared by every instance and every request. It is replaced, not
        /// cleared, by LoadFromDatabase.
        /// </summary>
        private static DataSet myData ;     // The data set containing SD_DOMAINS
        
        /// <summary>
        /// The first use of the type loads the table, so a database failure here surfaces as a type
        /// initialisation error.
        /// </summary>
        static BtGuiView()
        {
            LoadFromDatabase();
        }
        
        /// <summary>
        /// Clear the static data and reload the table
        /// </summary>
        public static
        void Reload()
        {
            // This lock is the same one the constructor takes, so a view never copies the table
            // while it is being replaced.
            lock(typeof(BtGuiView))
            {
                LoadFromDatabase();
            }
        }

        /// <summary>
        /// Read the whole table into a data structure
        /// </summary>
        private static
        void LoadFromDatabase()
        {
            // The set is filled separately and assigned to myData only after the fill succeeds,
            // so if the fill throws, later views keep the previous SD_DOMAINS table.
            DataSet newData = new DataSet("Gui Configuration") ;

            IDbConnection myDBConnection = null ;
            try
            {
                PrivateDBConnection theDB = new PrivateDBConnection() ;                
                myDBConnection                  = theDB.DBConnection;
                IDbCommand      myDBCommand     = myDBConnection.CreateCommand();
                myDBCommand.CommandText         = "SELECT * from SD_DOMAINS";

                IDbDataAdapter  myDataAdapter   = theDB.CreateMyDataAdapter();            
                myDataAdapter.SelectCommand     = myDBCommand;

                myDBConnection.Open();
                myDataAdapter.Fill(newData);
                // The fill names the first table generically, so it is renamed for the lookup by
                // name in the constructor.
                newData.Tables[0].TableName = "SD_DOMAINS" ;
                myData = newData ;
                myDBConnection.Close();   
            }
            catch(Exception ex)
            {
                Utils.DebugTrace(Utils.Severity.Error, "", "BtGuiView::LoadFromDatabase() exception " + ex.Message);
                throw new CalsaViaException(ex) ;
            }
            finally
            {
                if (myDBConnection != null)
                {
                    // The finally block disposes the connection even when Open or Fill throws.
                    myDBConnection.Dispose();
                }
            }
        }


        /// <summary>
        /// Get the domain codes valid for this user and filter type.
        /// </summary>
        /// <param name="domainType">e.g. CC or JF1 </param>
        /// <param name="whoAmI">information about the user to filter by </param>
        public 
        BtGuiView(string domainType, LoggedInDetails whoAmI)
        {
            // The domain type is upper-cased so callers may pass any case. A null domainType
            // throws here, outside the try.
            domainType  = domainType.ToUpper();
        
            try
            {
                string   filter;
                lock(typeof(BtGuiView))
                {
                    // Each view filters its own copy, so a later Reload cannot change rows under
                    // an existing view.
                    base.Table      = (myData.Tables["SD_DOMAINS"]).Copy();
                }
               
                filter          = "( DOMAIN_TYPE = '" + domainType + "'";
                // PROFILES is matched as a substring. For access level "2", a row whose PROFILES
                // is "12" also matches. Rows marked 'ALL' match every user.
                filter         += " AND ( PROFILES = 'ALL' OR PROFILES LIKE '*"+ whoAmI.AccessLevel + "*' ) )" ;
                
                RowFilter       = filter;                
            }
            catch(Exception ex)
            {
                throw new CalsaViaException(ex) ;
            }
        }

        /// <summary>
        /// Binds the domain descriptions and codes of this view to the drop down list.
        /// </summary>
        /// <param name="ddl"></param>
       public 
       void BindTo(DropDownList ddl)
       {
           ddl.DataTextField    = "DOMAIN_DESCRIPTION" ;
           ddl.DataValueField   = "DOMAIN_CODE" ;
           ddl.DataSource       = this ;
           ddl.DataBind() ;   
       }

       /// <summary>
       /// Enables the button and labels it "View".
       /// </summary>
       /// <param name="btn"></param>
       public 
       void BindTo(Button btn)
       {
           btn.Enabled = true ;
           btn.Text = "View" ;
       }

       /// <summary>
       /// Returns the correct filtered View instance for the id parameter specified.
       /// </summary>
       /// <param name="id">"TICKET TYPES"(JF1), "TICKET DATES"(JF2), "ELEMENT TYPES"(CC)</param>
       /// <param name="currentLogin">the login whose access level further filters this list</param>
       /// <returns>a filtered BtGuiView based on the parameters, or null for an unknown id</returns>
       public static 
       BtGuiView CreateInstance(string id, LoggedInDetails currentLogin)
       {
           BtGuiView view=null ; 
           // Each domain accepts its code or its descriptive name in any case. Unknown ids return
           // null, and a null id throws.
           switch (id.ToUpper()) 
           {
               case "TICKET TYPES":
               case "JF1":
                   view = new BtGuiView("JF1", currentLogin) ; 
                   break ;
               case "TICKET DATES":
               case "JF2":
                   view = new BtGuiView("JF2", currentLogin) ; 
                   break ;
               case "CC":
               case "ELEMENT TYPES":
                   view = new BtGuiView("CC", currentLogin) ; 
                   break ;

           }

           return view ;
       }        

        private  
        class PrivateDBConnection : CalsaViaDatabase
        {
            private IDbConnection connection = null ;

            public IDbConnection DBConnection
            {
                get
                {
                    if (connection == null)
                    {
                        // The connection is created once, on first access, and reused after that.
                        connection = ConnectionForDatabase("None given");
                    }
                    return connection; 
                }
            }

            public IDbDataAdapter CreateMyDataAdapter()
            {
                return this.CreateDataAdapter();
            }
        }
    }
}
