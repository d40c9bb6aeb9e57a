/*
 * Abstract base that fetches one connection per instance for a named database, keeps it, and runs
 * stored procedures on it. The constructor only records the name. The Connection getter resolves
 * the connection on first use and caches it. OpenDatabase, CloseDatabase, BeginTransaction and
 * ExecuteStoredProcedure all go through that getter, so open the connection with OpenDatabase
 * before starting a transaction or running a procedure.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;
using CalsaVia.Common;
using System.Data;
using System.Data.SqlClient;
using Utils = galraria.rma.Utils;

namespace solsania.components
{
    /// <summary>
    /// Base class for opening Databases
    /// </summary>

    public abstract class Database : CalsaViaDatabase
    {
        private string useDatabase;
        /// <summary>
        /// Stays null until the Connection getter first runs, then holds the connection it
        /// resolved.
        /// </summary>
        private IDbConnection sqlConnection1;

        /// <summary>
        /// SQL Command to Execute
        /// </summary>
        protected IDbCommand c;

        /// <summary>
        /// Init Constructor
        /// </summary>
        /// <param name="databaseName"></param>
        public Database(string databaseName)
        {
            useDatabase = databaseName;
        }

        /// <summary>
        /// The Connection for this valuator
        /// </summary>
        protected IDbConnection Connection
        {
            get
            {
                // Any failure here is caught, including the null-result throw below. It is logged
                // at critical severity and replaced by one generic exception, so callers never see
                // the original exception type.
                try
                {
                    if (sqlConnection1 == null)
                    {
                        sqlConnection1 = ConnectionForDatabase(useDatabase);
                        if (sqlConnection1 == null)
                        {
                            throw new Exception("Cannot get connection ");
                        }
                    }

                    return sqlConnection1;
                }
                catch (Exception e)
                {
                    Utils.DebugTrace(Utils.Severity.Critical, "", "IDbConnection.Connection ERROR - " + e.Message);
                    throw new Exception("... Unable to establish connection with the database. Check that the solsania_db exists and that there is a valid user login called razorlogin. See Logs for more information.");
                }

            }
        }

        public IDbTransaction BeginTransaction()
        {
            if (Connection == null)
            {
                throw new Exception("Unable to begin transaction : Connection is null");
            }

            return Connection.BeginTransaction();
        }

        protected IDbCommand Command
        {
            get
            {
                return c;
            }
            set
            {
                c = value;
            }
        }

        /// <summary>
        /// Reports failure as false instead of throwing. This also covers the case where no
        /// connection can be obtained at all.
        /// </summary>
        public virtual bool OpenDatabase()
        {
            try
            {
                Connection.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Because this goes through Connection, closing an instance that was never used still
        /// resolves a connection first.
        /// </summary>
        public void CloseDatabase()
        {
            if (Connection != null)
            {
                Connection.Close();
            }
        }
        
        /// <summary>
        /// The builder fills the command for a non-query call, and its ErrorCode becomes the return
        /// value. The commit runs in finally after that value is taken, and only while trans is
        /// still set. The catch rolls back and clears trans so the finally cannot commit a failed
        /// run, then rethrows.
        /// </summary>
        public int ExecuteStoredProcedure(CalsaVia.Interfaces.IStoredProcedureBuilder proc)
        {
            IDbTransaction trans = null;

            try
            {

                trans = Connection.BeginTransaction();

                Command = Connection.CreateCommand();

                proc.Generate(CalsaVia.Interfaces.ExecuteMode.ExecuteNonQuery, Command);

                Command.ExecuteNonQuery();

                return proc.ErrorCode;
            }
            catch (Exception)
            {
                trans.Rollback();
                trans = null;
                throw;
            }
            finally
            {
                if (trans != null)
                    trans.Commit();
            }
        }
    }
}
