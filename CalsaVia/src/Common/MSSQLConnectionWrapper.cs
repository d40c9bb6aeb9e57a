/*
 * Forwards every IDbConnection member to an inner connection, which is either a SqlConnection
 * built from a connection string or any connection passed in, such as Npgsql. The parameterless
 * BeginTransaction is the one exception: it returns a DummyTransaction whose Commit and Rollback
 * do nothing. BeginTransaction(IsolationLevel) still starts a real transaction on the inner
 * connection.
 */
namespace CalsaVia.Common {
    using System.Security.Cryptography;
    using System.Data;
    using System.Data.SqlClient;

    using CalsaVia.Interfaces;


    public class MSSQLConnectionWrapper : IDbConnection {

        private IDbConnection handle = null;
        
        // Returns the true connection object
        public SqlConnection TrueConnection
        {
            get
            {
                // Returns null when the inner connection is not a SqlConnection, which is the case
                // for a wrapped Npgsql connection.
                return this.handle as SqlConnection;
            }
        }

        public MSSQLConnectionWrapper(string connectionString) {
            handle = new SqlConnection(connectionString);
        }

        // Wraps another provider's connection (Npgsql) so it gets the same do-nothing transaction
        public MSSQLConnectionWrapper(IDbConnection cxn) {
            handle = cxn;
        }

        public void ChangeDatabase(string databaseName) {
            handle.ChangeDatabase(databaseName);
        }

        public IDbTransaction BeginTransaction(IsolationLevel il) {
            return handle.BeginTransaction(il);
        }

        /// <summary>
        /// Reachable only through an IDbConnection reference. Work done under this transaction goes
        /// straight to the database, so Rollback undoes nothing.
        /// </summary>
        IDbTransaction IDbConnection.BeginTransaction() {
            return new DummyTransaction(handle);
        }

        public ConnectionState State { get { return handle.State; } }
        public string ConnectionString {
            get {return handle.ConnectionString;}
            set {handle.ConnectionString = value;}
        }

        public IDbCommand CreateCommand() {
            return handle.CreateCommand();
        }

        public void Open() {
            handle.Open();
        }

        public void Close() {
            handle.Close();
        }

        public string Database {
            get {return handle.Database;}
        }

        public int ConnectionTimeout {
            get {return handle.ConnectionTimeout;}
        }

        public void Dispose()
        {
            handle.Dispose();
        }

        private class DummyTransaction : IDbTransaction
        {
            IDbConnection myCxn;
            public DummyTransaction(IDbConnection cxn)
            {
                myCxn = cxn;
            }

            public void Rollback()
            {
            }

            public void Commit()
            {
            }

            /// <summary>
            /// Returns the inner connection rather than the wrapper that created it.
            /// </summary>
            public IDbConnection Connection
            {
                get
                {
                    return myCxn;
                }
            }

            public IsolationLevel IsolationLevel
            {
                get
                {
                    // The zero value of the enum, not a level read from the connection.
                    return default(IsolationLevel);
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
