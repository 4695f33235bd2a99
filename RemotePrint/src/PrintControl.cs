/*
 * Loads a report described in an XML file, whose path is the control's Tag, applies its page
 * settings to a PrintDocument, and offers page setup, preview and print buttons. The PrintPage
 * handler draws either a paged report or a grid report. In a paged report, tables continue across
 * pages through the static row counter Table.count until the XML's page count is reached. In a
 * grid report, the reporttable children are split into groups of a set size per page. Parser turns
 * each XML child into a drawable element, and Table draws header, body and footer rows as bordered
 * cells. Preview and print reset the shared Pages and tdrowno counters first, because each render
 * walks the pages again from the start.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Xml;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;

namespace RemotePrint
{
    /// <summary>
    /// PrintControl 的摘要说明。
    /// </summary>
    public class PrintControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Label label1;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private System.Windows.Forms.PrintPreviewDialog printPreviewDialog1;
        private System.Windows.Forms.PageSetupDialog pageSetupDialog1;
        private System.ComponentModel.Container components = null;
        private XmlDocument doc = new XmlDocument();
        /// <summary>
        /// Number of the page being drawn, counted from 1. It is static, so it is shared by every
        /// instance, and preview, print and the preview toolbar reset it before each render.
        /// </summary>
        public static int Pages=1;
        /// <summary>
        /// Grid mode only: the index of the first reporttable child to draw on the next page. It is
        /// advanced by pd_PrintPage when a page fills.
        /// </summary>
        public int tdrowno = 0;
        // Fonts are drawn this much larger (see pd_PrintPage).
        public static float FontScale=1;
        /// <summary>
        /// True when running on Mono, detected by the presence of the Mono.Runtime type. It selects
        /// the Mono-specific page units and landscape handling.
        /// </summary>
        static readonly bool Mono=Type.GetType("Mono.Runtime")!=null;

        [DllImport("kernel32")]
        public static extern void GetWindowsDirectory(StringBuilder WinDir,int count);

        public PrintControl()
        {
            // 该调用是 Windows.Forms 窗体设计师所必需的。
            InitializeComponent();
            // PrintDocument margins are in hundredths of an inch, so 23 is about a quarter inch on
            // each side. Top and left may later be replaced by the XML's startx and starty.
            printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.pd_PrintPage);
            printDocument1.DefaultPageSettings.Margins.Top=23;
            printDocument1.DefaultPageSettings.Margins.Left=23;
            printDocument1.DefaultPageSettings.Margins.Bottom=23;
            printDocument1.DefaultPageSettings.Margins.Right=23;
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the designer container is released here. The print and dialog components are
            // created without it.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        // 设置打印机
        private void SettingPrinter(System.Xml.XmlNode ps )
        {
            // bool.Parse accepts only "true" or "false", ignoring case. Any other text throws, and
            // the exception reaches the catch in PrintControl_Load.
            printDocument1.DefaultPageSettings.Landscape=bool.Parse(ps["landscape"].InnerText);
            // 设置纸张
            string paperkind=ps["paperkind"].InnerText;
            bool flag=false;
            // The loop does not break, so if several installed paper sizes share the name, the
            // last one wins.
            foreach(PaperSize ps_size in printDocument1.PrinterSettings.PaperSizes)
            {
                if(paperkind==ps_size.PaperName)
                {
                    printDocument1.DefaultPageSettings.PaperSize=ps_size;
                    flag=true;
                }
            }
            // If no paper name matched, a custom size of 567 by 823 hundredths of an inch is used.
            if(!flag)
            {
                // 设置自定义尺寸
                printDocument1.DefaultPageSettings.PaperSize=new PaperSize("711",567,823);
            }

        }

        private void PrintControl_Load(object sender, System.EventArgs e)
        {
            // This runs outside the try block, so a null Tag throws from Load instead of being
            // shown in the label. An empty Tag fails inside the try, at doc.Load.
            string fn=this.Tag.ToString().Trim();
            
            try
            {
                label1.Text="正在加载报表数据，请稍侯...";
                this.Cursor=Cursors.WaitCursor;
                // Clearing the resolver stops the loader from fetching external DTDs or entities
                // referenced by the file.
                doc.XmlResolver=null;
                doc.Load(fn);
                SettingPrinter(doc["root"]["pagesetting"]);

                // 直接设置xml文件中的打印边距
                
                string startx=doc["root"]["pagesetting"]["startx"].InnerText;
                string starty=doc["root"]["pagesetting"]["starty"].InnerText;
                // Both values must be non-empty for either margin to change. For example, starty
                // "10" gives 10/0.26458 ≈ 37.8, which Convert.ToInt16 rounds to a top margin of
                // 38. Bottom and right keep the constructor's 23.
                if(startx!="" && starty!="")
                {
                //重新设定页边距
                    printDocument1.DefaultPageSettings.Margins.Top   =Convert.ToInt16( Convert.ToInt16(starty)/0.26458);
                    printDocument1.DefaultPageSettings.Margins.Left  =Convert.ToInt16( Convert.ToInt16(startx)/0.26458);
                }
                this.Cursor=Cursors.Default;
                label1.Text="报表数据加载完毕！";
                // The buttons are enabled only after the whole load succeeds. On any error they
                // stay disabled, so preview and print never run against a partly loaded document.
                button1.Enabled=button2.Enabled=button3.Enabled=true;
                
            }
            catch(Exception ex)
            {
                this.Cursor=Cursors.Default;
                label1.Text="报表数据加载错误："+ex.Message;
            }
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            Graphics g=ev.Graphics;
            // Mono places text on a printed page (not the preview) in points, and drops text drawn in a
            // rectangle: the page is drawn in points, hundredths of an inch scaled to them, and fonts as
            // much larger.
            FontScale=1;
            // A preview is drawn in the usual units, so the adjustment applies only when actually
            // printing. Scaling by 0.72 turns 100 units into 72 points, which is one inch.
            if(Mono && !printDocument1.PrintController.IsPreview)
            {
                g.PageUnit=GraphicsUnit.Point;
                g.ScaleTransform(0.72f,0.72f);
                FontScale=1/0.72f;
            }
            bool flag=false;
            PrintElement parser=null;
            //分界模式，0=分页报表；1=DATAGRID
            string tdflag=doc["root"]["pagesetting"]["tdflag"].InnerText;
            // Any tdflag other than "0" is treated as grid mode.
            if(tdflag=="0")

            {
                //分页报表打印
                //得到xml文件中的总页数
                int maxpages=int.Parse(doc["root"]["pagesetting"]["maxpages"].InnerText);
                //得到汇报时间
                string reporttime=doc["root"]["pagesetting"]["reporttime"].InnerText;
                //得到需已批准
                string rootline=doc["root"]["pagesetting"]["rootline"].InnerText;
                //得到是否打印页码
                string pageflag=doc["root"]["pagesetting"]["pageflag"].InnerText;
                //是否打印备注  
                string notesshowtype=doc["root"]["pagesetting"]["notesshowtype"].InnerText;
                // The first page resets the static row and table counters, so a second preview or
                // print starts again from the first body row.
                if(Pages==1)
                {
                    // 为了重复打印，需要初始化几个值
                    Table.count=0;
                    Table.pc=1;
                }
                foreach(XmlNode tbnode in doc["root"]["reporttable"].ChildNodes)
                {
                    //得到页边距
                    int top_pm=printDocument1.DefaultPageSettings.Margins.Top;
                    int left_pm=printDocument1.DefaultPageSettings.Margins.Left;
                    //得到表格对象
                    parser=Parser.CreateElement(tbnode,top_pm,left_pm);
                    try
                    {
                        // Table.Draw continues from Table.count, so each page draws the next body
                        // rows. Each reporttable element gets its own parser but reads and
                        // advances the same counter.
                        parser.Draw(g);
                        //未达到总页数时继续打印
                        if(Pages<maxpages)
                        {
                            flag=true;
                        }
                    }
                    catch(Exception error)
                    {
                        // A drawing error is shown in the label and does not stop the other
                        // elements or the footer text from being drawn.
                        label1.Text=error.Message;
                    }
                }
                //打印制表时间
                Font ft=new Font("宋体",10*FontScale);
                SolidBrush brush=new SolidBrush(Color.Black);
                // The report time is drawn 200 units left of the right margin, on the top margin
                // line.
                g.DrawString(reporttime,ft,brush,ev.MarginBounds.Right-200,ev.MarginBounds.Top);
                ft.Dispose();brush.Dispose();
                //打印需已批准

                ft=new Font("宋体",12*FontScale);
                brush=new SolidBrush(Color.Black);
                // The approval line and the page number below it are roughly centred, 60 units
                // left of the margin centre, at 100 and 60 units above the bottom of the page.
                g.DrawString(rootline,ft,brush,ev.MarginBounds.Width/2+ev.MarginBounds.Left-60,ev.PageBounds.Height-100);
                ft.Dispose();brush.Dispose();


                if(pageflag=="1")
                {

                    ft=new Font("黑体",12*FontScale);
                    brush=new SolidBrush(Color.Black);
                    g.DrawString("第 "+Pages.ToString()+" 页/共 "+maxpages.ToString()+" 页",ft,brush,ev.MarginBounds.Width/2+ev.MarginBounds.Left-60,ev.PageBounds.Height-60);
                    ft.Dispose();brush.Dispose();
                }
                if(notesshowtype=="1")
                {
                    // 打印备注,在底部打印
                    int i=ev.PageBounds.Height-160;
                    int left_pm=printDocument1.DefaultPageSettings.Margins.Left;//设置X坐标
                    foreach(XmlNode node in doc["root"]["pagesetting"]["notes"].ChildNodes)
                    {
                        i=i-20;
                        FontStyle fs=new FontStyle();
                        fs|=FontStyle.Bold;
                        ft=new Font("宋体",10*FontScale,fs);
                        brush=new SolidBrush(Color.Black);
                        g.DrawString(node.InnerText,ft,brush,left_pm,i);
                        ft.Dispose();brush.Dispose();
                    }
                }

                if(flag)
                {//如果flag==true打印不应该结束
                    Pages++;
                }
            }
            else
            {//DataGrid打印
                // 开始打印DATAGRID，进行分界处理
                string tdbreaknum=doc["root"]["pagesetting"]["tdbreaknum"].InnerText;
                // Each page starts at tdrowno and draws up to tdbreaknum tables. With 5 tables and
                // tdbreaknum 2, page 1 draws tables 0–1, page 2 draws 2–3 and page 3 draws 4.
                for(int i=tdrowno;i<doc["root"]["reporttable"].ChildNodes.Count;i++)
                {
                    XmlNode tbnode=doc["root"]["reporttable"].ChildNodes[i];
                    //得到页边距
                    int top_pm=printDocument1.DefaultPageSettings.Margins.Top;
                    int left_pm=printDocument1.DefaultPageSettings.Margins.Left;
                    //得到表格对象
                    parser=Parser.CreateElement(tbnode,top_pm,left_pm);
                    // each table of a grid report starts at its first row
                    Table.count=0;
                    try
                    {
                        parser.Draw(g);
                    }
                    catch(Exception error)
                    {
                        label1.Text=error.Message;
                    }
                    // A page breaks only if the page has reached tdbreaknum tables and more tables
                    // remain. With exactly 4 tables and tdbreaknum 2, page 2 ends at i=3, no flag
                    // is set and printing stops. A tdbreaknum of 0 never matches, so every table
                    // goes on one page.
                    if(i-tdrowno==Convert.ToInt16(tdbreaknum)-1 && i<doc["root"]["reporttable"].ChildNodes.Count-1)
                    {
                        flag=true;
                        tdrowno=i+1;
                        break; //达到每页行数时分页
                    }
                }
                if(flag)
                {//如果flag==true打印不应该结束
                    Pages++;
                }
            }
            // The page count is decided only by flag: false ends the print or preview job after
            // this page.
            ev.HasMorePages=flag;
       }

        private void button1_Click(object sender, System.EventArgs e)
        {
            // 页面设置
            pageSetupDialog1.Document=printDocument1;
            // The margins shown in the dialog are taken from the document, possibly converted
            // below, and are not read from the dialog's own settings.
            Margins margins=printDocument1.DefaultPageSettings.Margins;
            // On metric systems Windows' page setup dialog reads margins as tenths of a millimetre
            // rather than hundredths of an inch. For example, 23 becomes about 58. Mono's dialog
            // converts them itself.
            if(RegionInfo.CurrentRegion.IsMetric && !Mono)
            {
                // 设置显示单位
                margins=PrinterUnitConvert.Convert(margins,PrinterUnit.Display,PrinterUnit.TenthsOfAMillimeter);
            }
            // The dialog edits a clone, so cancelling leaves the document's settings untouched.
            // They are replaced only on OK.
            PageSettings ps=(PageSettings)printDocument1.DefaultPageSettings.Clone();
            pageSetupDialog1.PageSettings=ps;
            pageSetupDialog1.PageSettings.Margins=margins;
            DialogResult dr=pageSetupDialog1.ShowDialog();
            if(dr==DialogResult.OK)
            {
                printDocument1.DefaultPageSettings=pageSetupDialog1.PageSettings;
            }
        }

        private void button2_Click(object sender, System.EventArgs e)
        {
            Pages=1;
            tdrowno=0;
            // 打印预览
            // The preview dialog leaves its own print controller on the document: printing goes on
            // with the document's.
            PrintController controller=printDocument1.PrintController;
            // MonoLandscape may swap in turned settings for the duration of the preview. The
            // original object is put back after the dialog closes, even after an error.
            PageSettings settings=MonoLandscape();
            try
            {
                this.Cursor=Cursors.WaitCursor;
                printPreviewDialog1.ShowDialog();
                this.Cursor=Cursors.Default;
            }
            catch(Exception error)
            {
                this.Cursor=Cursors.Default;
                label1.Text=error.Message;
            }
            printDocument1.PrintController=controller;
            printDocument1.DefaultPageSettings=settings;
        }

        private void button3_Click(object sender, System.EventArgs e)
        {
            Pages=1;
            tdrowno=0;
            // 打印
            PageSettings settings=MonoLandscape();
            try
            {
                printDocument1.Print();
            }
            catch(Exception error)
            {
                label1.Text=error.Message;
            }
            printDocument1.DefaultPageSettings=settings;
        }

        // Mono previews a landscape page as portrait and prints it rotated with portrait bounds: there
        // the document takes a copy of its page settings, portrait on paper of the same size turned.
        // Returns the settings to restore.
        private PageSettings MonoLandscape()
        {
            // The original object is returned unchanged in every case. Only the document's
            // reference is swapped.
            PageSettings settings=printDocument1.DefaultPageSettings;
            if(Mono && settings.Landscape)
            {
                PageSettings turned=(PageSettings)settings.Clone();
                turned.Landscape=false;
                // Width and height are exchanged, so a 850 by 1100 paper size becomes 1100 by 850
                // in portrait.
                turned.PaperSize=new PaperSize(settings.PaperSize.PaperName,settings.PaperSize.Height,settings.PaperSize.Width);
                printDocument1.DefaultPageSettings=turned;
            }
            return settings;
        }

        private void tb_ButtonClick(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStrip tb=(ToolStrip)sender;
            // The item is told apart by its image index, not by its name or text. Only index 0 has
            // an effect.
            int cmd=e.ClickedItem.ImageIndex;

            switch(cmd)
            {
				// This handler is attached to every ToolStrip inside the preview dialog. It resets
				// Pages and tdrowno, as preview and print do, so both modes restart on the next render.
				case 0:
                    // 重新开始
                    Pages=1;
                    tdrowno=0;
                    break;
				default:
                    break;
            }

        }
        #region Component Designer generated code
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PrintControl));
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
            this.pageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
            this.SuspendLayout();
            //
            // button1
            //
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Font = new System.Drawing.Font("宋体", 9F);
            this.button1.Location = new System.Drawing.Point(224, 8);
            this.button1.Name = "button1";
            this.button1.TabIndex = 0;
            this.button1.Text = "页面设置";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            //
            // button2
            //
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.Font = new System.Drawing.Font("宋体", 9F);
            this.button2.Location = new System.Drawing.Point(312, 8);
            this.button2.Name = "button2";
            this.button2.TabIndex = 1;
            this.button2.Text = "打印预览";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            //
            // button3
            //
            this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button3.Font = new System.Drawing.Font("宋体", 9F);
            this.button3.Location = new System.Drawing.Point(400, 8);
            this.button3.Name = "button3";
            this.button3.TabIndex = 2;
            this.button3.Text = "打印";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            //
            // label1
            //
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.Font = new System.Drawing.Font("宋体", 9F);
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 48);
            this.label1.TabIndex = 3;
            //
            // printPreviewDialog1
            //
            this.printPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
            this.printPreviewDialog1.Document = this.printDocument1;
            this.printPreviewDialog1.Enabled = true;
            this.printPreviewDialog1.Icon = ((System.Drawing.Icon)(resources.GetObject("printPreviewDialog1.Icon")));
            this.printPreviewDialog1.Location = new System.Drawing.Point(148, 17);
            this.printPreviewDialog1.MaximumSize = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.Name = "printPreviewDialog1";
            this.printPreviewDialog1.Opacity = 1;
            this.printPreviewDialog1.TransparencyKey = System.Drawing.Color.Empty;
            this.printPreviewDialog1.Visible = false;

            // 为了修改PrintPreviewDialog里的ToolStrip刷新按钮
            foreach (System.Windows.Forms.Control ct in this.printPreviewDialog1.Controls)
            {
                ToolStrip ts = new ToolStrip();
                bool flag;
                try
                {
                    flag = true;
                    ts = (ToolStrip)ct;
                }
                catch
                {
                    flag = false;
                }
                if (flag)
                {
                    try
                    {
                        ts.ItemClicked += new ToolStripItemClickedEventHandler(this.tb_ButtonClick);
                    }
                    catch { }
                }
            }
            //
            this.pageSetupDialog1.Document = this.printDocument1;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.label1,
                                                                          this.button3,
                                                                          this.button2,
                                                                          this.button1});
            this.Name = "PrintControl";
            this.Size = new System.Drawing.Size(496, 64);
            this.Tag = "";
            this.Load += new System.EventHandler(this.PrintControl_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }

    public class Parser
    {
        public Parser()
        {
        }
        /// <summary>
        /// The XML element name picks the class. "text" and "table" get their own elements, built
        /// with the node and the page's top and left margins. Any other name yields a plain
        /// PrintElement.
        /// </summary>
        public static PrintElement CreateElement(XmlNode element,int top,int left)
        {
            PrintElement pe=null;
            // 查找并创建打印构建
            switch(element.Name)
            {
                case "text":
                    pe=new Text(element,top,left);
                    break;
                case "table":
                    pe=new Table(element,top,left);
                    break;
                default:
                    pe=new PrintElement();
                    break;
            }
            return pe;
        }
    }

    public class Table:PrintElement
    {
        private XmlNode table;
        private int Top=0;
        private int Left=0;
        /// <summary>
        /// Index of the next tablebody row to draw. It is static, so it carries over between pages
        /// and is shared by all Table instances. The print handler resets it.
        /// </summary>
        public static int count=0;
        /// <summary>
        /// Counts tables drawn. It is incremented after each table that draws rows and reset on the
        /// first page of a paged report.
        /// </summary>
        public static int pc=1;
        public Table(XmlNode Table,int top,int left)
        {
            table=Table;
            Top=top;
            Left=left;
        }
        public override bool Draw(Graphics g)
        {
            // Nothing is drawn once every body row has been used, and nothing at all if tablebody
            // is empty. Draw returns false in every case.
            if(count<=table["tablebody"].ChildNodes.Count-1)
            {
                // x，y为表格左上角定位
                int x=int.Parse(table.Attributes["x"].InnerText);
                int y=int.Parse(table.Attributes["y"].InnerText);
                // 得到表格的绘图初始坐标
                int left=x+Left;
                // The table's x and y attributes are offsets from the page's left and top margins.
                int top=y+Top;
                // 绘制外边框引线
                this.DrawTopLine(g,table,left,top);
                // new画笔,设置颜色
                Pen pen=new Pen(Color.FromName(table.Attributes["bordercolor"].InnerText),float.Parse(table.Attributes["border"].InnerText));
                // 表头表格
                int headerheight=0;

                // Header rows are repeated on every page the table spans, and each row moves top
                // down by its own height attribute.
                foreach(XmlNode tr in table["tablehead"].ChildNodes)
                {
                    headerheight=int.Parse(tr.Attributes["height"].InnerText);
                    // 一列一列打印
                    DrawTR(left,top,tr,pen,g);
                    top=top+headerheight;
                }
                // 表身开始打印,每次打印maxlines行
                for(int i=0;i<int.Parse(table.Attributes["maxlines"].InnerText);i++)
                {
                    XmlNode tr=table["tablebody"].ChildNodes[count];
                    int height=int.Parse(tr.Attributes["height"].InnerText);
                    // 一列一列打印
                    DrawTR(left,top,tr,pen,g);
                    top=top+height;
                    count++;
                    // 如果打印完毕
                    if(count==table["tablebody"].ChildNodes.Count)
                        break;
                }
                // 表尾开始打印
                left=x+Left;
                // Footer rows follow directly under the last body row drawn, so the footer's
                // position depends on how many rows fit on this page.
                foreach(XmlNode tr in table["tablefoot"].ChildNodes)
                {
                    int footheight=int.Parse(tr.Attributes["height"].InnerText);
                    // 一列一列打印
                    DrawTR(left,top,tr,pen,g);
                    top=top+footheight;
                }
                pen.Dispose();
                // 递增打印表格编号
                pc++;
            }
            return false;
        }

        private void DrawTopLine(Graphics g,XmlNode table,int x,int y)
        {
            Pen pen=new Pen(Color.FromName(table.Attributes["bordercolor"].InnerText),float.Parse(table.Attributes["border"].InnerText));
            int width=0;
            // The line's length is the sum of the cell widths in the first row of the table's
            // first child element. Rows draw only their own bottom edges, so the table's top edge
            // comes from here.
            foreach(XmlNode td in table.FirstChild.FirstChild.ChildNodes)
            {
                width=width+int.Parse(td.Attributes["width"].InnerText);
            }
            g.DrawLine(pen,x,y,x+width,y);
            pen.Dispose();
        }

        private void DrawTR(int x,int y,XmlNode tr,Pen pen,Graphics g)
        {
            int height=int.Parse(tr.Attributes["height"].InnerText);
            // Only the left edge is drawn before the cells. Each cell then adds its right and
            // bottom edges, while its top edge comes from the row above or from DrawTopLine. For
            // cells 50 and 80 wide starting at x=100, the right edges fall at 150 and 230.
            g.DrawLine(pen,x,y,x,y+height);
            foreach(XmlNode td in tr.ChildNodes)
            {
                int width=int.Parse(td.Attributes["width"].InnerText);
                this.DrawTD(x,y,width,height,td,g);
                g.DrawLine(pen,x+width,y,x+width,y+height);
                g.DrawLine(pen,x,y+height,x+width,y+height);
                x=x+width;
            }

        }

        private void DrawTD(int x,int y,int width,int height,XmlNode td,Graphics g)
        {
            // 画背景
            Brush brush=new SolidBrush(Color.FromName(td.Attributes["bgcolor"].InnerText));
            g.FillRectangle(brush,x,y,width,height);
            brush.Dispose();

            FontStyle fontstyle=FontStyle.Regular;
            // Each style flag is applied only when its attribute is exactly "true". Any other
            // value leaves it off.
            if(td.Attributes["b"].InnerText=="true")
                fontstyle=fontstyle | FontStyle.Bold;
            if(td.Attributes["i"].InnerText=="true")
                fontstyle=fontstyle | FontStyle.Italic;
            if(td.Attributes["u"].InnerText=="true")
                fontstyle=fontstyle | FontStyle.Underline;

            // The size is multiplied by FontScale, so the text keeps its intended size when
            // pd_PrintPage has scaled the page down for Mono printing.
            Font drawfont=new Font(td.Attributes["fontname"].InnerText,float.Parse(td.Attributes["fontsize"].InnerText)*PrintControl.FontScale,fontstyle);
            brush=new SolidBrush(Color.FromName(td.Attributes["fontcolor"].InnerText));

            StringFormat sf=new StringFormat();
            // "center" and "right" are recognised. Every other value is left aligned, and the text
            // is always centred vertically inside the cell rectangle.
            switch(td.Attributes["align"].InnerText)
            {
                case "center":
                    sf.Alignment=StringAlignment.Center;
                    break;
                case "right":
                    sf.Alignment=StringAlignment.Far;
                    break;
                default:
                    sf.Alignment=StringAlignment.Near;
                    break;
            }
            sf.LineAlignment=StringAlignment.Center;
            RectangleF rect=new RectangleF(x,y,width,height);
            g.DrawString(td.InnerText,drawfont,brush,rect,sf);
            drawfont.Dispose();brush.Dispose();sf.Dispose();
        }


    }
}
