using System;
using System.Data;
using CalsaVia.Interfaces;

namespace solsania.components
{

	/// <summary>
	/// Summary description for Orders.
	/// </summary>
	public class OrdersDatabase : Database
	{
		public OrdersDatabase() : base("Orders Database")
		{  }

		public IDataReader GetAllPurchaseOrderList(LoggedInDetails login,int client)
		{
			if (Connection == null) 
			{
				return null;
			}
			try 
			{
				IDbCommand cmd = Connection.CreateCommand();
				IStoredProcedureBuilder builder;
				IDataParameter par;
			
				builder = CreateStoredProcedureBuilder( login, "PROC_GET_PO_LIST");		
				par = builder.AddINParameter("CLIENT_ID", DbType.Int32 );
				par.Value = client;
				par = builder.AddINParameter("PO_ID", DbType.Int32 );
				par.Value = 0;
				par = builder.AddINParameter("STATUS", DbType.String );
				par.Value = "";
				builder.Generate(ExecuteMode.ExecuteReader,cmd);
				
				IDataReader reader = cmd.ExecuteReader();
				return reader;
			}
			catch (Exception) 
			{
				return null;
			}
		}
		public IDataReader GetOpenPurchaseOrderList(LoggedInDetails login,int client)
		{
			if (Connection == null) 
			{
				return null;
			}
			try 
			{
				IDbCommand cmd = Connection.CreateCommand();
				IStoredProcedureBuilder builder;
				IDataParameter par;
			
				builder = CreateStoredProcedureBuilder( login, "PROC_GET_PO_LIST");		
				par = builder.AddINParameter("CLIENT_ID", DbType.Int32 );
				par.Value = client;
				par = builder.AddINParameter("PO_ID", DbType.Int32 );
				par.Value = 0;
				par = builder.AddINParameter("STATUS", DbType.String );
				par.Value = "1";
				builder.Generate(ExecuteMode.ExecuteReader,cmd);
				
				IDataReader reader = cmd.ExecuteReader();
				return reader;
			}
			catch (Exception) 
			{
				return null;
			}
		}
		public IDataReader GetIndividualPurchaseOrder(LoggedInDetails login,int client,int poid)
		{
			if (Connection == null) 
			{
				return null;
			}
			try 
			{
				IDbCommand cmd = Connection.CreateCommand();
				IStoredProcedureBuilder builder;
				IDataParameter par;
			
				builder = CreateStoredProcedureBuilder( login, "PROC_GET_PO_LIST");		
				par = builder.AddINParameter("CLIENT_ID", DbType.Int32 );
				par.Value = client;
				par = builder.AddINParameter("PO_ID", DbType.Int32 );
				par.Value = poid;
				par = builder.AddINParameter("STATUS", DbType.String );
				par.Value = "";
				builder.Generate(ExecuteMode.ExecuteReader,cmd);
				
				IDataReader reader = cmd.ExecuteReader();
				return reader;
			}
			catch (Exception) 
			{
				return null;
			}
		}
		public bool InsertPurchaseOrder(LoggedInDetails login,int client)
		{
			if (Connection == null) 
			{
				return false;
			}
			try 
			{
				Command = Connection.CreateCommand();
				IStoredProcedureBuilder builder;
				IDataParameter par;
			
				builder = CreateStoredProcedureBuilder( login, "PROC_INSERT_PURCHASEORDER");		
				par = builder.AddINParameter("CLIENT_ID", DbType.Int32 );
				par.Value = client;
				builder.Generate(ExecuteMode.ExecuteNonQuery,Command);
				
				Command.ExecuteNonQuery();
				return true;
			}
			catch (Exception) 
			{
				return false;
			}
		}
		public bool UpdatePurchaseOrder(LoggedInDetails login,int client,int poid)
		{
			if (Connection == null) 
			{
				return false;
			}
			try 
			{
				Command = Connection.CreateCommand();
				IStoredProcedureBuilder builder;
				IDataParameter par;
			
				builder = CreateStoredProcedureBuilder( login, "PROC_UPDATE_PURCHASEORDER");		
				par = builder.AddINParameter("CLIENT_ID", DbType.Int32 );
				par.Value = client;
				par = builder.AddINParameter("PO_ID", DbType.Int32 );
				par.Value = poid;
				builder.Generate(ExecuteMode.ExecuteNonQuery,Command);
				
				Command.ExecuteNonQuery();
				return true;
			}
			catch (Exception) 
			{
				return false;
			}
		}
	}
}
