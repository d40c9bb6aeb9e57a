/*
 * Builds the text of a SQL Server EXEC call, plus its SqlParameter list, for one stored procedure.
 * Callers add parameters through the Add methods, which give each name an @ prefix and store them
 * in order. Generate then checks directions against the execute mode and the parameter order,
 * writes an EXEC statement that binds every argument by name, adds an @ERRCODE output for
 * non-query calls, fills typed nulls, clamps dates and attaches every parameter to the command.
 * After execution, GetIntParameter, GetStringParameter and ErrorCode read values back from the
 * same parameter objects.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using CalsaVia.Interfaces;

namespace CalsaVia.Common
{
	/// <summary>
	/// This creates a SQL statement that calls a Microsoft Server Stored Procedure
	/// </summary>
	public class MSSqlStoredProcedureBuilder : IStoredProcedureBuilder
	{
		public string ProcedureName
		{
			get { return name; }
			set { name = value; }
		}
        private string ParameterName(string paramName)
        {
            if (paramName.StartsWith("@"))
            {
                return paramName;
            }
            return "@" + paramName;
        }

        // generate a basic SQL statement
		public	MSSqlStoredProcedureBuilder(string withName)
		{
			name = withName;
			parameters = new ArrayList();
		}

        // generae a SQL Statement that calls a stored procedure
        // and passes the authenticated credentials for the logged in user
        // the procedure must have the following input parameters
		public	MSSqlStoredProcedureBuilder(ILoggedInDetails login, string withName)
		{
			name = withName;
			parameters = new ArrayList();

			// LOGIN_PERSON_ID   INTEGER,
			// LOGIN_AGENT_ID    INTEGER, 
			// LOGIN_SITE_ID     INTEGER,
			// LOGIN_CLIENT_ID   INTEGER,
			// USERAUTH          NVARCHAR(255),
			// ERRCODE           INTEGER OUT

			IDataParameter pa;
			// The login values are added as input parameters first, so inputs the caller adds
			// later keep the all-inputs-first order that Generate needs. Generate binds by name,
			// so their order here need not match the procedure's declaration.
			pa = AddINParameter("LOGIN_AGENT_ID", DbType.Int32);
			pa.Value = login.AgentId;

			IDataParameter pc;
			pc = AddINParameter("LOGIN_CLIENT_ID", DbType.Int32);
			pc.Value = login.ClientId;

			IDataParameter ps;
			ps = AddINParameter("LOGIN_SITE_ID", DbType.Int32);
			ps.Value = login.SiteId;

			IDataParameter pp;
			pp = AddINParameter("LOGIN_PERSON_ID", DbType.Int32);
			pp.Value = login.PersonId;

			IDataParameter pu;
			// USERAUTH carries the login's AccessLevel.
			pu = AddINParameter("USERAUTH", DbType.String);
			pu.Value = login.AccessLevel;
		}

		/// <summary>
		/// Call this after all parameters are added and before execution: it builds the statement
		/// from the current list and attaches each parameter to cmdObject. Reader mode rejects any
		/// non-input parameter, and scalar mode rejects anything other than input or return value,
		/// before the ordering pass runs.
		/// </summary>
		public void Generate(ExecuteMode m, IDbCommand cmdObject)
		{
			cmdObject.CommandType = CommandType.Text;
			string s;
			s = "EXEC dbo."+name + " ";
			switch (m)
			{
			case ExecuteMode.ExecuteReader:
				foreach (IDataParameter pa in parameters)
				{
					if (pa.Direction != ParameterDirection.Input)
					{
						throw new Exception("MSSQLStoredProcedureBuilder::Generate() Reader type can only have IN parameters");
					}
				}
				break;
			
			case ExecuteMode.ExecuteScalar:
				foreach (IDataParameter pa in parameters)
				{
					if (pa.Direction != ParameterDirection.Input && pa.Direction != ParameterDirection.ReturnValue)
					{
						throw new Exception("MSSQLStoredProcedureBuilder::Generate() Scalar type can only have IN parameters");
					}
				}
				break;
			}

			// Order rule: inputs come first, then input-outputs, then outputs. An input after any
			// non-input, or an input-output after an output, throws. Example: inputs A and B
			// followed by output C give EXEC dbo.name @A=@A,@B=@B,@C=@C OUTPUT.
			ParameterDirection previous = ParameterDirection.Input;
			foreach (IDataParameter pa in parameters)
			{
				switch (pa.Direction)
				{
					case ParameterDirection.Input:
						if (previous != ParameterDirection.Input)
						{
							throw new Exception("MSSQLStoredProcedureBuilder::Generate() incorrect ordering of input/output parameters");
						}
						previous = pa.Direction;
						s = s + pa.ParameterName + "=" + pa.ParameterName + ",";
						break;

					case ParameterDirection.InputOutput:
						if (previous != ParameterDirection.Input && previous != ParameterDirection.InputOutput)
						{
							throw new Exception("MSSQLStoredProcedureBuilder::Generate() incorrect ordering of input /output parameters");
						}
						previous = pa.Direction;
						s = s + pa.ParameterName + "=" + pa.ParameterName+" OUTPUT,";
						break;

					case ParameterDirection.Output:
						previous = pa.Direction;
						s = s + pa.ParameterName + "=" + pa.ParameterName+" OUTPUT,";
						break;

					// Any other direction, including ReturnValue, throws here.
					default:
						throw new Exception("MSSQLStoredProcedureBuilder::Generat() return values are not permitted for stored procedures");
				}
			}
			// Removes the comma after the last argument; with no parameters the text ends in the
			// space after the procedure name.
			s = s.TrimEnd(",".ToCharArray());
			// A non-query call always gets an @ERRCODE output appended after the other arguments.
			// This means the procedure must declare an ERRCODE parameter. ErrorCode reads
			// the value back after execution.
			if (m == ExecuteMode.ExecuteNonQuery)
			{
				// The separator is added only when other arguments exist, e.g. no parameters gives
				// EXEC dbo.name @ERRCODE=@ERRCODE OUTPUT. ERRCODE joins the list after the text is
				// built, so the ordering check never sees it but the attach loop below does.
				s = s + (parameters.Count > 0 ? ", " : "") + "@ERRCODE=@ERRCODE OUTPUT";
				errorCode = AddOUTParameter("ERRCODE", DbType.Int32);
				errorCode.Value = 0;
			}
			cmdObject.CommandText = s;
			
			// A nullable parameter still holding a null Value gets a typed SQL null matching its
			// DbType, or DBNull for other types, because SqlClient treats a null Value as no value
			// supplied.
			foreach (IDataParameter pa in parameters)
			{
				if (pa.IsNullable && pa.Value == null)
				{
					switch(pa.DbType)
					{
						case DbType.Binary:
							pa.Value = SqlBinary.Null;
							break;

						case DbType.DateTime:
							pa.Value = SqlDateTime.Null;
							break;

						case DbType.String:
							pa.Value = SqlString.Null;
							break;

						default:
							pa.Value = DBNull.Value;
							break;
					}
				}
				else
				{
					// DateTime values are clamped to the SQL Server datetime range. For example,
					// DateTime.MinValue (year 1) becomes 1753-01-01. Typed SQL nulls and DBNull
					// are sent as they are.
					if ((pa.DbType == DbType.DateTime && pa.Value == null) || pa.Value is DateTime)
					{
						// A null Value converts to DateTime.MinValue, so a non-nullable DateTime
						// parameter left unset is sent as SqlDateTime.MinValue.
						if (Convert.ToDateTime(pa.Value) < SqlDateTime.MinValue.Value) pa.Value = SqlDateTime.MinValue.Value;
						if (Convert.ToDateTime(pa.Value) > SqlDateTime.MaxValue.Value) pa.Value = SqlDateTime.MaxValue.Value;
					}
				}

				if (pa.DbType == DbType.DateTime || pa.Value is DateTime)
				{
					cmdObject.Parameters.Add(pa);					
				}
				else
				{
					cmdObject.Parameters.Add(pa);
				}
			}
		}

		/// <summary>
		/// Each AddIN overload maps a DbType onto one SqlDbType and throws ArgumentException for
		/// any other type; NVarChar gets no size here.
		/// </summary>
		public	IDataParameter AddINParameter(string pname, DbType dbType)
		{
			IDataParameter output;
			switch (dbType)
			{
				case DbType.Int64:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.BigInt);
					break;
				case DbType.Int32:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.Int);
					break;
				case DbType.String:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.NVarChar);
					break;
				case DbType.DateTime:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.DateTime);
					break;
				default:
					throw new ArgumentException("Unrecognized database type "+dbType, Convert.ToString(dbType));
			}
			output.Direction = ParameterDirection.Input;
			parameters.Add(output);
			return output;
		}

		/// <summary>
		/// The size only affects Binary: above 8192 the parameter becomes Image, so 10000 gives
		/// Image and 8000 gives Binary(8000). Other types ignore the size.
		/// </summary>
		public	IDataParameter AddINParameter(string pname, DbType dbType, int size)
		{
			IDataParameter output;
			switch (dbType)
			{
				case DbType.Binary:
					if (size > 8192)
					{
                        output = new SqlParameter(ParameterName(pname), SqlDbType.Image, size);
					}
					else
					{
                        output = new SqlParameter(ParameterName(pname), SqlDbType.Binary, size);
					}
					break;
				case DbType.Int64:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.BigInt);
					break;
				case DbType.Int32:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.Int);
					break;
				case DbType.String:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.NVarChar);
					break;
				case DbType.DateTime:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.DateTime);
					break;
				default:
					throw new ArgumentException("Unrecognized database type "+dbType, Convert.ToString(dbType));
			}
			output.Direction = ParameterDirection.Input;
			parameters.Add(output);
			return output;
		}

		/// <summary>
		/// String and DateTime start out holding a typed SQL null, with the SqlDbType inferred from
		/// that value. Int32 and Int64 start with a null Value, which Generate turns into DBNull.
		/// </summary>
		public	IDataParameter AddINParameterNullable(string pname, DbType dbType)
		{
			IDataParameter output;
			switch (dbType)
			{
				case DbType.Int64:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.BigInt);
					break;
				case DbType.Int32:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.Int);
					break;
				case DbType.String:
                    output = new SqlParameter(ParameterName(pname), SqlString.Null);
					output.Value = SqlString.Null;
					break;
				case DbType.DateTime:
                    output = new SqlParameter(ParameterName(pname), SqlDateTime.Null);
					output.Value = SqlDateTime.Null;
					break;
				default:
					throw new ArgumentException("Unrecognized database type "+dbType, Convert.ToString(dbType));
			}
			output.Direction = ParameterDirection.Input;
			(output as SqlParameter).IsNullable = true;

			parameters.Add(output);
			return output;
		}

		/// <summary>
		/// Works like the overload above but adds sized Binary. A size of 0 or less gives a
		/// zero-length Binary holding SqlBinary.Null. The direction stays at SqlParameter's
		/// default, Input.
		/// </summary>
		public	IDataParameter AddINParameterNullable(string pname, DbType dbType, int size)
		{
			IDataParameter output;
			switch (dbType)
			{
				case DbType.Binary:
					if (size > 8192)
					{
						output = new SqlParameter(ParameterName(pname), SqlDbType.Image, size);
					}
					else
					{
						if (size > 0)
						{
							output = new SqlParameter(ParameterName(pname), SqlDbType.Binary, size);
						}
						else
						{
							output = new SqlParameter(ParameterName(pname), SqlDbType.Binary, 0);
							output.Value = SqlBinary.Null;
						}
					}
					break;
				case DbType.Int64:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.BigInt);
					break;
				case DbType.Int32:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.Int);
					break;
				case DbType.String:
                    output = new SqlParameter(ParameterName(pname), SqlString.Null);
					output.Value = SqlString.Null;
					break;
				case DbType.DateTime:
                    output = new SqlParameter(ParameterName(pname), SqlDateTime.Null);
					output.Value = SqlDateTime.Null;
					break;
				default:
					throw new ArgumentException("Unrecognized database type "+dbType, Convert.ToString(dbType));
			}
			(output as SqlParameter).IsNullable = true;
			parameters.Add(output);
			return output;
		}

		/// <summary>
		/// Add output parameters after all inputs, since Generate throws when an input follows one;
		/// their values are read back after execution through the Get methods.
		/// </summary>
		public	IDataParameter AddOUTParameter(string pname, DbType dbType)
		{
			IDataParameter output;
			switch (dbType)
			{
				case DbType.Int64:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.BigInt);
					break;
				case DbType.Int32:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.Int);
					break;
				case DbType.String:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.NVarChar);
					break;
				case DbType.DateTime:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.DateTime);
					break;
				default:
					throw new ArgumentException("Unrecognized database type "+dbType, Convert.ToString(dbType));
			}
			output.Direction = ParameterDirection.Output;
			parameters.Add(output);
			return output;
		}

		/// <summary>
		/// Only String accepts a size, giving NVarChar of that length; any other type throws.
		/// </summary>
		public	IDataParameter AddOUTParameter(string pname, DbType dbType, int size)
		{
			IDataParameter output;
			switch (dbType)
			{
				case DbType.String:
                    output = new SqlParameter(ParameterName(pname), SqlDbType.NVarChar, size);
					break;
				default:
					throw new ArgumentException("Size argument is invalid for database type "+dbType, Convert.ToString(dbType));
			}
			output.Direction = ParameterDirection.Output;
			parameters.Add(output);
			return output;
		}

		/// <summary>
		/// Finds the first parameter whose name matches after the @ prefix is applied and converts
		/// its Value; a null Value gives 0, and -1 means no parameter has that name.
		/// </summary>
		public	int GetIntParameter(string param)
		{
			foreach (IDataParameter pa in parameters)
			{
				if (pa.ParameterName == ParameterName(param))
				{
					return Convert.ToInt32(pa.Value);
				}
			}			
			return -1;
		}

		/// <summary>
		/// This matches the name as GetIntParameter does, and returns null when nothing
		/// matches.
		/// </summary>
		public	string GetStringParameter(string param)
		{
			foreach (IDataParameter pa in parameters)
			{
				if (pa.ParameterName == ParameterName(param))
				{
					// A match whose Value is null or DBNull gives an empty string, which keeps it
					// distinct from the null returned when nothing matches.
					return Convert.ToString(pa.Value);
				}
			}			
			return null;
		}
        /// <summary>
        /// Returns 0 both when no non-query Generate has run and when the procedure left ERRCODE
        /// null, so 0 also stands for no error.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                if (errorCode == null)
                {
                    return 0;
                }
                if (errorCode.Value == null)
                {
                    return 0;
                }
                if (errorCode.Value == DBNull.Value)
                {
                    return 0;
                }

                return Convert.ToInt32(errorCode.Value);
            }
        }
		private	string			name;
		/// <summary>
		/// Parameters in the order they were added; Generate writes and attaches them in this
		/// order.
		/// </summary>
		private	ArrayList		parameters;
		/// <summary>
		/// Set by Generate only in non-query mode, otherwise null.
		/// </summary>
		private IDataParameter		errorCode;
	}
}
