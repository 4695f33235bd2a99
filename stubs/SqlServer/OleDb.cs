// Stand-in for System.Data.OleDb over the SQL Server stand-in (TSql.cs): only the members that
// GeneralDataService calls. Compiled into a part when it is not built on Windows, where a type in
// the compilation takes the place of the framework's (Mono's OleDb is not implemented).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;
using SqlServer;

namespace System.Data.OleDb
{
	public class OleDbConnection : DbConnection
	{
		internal SqliteConnection Inner;
		internal OleDbTransaction Current;
		string connectionString = "";

		public OleDbConnection() { }
		public OleDbConnection(string connectionString) { this.connectionString = connectionString; }

		public override string ConnectionString { get { return connectionString; } set { connectionString = value ?? ""; } }
		public string Provider { get { return TSql.Setting(connectionString, "Provider"); } }
		public override string Database { get { return TSql.Setting(connectionString, "Initial Catalog"); } }
		public override string DataSource { get { return TSql.Setting(connectionString, "Data Source"); } }
		public override string ServerVersion { get { return "08.00.2039"; } }
		public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : ConnectionState.Open; } }

		public override void Open()
		{
			if (Inner == null) Inner = TSql.Open(Database);
		}

		public override void Close()
		{
			if (Inner != null) Inner.Dispose();
			Inner = null;
		}

		public new OleDbTransaction BeginTransaction()
		{
			return Current = new OleDbTransaction(this, Inner.BeginTransaction());
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return BeginTransaction(); }
		public override void ChangeDatabase(string databaseName) { Close(); connectionString = connectionString.Replace(Database, databaseName); Open(); }
		protected override DbCommand CreateDbCommand() { return new OleDbCommand("", this); }
		protected override void Dispose(bool disposing) { Close(); base.Dispose(disposing); }
	}

	public class OleDbTransaction : DbTransaction
	{
		readonly OleDbConnection connection;
		internal SqliteTransaction Inner;

		internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner) { this.connection = connection; Inner = inner; }
		protected override DbConnection DbConnection { get { return connection; } }
		public override IsolationLevel IsolationLevel { get { return IsolationLevel.Serializable; } }
		public override void Commit() { Inner.Commit(); connection.Current = null; }
		public override void Rollback() { Inner.Rollback(); connection.Current = null; }
	}

	public class OleDbCommand : DbCommand
	{
		readonly SqliteCommand inner = new SqliteCommand();
		OleDbConnection connection;
		string text = "";

		public OleDbCommand() { }
		public OleDbCommand(string text, OleDbConnection connection) { this.text = text; this.connection = connection; }

		public override string CommandText { get { return text; } set { text = value ?? ""; } }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public new OleDbConnection Connection { get { return connection; } set { connection = value; } }
		protected override DbConnection DbConnection { get { return connection; } set { connection = (OleDbConnection)value; } }
		protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
		protected override DbTransaction DbTransaction { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public override void Cancel() { }
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }

		// Translates the T-SQL into the inner SQLite command; the builder's '?' parameters bind by
		// position, procedure arguments by name.
		SqliteCommand Ready()
		{
			List<SqliteParameter> given = new List<SqliteParameter>();
			foreach (SqliteParameter p in inner.Parameters)
				if (p.ParameterName == null || !p.ParameterName.StartsWith("@p"))
				{
					p.ParameterName = null;
					// the adapter reuses its parameters row after row: each binds as its value's type
					if (p.Value is string) p.Value = TSql.DateValue((string)p.Value);
					if (p.Value is string) p.DbType = DbType.String;
					else if (p.Value != null && p.Value != DBNull.Value) p.DbType = DbType.Object;
					given.Add(p);
				}
			inner.Parameters.Clear();
			foreach (SqliteParameter p in given) inner.Parameters.Add(p);
			string batch = CommandType == CommandType.StoredProcedure ? "exec " + text : text;
			inner.Connection = connection.Inner;
			inner.Transaction = connection.Current == null ? null : connection.Current.Inner;
			inner.CommandText = TSql.Prepare(connection.Inner, batch, inner, null);
			// a batch of definitions only leaves nothing to run: SQLite takes an unknown pragma as a no-op
			if (inner.CommandText.Trim().Length == 0) inner.CommandText = "pragma none";
			return inner;
		}

		public override int ExecuteNonQuery()
		{
			return Ready().ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return Ready().ExecuteScalar();
		}

		public new OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(Ready().ExecuteReader());
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return Ready().ExecuteReader(behavior);
		}
	}

	public class OleDbDataReader
	{
		readonly SqliteDataReader inner;
		internal OleDbDataReader(SqliteDataReader inner) { this.inner = inner; }
		public bool Read() { return inner.Read(); }
		public string GetString(int i) { return Convert.ToString(inner.GetValue(i)); }
		public void Close() { inner.Close(); }
	}

	public class OleDbDataAdapter : DbDataAdapter
	{
		public event EventHandler<RowUpdatingEventArgs> RowUpdating;

		public OleDbDataAdapter() { }
		public OleDbDataAdapter(OleDbCommand selectCommand) { SelectCommand = selectCommand; }
		public new OleDbCommand SelectCommand { get { return (OleDbCommand)base.SelectCommand; } set { base.SelectCommand = value; } }

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			if (RowUpdating != null) RowUpdating(this, value);
		}
	}

	// Writes column names unquoted with '?' placeholders, as SQL Server's OLE DB provider does.
	public class OleDbCommandBuilder : DbCommandBuilder
	{
		public OleDbCommandBuilder(OleDbDataAdapter adapter)
		{
			QuotePrefix = QuoteSuffix = "";
			DataAdapter = adapter;
			// reads the select's schema now: an entity that can't be read fails here
			GetInsertCommand();
		}

		public new OleDbCommand GetInsertCommand() { return (OleDbCommand)base.GetInsertCommand(); }
		public new OleDbCommand GetUpdateCommand() { return (OleDbCommand)base.GetUpdateCommand(); }
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
		protected override string GetParameterName(int parameterOrdinal) { return "p" + parameterOrdinal; }
		protected override string GetParameterName(string parameterName) { return parameterName; }
		protected override string GetParameterPlaceholder(int parameterOrdinal) { return "?"; }

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			OleDbDataAdapter oledb = (OleDbDataAdapter)adapter;
			if (adapter == DataAdapter) oledb.RowUpdating -= Handler; else oledb.RowUpdating += Handler;
		}

		void Handler(object sender, RowUpdatingEventArgs e) { RowUpdatingHandler(e); }
	}
}
