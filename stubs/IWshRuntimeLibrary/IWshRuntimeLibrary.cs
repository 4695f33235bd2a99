// Stand-in for Windows Script Host's COM library (IWshRuntimeLibrary): only the members that the
// setup's CreateShortcut uses. Save writes the shortcut file: a .url as an [InternetShortcut] file
// holding its URL, a .lnk with its target, arguments, icon and window style as text.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface IWshURLShortcut
	{
		string TargetPath { get; set; }
		void Save();
	}

	public interface IWshShortcut
	{
		string TargetPath { get; set; }
		string Arguments { get; set; }
		string IconLocation { get; set; }
		int WindowStyle { get; set; }
		void Save();
	}

	public class Shortcut : IWshURLShortcut, IWshShortcut
	{
		readonly string file;
		internal Shortcut(string file) { this.file = file; }
		public string TargetPath { get; set; }
		public string Arguments { get; set; }
		public string IconLocation { get; set; }
		public int WindowStyle { get; set; }

		public void Save()
		{
			string text = file.EndsWith(".url", System.StringComparison.OrdinalIgnoreCase)
				? "[InternetShortcut]\r\nURL=" + TargetPath + "\r\n"
				: "[Shortcut]\r\nTarget=" + TargetPath + "\r\nArguments=" + Arguments + "\r\nIconLocation=" + IconLocation + "\r\nWindowStyle=" + WindowStyle + "\r\n";
			File.WriteAllText(file, text);
		}
	}

	public interface IWshShell_Class
	{
		object CreateShortcut(string pathLink);
	}

	public interface WshShell : IWshShell_Class { }

	public class IWshShell_ClassClass : WshShell
	{
		public object CreateShortcut(string pathLink) { return new Shortcut(pathLink); }
	}

	public class WshShellClass : IWshShell_ClassClass { }
}
