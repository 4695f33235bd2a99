/*
 * Exercises the RemotePrint control as the example host uses it: placed on a shown form with the
 * report path in its Tag, with its private button handlers invoked by reflection. Pages are
 * counted through a PreviewPrintController, shown once in the preview dialog, or printed to the
 * default printer, whose PDF output is read back with pdfinfo and pdftotext. Other tests draw a
 * single Text element onto a bitmap and read XmltoExcel's tab-separated output. The static
 * counters PrintControl.Pages, Table.count and Table.pc persist from test to test, so tests
 * compare against earlier values or reset them.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using RemotePrint;
using Xunit;

public class RemotePrintTests : IDisposable
{
	/// <summary>
	/// One form per test instance, disposed in Dispose along with the controls added to it.
	/// </summary>
	readonly Form form = new Form();
	static string Example(string name) { return Path.Combine(H.Root, "RemotePrint/example", name); }

	// The control as the example host places it: on a shown form, its Tag the report's path.
	PrintControl Load(string report)
	{
		PrintControl control = new PrintControl { Tag = report };
		form.Controls.Add(control);
		form.Show();
		Application.DoEvents();
		return control;
	}

	/// <summary>
	/// The document is a private field of the control, reached by reflection.
	/// </summary>
	static PrintDocument Document(PrintControl c) { return H.Get<PrintDocument>(c, "printDocument1"); }

	// Renders as print (button3) does, into images: the number of pages.
	static int RenderPages(PrintControl c, string handler = "button3_Click")
	{
		// The preview controller keeps one image per page, so its length is the number of pages
		// the handler printed.
		PreviewPrintController preview = new PreviewPrintController();
		Document(c).PrintController = preview;
		H.Call(c, handler, c, EventArgs.Empty);
		return preview.GetPreviewPageInfo().Length;
	}

	// Opens the preview dialog (button2) and closes it once it has drawn its pages.
	static void Preview(PrintControl c)
	{
		// The preview dialog is modal, so the handler does not return until it closes. A Windows
		// Forms timer still ticks inside that modal loop, and after 1.5 seconds it stops itself
		// and closes the dialog.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 1500 };
		timer.Tick += (s, e) => { timer.Stop(); H.Get<PrintPreviewDialog>(c, "printPreviewDialog1").Close(); };
		timer.Start();
		H.Call(c, "button2_Click", c, EventArgs.Empty);
	}

	// Prints (button3) to the default printer: the printout's pages as text, and its page size.
	static string[] PrintedPages(PrintControl c, out string size)
	{
		// Folders where a PDF printer may write its output. HOME falls back to /root when unset.
		string[] folders = { Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF"), "/var/spool/cups-pdf/ANONYMOUS" };
		// A PDF whose write time is no earlier than one second before the print counts as this
		// print's output.
		DateTime start = DateTime.Now.AddSeconds(-1);
		H.Call(c, "button3_Click", c, EventArgs.Empty);
		string pdf = null;
		// Polls every half second, up to 60 times or about 30 seconds, for the new file.
		for (int i = 0; i < 60 && pdf == null; i++)
		{
			Thread.Sleep(500);
			pdf = folders.Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.pdf"))
				.FirstOrDefault(f => File.GetLastWriteTime(f) >= start);
		}
		Assert.NotNull(pdf);
		Thread.Sleep(1000);
		// pdfinfo reports the page size in points, for example "594 x …", and only the width and
		// height text is kept.
		size = Regex.Match(Run("pdfinfo", "\"" + pdf + "\""), @"Page size:\s*(\S+ x \S+)").Groups[1].Value;
		string text = Run("pdftotext", "-layout \"" + pdf + "\" -");
		File.Delete(pdf);
		// pdftotext separates pages with form feeds. Blank pieces are dropped so the array holds
		// only printed pages.
		return text.Split('\f').Where(p => p.Trim() != "").ToArray();
	}

	/// <summary>
	/// Returns standard output only. Standard error is redirected but not read.
	/// </summary>
	static string Run(string program, string args)
	{
		System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
		using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(start))
		{
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}

	/// <summary>
	/// Loads an example report and applies the change. Callers pass the returned document to Saved
	/// to get a file the control can load.
	/// </summary>
	static XmlDocument Report(string file, Action<XmlDocument> change)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(Example(file));
		change(doc);
		string path = Path.GetTempFileName();
		doc.Save(path);
		return doc;
	}

	string Saved(XmlDocument doc)
	{
		// The .xml suffix is appended to the temp name, so the control gets a path ending in .xml.
		string path = Path.GetTempFileName() + ".xml";
		doc.Save(path);
		return path;
	}

	public void Dispose() { form.Dispose(); }

	[Fact]
	public void LoadShowsStatusEnablesButtonsAndAppliesPageSetting()
	{
		PrintControl c = Load(Example("grid.xml"));
		Assert.Equal("报表数据加载完毕！", H.Get<Label>(c, "label1").Text);
		Assert.True(H.Get<Button>(c, "button1").Enabled && H.Get<Button>(c, "button2").Enabled && H.Get<Button>(c, "button3").Enabled);
		PageSettings page = Document(c).DefaultPageSettings;
		Assert.True(page.Landscape);
		Assert.Equal("A4", page.PaperSize.PaperName);
		// startx 20 and starty 15 millimetres, in hundredths of an inch
		Assert.Equal(76, page.Margins.Left);
		Assert.Equal(57, page.Margins.Top);
	}

	[Fact]
	public void LoadErrorIsShown()
	{
		PrintControl c = Load("/nonexistent/report.xml");
		Assert.StartsWith("报表数据加载错误：", H.Get<Label>(c, "label1").Text);
	}

	[Fact]
	public void UnknownPaperFallsBackToCustomSize()
	{
		// Paper that matches no known kind ends up as the custom size named 711, in portrait.
		PrintControl c = Load(Saved(Report("paged.xml", d => d["root"]["pagesetting"]["paperkind"].InnerText = "no such paper")));
		Assert.Equal("711", Document(c).DefaultPageSettings.PaperSize.PaperName);
		Assert.False(Document(c).DefaultPageSettings.Landscape);
	}

	[Fact]
	public void PageSetupOkChangesTheDocumentSettings()
	{
		PrintControl c = Load(Example("paged.xml"));
		PageSettings before = Document(c).DefaultPageSettings;
		// Page setup opens a modal dialog. The timer finds any open form other than the test's own
		// and sets its DialogResult to OK, which closes it as if OK were pressed.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
		bool opened = false;
		timer.Tick += (s, e) =>
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
			{
				opened = true;
				timer.Stop();
				f.DialogResult = DialogResult.OK;
			}
		};
		timer.Start();
		H.Call(c, "button1_Click", c, EventArgs.Empty);
		Assert.True(opened);
		// Pressing OK replaces the document's PageSettings object instead of editing the old one.
		Assert.NotSame(before, Document(c).DefaultPageSettings);
		// the margins the dialog showed are kept: startx and starty 10 millimetres
		Assert.Equal(38, Document(c).DefaultPageSettings.Margins.Left);
		Assert.Equal(38, Document(c).DefaultPageSettings.Margins.Top);
	}

	[Fact]
	public void PreviewOfPagedReportShowsEveryTablePage()
	{
		PrintControl c = Load(Example("paged.xml"));
		Preview(c);
		// Preview draws all three pages and all 25 table rows.
		Assert.Equal(3, PrintControl.Pages);
		Assert.Equal(25, Table.count);
	}

	[Fact]
	public void GridReportBreaksEveryTdbreaknumElementsWithNoTrailingPage()
	{
		PrintControl c = Load(Example("grid.xml"));
		int tables = Table.pc;
		Assert.Equal(2, RenderPages(c));
		// each table is drawn, all its rows, and again on a second run
		Assert.Equal(tables + 2, Table.pc);
		Assert.Equal(3, Table.count);
		// a report that ends exactly on a break: 6 elements, 3 to a page
		Assert.Equal(2, RenderPages(c));
		Assert.Equal(tables + 4, Table.pc);
		// With 6 elements, 4 to a page gives 4 + 2, which is 2 pages.
		c = Load(Saved(Report("grid.xml", d => d["root"]["pagesetting"]["tdbreaknum"].InnerText = "4")));
		Assert.Equal(2, RenderPages(c));
		// One element to a page gives 6 pages.
		c = Load(Saved(Report("grid.xml", d => d["root"]["pagesetting"]["tdbreaknum"].InnerText = "1")));
		Assert.Equal(6, RenderPages(c));
	}

	[Fact]
	public void PagedTableSharesOneRowCursorAcrossPages()
	{
		PrintControl c = Load(Example("paged.xml"));
		// 25 rows at 10 to a page make 3 pages: 10, 10 and 5.
		Assert.Equal(3, RenderPages(c));
		Assert.Equal(25, Table.count);
		// a second run starts again from the first row
		Assert.Equal(3, RenderPages(c));
		Assert.Equal(25, Table.count);
		Assert.Equal(4, Table.pc);
	}

	[Fact]
	public void ToolbarRestartResetsGridPosition()
	{
		PrintControl c = Load(Example("grid.xml"));
		RenderPages(c);
		Assert.Equal(3, c.tdrowno);
		ToolStrip strip = new ToolStrip();
		// The handler is given an item whose ImageIndex is 0, and that position is the one that
		// resets.
		ToolStripButton restart = new ToolStripButton { ImageIndex = 0 };
		strip.Items.Add(restart);
		H.Call(c, "tb_ButtonClick", strip, new ToolStripItemClickedEventArgs(restart));
		Assert.Equal(0, c.tdrowno);
		Assert.Equal(1, PrintControl.Pages);
	}

	[Fact]
	public void PrintsEveryTextOfEachPageInPortraitAndLandscape()
	{
		string size;
		string[] pages = PrintedPages(Load(Example("paged.xml")), out size);
		Assert.StartsWith("594 x", size);
		Assert.Equal(3, pages.Length);
		for (int page = 1; page <= 3; page++)
		{
			string text = pages[page - 1];
			// 1625 is the quantity total: 5 × (1 + 2 + … + 25) = 5 × 325.
			foreach (string expected in new[] { "入库汇总表", "2026-12-14", "序号", "物料", "数量", "合计", "1625", "审核：", "批准：", "备注：一式两份", "仓库留存", "第", "页/" })
				Assert.Contains(expected, text);
			Assert.Equal(page == 1, text.Contains("仓库：原料库（只在第一页）"));
			// Page p holds rows 10p−9 up to 10p, capped at 25, so page 3 holds rows 21 to 25. Each
			// row shows its number, the material with a two-digit number, and 5 times the row
			// number.
			for (int row = 10 * page - 9; row <= Math.Min(25, 10 * page); row++)
				Assert.Matches(row + @"\s+物料 " + row.ToString("00") + @"\s+" + 5 * row + @"\s*\n", text);
		}
		// landscape, printed after a preview: every page turned, with its notes, rootline and page number
		PrintControl c = Load(Saved(Report("paged.xml", d => d["root"]["pagesetting"]["landscape"].InnerText = "true")));
		Preview(c);
		pages = PrintedPages(c, out size);
		Assert.StartsWith("841 x", size);
		Assert.Equal(3, pages.Length);
		Assert.All(pages, text => Assert.Matches(@"(?s)合计\s+1625.*备注：一式两份.*审核：\s+批准：\s+第", text));
		Assert.Matches(@"25\s+物料 25\s+125", pages[2]);
	}

	[Fact]
	public void TextShowpageDrawsOnlyOnThatPage()
	{
		XmlDocument doc = new XmlDocument();
		// Zero width and height, with showpage 2, limit the text to page 2.
		doc.LoadXml("<text x='0' y='0' w='0' h='0' fontname='宋体' fontsize='10' fontcolor='Black' b='false' i='false' u='false' align='left' showpage='2'>X</text>");
		using (Bitmap bmp = new Bitmap(50, 30))
		using (Graphics g = Graphics.FromImage(bmp))
		{
			// The 5, 5 offsets shift the element inside the bitmap.
			Text text = new Text(doc.DocumentElement, 5, 5);
			PrintControl.Pages = 1;
			text.Draw(g);
			// A new bitmap is fully transparent, so Inked counts only pixels the text drew.
			Assert.Equal(0, Inked(bmp));
			PrintControl.Pages = 2;
			text.Draw(g);
			Assert.True(Inked(bmp) > 0);
		}
		// Pages is static, so it goes back to 1 to keep later tests unaffected.
		PrintControl.Pages = 1;
	}

	static int Inked(Bitmap bmp)
	{
		int n = 0;
		for (int x = 0; x < bmp.Width; x++)
			for (int y = 0; y < bmp.Height; y++)
				if (bmp.GetPixel(x, y).A != 0) n++;
		return n;
	}

	static string[][] Cells(string file)
	{
		// The export is read back as tab-separated lines, one array of cells per row.
		return File.ReadAllLines(file).Select(l => l.Split('\t')).ToArray();
	}

	[Fact]
	public void ExportTablePlacesTitleHeadersRowsAndTotal()
	{
		DataSet data = new DataSet();
		data.ReadXml(Example("table.xml"));
		string file = Path.GetTempFileName();
		// OutputExcel returns the path it wrote to.
		Assert.Equal(file, new XmltoExcel().OutputExcel(data.Tables[0], "库存", file));
		string[][] cells = Cells(file);
		// The title sits in the second row and second column, and headers and rows start in column
		// 2 from row 4.
		Assert.Equal("库存", cells[1][1]);
		Assert.Equal(new[] { "", "part", "qty", "lastin" }, cells[3]);
		// the apostrophe keeps "007" as text and is no part of it; a null date stays empty
		Assert.Equal(new[] { "", "007", "12.5", "2026-12-01" }, cells[4]);
		Assert.Equal(new[] { "", "A-100", "3", "" }, cells[5]);
		Assert.Equal("合计", cells[6][1]);
	}

	[Fact]
	public void ExportReportPlacesTextsAndTableCellsByPosition()
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(Example("paged.xml"));
		string file = Path.GetTempFileName();
		new XmltoExcel().OutputExcel(doc, file);
		string[][] cells = Cells(file);
		// text x=150 y=0: column 150/18+1 = 9, row 1; x=0 y=40: column 1, row 2
		Assert.Equal("入库汇总表", cells[0][8]);
		Assert.Equal("仓库：原料库（只在第一页）", cells[1][0]);
		// table at y=70 (row 3): header, then a row every 24 pixels; cells at x 0, 60, 260: columns 1, 4, 15
		Assert.Equal("序号", cells[2][0]);
		Assert.Equal("物料", cells[2][3]);
		Assert.Equal("数量", cells[2][14]);
		Assert.Equal("物料 01", cells[3][3]);
		// Rows 4 to 28 hold the 25 table rows after the header in row 3, so index 27 is row 28:
		// row 25 with quantity 5 × 25 = 125.
		Assert.Equal("125", cells[27][14]);
		// The total follows on the very next row.
		Assert.Equal("合计", cells[28][0]);
		// an export that can't be saved takes the wait cursor off again
		Assert.ThrowsAny<IOException>(() => new XmltoExcel().OutputExcel(doc, "/nonexistent/report.xls"));
		Assert.Equal(Cursors.Default, Cursor.Current);
	}
}
