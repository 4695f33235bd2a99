// Stand-in for the host framework's page controls (namespace MagicControls): the framework can't
// be had. Only the members ExdButton calls; each does its work through the data service.
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using System.Xml;

namespace MagicControls
{
	// The page's entity control: what it shows (EntityType 1: a grid of GridTable) and the row
	// selected in that grid (-1: none).
	public class StdEntity : WebControl
	{
		public int EntityType;
		public string GridTable;
		public int SelectedRow = -1;
		public int Refreshed;
	}

	// The page's button bar.
	public class ButtonArray : WebControl
	{
		static localhost.DataService Service() { return new localhost.DataService(); }

		public string GetProperty(DataSet dataSet, string key)
		{
			return dataSet.ExtendedProperties[key] == null ? null : dataSet.ExtendedProperties[key].ToString();
		}

		public string GetProperty(DataColumn column, string key)
		{
			using (localhost.DataService service = Service()) return service.GetProperty(column, key);
		}

		public void SetProperty(DataColumn column, string key, string value)
		{
			using (localhost.DataService service = Service()) service.SetProperty(column, key, value);
		}

		public string formaterowcol(string rowcol)
		{
			using (localhost.DataService service = Service()) return service.formaterowcol(rowcol);
		}

		DataRow Head(DataSet dataSet)
		{
			DataTable head = dataSet.Tables[Page.Session["head"].ToString().Trim()];
			return head.Rows.Count == 0 ? null : head.Rows[0];
		}

		public int GetConfirmFlag(DataSet dataSet)
		{
			return GetConfirmFlag(dataSet, "confirmflag");
		}

		// The head row's flag in that column; 0 when it is empty.
		public int GetConfirmFlag(DataSet dataSet, string column)
		{
			DataRow head = Head(dataSet);
			return head == null || head[column] == DBNull.Value || head[column].ToString().Trim() == "" ? 0 : Convert.ToInt32(head[column]);
		}

		// Saves each changed table with UpdateEntity: 1, or after a message 0.
		public int SaveObj(DataSet dataSet)
		{
			DataSet changes = dataSet.GetChanges();
			if (changes == null) return 1;
			using (localhost.DataService service = Service())
				foreach (DataTable table in changes.Tables)
				{
					if (table.Rows.Count == 0) continue;
					int result = service.UpdateEntity(changes, table.TableName, 1000);
					if (result != 1)
					{
						MessageBox("保存失败（" + table.TableName + "：" + result + "）！");
						return 0;
					}
				}
			dataSet.AcceptChanges();
			return 1;
		}

		// Turns each changed table into statements with UpdateEntitySql and runs them all in one
		// transaction with TransactionNonQueryEx: 1, or after a message 0.
		public int SaveObjEx(DataSet dataSet)
		{
			return SaveSql(dataSet) > 0 ? 1 : 0;
		}

		// the statements run (0 after a message)
		int SaveSql(DataSet dataSet)
		{
			DataSet changes = dataSet.GetChanges();
			if (changes == null) return 0;
			DataSet sql = new DataSet();
			DataTable statements = sql.Tables.Add("sql");
			statements.Columns.Add("sql", typeof(string));
			using (localhost.DataService service = Service())
			{
				foreach (DataTable table in changes.Tables)
				{
					if (table.Rows.Count == 0) continue;
					DataSet result = service.UpdateEntitySql(changes, table.TableName, 1000);
					if (Convert.ToInt32(result.Tables["ret"].Rows[0]["ret"]) != 1)
					{
						MessageBox("保存失败（" + table.TableName + "：" + result.Tables["ret"].Rows[0]["ret"] + "）！");
						return 0;
					}
					foreach (DataRow row in result.Tables["sql"].Rows) statements.Rows.Add(row["sql"]);
				}
				string answer = service.TransactionNonQueryEx(sql, 1000);
				if (answer != "ok")
				{
					MessageBox(answer);
					return 0;
				}
			}
			dataSet.AcceptChanges();
			return statements.Rows.Count;
		}

		// Sets the head row's confirmflag and saves it: the rows saved.
		public int UpdConfirmFlag(DataSet dataSet, int flag)
		{
			Head(dataSet)["confirmflag"] = flag;
			return SaveSql(dataSet);
		}

		// The next number of that object, kept in objser.curno.
		public string GetObjNo(string objectcode)
		{
			using (localhost.DataService service = Service())
			{
				DataSet objser = service.GetEntity("objser", 1000);
				DataTable table = objser.Tables["objser"];
				DataRow row = table.Select().FirstOrDefault(r => r["objectcode"].ToString().Trim() == objectcode);
				if (row == null)
				{
					row = table.NewRow();
					row["objectcode"] = objectcode;
					row["curno"] = 0;
					table.Rows.Add(row);
				}
				row["curno"] = Convert.ToInt32(row["curno"] == DBNull.Value ? 0 : row["curno"]) + 1;
				if (service.UpdateEntity(objser.GetChanges(), "objser", 1000) != 1) return null;
				return objectcode + Convert.ToInt32(row["curno"]).ToString("000000");
			}
		}

		public int GetSelectRowNum(StdEntity entity)
		{
			return entity.SelectedRow;
		}

		// Shows the tables again: the entity control binds them anew.
		public void RefreshAction()
		{
			for (Control c = Parent; c != null; c = c.Parent)
				if (c is StdEntity)
				{
					((StdEntity)c).Refreshed++;
					c.DataBind();
					return;
				}
		}

		// Sends the browser on by script, as the messages written before it must still show.
		void Go(string url)
		{
			Page.Response.Write("<script language=javascript>window.location.href='" + url.Replace("'", "\\'") + "';</script>");
		}

		public void GotoChild(string parentUrl, string objectname, string pkvalue, string mode, string condition)
		{
			string page = parentUrl == null ? "" : parentUrl.Split('?')[0];
			Go(page + "?objectname=" + Uri.EscapeDataString(objectname) + "&pk=" + Uri.EscapeDataString(pkvalue ?? "")
				+ "&mode=" + mode + "&parent=" + Uri.EscapeDataString(parentUrl ?? ""));
		}

		public void ReturnParent(string parentUrl)
		{
			if (parentUrl == null) Page.Response.Write("<script language=javascript>history.back();</script>");
			else Go(parentUrl);
		}

		public void MessageBox(string message)
		{
			Page.Response.Write("<script language=javascript>alert('" + message.Replace("\n", "").Replace("\r", "").Replace("\\", "\\\\").Replace("'", "\\'") + "');</script>");
		}

		public void OpenPrintDialog(string url)
		{
			Page.Response.Write("<script language=javascript>window.showModalDialog('" + url.Replace("'", "\\'") + "',window);</script>");
		}

		// Appends the text element that RemotePrint's Text draws.
		public void BuildXmlText(XmlDocument doc, XmlNode page, string text, string x, string y, string w, string h,
			string fontname, string fontsize, string fontcolor, string b, string i, string u, string align)
		{
			XmlElement element = doc.CreateElement("text");
			string[] names = { "x", "y", "w", "h", "fontname", "fontsize", "fontcolor", "b", "i", "u", "align" };
			string[] values = { x, y, w, h, fontname, fontsize, fontcolor, b, i, u, align };
			for (int n = 0; n < names.Length; n++) element.SetAttribute(names[n], values[n]);
			element.InnerText = text;
			page.AppendChild(element);
		}
	}
}
