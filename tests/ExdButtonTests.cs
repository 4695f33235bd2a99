/*
 * Drives the example page's transcode actions end to end over HTTP against the site that is
 * already running. Each test seeds rows through DataService into the same databases the site uses,
 * then calls the page with query pairs. From the answer it reads alert texts, the scripted
 * redirect, a refresh count and two datasets serialized as XML inside pre blocks. Tests build on
 * rows committed by earlier calls in the same test, so the order of calls inside a test matters.
 * Keys such as PO1 or R1 are inserted without checks, so each test expects a database where they
 * do not exist yet.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GeneralDataService;
using Xunit;

// Each transcode through the example page of the running site (tools/site.sh start).
public class ExdButtonTests
{
	/// <summary>
	/// Base address of the site on the loopback interface. The port comes from SITE_PORT and is
	/// 8080 when that variable is unset.
	/// </summary>
	static readonly string Site = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("SITE_PORT") ?? "8080");

	/// <summary>
	/// One parsed page answer. Messages holds each alert text in page order and Redirect holds the
	/// target of window.location.href, or "" when there is none. Tables and Tmp are the datasets
	/// from the tables and tmpdataset pre blocks.
	/// </summary>
	class Answer
	{
		public string[] Messages;
		public string Redirect, Body;
		public int Refreshed;
		public DataSet Tables, Tmp;
	}

	/// <summary>
	/// Points SQLSERVER_DATA at H.SiteData before constructing the service, so seeds and checks
	/// reach the site's databases even after H.FreshDatabase has pointed the variable at a folder
	/// of its own.
	/// </summary>
	static DataService Db()
	{
		Environment.SetEnvironmentVariable("SQLSERVER_DATA", H.SiteData);
		return new DataService();
	}

	/// <summary>
	/// Runs all statements in one transaction and asserts the service answers "ok", so a bad seed
	/// fails the test here and not in a later, less telling assertion.
	/// </summary>
	static void Seed(params string[] sql)
	{
		Assert.Equal("ok", Db().TransactionNonQuery(sql, 30));
	}

	/// <summary>
	/// Returns the first value as a string, which is why counts and flags are compared with strings
	/// such as "0" and "1".
	/// </summary>
	static string Scalar(string sql) { return Db().ExecuteScalar(sql, 30); }

	/// <summary>
	/// Pairs alternate name and value. Only values are URL-escaped, and an odd trailing item is
	/// dropped because the range covers Length/2 pairs. For example, ("transcode","1000","row","1")
	/// becomes transcode=1000&amp;row=1.
	/// </summary>
	static Answer Call(params string[] pairs)
	{
		string query = string.Join("&", Enumerable.Range(0, pairs.Length / 2).Select(i => pairs[2 * i] + "=" + Uri.EscapeDataString(pairs[2 * i + 1])));
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + "/ExdButtonExample.aspx?" + query);
		// The tests need the page's own answer, because the redirect they check is script in the
		// body and not an HTTP redirect.
		request.AllowAutoRedirect = false;
		string body;
		using (WebResponse response = request.GetResponse())
			body = new StreamReader(response.GetResponseStream()).ReadToEnd();
		// Returns the HTML-decoded text of the pre element with the given id, matched lazily
		// across lines. A missing element gives "" because a failed match's group value is empty.
		Func<string, string> pre = id => WebUtility.HtmlDecode(Regex.Match(body, "<pre id=\"" + id + "\">(.*?)</pre>", RegexOptions.Singleline).Groups[1].Value);
		// An empty block becomes a DataSet with no tables, which the unconfirmed-order case
		// checks. ReadSchema uses the inline schema, so column types and the extended properties
		// the tests read, such as operator and text, come back with the data.
		Func<string, DataSet> data = xml =>
		{
			DataSet ds = new DataSet();
			if (xml != "") ds.ReadXml(new StringReader(xml), XmlReadMode.ReadSchema);
			return ds;
		};
		// An error page lacks the tables block. Asserting it here reports the whole body instead
		// of a parse failure in the lines below.
		Assert.Contains("<pre id=\"tables\">", body);
		return new Answer
		{
			Body = body,
			Messages = Regex.Matches(body, @"alert\('(.*?)'\);").Cast<Match>().Select(m => m.Groups[1].Value).ToArray(),
			Redirect = Regex.Match(body, @"window\.location\.href='(.*?)';").Groups[1].Value,
			Refreshed = int.Parse(pre("refreshed")),
			Tables = data(pre("tables")),
			Tmp = data(pre("tmpdataset")),
		};
	}

	/// <summary>
	/// PO1 is seeded as confirmed (last column 1) and PO2 as unconfirmed (0). Only PO1 may become a
	/// receipt.
	/// </summary>
	[Fact]
	public void Transcode1000_PurchaseOrderToNewReceipt()
	{
		Seed("insert into hph values ('PO1','V1',N'供应商一',250,1) insert into hph values ('PO2','V1',N'供应商一',10,0)",
			"insert into hpo values (11,'PO1','A1',N'轴',12.5,20,5) insert into hpo values (12,'PO1','A2',N'盖',5,10,0)");
		Answer a = Call("load", "hph:where pono='PO1';hpo:where pono='PO1'", "head", "hph", "transcode", "1000");
		Assert.Empty(a.Messages);
		// An empty pk means the receipt is not saved yet. Its proposed rows travel in the
		// tmpdataset block.
		Assert.StartsWith(Site + "/ExdButtonExample.aspx?objectname=poreceipt&pk=&mode=mod", a.Redirect);
		Assert.Equal("PO1", a.Tmp.Tables["poreceipt"].Rows.Cast<DataRow>().Single()["pono"]);
		// Sorting by hpoid fixes the row order for the comparison below.
		DataRow[] lines = a.Tmp.Tables["poreceiptdetail"].Select("", "hpoid");
		Assert.Equal(new[] { "15 187.5", "10 50" }, lines.Select(r => Convert.ToDecimal(r["receiveqty"]).ToString("0") + " " + Convert.ToDecimal(r["receiveamount"]).ToString("0.##")));
		Assert.Equal(">", a.Tmp.Tables["poreceiptdetail"].Columns["receiveqty"].ExtendedProperties["operator"]);
		// an order not yet confirmed
		a = Call("load", "hph:where pono='PO2';hpo:where pono='PO2'", "head", "hph", "transcode", "1000");
		// The refusal comes with no tmpdataset, so no receipt is proposed.
		Assert.Equal(new[] { "采购订单尚未确认，目前不能转入库单！" }, a.Messages);
		Assert.Equal(0, a.Tmp.Tables.Count);
	}

	/// <summary>
	/// Load template for a receipt. It holds table:where pairs separated by ';', and {0} fills both
	/// the head and detail filters.
	/// </summary>
	const string Receipt = "receive:where receiveno='{0}';receivedt:where receiveno='{0}'";

	[Fact]
	public void Transcode1001_SavesReceiptCheckingFactoryNumbers()
	{
		Seed("insert into receive (receiveno, fromno, vendorname, confirmflag) values ('R1','ff006',N'供应商一',0)",
			"insert into receivedt values ('R1',1,'M1','D-1',N'整机',3,'03',N'总成库','',null) insert into receivedt values ('R1',2,'A1','D-2',N'轴',5,'01',N'原料库','',null)",
			"insert into machinerecord (item, outno, indate) values ('M1', 7, getdate())");
		string[] common = { "load", string.Format(Receipt, "R1"), "head", "receive", "objectname", "receive", "parentrelationcolumn", "receiveno", "transcode", "1001" };
		Answer a = Call(common.Concat(new[] { "set.receivedt.0.outno", "1-2,9", "set.receivedt.1.memo", "急" }).ToArray());
		Assert.Empty(a.Messages);
		Assert.Contains("objectname=receive&pk=R1&mode=Mod", a.Redirect);
		Assert.Equal("1-2,9|急", Scalar("select outno from receivedt where receiveno='R1' and line=1") + "|" + Scalar("select memo from receivedt where receiveno='R1' and line=2"));
		// numbers already received, a count that does not match, a numbered part outside warehouse 03, an assembly without numbers
		Assert.Equal(new[] { "出厂编号中存在已经入库的编号!" }, Call(common.Concat(new[] { "set.receivedt.0.outno", "5-7" }).ToArray()).Messages);
		// 1-2 yields two numbers against the quantity of 3.
		Assert.Equal(new[] { "出厂编号个数和该明细的数据不一致！" }, Call(common.Concat(new[] { "set.receivedt.0.outno", "1-2" }).ToArray()).Messages);
		// Row 1 is A1 in warehouse 01, so it may carry no numbers.
		Assert.Equal(new[] { "不是总成，不能填写出厂编号!" }, Call(common.Concat(new[] { "set.receivedt.1.outno", "3" }).ToArray()).Messages);
		// The earlier successful call committed "1-2,9". Clearing it leaves the assembly line
		// without numbers for the plain call below.
		Seed("update receivedt set outno='' where receiveno='R1'");
		Assert.Equal(new[] { "总成无编号!" }, Call(common).Messages);
	}

	// OutNoCheck's refusals (OutNoExpand's numbers are checked against machinerecord above)
	[Theory]
	[InlineData("8-5", "出厂编号中8-5的起始编号大于等于截至编号了，格式有错！")]
	[InlineData("5-5", "出厂编号中5-5的起始编号大于等于截至编号了，格式有错！")]
	[InlineData("1-102", "1-102之间的单号超过100张，系统不允许！")]
	[InlineData("1-a", "出厂编号中含有非数字！")]
	[InlineData("1,x", "出厂编号中含有非数字！")]
	[InlineData("1-3,7", "出厂编号个数和该明细的数据不一致！")]
	public void Transcode1001_RefusesBadFactoryNumbers(string outno, string message)
	{
		// The theory's cases share the database, so R5 (one line, assembly M5, quantity 3,
		// warehouse 03) is inserted only by the first case to run.
		if (Scalar("select count(*) from receive where receiveno='R5'") == "0")
			Seed("insert into receive (receiveno, confirmflag) values ('R5',0) insert into receivedt (receiveno, line, item, qty, warehouseno) values ('R5',1,'M5',3,'03')");
		// The last case expands 1-3,7 to 1, 2, 3 and 7: four numbers against a quantity of 3.
		Assert.Equal(new[] { message }, Call("load", string.Format(Receipt, "R5"), "head", "receive", "transcode", "1001", "set.receivedt.0.outno", outno).Messages);
	}

	/// <summary>
	/// Machine 4 of M2 has an out date, so it counts as sold. Machine 5 has only an in date.
	/// </summary>
	[Fact]
	public void Transcode1002_SavesIssueCheckingSoldNumbers()
	{
		Seed("insert into issue (issueno, tono, customername, confirmflag) values ('I1','ff007',N'客户一',0)",
			"insert into issuedt values ('I1',1,'M2','D-1',N'整机',2,'03',N'总成库','',null) insert into issuedt values ('I1',2,'A1','D-2',N'轴',5,'01',N'原料库','',null)",
			"insert into machinerecord (item, outno, indate, outdate) values ('M2', 4, '2026-11-01', '2026-11-20') insert into machinerecord (item, outno, indate) values ('M2', 5, '2026-11-01')");
		string[] common = { "load", "issue:where issueno='I1';issuedt:where issueno='I1'", "head", "issue", "objectname", "issue", "parentrelationcolumn", "issueno", "transcode", "1002" };
		// "4,5" includes the sold machine 4.
		Assert.Equal(new[] { "出厂编号中存在已经销售的编号!" }, Call(common.Concat(new[] { "set.issuedt.0.outno", "4,5" }).ToArray()).Messages);
		// 5 is in stock, and 6 has no machinerecord row at all, yet the save goes through.
		Answer a = Call(common.Concat(new[] { "set.issuedt.0.outno", "5,6" }).ToArray());
		Assert.Empty(a.Messages);
		Assert.Contains("objectname=issue&pk=I1&mode=Mod", a.Redirect);
		Assert.Equal("5,6", Scalar("select outno from issuedt where issueno='I1' and line=1"));
		// Once the issue is confirmed, even an unchanged save is refused.
		Seed("update issue set confirmflag=1 where issueno='I1'");
		Assert.Equal(new[] { "单据已经确认，不能修改！" }, Call(common).Messages);
	}

	/// <summary>
	/// R3 is confirmed. The objser row with cfmprtflag 1 makes printing depend on confirmation.
	/// </summary>
	[Fact]
	public void Transcode1003_PrintsReceiptThroughRemotePrint()
	{
		Seed("insert into receive (receiveno, fromno, vendorname, confirmflag) values ('R3','ff008',N'供应商三',1)",
			// 13 lines fill one page exactly
			string.Join(" ", Enumerable.Range(1, 13).Select(n => "insert into receivedt values ('R3'," + n + ",'A" + n + "','D-" + n + "',N'轴',2,'01',N'原料库','',null)")),
			"insert into objser (objectcode, cfmprtflag) values ('receive', 1)");
		string[] common = { "load", string.Format(Receipt, "R3"), "head", "receive", "objectname", "receive", "user", "u1", "transcode", "1003" };
		Answer a = Call(common);
		Match open = Regex.Match(a.Body, @"showModalDialog\('print\.aspx\?url=(.*?)'");
		Assert.True(open.Success, a.Body);
		// The report id is whatever follows the last '=' in the dialog's url parameter.
		string reportid = open.Groups[1].Value.Split('=').Last();
		Assert.EndsWith("/Xml.aspx?reportid=" + reportid, open.Groups[1].Value);
		// The report is recorded in reportset under the user passed in the call.
		Assert.Equal("u1", Scalar("select reportowner from reportset where reportid='" + reportid + "'"));
		// the dialog's URL, served by the site, loads in PrintControl with its paper and margins and gives one page
		using (Form form = new Form())
		{
			// The control loads the report from the URL in its Tag when shown. DoEvents lets that
			// load finish before its settings are read.
			RemotePrint.PrintControl control = new RemotePrint.PrintControl { Tag = open.Groups[1].Value };
			form.Controls.Add(control);
			form.Show();
			Application.DoEvents();
			PrintDocument document = H.Get<PrintDocument>(control, "printDocument1");
			Assert.True(document.DefaultPageSettings.Landscape);
			Assert.Equal("711", document.DefaultPageSettings.PaperSize.PaperName);
			Assert.Equal(0, document.DefaultPageSettings.Margins.Left);
			// The preview controller renders pages into images instead of sending them to a
			// printer. Invoking the private print handler then yields a countable page list.
			PreviewPrintController preview = new PreviewPrintController();
			document.PrintController = preview;
			H.Call(control, "button3_Click", control, EventArgs.Empty);
			Assert.Single(preview.GetPreviewPageInfo());
		}
		// unsaved changes; unconfirmed when the object asks for confirmation first
		Assert.Equal(new[] { "请保存后打印！" }, Call(common.Concat(new[] { "set.receivedt.0.memo", "x" }).ToArray()).Messages);
		Seed("update receive set confirmflag=0 where receiveno='R3'");
		Assert.Equal(new[] { "确认后方可打印！" }, Call(common).Messages);
	}

	[Fact]
	public void Transcodes1004And1005_SimulatesMaterialsFromStockAndForSets()
	{
		// One K1 set takes 2 KC1 and 1 KC2. On hand is 7 KC1 and 10 KC2.
		Seed("insert into item (item, itemdesc, itemsize) values ('K1',N'套件','S-0') insert into item (item, itemdesc, itemsize) values ('KC1',N'螺母','S-1') insert into item (item, itemdesc, itemsize) values ('KC2',N'垫圈','S-2')",
			"insert into mbm values ('K1','KC1',2) insert into mbm values ('K1','KC2',1)",
			"insert into fonhand values ('KC1',N'螺母','S-1',7,0,7) insert into fonhand values ('KC2',N'垫圈','S-2',10,5,10)",
			"insert into a711simulationinquiry (id) values (1)");
		string load = "a711simulationinquiry;a711simulation:where 1=0";
		// from stock: 3.5 sets, 3 of them whole; KC1 is used up
		Answer a = Call("load", load, "text.a711simulationinquiry.item1", "K1", "transcode", "1004");
		// KC1 allows 7 / 2 = 3.5 sets and KC2 allows 10 / 1 = 10. The lower value, rounded down,
		// gives 3, which is shown through the column's text property.
		Assert.Equal("3", a.Tables.Tables["a711simulationinquiry"].Columns["fqty1"].ExtendedProperties["text"]);
		Assert.Equal(1, a.Refreshed);
		DataRow row = a.Tables.Tables["a711simulation"].Rows.Cast<DataRow>().Single();
		Assert.Equal("KC1 S-1 0", row["item"] + " " + row["drawno"] + " " + Convert.ToDecimal(row["excess"]).ToString("0"));
		// for 6 sets: both parts at or below their minimum
		a = Call("load", load, "text.a711simulationinquiry.item1", "K1", "text.a711simulationinquiry.fqty1", "6", "transcode", "1005");
		// For 6 sets the shortage is need less stock. KC1 needs 12 against 7, which gives 5. KC2
		// needs 6 against 10, which gives −4.
		Assert.Equal(new[] { "KC1 5", "KC2 -4" }, a.Tables.Tables["a711simulation"].Select("", "item").Select(r => r["item"] + " " + Convert.ToDecimal(r["fshort"]).ToString("0")));
		// Without item1 the part is missing. Without fqty1, 1005 asks for the number of sets.
		Assert.Equal(new[] { "请先选零件！" }, Call("load", load, "transcode", "1004").Messages);
		Assert.Equal(new[] { "请先录入套数！" }, Call("load", load, "text.a711simulationinquiry.item1", "K1", "transcode", "1005").Messages);
	}

	[Fact]
	public void Transcode1006_CapacityForThreeParts()
	{
		// T1, T2 and T3 take 1, 2 and 3 of the shared part TC, of which 22 are on hand.
		Seed("insert into item (item, itemdesc, itemsize) values ('T1',N'甲','S-1') insert into item (item, itemdesc, itemsize) values ('T2',N'乙','S-2') insert into item (item, itemdesc, itemsize) values ('T3',N'丙','S-3') insert into item (item, itemdesc, itemsize) values ('TC',N'共用件','S-C')",
			"insert into mbm values ('T1','TC',1) insert into mbm values ('T2','TC',2) insert into mbm values ('T3','TC',3)",
			"insert into fonhand values ('TC',N'共用件','S-C',22,0,22)", "insert into a711simulationinquiry (id) values (2)");
		string load = "a711simulationinquiry:where id=2;a711simulation:where 1=0";
		string[] parts = { "text.a711simulationinquiry.item1", "T1", "text.a711simulationinquiry.item2", "T2", "text.a711simulationinquiry.item3", "T3" };
		// 22 less 2 for part one and 2*3 for part two leaves 14: 4 whole sets of part three
		Answer a = Call(parts.Concat(new[] { "load", load, "text.a711simulationinquiry.fqty1", "2", "text.a711simulationinquiry.fqty2", "3", "transcode", "1006" }).ToArray());
		Assert.Empty(a.Messages);
		// The 14 pieces left divided by 3 per set give 4.67, rounded down to 4.
		Assert.Equal("4", a.Tables.Tables["a711simulationinquiry"].Columns["fqty3"].ExtendedProperties["text"]);
		Assert.Equal("TC", a.Tables.Tables["a711simulation"].Rows.Cast<DataRow>().Single()["item"]);
		// Take(4) keeps only the first two parts, so part three is missing.
		Assert.Equal(new[] { "请先选零件三！" }, Call(parts.Take(4).Concat(new[] { "load", load, "transcode", "1006" }).ToArray()).Messages);
		Assert.Equal(new[] { "请先选数量二！" }, Call(parts.Concat(new[] { "load", load, "text.a711simulationinquiry.fqty1", "2", "transcode", "1006" }).ToArray()).Messages);
	}

	[Fact]
	public void Transcodes1007And1008_ConfirmReceiptAndIssue()
	{
		Seed("insert into receive (receiveno, vendorname, confirmflag) values ('R7',N'供应商',0) insert into receivedt (receiveno, line, item, qty) values ('R7',1,'A1',1) insert into receivedt (receiveno, line, item, qty) values ('R7',2,'A2',2)",
			"insert into issue (issueno, customername, confirmflag) values ('I8',N'客户',0)");
		string back = Site + "/list.aspx";
		// The confirm date is passed as page text and is written to the record along with the
		// flag.
		Answer a = Call("load", string.Format(Receipt, "R7"), "head", "receive", "text.receive.receivedate", "2026-12-10", "parent", back, "transcode", "1007");
		Assert.Equal(new[] { "单据确认成功！" }, a.Messages);
		Assert.StartsWith(Site + "/ExdButtonExample.aspx?", a.Redirect);
		Assert.Equal("1", Scalar("select confirmflag from receive where receiveno='R7'"));
		// Read through DataService, so the column comes back typed as DateTime, not as the string
		// Scalar would give.
		Assert.Equal(new DateTime(2026, 12, 10), Db().GetEntityWhere("receive", 30, "where receiveno='R7'").Tables[0].Rows[0]["receivedate"]);
		Assert.Equal(new[] { "已经为确认状态，不能再次确认！" }, Call("load", string.Format(Receipt, "R7"), "head", "receive", "transcode", "1007").Messages);
		Assert.Equal(new[] { "出库日期不能为空！" }, Call("load", "issue:where issueno='I8'", "head", "issue", "transcode", "1008").Messages);
		a = Call("load", "issue:where issueno='I8'", "head", "issue", "text.issue.issuedate", "2026-12-11", "transcode", "1008");
		Assert.Equal(new[] { "单据确认成功！" }, a.Messages);
		Assert.Equal("1", Scalar("select confirmflag from issue where issueno='I8'"));
	}

	[Fact]
	public void Transcode1100_WorkOrderReceiptIntoStock()
	{
		// W1 is not lot-controlled and WL is. Both work orders plan 10 with 0 received so far.
		Seed("insert into item (item, itemdesc, lotflag) values ('W1',N'成品',0) insert into item (item, itemdesc, lotflag) values ('WL',N'批次成品',1)",
			"insert into fso (id, sono, sprod, swhs, sqty, fqty, finishflag) values (21,'S21','W1','05',10,0,0) insert into fso (id, sono, sprod, swhs, sqty, fqty, finishflag) values (22,'S22','WL','05',10,0,0)");
		string[] common = { "head", "fso", "menuid", "m1", "objectname", "fso", "user", "u1", "parent", Site + "/fsolist.aspx", "text.fso.swhs", "05", "transcode", "1100" };
		Answer a = Call(common.Concat(new[] { "load", "fso:where sono='S21'", "text.fso.thisqty", "3", "text.fso.sprod", "W1", "text.fso.lotno", "" }).ToArray());
		Assert.Equal(new[] { "入库数量3" }, a.Messages);
		// After a successful receipt the page returns to the parent page passed in the call.
		Assert.Equal(Site + "/fsolist.aspx", a.Redirect);
		a = Call(common.Concat(new[] { "load", "fso:where sono='S21'", "text.fso.thisqty", "2", "text.fso.sprod", "W1", "text.fso.lotno", "" }).ToArray());
		// The two receipts of 3 and 2 add up to 5 on the order, in iwi and in the highest ith
		// on-hand value.
		Assert.Equal("5|5|5", Scalar("select fqty from fso where sono='S21'") + "|" + Scalar("select tqty from iwi where wprod='W1'") + "|" + Scalar("select max(onhand) from ith where tprod='W1'"));
		// a lot part without a lot number; with one, the lot gets the quantity
		string[] lot = common.Concat(new[] { "load", "fso:where sono='S22'", "text.fso.thisqty", "4", "text.fso.sprod", "WL" }).ToArray();
		Assert.Equal(new[] { "批次管理料号WL本次入库批号栏位不得为空!" }, Call(lot.Concat(new[] { "text.fso.lotno", "" }).ToArray()).Messages);
		// With a lot number, the 4 received are booked in ili under that lot.
		Call(lot.Concat(new[] { "text.fso.lotno", "L1" }).ToArray());
		Assert.Equal("4", Scalar("select tqty from ili where wprod='WL' and lotno='L1'"));
		Assert.Equal(new[] { "本次入库数量不能为零或负数！" }, Call(common.Concat(new[] { "load", "fso:where sono='S21'", "text.fso.thisqty", "0" }).ToArray()).Messages);
		// A closed order refuses any further receipt.
		Seed("update fso set finishflag=1 where sono='S21'");
		Assert.Equal(new[] { "工单已经关闭，不能再入库！" }, Call(common.Concat(new[] { "load", "fso:where sono='S21'" }).ToArray()).Messages);
	}

	[Fact]
	public void Transcode1101_OpensSerialNumberEntry()
	{
		// Class IM takes serial numbers, and the imeimenu row ties menu m9 to the receipt tables
		// and their column names.
		Seed("insert into iclas values ('IM',N'整机',1) insert into item (item, itemdesc, iclas) values ('SN1',N'手机','IM')",
			"insert into imeimenu values ('m9','receive','receivedt','qty','confirmflag','item','line','warehouseno','1')",
			"insert into receive (receiveno, confirmflag) values ('R9',0) insert into receivedt (receiveno, line, item, qty, warehouseno) values ('R9',1,'A1',1,'01') insert into receivedt (receiveno, line, item, qty, warehouseno) values ('R9',2,'SN1',2,'01')",
			"insert into serialno values ('X1','1','receivedt','SN1','01','1','2026-11-01') insert into serialno values ('X2','1','receivedt','SN1','01','1','2026-11-02')",
			"insert into item (item, itemdesc, iclas) values ('CABLE-5''',N'线缆','IM') insert into receivedt (receiveno, line, item, qty, warehouseno) values ('R9',3,'CABLE-5''',1,'01')");
		string[] common = { "load", string.Format(Receipt, "R9"), "head", "receive", "menuid", "m9", "objectname", "receive", "entitytype", "1", "gridtable", "receivedt", "transcode", "1101" };
		Answer a = Call(common.Concat(new[] { "row", "1" }).ToArray());
		Assert.Contains("SerialNoCard.aspx?id=2&num=2&slen=15&inoutflag=1&mastertab=receivedt&part=SN1&whs=01&serials=X2-X1-'", a.Body);
		// a part number holding an apostrophe goes into the URL encoded
		Assert.Contains("&part=CABLE-5%27&whs=01&serials='", Call(common.Concat(new[] { "row", "2" }).ToArray()).Body);
		// no row selected; a part whose class takes no serial numbers
		Assert.DoesNotContain("SerialNoCard", Call(common).Body);
		// Row 0 is A1, whose item has no class that takes serial numbers.
		Assert.Equal(new[] { "本料号不属于必须录入序列号的分类，请检查料号分类是否正确！" }, Call(common.Concat(new[] { "row", "0" }).ToArray()).Messages);
	}

	[Fact]
	public void Transcode1102_MaterialIssueForWorkOrder()
	{
		// Work order S31 plans 10 sets and has issued material for 6, so at most 4 sets remain.
		Seed("insert into fso (id, sono, sprod, sqty, tqty) values (31,'S31','P9',10,6)",
			"insert into fma values (1,'S31','02','MA',N'甲料','A-1',20) insert into fma values (2,'S31','01','MB',N'乙料','B-1',5)");
		string[] common = { "load", "fso:where sono='S31';fma:where sono='S31'", "head", "fso", "user", "u1", "transcode", "1102" };
		Answer a = Call(common.Concat(new[] { "text.fso.ext3", "4" }).ToArray());
		Assert.Empty(a.Messages);
		Assert.Contains("objectname=soreceipt", a.Redirect);
		Assert.Equal("01", a.Tmp.Tables["soreceipt"].Rows[0]["mwhs"]);
		// Per-set need is the material quantity over the 10 planned sets. MB has 5 / 10 × 4 = 2
		// and MA has 20 / 10 × 4 = 8.
		Assert.Equal(new[] { "MB 2", "MA 8" }, a.Tmp.Tables["soreceiptdetail"].Rows.Cast<DataRow>().Select(r => r["mprod"] + " " + Convert.ToDecimal(r["issqty"]).ToString("0")));
		// 5 sets exceed the 4 that remain.
		Assert.Equal(new[] { "本次发料套数超过工单可发套数！" }, Call(common.Concat(new[] { "text.fso.ext3", "5" }).ToArray()).Messages);
		Assert.Equal(new[] { "请录入本次发料套数！" }, Call(common).Messages);
		Assert.Equal(new[] { "发料套数必须大于零！" }, Call(common.Concat(new[] { "text.fso.ext3", "0" }).ToArray()).Messages);
	}

	[Fact]
	public void Transcode1103_PhysicalLedgerReport()
	{
		Seed("insert into iclas values ('FG',N'成品',0) insert into item (item, itemdesc, itemsize, iclas) values ('L1',N'成品一','L-1','FG')",
			"insert into ith (tprod, ttype, ttdte, tqty) values ('L1','R','2026-10-05 10:00:00',3) insert into ith (tprod, ttype, ttdte, tqty) values ('L1','R','2026-10-31 18:00:00',2) insert into ith (tprod, ttype, ttdte, tqty) values ('L1','R','2026-11-01 08:00:00',9)",
			"insert into boutreceiptinquiry (id) values (1)");
		string[] common = { "load", "boutreceiptinquiry", "head", "boutreceiptinquiry", "transcode", "1103" };
		// The receipt late on the end day counts and the next morning's receipt does not, so the
		// total is 3 + 2 = 5.
		Answer a = Call(common.Concat(new[] { "text.boutreceiptinquiry.fromdate", "2026-10-01", "text.boutreceiptinquiry.todate", "2026-10-31" }).ToArray());
		Assert.Contains("objectname=boutreceiptreportmanager", a.Redirect);
		DataTable report = a.Tmp.Tables["boutreceiptreport"];
		// Double values are formatted without decimals so the sum compares as "5".
		Assert.Equal("L1 L-1 成品一 成品 5", string.Join(" ", report.Rows.Cast<DataRow>().Single().ItemArray.Select(v => v is double ? ((double)v).ToString("0") : v.ToString())));
		Assert.Equal("零件编号", report.Columns["tprod"].ExtendedProperties["title"]);
		Assert.Equal(new[] { "请输入起止日期" }, Call(common.Concat(new[] { "text.boutreceiptinquiry.fromdate", "", "text.boutreceiptinquiry.todate", "" }).ToArray()).Messages);
	}
}
