using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using CalsaVia.Common;
using CalsaVia.Interfaces;
using solsania.components;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The licence plugins' stored-procedure builders: the call they write and the outputs read back.
	/// </summary>
	public class StoredProcedureBuilderTests
	{
		static readonly LoggedInDetails Login = new LoggedInDetails(2, 3, 4, "u", "p", "ALL", true);

		[Fact]
		public void SqlServerCallNamesEachArgumentAndReturnsItsInOutParameters()
		{
			MSSqlStoredProcedureBuilder builder = new MSSqlStoredProcedureBuilder(Login, "SDS_X");
			builder.AddINParameter("NAME", DbType.String, 20).Value = "n";
			builder.AddINParameter("MESSAGE_IDENTIFIER", DbType.String, 50).Direction = ParameterDirection.InputOutput;
			builder.AddOUTParameter("NEW_ID", DbType.Int32);
			SqlCommand command = new SqlCommand();
			builder.Generate(ExecuteMode.ExecuteNonQuery, command);

			Assert.Equal("EXEC dbo.SDS_X @LOGIN_AGENT_ID=@LOGIN_AGENT_ID,@LOGIN_CLIENT_ID=@LOGIN_CLIENT_ID,@LOGIN_SITE_ID=@LOGIN_SITE_ID,"
				+ "@LOGIN_PERSON_ID=@LOGIN_PERSON_ID,@USERAUTH=@USERAUTH,@NAME=@NAME,@MESSAGE_IDENTIFIER=@MESSAGE_IDENTIFIER OUTPUT,"
				+ "@NEW_ID=@NEW_ID OUTPUT, @ERRCODE=@ERRCODE OUTPUT", command.CommandText);

			SqlCommand bare = new SqlCommand();
			new MSSqlStoredProcedureBuilder("SDS_Y").Generate(ExecuteMode.ExecuteNonQuery, bare);
			Assert.Equal("EXEC dbo.SDS_Y @ERRCODE=@ERRCODE OUTPUT", bare.CommandText);
		}

		[Fact]
		public void SqlServerCallSendsAnUnsetNullableDateAsNullAndClampsAnEarlyDate()
		{
			MSSqlStoredProcedureBuilder builder = new MSSqlStoredProcedureBuilder(Login, "SDS_X");
			IDataParameter releaseDate = builder.AddINParameterNullable("RELEASE_DATE", DbType.DateTime);
			IDataParameter created = builder.AddINParameter("CREATED", DbType.DateTime);
			created.Value = DateTime.MinValue;
			builder.Generate(ExecuteMode.ExecuteNonQuery, new SqlCommand());

			Assert.Equal(SqlDateTime.Null, releaseDate.Value);
			Assert.Equal(SqlDateTime.MinValue.Value, created.Value);
		}

		[Fact]
		public void OutputIsReadBackByItsWholeNameNotAsTheEndOfALoginParameter()
		{
			PostgreSQLStoredProcedureBuilder builder = new PostgreSQLStoredProcedureBuilder(Login, "sds_x");
			builder.AddOUTParameter("SITE_ID", DbType.Int32).Value = 7;

			Assert.Equal(7, builder.GetIntParameter("SITE_ID"));
			Assert.Equal(-1, builder.GetIntParameter("ID"));
		}
	}
}
