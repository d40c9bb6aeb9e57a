using System;
using System.Data;
namespace CalsaVia.Interfaces
{
	/// <summary>
	/// The mode tells the SP builder how to create the cmdObject, and how to return values depending on the execution mode.
	/// If you use ExecuteReader you are responsible for closing the connection after use.
	/// </summary>
	public enum ExecuteMode 
	{
		/// <summary>
		/// Only ExecuteReader returns an open reader; the caller must close its connection.
		/// </summary>
		ExecuteScalar, // use the cmdObject.ExecuteScalar method to get a value. The cmdObject will not be populated.
		ExecuteNonQuery, // use the cmdObject.ExecuteNonQuery method to execute a procedure. The cmdObject will not be populated
		ExecuteReader, // use the cmdObject.ExecuteReader method to execute a procedure. the cmdObject will be populated. 
	}

	/// <summary>
	/// A Stored Procedure builder that uses the DBO manager to get information needed to build stored procedures dynamically..
	/// </summary>
	public interface IStoredProcedureBuilder
	{
		/// <summary>
		/// The name of the stored procedure to use
		/// </summary>
		string ProcedureName {get; set;}
		
		/// <summary>
		/// Generate the cmdObject for SQL execution
		/// </summary>
		void Generate(ExecuteMode mode, IDbCommand cmdObject);

		#region Parameter Methods
		/// <summary>
		/// Add a parameter explicitly as an input parameter.
		/// </summary>
		IDataParameter AddINParameter(string name,System.Data.DbType databaseType);

		/// <summary>
		/// Add a parameter explicitly as an input parameter, with a size.
		/// </summary>
		IDataParameter AddINParameter(string name,System.Data.DbType databaseType, int size);
		
		/// <summary>
		/// Add a parameter explicitly as an input parameter. If the parameter value is a String.Length == 0, it will be NULL when passed to the option.
		/// </summary>
		IDataParameter AddINParameterNullable(string name,System.Data.DbType databaseType);
		
		/// <summary>
		/// Add a parameter explicitly as an input parameter. If the parameter value is a String.Length == 0, it will be NULL when passed to the option.
		/// </summary>
		IDataParameter AddINParameterNullable(string name,System.Data.DbType databaseType,int size);

		/// <summary>
		/// Add the parameter explicitly specified as an output parameter.
		/// </summary>
		IDataParameter AddOUTParameter(string name,System.Data.DbType databaseType);
		
		/// <summary>
		/// Add the parameter explicitly specified as an output parameter, with a size.
		/// </summary>
		IDataParameter AddOUTParameter(string name,System.Data.DbType databaseType,int size);
		#endregion


		/// <summary>
		/// A shortcut to dataparameter.value.tostring /  systemparameters[].value.tostring
		/// </summary>
		int GetIntParameter(string param);
		
		/// <summary>
		/// A shortcut to dataparameter.value.tostring /  systemparameters[].value.tostring
		/// </summary>
		string GetStringParameter(string param);

		
		/// <summary>
		/// Get the error code returned from the DBO
		/// </summary>
		int ErrorCode{get;}
	}
}
