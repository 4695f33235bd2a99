// Shared test helpers: reflection on the parts' private members, the example files' paths.
using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class H
{
	const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	public static string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

	// the site's databases (test.sh starts the site on a folder of its own)
	public static readonly string SiteData = Environment.GetEnvironmentVariable("SQLSERVER_DATA");
	static H() { }

	public static T Get<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, All).GetValue(o);
	}

	// A new database from the schema script, in a folder of its own, as the site's start does.
	public static void FreshDatabase()
	{
		string folder = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("SQLSERVER_DATA", folder);
		string script = File.ReadAllText(Path.Combine(Root, "GeneralDataService/database/magicwhs.sql"));
		foreach (string batch in System.Text.RegularExpressions.Regex.Split(script, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline))
			if (batch.Trim().Length > 0) new GeneralDataService.DataService().ExecuteNonQuery(batch, 30);
	}

	public static object Call(object o, string name, params object[] args)
	{
		try { return o.GetType().GetMethod(name, All).Invoke(o, args); }
		catch (TargetInvocationException e) { throw e.InnerException; }
	}
}
