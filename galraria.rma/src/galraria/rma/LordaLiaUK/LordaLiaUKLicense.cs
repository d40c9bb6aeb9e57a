/*
 * Supplies the database, feature and licensing answers the host application asks of an
 * ICalsaViaLicense. SQL Server connections, commands, adapters and stored-procedure builders all
 * come from this class, and every connection uses the string from ConnectionStringForDatabase.
 * Most licence queries return fixed values rather than reading any licence data.
 */
namespace galraria.rma.LordaLiaUK
{
    using System;
    using System.Data;

    using System.Data.SqlClient;

    using CalsaVia.Common;
    using CalsaVia.Interfaces;


	public class LordaLiaUKLicense : ICalsaViaLicense 
	{
		public LordaLiaUKLicense()
		{
		}

		#region ICalsaViaLicense Members


		/// <summary>
		/// There is no licence text to describe, so this returns an empty string.
		/// </summary>
		public string DescribeLicences()
		{
			return "";
		}

        public void ResetLicences()
        {
        }


		/// <summary>
		/// The connection string depends only on the machine this process runs on. One named
		/// development machine gets its own server and catalog, and every other machine gets the
		/// other one.
		/// </summary>
		public string ConnectionStringForDatabase(string dbName)
		{
			// look to see which machine we're on.

			
			string machineName =  System.Environment.MachineName;

			// Upper-casing the machine name makes the match case-insensitive, so "devhost" or
			// "DevHost" also choose the first string.
			if (machineName.ToUpper() == "DEVHOST")
			{
				return "Network Library=DBMSSOCN;Data Source=devhost.example;Initial Catalog=sds_db;Password=<password>;User ID=<db-user>;";
			}
			else
			{
				return "Network Library=DBMSSOCN;Data Source=db.example;Initial Catalog=solsania_db;Password=<password>;User ID=<db-user>;";
			}
		}

		public System.Data.IDbConnection CreateConnectionForDatabase(string dbName)
		{
			// The connection is created but not opened; the caller opens and disposes it.
			return new SqlConnection(ConnectionStringForDatabase(dbName));
		}

		public System.Data.IDbCommand CreateCommand(string cmdText, System.Data.IDbConnection cmd)
		{
			// The 'as' cast gives null for a connection that is not a SqlConnection, and the
			// command is then created without a connection.
			return new SqlCommand(cmdText, cmd as SqlConnection);
		}

		public System.Data.IDbDataAdapter CreateDataAdapter()
		{
			return new SqlDataAdapter();
		}

		public System.Data.IDbDataAdapter CreateDataAdapter(System.Data.IDbCommand cmd)
		{
			// The 'as' cast gives null for a non-SqlCommand, and the adapter is then built with no
			// select command.
			return new SqlDataAdapter(cmd as SqlCommand);
		}

		public System.Data.IDbDataAdapter CreateDataAdapter(string statement, System.Data.IDbConnection cxn)
		{
			return new SqlDataAdapter(statement, cxn as SqlConnection);
		}

		public IStoredProcedureBuilder CreateStoredProcedureBuilder(string withName)
		{
			return new MSSqlStoredProcedureBuilder(withName);
		}

		public IStoredProcedureBuilder CreateStoredProcedureBuilder(ILoggedInDetails login, string withName)
		{
			return new MSSqlStoredProcedureBuilder(login, withName);
		}

		public bool HasFeature(Type t)
		{
			// No optional features are offered, so this is always false, matching GetFeature's
			// null.
			return false;
		}

		public object GetFeature(Type t)
		{
			return null;
		}

		public bool TrialLicense()
		{
			return false;
		}

		public bool TrialValid()
		{
			return false;
		}

		public int TimeLeftOnTrial()
		{
			return 0;
		}

		public bool RemoteAccess()
		{
			return false;
		}

		public int GetMaxLogins()
		{
			return 0;
		}

		public int GetReserveLogins()
		{
			return 0;
		}

		public int GetMaxSupport()
		{
			// Support users are capped at 9999. Login and end-user limits return 0.
			return 9999;
		}

		public int GetMaxEndUser()
		{
			return 0;
		}

		public bool TeeChartsEnabled()
		{
			return true;
		}

		public bool UploadSystemEnabled()
		{
			return false;
		}

		public bool InboundEmailsEnabled()
		{
			return false;
		}

		public bool MultiAgentsEnabled()
		{
			return false;
		}

		#endregion

		#region ICalsaViaLicense Members


		public bool SupportsTT()
		{
			return true;
		}

		public bool SupportsRMA()
		{
			return true;
		}

		public bool SupportsSL()
		{
			return true;
		}

		public bool SupportsFR()
		{
			return true;
		}

		#endregion
	}
}
