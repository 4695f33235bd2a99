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

	public static T Get<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, All).GetValue(o);
	}

	public static object Call(object o, string name, params object[] args)
	{
		try { return o.GetType().GetMethod(name, All).Invoke(o, args); }
		catch (TargetInvocationException e) { throw e.InnerException; }
	}
}
