// A small client of the SQL Server stand-in, like sqlcmd: runs a script file (batches split at
// lines that say GO) or a query against one database, and prints the rows.
//   sqlcmd.exe -d DATABASE -i SCRIPT.sql
//   sqlcmd.exe -d DATABASE -Q "select ..."
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text.RegularExpressions;

static class Program
{
	static int Main(string[] args)
	{
		string database = null, script = null, query = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "-d") database = args[i + 1];
			else if (args[i] == "-i") script = File.ReadAllText(args[i + 1]);
			else if (args[i] == "-Q") query = args[i + 1];
		}
		if (database == null || (script ?? query) == null)
		{
			Console.Error.WriteLine("usage: sqlcmd.exe -d DATABASE (-i SCRIPT.sql | -Q QUERY)");
			return 2;
		}
		using (OleDbConnection cn = new OleDbConnection("Provider=SQLOLEDB.1;Initial Catalog=" + database + ";"))
		{
			cn.Open();
			foreach (string batch in Regex.Split(script ?? query, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				if (batch.Trim().Length == 0) continue;
				DataSet result = new DataSet();
				try
				{
					new OleDbDataAdapter(new OleDbCommand(batch, cn)).Fill(result);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e.Message);
					return 1;
				}
				foreach (DataTable table in result.Tables)
				{
					foreach (DataColumn c in table.Columns) Console.Write(c.ColumnName + "\t");
					Console.WriteLine();
					foreach (DataRow row in table.Rows) Console.WriteLine(string.Join("\t", row.ItemArray));
					Console.WriteLine("(" + table.Rows.Count + " rows affected)");
				}
			}
		}
		return 0;
	}
}
