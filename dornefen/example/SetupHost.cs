// Example setup host: does the part of the setup program (msiexec) that runs the custom action,
// and no more. It lays the site out in AppLocation (the site's files and bin/ from the build,
// database/magicjxc.bak, which here is the schema script, and a sample login.aspx in gb2312),
// creates the registry key the action writes to and the desktop folder, sets Context from Name=value arguments and calls
// Install then Commit (Rollback when Install throws), or Uninstall.
//   SetupHost.exe install AppLocation=/path/ AppID=1 SoftName=... SrcDir=/path/ [CustTitle=...] ...
//   SetupHost.exe uninstall AppLocation=/path/ SoftName=...
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

static class SetupHost
{
	static int Main(string[] args)
	{
		if (args.Length < 2 || (args[0] != "install" && args[0] != "uninstall"))
		{
			Console.Error.WriteLine("usage: SetupHost.exe install|uninstall AppLocation=/path/ AppID=.. SoftName=.. SrcDir=.. [CustTitle=..] [CustBmess=..] [CustManualUrl=..] [CustBottom1=..] [CustBottom2=..] [CustomerSql=..]");
			return 2;
		}
		string[] parameters = args.Skip(1).ToArray();
		dornefen.Installer1 installer = new dornefen.Installer1();
		// msiexec passes each value as typed; Mono's command-line parser would lowercase them
		installer.Context = new InstallContext();
		foreach (string parameter in parameters)
			installer.Context.Parameters[parameter.Substring(0, parameter.IndexOf('='))] = parameter.Substring(parameter.IndexOf('=') + 1);
		IDictionary state = new Hashtable();
		if (args[0] == "uninstall")
		{
			installer.Uninstall(state);
			return 0;
		}
		string location = installer.Context.Parameters["AppLocation"];
		LayOut(location);
		try
		{
			installer.Install(state);
			installer.Commit(state);
			Console.WriteLine("installed in " + location);
			return 0;
		}
		catch (Exception e)
		{
			Console.Error.WriteLine(e.Message);
			installer.Rollback(state);
			return 1;
		}
	}

	static void LayOut(string location)
	{
		string top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
		string site = Path.Combine(top, "GeneralDataService/site");
		Directory.CreateDirectory(Path.Combine(location, "bin"));
		Directory.CreateDirectory(Path.Combine(location, "database"));
		foreach (string file in new[] { "DataService.asmx", "web.config" })
			File.Copy(Path.Combine(site, file), Path.Combine(location, file), true);
		foreach (string dll in Directory.GetFiles(Path.Combine(top, "GeneralDataService/bin/Debug/net48"), "*.dll"))
			File.Copy(dll, Path.Combine(location, "bin", Path.GetFileName(dll)), true);
		string backup = Path.Combine(top, "GeneralDataService/database/magicwhs.sql");
		if (File.Exists(backup)) File.Copy(backup, Path.Combine(location, "database/magicjxc.bak"), true);
		File.WriteAllText(Path.Combine(location, "login.aspx"), File.ReadAllText(Path.Combine(top, "dornefen/example/login.aspx")), Encoding.GetEncoding("gb2312"));
		// the setup program's privileged part: a non-administrator cannot create the key, and Installer1 refuses
		try { Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zenlavia\whs").Close(); }
		catch (System.Security.SecurityException) { }
		Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
	}
}
