<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Linq" %>
<script runat="server">
// Example host page: does the document page's part and no more. It loads the tables it is told
// (load=table:where;table:where) through the data service, applies field texts (text.TABLE.COLUMN=
// value) and grid edits (set.TABLE.ROW.COLUMN=value, a ROW past the last adds a row), sets the
// Session values ExdButton reads (head, objectname, parentrelationcolumn, menuid, user) and the
// DataSet's SelfAbsUrl/ParentObjUrl (parent=), places ExdButton two levels below a StdEntity
// (entitytype, gridtable, row), calls Action(transcode, dataSet) and shows what came back.
void Page_Load(object sender, EventArgs e)
{
	DataSet dataSet = new DataSet();
	using (MagicControls.localhost.DataService service = new MagicControls.localhost.DataService())
		foreach (string spec in (Request["load"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int colon = spec.IndexOf(':');
			DataSet loaded = service.GetEntityExWhere(colon < 0 ? spec : spec.Substring(0, colon), 1000, "cn", colon < 0 ? "" : spec.Substring(colon + 1));
			DataTable table = loaded.Tables[0];
			loaded.Tables.Remove(table);
			dataSet.Tables.Add(table);
		}
	foreach (string key in Request.QueryString.AllKeys.Concat(Request.Form.AllKeys))
	{
		string[] part = (key ?? "").Split('.');
		if (part[0] == "text" && part.Length == 3)
			dataSet.Tables[part[1]].Columns[part[2]].ExtendedProperties["text"] = Request[key];
		if (part[0] == "set" && part.Length == 4)
		{
			DataTable table = dataSet.Tables[part[1]];
			int row = int.Parse(part[2]);
			if (row == table.Rows.Count) table.Rows.Add(table.NewRow());
			table.Rows[row][part[3]] = Request[key] == "" ? (object)DBNull.Value : Request[key];
		}
	}
	foreach (string name in new[] { "head", "objectname", "parentrelationcolumn", "menuid", "user" })
		if (Request[name] != null) Session[name] = Request[name];
	dataSet.ExtendedProperties["SelfAbsUrl"] = Request.Url.AbsoluteUri;
	if (Request["parent"] != null) dataSet.ExtendedProperties["ParentObjUrl"] = Request["parent"];

	MagicControls.StdEntity entity = new MagicControls.StdEntity();
	entity.EntityType = int.Parse(Request["entitytype"] ?? "0");
	entity.GridTable = Request["gridtable"];
	entity.SelectedRow = int.Parse(Request["row"] ?? "-1");
	Panel holder = new Panel();
	ExdButton.ExdButton button = new ExdButton.ExdButton();
	Controls.Add(entity);
	entity.Controls.Add(holder);
	holder.Controls.Add(button);
	Session.Remove("tmpdataset");
	if (Request["transcode"] != null) button.Action(Request["transcode"], dataSet);

	Response.Write("\n<pre id=\"refreshed\">" + entity.Refreshed + "</pre>");
	Response.Write("\n<pre id=\"tables\">" + Server.HtmlEncode(Xml(dataSet)) + "</pre>");
	Response.Write("\n<pre id=\"tmpdataset\">" + Server.HtmlEncode(Xml(Session["tmpdataset"] as DataSet)) + "</pre>");
}

static string Xml(DataSet dataSet)
{
	if (dataSet == null) return "";
	StringWriter text = new StringWriter();
	dataSet.WriteXml(text, XmlWriteMode.WriteSchema);
	return text.ToString();
}
</script>
