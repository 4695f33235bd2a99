// Stand-in for System.Data.SqlClient over the SQL Server stand-in (TSql.cs): SqlConnection and
// SqlCommand with only the members dornefen calls. Compiled into a part when it is not built on
// Windows; the server and instance named in the connection string are not used.
using System.Data;
using Mono.Data.Sqlite;
using SqlServer;

namespace System.Data.SqlClient
{
	public class SqlConnection : IDisposable
	{
		internal SqliteConnection Inner;
		public string ConnectionString { get; set; }
		public ConnectionState State { get { return Inner == null ? ConnectionState.Closed : ConnectionState.Open; } }

		public void Open()
		{
			string database = TSql.Setting(ConnectionString ?? "", "database");
			if (database == "") database = TSql.Setting(ConnectionString ?? "", "Initial Catalog");
			Inner = TSql.Open(database == "" ? "master" : database);
		}

		public void Close()
		{
			if (Inner != null) Inner.Dispose();
			Inner = null;
		}

		public void Dispose() { Close(); }
	}

	public class SqlCommand
	{
		public SqlCommand(string commandText, SqlConnection connection) { CommandText = commandText; Connection = connection; }
		public string CommandText { get; set; }
		public SqlConnection Connection { get; set; }
		public int CommandTimeout { get; set; }

		public int ExecuteNonQuery()
		{
			TSql.RunBatch(ref Connection.Inner, TSql.Tokenize(CommandText));
			return -1;
		}
	}
}
