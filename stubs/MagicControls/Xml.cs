// Stand-in for the host framework's page that serves a stored report (Xml.aspx?reportid=..): the
// reportdata of that reportid in reportset, as XML, for PrintControl to load.
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.OleDb;
using System.Web.UI;

namespace MagicControls
{
	public class Xml : Page
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			using (OleDbConnection cn = new OleDbConnection(ConfigurationSettings.AppSettings["dsn"]))
			{
				cn.Open();
				OleDbCommand cmd = new OleDbCommand("select reportdata from reportset where reportid=?", cn);
				DbParameter reportid = cmd.CreateParameter();
				reportid.Value = Request["reportid"] ?? "";
				cmd.Parameters.Add(reportid);
				Response.ContentType = "text/xml";
				Response.Write(Convert.ToString(cmd.ExecuteScalar()));
			}
		}
	}
}
