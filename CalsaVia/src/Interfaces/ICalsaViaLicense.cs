using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web;


namespace CalsaVia.Interfaces
{
	/// <summary>
	/// The license interface defines all the methods used in the license.
	/// </summary>
	public interface ICalsaViaLicense
	{
		/// <summary>
		/// Returns the connection string for a database name; CreateConnectionForDatabase builds on
		/// it.
		/// </summary>
		string ConnectionStringForDatabase(string dbName);
		/// <summary>
		/// Creates a connecton for the database, parsing the connection string
		/// </summary>
		IDbConnection CreateConnectionForDatabase(string dbName);
		
		/// <summary>
		/// Creates a DataAdapter based on the current connection string
		/// </summary>
		IDbDataAdapter CreateDataAdapter();
		
		/// <summary>
		/// creates a dataadapter from the specified command obejct
		/// </summary>
		IDbDataAdapter CreateDataAdapter(IDbCommand cmd);
		
		/// <summary>
		/// creates a dataadapter from the specified strings
		/// </summary>
		IDbDataAdapter CreateDataAdapter(string statement, IDbConnection cxn);
		
		/// <summary>
		/// Creates a command object of the appropriate type
		/// </summary>
		IDbCommand CreateCommand(String cmdText, IDbConnection cxn);

        /// <summary>
        /// This builder has no logged-in details, so client and site parameters are not filled in.
        /// </summary>
        IStoredProcedureBuilder CreateStoredProcedureBuilder(String storedProcedureName);
		
		/// <summary>
		/// Creates a stored procedure builder with the specified connection. The builder will automatically try to 
		/// build parameters dynamically.
		/// </summary>
		IStoredProcedureBuilder CreateStoredProcedureBuilder(ILoggedInDetails logon, String storedProcedureName);

		/// <summary>
		/// HasFeature tells whether GetFeature can give an object for the type.
		/// </summary>
		bool HasFeature(Type t);

		object GetFeature(Type t);

		// This method is used to reset the licence (remove cached licence) so it will get reread in,
		// next time an item is requested.
		void ResetLicences();

		String DescribeLicences();

		/// <summary>
		/// Applies to trial licences; see TrialLicense and TrialValid.
		/// </summary>
		int TimeLeftOnTrial();

		/// <summary>
		/// Returns the maximmum number of support logins allowed.
		/// </summary>
		int GetMaxLogins();

		/// <summary>
		/// Returns the reserve support logins allowed.
		/// </summary>
		int GetReserveLogins();

		/// <summary>
		/// Returns the maximmum number of support logins allowed.
		/// </summary>
		int GetMaxSupport();

		/// <summary>
		/// Returns the maximmum number of simultaneous end-users allowed to login.
		/// </summary>
		int GetMaxEndUser();

		/// <summary>
		/// TrialLicense says whether the licence is a trial; TrialValid says whether that trial
		/// still holds.
		/// </summary>
		bool TrialLicense();
		bool TrialValid();

		
		bool TeeChartsEnabled();

		/// <summary>
		/// Indicates if users are restricted to local/non-ip address access.
		/// </summary>
		bool RemoteAccess();

		/// <summary>
		/// Indicates if users have the Upload System enabled
		/// </summary>
		bool UploadSystemEnabled();

		/// <summary>
		/// Enables inbound email client account allocation
		/// </summary>
		bool InboundEmailsEnabled();

		/// <summary>
		/// Each of these flags shows whether the licence enables that feature.
		/// </summary>
		bool MultiAgentsEnabled();

		bool SupportsRMA();
		bool SupportsFR();
		bool SupportsSL();
		bool SupportsTT();
	}
}
