/*
 * Exercises DataService against a database prepared anew for each test: the constructor, which
 * xUnit runs before each test, seeds items, a three-link bill of materials and a header/detail
 * pair hd and dt. Tests read entities with titles and keys, save DataSet changes directly or as
 * generated SQL, run transactions, pivot and import tables, and walk the bill of materials,
 * checking results against the seed's numbers. A second class calls the same service over HTTP on
 * a running site and reads its XML answer.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Xml;
using GeneralDataService;
using Xunit;

public class DataServiceTests
{
	/// <summary>
	/// Each call builds a new service, so the tests depend only on what is in the database, not on
	/// state held by one instance.
	/// </summary>
	static DataService Service() { return new DataService(); }

	public DataServiceTests()
	{
		H.FreshDatabase();
		Service().TransactionNonQuery(new[] {
			"insert into item (item, itemdesc) values ('P1', N'整机') insert into item (item, itemdesc) values ('S1', N'部件')",
			"insert into item (item, itemdesc) values ('C1', N'螺钉') insert into item (item, itemdesc) values ('C2', N'垫片')",
			"insert into mbm values ('P1','S1',2) insert into mbm values ('S1','C1',4) insert into mbm values ('P1','C2',3)",
			"create table hd (hno varchar(10) not null primary key, vendor varchar(20) null, hdate datetime null)",
			"create table dt (hno varchar(10) not null, line int not null, part varchar(20) null, qty decimal(18,2) null, constraint PK_dt primary key (hno, line))",
			"insert into hd values ('H1','V1','2026-12-01') insert into dt values ('H1',1,'C1',5) insert into dt values ('H1',2,'C2',6)",
		}, 30);
	}

	void View(string name, bool bound)
	{
		// Joins hd and dt with qty renamed dtqty; bound adds with schemabinding, which the
		// view-key and view-save tests need and the schema-binding test leaves out.
		Service().ExecuteNonQuery("create view " + name + (bound ? " with schemabinding" : "") + " as select dbo.hd.hno, dbo.hd.vendor, dbo.dt.line, dbo.dt.part, dbo.dt.qty as dtqty from dbo.hd join dbo.dt on dbo.hd.hno=dbo.dt.hno", 30);
	}

	[Fact]
	public void RunsSql()
	{
		// ExecuteNonQuery returns the rows affected: one item matches.
		Assert.Equal(1, Service().ExecuteNonQuery("update item set itemdesc=N'整机二' where item='P1'", 30));
		// ExecuteScalar hands its value back as a string: four seeded items.
		Assert.Equal("4", Service().ExecuteScalar("select count(*) from item", 30));
		// After the update only P1's description starts with the pattern, so top 2 yields one row,
		// and its null drawno reads none through isnull.
		DataSet result = Service().ExecuteQuery("select top 2 item, isnull(drawno, 'none') as drawno from dbo.item where itemdesc like N'整机%' + '' order by item", 30);
		Assert.Equal("整机二", Service().ExecuteScalar("select itemdesc from item where item='P1'", 30));
		Assert.Equal("none", result.Tables[0].Rows[0]["drawno"]);
		Assert.Single(result.Tables[0].Rows);
	}

	[Fact]
	public void RunsSqlInAnotherDatabase()
	{
		// The Ex variant runs in the named database, kept as a file under SQLSERVER_DATA, and
		// returns 1 for the insert; the new table is not seen from the default database, so the
		// count there is 0.
		Assert.Equal(1, Service().ExecuteNonQueryEx("create table log (n int) insert into log values (1)", 30, "magiclog"));
		Assert.Equal("0", Service().ExecuteScalar("select count(*) from sysobjects where name='log'", 30));
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Environment.GetEnvironmentVariable("SQLSERVER_DATA"), "magiclog.db")));
	}

	[Fact]
	public void TransactionIsAllOrNothing()
	{
		Assert.Equal("ok", Service().TransactionNonQuery(new[] { "delete from dt where line=2", "update hd set vendor='V2'" }, 30));
		// Inserting H1 again breaks hd's primary key; the returned string holds the error text
		// instead of ok, and the delete before it is undone, so dt still has one row.
		string message = Service().TransactionNonQuery(new[] { "delete from dt", "insert into hd (hno) values ('H1')" }, 30);
		Assert.Contains("constraint", message, StringComparison.OrdinalIgnoreCase);
		Assert.Equal("1", Service().ExecuteScalar("select count(*) from dt", 30));
		DataSet sql = new DataSet();
		sql.Tables.Add("sql").Columns.Add("sql");
		sql.Tables["sql"].Rows.Add("insert into dt values ('H1',3,'C1',1)");
		sql.Tables["sql"].Rows.Add("insert into dt values ('H1',3,'C1',1)");
		Assert.NotEqual("ok", Service().TransactionNonQueryEx(sql, 30));
		sql.Tables["sql"].Rows.RemoveAt(1);
		Assert.Equal("ok", Service().TransactionNonQueryEx(sql, 30));
		Assert.Equal("2", Service().ExecuteScalar("select count(*) from dt", 30));
	}

	[Fact]
	public void ReadsEntities()
	{
		Assert.Equal(4, Service().GetEntity("item", 30).Tables["item"].Rows.Count);
		// P1 has two children, S1 and C2.
		Assert.Equal(2, Service().GetEntityWhere("mbm", 30, "where bprod='P1'").Tables["mbm"].Rows.Count);
		DataSet ds = Service().GetEntityWhereWithSchema("dt", 30, "where line=2");
		Assert.Single(ds.Tables["dt"].Rows);
		// the schema, with its key, comes as the adapter's table "Table"
		Assert.Equal(new[] { "hno", "line" }, ds.Tables["Table"].PrimaryKey.Select(c => c.ColumnName));
	}

	[Fact]
	public void ReadsEntityWithTitlesAndKeys()
	{
		// a title row for a column the entity no longer has is passed over
		Service().ExecuteNonQuery("insert into gridtitle (tablename, lang, columnname, title, titlelength) values ('dt','cn','qty',N'数量',8) insert into gridtitle (tablename, lang, columnname, title) values ('dt','cn','gone',N'旧栏')", 30);
		// GetEntityEx attaches titles from gridtitle for language cn as column extended
		// properties, titlelength as a string, and the key columns as a comma list ending in a
		// comma.
		DataTable dt = Service().GetEntityEx("dt", 30, "cn").Tables["dt"];
		Assert.Equal("数量", dt.Columns["qty"].ExtendedProperties["title"]);
		Assert.Equal("8", dt.Columns["qty"].ExtendedProperties["titlelength"]);
		Assert.Equal("hno,line,", dt.ExtendedProperties["keys"]);
		Assert.Single(Service().GetEntityExWhere("dt", 30, "cn", "where line=1").Tables["dt"].Rows);
		// a procedure: run without arguments, the where applied to its rows
		Service().ExecuteNonQuery("create procedure openlines as select hno, line, qty from dt", 30);
		DataTable lines = Service().GetEntityExWhere("openlines", 30, "cn", "where qty>5").Tables["openlines"];
		Assert.Equal(6m, Convert.ToDecimal(lines.Rows.Cast<DataRow>().Single()["qty"]));
	}

	[Fact]
	public void KeysOfAViewComeFromItsTables()
	{
		// The view's keys map back to dt's key hno, line.
		View("vrecv", true);
		Assert.Equal("hno,line,", Service().GetEntityEx("vrecv", 30, "cn").Tables["vrecv"].ExtendedProperties["keys"]);
		// Keys are reported under the view's aliases: line appears as lineno.
		Service().ExecuteNonQuery("create view vlines with schemabinding as select dbo.dt.hno, dbo.dt.line as lineno, dbo.dt.qty from dbo.dt", 30);
		Assert.Equal("hno,lineno,", Service().GetEntityEx("vlines", 30, "cn").Tables["vlines"].ExtendedProperties["keys"]);
	}

	[Fact]
	public void SavesChangesAndReportsErrors()
	{
		DataService s = Service();
		DataSet ds = s.GetEntity("dt", 30);
		DataTable dt = ds.Tables["dt"];
		dt.Rows[0]["qty"] = 7;
		dt.Rows[1].Delete();
		dt.Rows.Add("H1", 9, null, 1);
		Assert.Equal(1, Service().UpdateEntity(ds.GetChanges(), "dt", 30));
		Assert.Equal("1 7|9 1", string.Join("|", Service().ExecuteQuery("select line, qty from dt order by line", 30).Tables[0].Rows.Cast<DataRow>().Select(r => r[0] + " " + Convert.ToDecimal(r[1]).ToString("0"))));
		// -1: no entity of that name; -2: the database refuses the change
		Assert.Equal(-1, Service().UpdateEntity(ds.GetChanges() ?? ds, "nosuch", 30));
		DataSet again = Service().GetEntity("hd", 30);
		// H1 already exists in hd, so this row is refused and -2 returned; a null DataSet then
		// returns 0.
		again.Tables["hd"].Rows.Add("H1", "V9", null);
		Assert.Equal(-2, Service().UpdateEntity(again, "hd", 30));
		Assert.Equal(0, Service().UpdateEntity(null, "hd", 30));
		// rows holding a date: a change and a delete are saved, an unchanged row stays as it is
		s.ExecuteNonQuery("insert into hd values ('H2','V2','2026-12-02 08:30:00') insert into hd values ('H3','V3','2026-12-03')", 30);
		// The test takes the reloaded rows as H1, H2, H3: H1's vendor changes and H2 is deleted,
		// while H3, dated with no time, is left as is.
		DataSet dated = Service().GetEntity("hd", 30);
		dated.Tables["hd"].Rows[0]["vendor"] = "W1";
		dated.Tables["hd"].Rows[1].Delete();
		Assert.Equal(1, Service().UpdateEntity(dated, "hd", 30));
		Assert.Equal("H1 W1|H3 V3", string.Join("|", Service().ExecuteQuery("select hno, vendor from hd order by hno", 30).Tables[0].Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1])));
	}

	[Fact]
	public void SavesAViewsChangesOntoItsTables()
	{
		View("vrecv", true);
		DataSet ds = Service().GetEntityEx("vrecv", 30, "cn");
		// Each line's dtqty becomes 10 plus its line, 11 and 12, so dt's qty sums to 23, while
		// hd's vendor, not changed, stays V1.
		foreach (DataRow r in ds.Tables["vrecv"].Rows) r["dtqty"] = 10 + Convert.ToInt32(r["line"]);
		Assert.Equal(1, Service().UpdateMutipleEntity(ds, "vrecv", 30, "vrecv", "hno", "hno"));
		Assert.Equal("23", Service().ExecuteScalar("select sum(qty) from dt", 30));
		Assert.Equal("V1", Service().ExecuteScalar("select vendor from hd", 30));
	}

	[Fact]
	public void TurnsChangesIntoSql()
	{
		DataSet ds = Service().GetEntity("dt", 30);
		DataTable dt = ds.Tables["dt"];
		dt.Rows[0]["part"] = DBNull.Value;
		dt.Rows[0]["qty"] = 8;
		dt.Rows[1].Delete();
		dt.Rows.Add("H1", 5, "C'9", null);
		// UpdateEntitySql saves nothing itself: it returns a ret table with code 1 and a sql table
		// of statements, here update, delete, insert, with the WHERE built from the original key
		// values.
		DataSet result = Service().UpdateEntitySql(ds, "dt", 30);
		Assert.Equal((short)1, result.Tables["ret"].Rows[0]["ret"]);
		string[] sql = result.Tables["sql"].Rows.Cast<DataRow>().Select(r => r["sql"].ToString()).ToArray();
		// a column cleared to null is set to NULL
		Assert.Equal("UPDATE dt SET HNO ='H1', LINE ='1', PART =NULL,QTY='8' WHERE 1=1 AND hno='H1' AND line='1' ", sql[0]);
		Assert.Equal("DELETE FROM dt WHERE 1=1 AND hno='H1' AND line='2' ", sql[1]);
		// The insert leaves out the null qty and doubles the quote in C'9.
		Assert.Equal("INSERT INTO DT (HNO , LINE , PART ) VALUES ('H1','5','C''9')", sql[2]);
		DataSet run = new DataSet();
		// Copy, because a DataTable can belong to only one DataSet; running the statements then
		// applies the changes.
		run.Tables.Add(result.Tables["sql"].Copy());
		Assert.Equal("ok", Service().TransactionNonQueryEx(run, 30));
		Assert.Equal("C'9", Service().ExecuteScalar("select part from dt where line=5", 30));
		// ExecuteScalar gives an empty string for the now-null part.
		Assert.Equal("", Service().ExecuteScalar("select part from dt where line=1", 30));
	}

	[Fact]
	public void ViewMustBeSchemaBound()
	{
		View("vplain", false);
		DataSet ds = Service().GetEntity("vplain", 30);
		// -5 comes back both for a view without schemabinding and for a plain table.
		Assert.Equal((short)-5, Service().UpdateMutipleEntitySql(ds, "vplain", 30, "vplain", "hno", "hno").Tables["ret"].Rows[0]["ret"]);
		Assert.Equal((short)-5, Service().UpdateMutipleEntitySql(ds, "dt", 30, "dt", "hno", "hno").Tables["ret"].Rows[0]["ret"]);
	}

	[Fact]
	public void PivotsATable()
	{
		// Children in mbm become columns col1 to col3 in the order C1, C2, S1, each titled with
		// its child; P1 has no C1, 3 C2 and 2 S1, so its cells read 0, 3, 2.
		DataTable t = Service().Data1to2("bprod", "bchld", "busage", "mbm", true).Tables[0];
		Assert.Equal(new[] { "bprod", "col1", "col2", "col3" }, t.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
		Assert.Equal("C1", t.Columns["col1"].ExtendedProperties["title"]);
		DataRow p1 = t.Rows.Cast<DataRow>().Single(r => r["bprod"].ToString() == "P1");
		Assert.Equal(new[] { "0", "3", "2" }, new[] { "col1", "col2", "col3" }.Select(c => Convert.ToDecimal(p1[c]).ToString("0")));
	}

	[Fact]
	public void CreatesATableFromADataTable()
	{
		DataSet ds = new DataSet();
		DataTable t = ds.Tables.Add("imported");
		t.Columns.Add("name", typeof(string));
		t.Columns.Add("value", typeof(double));
		t.Columns.Add("count", typeof(int));
		t.Columns.Add("day", typeof(DateTime));
		t.Rows.Add("a", 1.5, 3, new DateTime(2026, 12, 1));
		t.Rows.Add("O'Brien", 2.5, 4, DBNull.Value);
		// DataTable2Table creates table imported from the column types and returns its name; read
		// back, 1.5 plus 2.5 is 4, 3 plus 4 is 7, the apostrophe survives and the date
		// round-trips.
		Assert.Equal("imported", Service().DataTable2Table(ds, "imported"));
		Assert.Equal("4", Service().ExecuteScalar("select sum(value) from imported", 30));
		Assert.Equal("2.5", Service().ExecuteScalar("select value from imported where name='O''Brien'", 30));
		Assert.Equal("7", Service().ExecuteScalar("select sum(count) from imported", 30));
		Assert.Equal(new DateTime(2026, 12, 1), Service().GetEntityWhere("imported", 30, "where day is not null").Tables[0].Rows[0]["day"]);
	}

	[Fact]
	public void BillOfMaterials()
	{
		// Downward from P1 (second argument 0): level 1 holds S1 and C2, level 2 holds C1 through
		// S1; with the third argument 0 only the two level-1 rows come back.
		DataTable down = Service().GetMbmCx("P1", 0, 1, 30, "cn", "").Tables["#mbmcx"];
		Assert.Equal(new[] { "1 C2", "1 S1", "2 C1" }, down.Rows.Cast<DataRow>().Select(r => r["levelno"] + " " + r["bchld"]).OrderBy(x => x));
		Assert.Equal("子件", down.Columns["bchld"].ExtendedProperties["title"]);
		Assert.Equal(2, Service().GetMbmCx("P1", 0, 0, 30, "cn", "").Tables["#mbmcx"].Rows.Count);
		// Upward from C1 (second argument 1): S1 is level 1 and P1 level 2, which the where picks
		// out.
		DataTable up = Service().GetMbmCx("C1", 1, 1, 30, "cn", "where levelno=2").Tables["#mbmcx"];
		Assert.Equal("P1", up.Rows.Cast<DataRow>().Single()["bprod"]);
		// The where filters the walked rows: C1's row names its parent S1.
		DataTable text = Service().GetMbmCx("P1", 0, 1, 30, "cn", "where bchld='C1'").Tables["#mbmcx"];
		Assert.Equal("S1", text.Rows.Cast<DataRow>().Single()["bprod"]);
		// Getfma totals the leaf parts under P1: C1 is 2 times 4, so 8, and C2 is 3; S1, having
		// children, is not listed.
		DataTable fma = Service().Getfma("P1", 30, "cn").Tables["#fma"];
		Assert.Equal(new[] { "C1 8", "C2 3" }, fma.Rows.Cast<DataRow>().Select(r => r["item"] + " " + Convert.ToDecimal(r["qty"]).ToString("0")).OrderBy(x => x));
	}

	[Fact]
	public void FormatedateWritesDatesAsSqlServerReadsThem()
	{
		DataSet ds = new DataSet();
		DataTable t = ds.Tables.Add("t");
		t.Columns.Add("d", typeof(DateTime));
		t.Rows.Add(new DateTime(2026, 1, 5, 9, 3, 0));
		t.Rows.Add(DBNull.Value);
		// formatedate turns a DateTime column into strings without leading zeros, keeping nulls as
		// DBNull.
		DataTable f = Service().formatedate(ds).Tables["t"];
		Assert.Equal(typeof(string), f.Columns["d"].DataType);
		Assert.Equal("2026-1-5 9:3:0", f.Rows[0]["d"]);
		Assert.Equal(DBNull.Value, f.Rows[1]["d"]);
		DataSet hd = Service().GetEntity("hd", 30);
		// A date saved through UpdateEntity reads back to the same value.
		hd.Tables["hd"].Rows.Add("H2", "V2", new DateTime(2026, 2, 3, 8, 0, 0));
		Assert.Equal(1, Service().UpdateEntity(hd.GetChanges(), "hd", 30));
		Assert.Equal(new DateTime(2026, 2, 3, 8, 0, 0), Service().GetEntityWhere("hd", 30, "where hno='H2'").Tables["hd"].Rows[0]["hdate"]);
	}
}

// Against the running site (tools/site.sh start): the service over HTTP.
public class DataServiceHttpTests
{
	[Fact]
	public void AnswersOverHttp()
	{
		// The port comes from SITE_PORT, 8080 when unset; the query goes escaped in the sql
		// parameter.
		string url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("SITE_PORT") ?? "8080") + "/DataService.asmx/ExecuteScalar?timeout=30&sql=";
		XmlDocument answer = new XmlDocument();
		// The answer is XML whose root text is the scalar; gridtitle exists, so the count is 1.
		answer.LoadXml(new WebClient().DownloadString(url + Uri.EscapeDataString("select count(*) from sysobjects where name='gridtitle'")));
		Assert.Equal("1", answer.DocumentElement.InnerText);
	}
}
