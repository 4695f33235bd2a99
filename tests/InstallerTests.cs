/*
 * Runs the setup host's install and uninstall as separate Mono processes. Each test instance uses
 * a temp root of its own, with the app, data, source and registry folders beneath it. Assertions
 * read what the host leaves behind: install log, database file, web.config, login page, registry
 * values and shortcuts. One test starts the installed site on port 8090 and queries the restored
 * database. xUnit builds a new instance per test, and Dispose uninstalls whatever Install recorded
 * before deleting the root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Xunit;

// The setup custom action as the example host calls it, against the running site's admin page.
public class InstallerTests : IDisposable
{
	readonly string root = Path.Combine(Path.GetTempPath(), "backend-setup-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// The trailing slash lets file names be appended directly, as in App + "login.aspx".
	/// </summary>
	string App { get { return root + "/App/"; } }
	string Data { get { return root + "/data"; } }
	static readonly string Desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
	/// <summary>
	/// Set by Install before the host runs, so Dispose also uninstalls after an install that
	/// failed.
	/// </summary>
	string installed;

	// each test that installs uninstalls at its end, and leaves no files behind
	public void Dispose()
	{
		string output;
		if (installed != null) Host(out output, null, "uninstall", "AppLocation=" + App, "SoftName=" + installed);
		Directory.Delete(root, true);
	}

	/// <summary>
	/// Without a user the host runs under mono directly. With one, runuser starts it as that user,
	/// with HOME and MONO_REGISTRY_PATH inside the root so the registry the host sees is the root's
	/// own folder. Every argument is quoted, which keeps values with spaces in one piece.
	/// </summary>
	int Host(out string output, string user, params string[] args)
	{
		Directory.CreateDirectory(App);
		ProcessStartInfo start = new ProcessStartInfo(user == null ? "mono" : "runuser",
			(user == null ? "" : "-u " + user + " -- env HOME=" + root + " MONO_REGISTRY_PATH=" + root + "/registry mono ") + "\"" + Path.Combine(H.Root, "dornefen/example/bin/Debug/net48/SetupHost.exe") + "\" "
			+ string.Join(" ", args.Select(a => "\"" + a + "\"")))
		{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
		// MONO_IOMAP=all lets Mono resolve Windows-style paths and letter case used by the host.
		start.EnvironmentVariables["MONO_IOMAP"] = "all";
		// The host restores its database into this instance's data folder.
		start.EnvironmentVariables["SQLSERVER_DATA"] = Data;
		using (Process p = Process.Start(start))
		{
			output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
			p.WaitForExit();
			return p.ExitCode;
		}
	}

	int Install(string name, params string[] more)
	{
		string output;
		installed = name;
		int rc = Host(out output, null, new[] { "install", "AppLocation=" + App, "AppID=7", "SoftName=" + name, "SrcDir=" + root + "/src/" }.Concat(more).ToArray());
		return rc;
	}

	/// <summary>
	/// The login page is read as GB2312 text.
	/// </summary>
	string Login() { return File.ReadAllText(App + "login.aspx", Encoding.GetEncoding("gb2312")); }

	[Fact]
	public void InstallRestoresDatabaseAndPointsTheSiteAtIt()
	{
		// values reach the action as given, capitals included
		string name = "MagicWHS" + Guid.NewGuid().ToString("N").Substring(0, 6);
		// The customer SQL runs after the restore, and the site query below reads back its news
		// row.
		Assert.Equal(0, Install(name, "CustTitle=Acme仓库", "CustBottom1=Yes", "CustomerSql=insert into news values (9, N'Welcome')"));
		Assert.Contains("install complete!", File.ReadAllText(App + "install.log"));
		// the database, adjusted: menus off, news cleared but for the customer's
		Assert.True(File.Exists(Path.Combine(Data, "magicwhs.db")));
		// web.config: the restored database and the site's URL from the admin page
		XmlDocument config = new XmlDocument();
		config.Load(App + "web.config");
		Assert.Equal("Provider=SQLOLEDB.1;Persist Security Info=False;User ID=sa;Initial Catalog=magicwhs;Data Source=(local)\\SQLEXPRESS;",
			config.SelectSingleNode("//appSettings/add[@key='dsn']/@value").Value);
		Assert.Equal("http://localhost:8080/DataService.asmx", config.SelectSingleNode("//MagicControls.Properties.Settings/setting/value").InnerText);
		Assert.Contains("onclick=\"openmain('&title=Acme仓库');\"", Login());
		Assert.Contains("statement1=\"Yes\";", Login());
		using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Zenlavia\whs"))
		{
			Assert.Equal(App, key.GetValue("installdir"));
			// The install date is stored as today's date in the default string format.
			Assert.Equal(DateTime.Today.ToString(), key.GetValue("installdate"));
		}
		Assert.Equal("[InternetShortcut]\r\nURL=http://localhost:8080\r\n", File.ReadAllText(Path.Combine(Desktop, name + ".url")));
		Assert.Contains("Arguments=/X {A7C66974-8601-4E73-837C-31065791E5D8}", File.ReadAllText("/卸载神奇仓库管理软件.lnk"));
		// the installed site answers from the restored database
		Assert.Equal(0, Site("start"));
		try
		{
			XmlDocument answer = new XmlDocument();
			answer.LoadXml(new WebClient().DownloadString("http://127.0.0.1:8090/DataService.asmx/ExecuteScalar?timeout=30&sql="
				+ Uri.EscapeDataString("select title from news where serialcolumn=9")));
			Assert.Equal("Welcome", answer.DocumentElement.InnerText);
		}
		finally { Site("stop"); }
		// uninstall removes the shortcuts
		string output;
		Assert.Equal(0, Host(out output, null, "uninstall", "AppLocation=" + App, "SoftName=" + name));
		Assert.False(File.Exists(Path.Combine(Desktop, name + ".url")));
		Assert.False(File.Exists("/" + name + ".url"));
		Assert.False(File.Exists("/卸载神奇仓库管理软件.lnk"));
	}

	int Site(string command)
	{
		// SITE_DIR gets the app folder without its trailing slash, and SITE_ADMIN 0 is passed with
		// the install's own data folder.
		ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(H.Root, "tools/site.sh") + " " + command) { UseShellExecute = false };
		start.EnvironmentVariables["SITE_DIR"] = App.TrimEnd('/');
		start.EnvironmentVariables["SITE_PORT"] = "8090";
		start.EnvironmentVariables["SITE_ADMIN"] = "0";
		start.EnvironmentVariables["SQLSERVER_DATA"] = Data;
		using (Process p = Process.Start(start)) { p.WaitForExit(); return p.ExitCode; }
	}

	[Fact]
	public void WithoutCustomerParametersLoginPageStaysAsItIs()
	{
		Assert.Equal(0, Install("仓库" + Guid.NewGuid().ToString("N").Substring(0, 6)));
		// With no customer parameters the installed login page equals the example's source file
		// byte for byte.
		Assert.Equal(File.ReadAllText(Path.Combine(H.Root, "dornefen/example/login.aspx")), Login());
	}

	[Fact]
	public void ReviseOtherChangesOnlyWhatIsGiven()
	{
		Assert.Equal(0, Install("仓库" + Guid.NewGuid().ToString("N").Substring(0, 6), "CustBmess=提示", "CustManualUrl=http://h/m.htm", "CustBottom2=客服热线"));
		// Only the given parameters appear in the openmain call, and statement1 keeps its default
		// text because CustBottom1 was not passed.
		Assert.Contains("onclick=\"openmain('&bmess=提示&manualurl=http://h/m.htm');\"", Login());
		Assert.Contains("statement1=\"神奇软件 版权所有\";", Login());
		Assert.Contains("statement2=\"客服热线\";", Login());
	}

	[Fact]
	public void InstallFailingPartWayRollsBack()
	{
		string name = "仓库" + Guid.NewGuid().ToString("N").Substring(0, 6);
		Directory.CreateDirectory(Desktop);
		// A shortcut with an old URL already exists. The failing install must still remove it.
		File.WriteAllText(Path.Combine(Desktop, name + ".url"), "[InternetShortcut]\r\nURL=http://old\r\n");
		// The customer SQL names a table that does not exist, so the install fails after the
		// restore has started and exits with 1.
		Assert.Equal(1, Install(name, "CustomerSql=update nosuchtable set x=1"));
		string log = File.ReadAllText(App + "install.log");
		Assert.DoesNotContain("installdatabase ok!", log);
		Assert.False(File.Exists(Path.Combine(Desktop, name + ".url")));
	}

	[Fact]
	public void RefusesUserWhoIsNotAdministrator()
	{
		Directory.CreateDirectory(App);
		// The root is opened to everyone so the unprivileged user can write the log.
		Process.Start("chmod", "-R 777 " + root).WaitForExit();
		// a registry where the setup's key does not exist yet, and that the user may not write
		Directory.CreateDirectory(root + "/registry");
		string output;
		Assert.Equal(1, Host(out output, "nobody", "install", "AppLocation=" + App, "AppID=7", "SoftName=x", "SrcDir=" + root + "/src/"));
		Assert.Contains("没有系统管理员权限，无法安装！", output);
		Assert.Contains("没有系统管理员权限，无法安装！", File.ReadAllText(App + "install.log"));
		// Refusal happens before any database is restored.
		Assert.False(File.Exists(Path.Combine(Data, "magicwhs.db")));
	}
}
