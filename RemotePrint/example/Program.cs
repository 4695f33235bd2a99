// Example host: does the part of the web page that hosts PrintControl (a window holding one
// PrintControl whose Tag is the report's path or URL), and exports with XmltoExcel.
//   RemotePrintExample.exe REPORT.xml
//   RemotePrintExample.exe export REPORT.xml OUT.xls
//   RemotePrintExample.exe export-table DATASET.xml TITLE OUT.xls
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using RemotePrint;

static class Program
{
	[STAThread]
	static int Main(string[] args)
	{
		if (args.Length == 3 && args[0] == "export")
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(args[1]);
			Console.WriteLine(new XmltoExcel().OutputExcel(doc, args[2]));
			return 0;
		}
		if (args.Length == 4 && args[0] == "export-table")
		{
			DataSet data = new DataSet();
			data.ReadXml(args[1]);
			Console.WriteLine(new XmltoExcel().OutputExcel(data.Tables[0], args[2], args[3]));
			return 0;
		}
		if (args.Length != 1)
		{
			Console.Error.WriteLine("usage: RemotePrintExample.exe REPORT.xml | export REPORT.xml OUT.xls | export-table DATASET.xml TITLE OUT.xls");
			return 2;
		}
		Form form = new Form { Text = args[0], Width = 520, Height = 110 };
		form.Controls.Add(new PrintControl { Tag = args[0], Dock = DockStyle.Fill });
		Application.Run(form);
		return 0;
	}
}
