using System;
using System.Data;
using System.Collections;
using CalsaVia.Interfaces;
using System.Diagnostics;
using Npgsql;
using NpgsqlTypes;

namespace CalsaVia.Common
{
	public class PostgreSQLStoredProcedureBuilder : IStoredProcedureBuilder
	{	
		/// <summary>
		/// The name of the procedure name
		/// </summary>
		private string name;
		
		/// <summary>
		/// The parameters collection for the procedure
		/// </summary>
		private ArrayList parameters; // IDataParemter

		/// <summary>
		/// Places the ERRCODE out parameter we should be getting back from the stored proc
		/// </summary>
		private IDataParameter errorCode;


        /// <summary>
        /// Builds the name of the Parameter'm just pre-fixing the standard naming convention for PostgreSQL stored procedures of v_
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        private string ParameterName(string paramName)
        {
            // Only names starting with "@" are changed, and every "@" in them becomes "v_", so
            // "@ID" gives "v_ID". Names without "@" pass through as they are.
            if (paramName.StartsWith("@")) // assume that it's incorrectly formed
            {
                return paramName.Replace("@", "v_");
            }
            return paramName;
        }

		/// <summary>
		/// Constructs a stored procedure builder object
		/// </summary>
		/// <param name="storedProcedureName">The name of the procedure to be built</param>
		public PostgreSQLStoredProcedureBuilder(string storedProcedureName)
		{
			// The name is lowercased here only; the ProcedureName setter stores a value unchanged.
			this.name = storedProcedureName.ToLower();
			this.parameters = new ArrayList();
			Debug.WriteLine("PostgreSQLStoredProcedureBuilder::PostgreSQLStoredProcedureBuilder(" + this.name + ")");
		}

        /// <summary>
        /// Constructs a PostgreSQLStoredProcedureBuilder from a LoginDetails object
        /// </summary>
        /// <param name="login"></param>
        /// <param name="storedProcedureName"></param>
        public PostgreSQLStoredProcedureBuilder(ILoggedInDetails login, string storedProcedureName)
        {
            this.name = storedProcedureName.ToLower();
            this.parameters = new ArrayList();

            IDataParameter P = this.AddINParameter("LOGIN_AGENT_ID", DbType.Int32);
            P.Value = login.AgentId;

            IDataParameter LoginClient = this.AddINParameter("LOGIN_CLIENT_ID", DbType.Int32);
            LoginClient.Value = login.ClientId;

            IDataParameter LoginSite = this.AddINParameter("LOGIN_SITE_ID", DbType.Int32);
            LoginSite.Value = login.SiteId;

            IDataParameter LoginPerson = this.AddINParameter("LOGIN_PERSON_ID", DbType.Int32);
            LoginPerson.Value = login.PersonId;

            IDataParameter Auth = this.AddINParameter("USERAUTH", DbType.String);
            Auth.Value = login.Profile;
            Debug.WriteLine("PostgreSQLStoredProcedureBuilder::PostgreSQLStoredProcedureBuilder(" + this.name + ")");
        }
	
		public string ProcedureName 
		{
			get { return this.name; }
			set { this.name = value; }
		}
		
		/// <summary>
		/// Supports only Int32, String and DateTime; any other type throws ArgumentException and
		/// adds nothing.
		/// </summary>
		public IDataParameter AddINParameter(string pname, System.Data.DbType dbType)
		{
            try
            {
                IDataParameter result;
                string parameterName = this.ParameterName(pname);

                switch (dbType)
                {
                    case DbType.Int32:
                         result = new NpgsqlParameter(parameterName, NpgsqlDbType.Integer);
                        break;
                    case DbType.String:
                         result = new NpgsqlParameter(parameterName, NpgsqlDbType.Varchar);
                         break;
                    case DbType.DateTime:
                        result = new NpgsqlParameter(parameterName, NpgsqlDbType.Timestamp); // xml tipinde gelmekte TimestampZ olarak donuyordu.
                         break;
                    default:
                        throw new System.ArgumentException("Unrecognized database type " + dbType, Convert.ToString(dbType));
                }

                result.Direction = ParameterDirection.Input;
                this.parameters.Add(result);
                return result;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("PostgreSQLStoredProcedureBuilder::AddINParameter(" + pname + "," + dbType + ")");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
                // Rethrowing with "throw ex" resets the stack trace seen by callers. The trace
                // logged just above keeps the original one.
                throw ex;
            }
           
		}

        /// <summary>
        /// Size applies to String and Binary only; Int32 and DateTime ignore it.
        /// </summary>
        public IDataParameter AddINParameter(string pname, System.Data.DbType dbType, int size)
		{
			IDataParameter lParameter;

			switch (dbType)
			{
				case DbType.Int32:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Integer);
					break;
				case DbType.String:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Varchar, size);
					break;
                case DbType.DateTime:
                    lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Timestamp); // xml tipinde gelmekte TimestampZ olarak donuyordu.
					break;
				case DbType.Binary:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Bytea, size);
					break;				
				default:
					throw new System.ArgumentException("Unrecognized database type " + dbType, Convert.ToString(dbType));
			}

			lParameter.Direction = ParameterDirection.Input;
			this.parameters.Add(lParameter);
			return lParameter;
		}
		
		/// <summary>
		/// Only the String case presets DBNull. DateTime is set to null and Int32 is left unset,
		/// both relying on the DBNull substitution in Generate.
		/// </summary>
		public IDataParameter AddINParameterNullable(string pname, System.Data.DbType dbType)
		{
			IDataParameter lParameter;

			switch (dbType)
			{
				case DbType.Int32:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Integer);
					break;
				case DbType.String:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Varchar);
					lParameter.Value = DBNull.Value;
					break;
                case DbType.DateTime:
                    lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Timestamp); // xml tipinde gelmekte TimestampZ olarak donuyordu.
					lParameter.Value = null;
					break;
				default:
					throw new System.ArgumentException("Unrecognized database type " + dbType, Convert.ToString(dbType));
			}

			lParameter.Direction = ParameterDirection.Input;
			this.parameters.Add(lParameter);
			return lParameter;
		}

		/// <summary>
		/// This overload never sets Direction and relies on the parameter's default. Every type
		/// except Int32 starts as DBNull.
		/// </summary>
		public IDataParameter AddINParameterNullable(string pname, System.Data.DbType dbType, int size)
		{
			IDataParameter lParameter;

			switch (dbType)
			{
				case DbType.Int32:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Integer);
					break;
				case DbType.String:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Varchar, size);
					lParameter.Value = DBNull.Value;
					break;
                case DbType.DateTime:
                    lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Timestamp); // xml tipinde gelmekte TimestampZ olarak donuyordu.
					lParameter.Value = DBNull.Value;
					break;
				case DbType.Binary:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Bytea, size);
					lParameter.Value = DBNull.Value;
					break;	
				default:
					throw new System.ArgumentException("Unrecognized database type " + dbType, Convert.ToString(dbType));
			}
			this.parameters.Add(lParameter);
			return lParameter;			
		}

		/// <summary>
		/// Output parameters are kept for GetIntParameter, GetStringParameter and ErrorCode to read
		/// back after execution.
		/// </summary>
		public IDataParameter AddOUTParameter(string pname, System.Data.DbType dbType)
		{
			IDataParameter lParameter;

			switch (dbType)
			{
				case DbType.Int32:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Integer);
					break;
				case DbType.String:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Varchar);
					break;
                case DbType.DateTime:
                    lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Timestamp); // xml tipinde gelmekte TimestampZ olarak donuyordu.
					break;
				default:
					throw new System.ArgumentException("Unrecognized database type " + dbType, Convert.ToString(dbType));
			}

			lParameter.Direction = ParameterDirection.Output;
			this.parameters.Add(lParameter);
			return lParameter;			
		}

		/// <summary>
		/// Size is accepted only for String; every other type throws.
		/// </summary>
		public IDataParameter AddOUTParameter(string pname, System.Data.DbType dbType, int size)
		{
			IDataParameter lParameter;

			switch (dbType)
			{
				case DbType.String:
					lParameter = new NpgsqlParameter(this.ParameterName(pname), NpgsqlDbType.Varchar, size);
					break;
				default:
					throw new System.ArgumentException("Size argument is invalide for database type " + dbType, Convert.ToString(dbType));
			}

			lParameter.Direction = ParameterDirection.Output;
			this.parameters.Add(lParameter);
			return lParameter;			
		}

		/// <summary>
		/// Binds every collected parameter to cmdObject and sets its command text according to
		/// mode. Reader mode requires only input parameters, and scalar mode allows only input and
		/// return-value parameters. An unrecognised mode is treated as scalar.
		/// </summary>
		public void Generate(CalsaVia.Interfaces.ExecuteMode mode, System.Data.IDbCommand cmdObject)
		{
			Debug.WriteLine("PostgreSQLStoredProcedureBuilder::Generate(" + mode + ")");
			try 
			{				
				switch (mode)
				{  
					case CalsaVia.Interfaces.ExecuteMode.ExecuteReader:						
						// no inormation coming out of the stored proc
						// hence no output parameter
						foreach (IDataParameter param in this.parameters)
						{						
							// Any parameter that is not Input, including ERRCODE from an earlier
							// non-query Generate, makes reader mode throw. The command text is the
							// bare procedure name, with no argument list.
							if (param.Direction != ParameterDirection.Input) 
							{
								throw new Exception("PostgreSQLStoredProcedureBuilder::Generate() Reader type can only have IN parameters");
							}
							// verifed the input param check
							Debug.WriteLine("PostgreSQLStoredProcedureBuilder::Generate() have got input parameter " + param.ParameterName);
						}

						// No out pram check to run - so we can just use the values from the constructor now
						cmdObject.CommandType = CommandType.StoredProcedure;
						cmdObject.CommandText = this.name;

						Debug.WriteLine("PostgreSQLStoredProcedureBuilder::Generate() setting command text to '" + this.name + "'");

						break;

					case CalsaVia.Interfaces.ExecuteMode.ExecuteNonQuery:
						cmdObject.CommandType = CommandType.StoredProcedure;

                        // ERRCODE is appended here, after every caller-added parameter, so it is
                        // always last in the collection. Each call in this mode adds another
                        // ERRCODE, so a builder is meant for one Generate.
                        this.errorCode = this.AddOUTParameter("ERRCODE", System.Data.DbType.Int32);
						this.errorCode.Value = 0;
						// The command text is the bare name: Npgsql writes the argument list from
						// the bound input parameters itself and fills the output parameters (ERRCODE
						// too) from the result columns of the same names.
						cmdObject.CommandText = this.name;
						break;

					case CalsaVia.Interfaces.ExecuteMode.ExecuteScalar:
					default:
						foreach (IDataParameter param in this.parameters)
						{
							// ReturnValue parameters pass this check. Output and InputOutput
							// parameters make this mode throw.
							if ((param.Direction != ParameterDirection.Input) && (param.Direction != ParameterDirection.ReturnValue))
							{
								throw new Exception("PostgreSQLStoredProcedureBuilder::Generate() Scalar type can only have IN parameters");
							}
						}
						// As in the other modes, Npgsql writes the argument list after the bare name.
						cmdObject.CommandType = CommandType.StoredProcedure;
						cmdObject.CommandText = this.name;
						break;
				}
				
				Debug.WriteLine("PostgreSQLStoredProcedureBuilder::Generate() " + cmdObject.CommandText);
				Debug.WriteLine("PostgreSQLStoredProcedureBuilder::Generate() adding " + this.parameters.Count + " arguments");
							
				foreach(IDataParameter param in this.parameters)
				{					
                    // A parameter with no value is sent as DBNull, so a missing value is passed as
                    // an SQL NULL rather than left unset (Npgsql refuses a null value).
                    if (param.Value == null)
                        param.Value = DBNull.Value;
                    cmdObject.Parameters.Add(param);
					Debug.WriteLine("PostgreSQLStoredProcedureBuilder::Generate() adding parameter '" + param.ParameterName + " : " + param.Value + 
						"(" + (param.Value == null ? "null" : param.Value.GetType().FullName) + "," + param.Direction + ")')");
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine("PostgreSQLStoredProcedureBuilder::Generate() exception: " + ex.Message);
				Debug.WriteLine(ex.StackTrace);
				Debug.WriteLine(ex.InnerException);
				// A plain "throw" keeps the original stack trace for the caller.
				throw;
			}
		}

		public int GetIntParameter(string param)
		{
			foreach(IDataParameter parameter in this.parameters)
			{
				// The whole name must match, as it was given to Add..Parameter; -1 is returned
				// when none matches.
				if (parameter.ParameterName == this.ParameterName(param)) return  Convert.ToInt32(parameter.Value);
			}
			return -1;
		}

		public string GetStringParameter(string param)
		{
			foreach(IDataParameter parameter in this.parameters)
			{
				// Name match as in GetIntParameter. Null is returned when nothing matches, and
				// an empty string when the match holds DBNull.
				if (parameter.ParameterName == this.ParameterName(param)) return Convert.ToString(parameter.Value);
			}
			return null;
		}

		public int ErrorCode 
		{
			get
			{
				// Null means Generate was never run in non-query mode, so ERRCODE was never added;
				// 0 is reported as no error.
				if (this.errorCode == null) 
				{
					Debug.WriteLine("PostgreSQLStoredProcedureBuilder::get_ErrorCode - ERRCODE not included in procedure arguments");
					return 0;
				}

				if (this.errorCode.Value == null)
				{
					Debug.WriteLine("PostgreSQLStoredProcedureBuilder::get_ErrorCode = null ERRCODE returned, assuming 0");
					return 0; // assume no error
				}

				// A DBNull ERRCODE is also treated as success, as is a null value above.
				if (this.errorCode.Value == DBNull.Value) 
				{
					Debug.WriteLine("PostgreSQLStoredProcedureBuilder::get_ErrorCode = null ERRCODE ");
					return 0; // assume no error
				}

				// Convert.ToInt32 throws if the procedure returns a value that is not numeric.
				return Convert.ToInt32(this.errorCode.Value);
			}
		}
	}
}
