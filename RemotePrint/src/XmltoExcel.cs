/*
 * Exports report data into a saved Excel workbook through Excel automation, either from a
 * DataTable laid out as a titled grid with a closing label row, or from an XML layout of
 * positioned text and tables. The XML path walks the children of root/reporttable in document
 * order and sends text nodes to DrawText and table nodes to DrawTable. DrawTable turns every
 * header, body and footer cell into a cloned text node with computed x, y, h and w, and passes it
 * back to DrawText. Integer coordinates become cells through GetColIndex (18 units per column) and
 * GetRowIndex (24 per row). Each export stores beforeTime and afterTime around the moment it
 * starts Excel, and KillExcelProcess reads that shared window after cleanup, so it has to run
 * after the same export has set both.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using Excel;
namespace RemotePrint
{
	/// <summary>
	/// Writes either a DataTable or an XML report layout into a new Excel workbook, saves it, then
	/// ends Excel processes that started along with its own Excel instance, whether it succeeds or fails.
	/// </summary>
	public class XmltoExcel
	{
		/// <summary>
		/// Set from DateTime.Now just before each export creates Excel; until an export runs, both
		/// fields hold DateTime.MinValue.
		/// </summary>
		DateTime beforeTime;  //KillExceldProcess使用
		DateTime afterTime;   //KillExcelProcess使用

		/// <summary>
		/// Excel palette index used as the fill of header cells in both exports; it stays 15 unless
		/// TitleColorIndex replaces it.
		/// </summary>
		private int titleColorindex = 15;  //表头背景色

		public XmltoExcel()
		{
		}

		/// <summary>
		/// Stored exactly as given, with no range check; both exports read it when they fill their
		/// header cells.
		/// </summary>
		public int TitleColorIndex
		{
			get
			{
				return titleColorindex ;
			}

			set
			{
				titleColorindex = value ;
			}
		}

		//输出到表格
		public string OutputExcel(DataTable dt,string strTitle,string filename)
		{
			//记录当前时间
			this.beforeTime = DateTime.Now;

			Excel.Application xlApp = new Excel.ApplicationClass(); //创建Excel实例
			// Closes the time window once this export's Excel instance has started: an Excel started
			// later, while the export runs, is not this export's.
			this.afterTime =DateTime.Now;
			Excel.Workbooks xlBooks = xlApp.Workbooks ;  //创建工作簿(WorkBook)集合
			Excel._Workbook xlBook = xlBooks.Add(true) ;//创建新的WorkBook
			Excel._Worksheet xlSheet = (Excel._Worksheet)xlBook.ActiveSheet ;//创建新的Sheet
			try
			{
				// Headers go on row 4, data rows start at 5.
				int rowIndex = 4; //Excel表格中的行，从第4行开始
				// colIndex is raised before each write, so data starts in column 2; with three
				// columns the headers fill B4..D4 and colIndex ends at 4, which later bounds the
				// title, total and border ranges.
				int colIndex = 1; //Excel表格中的列
			
				//列头
				foreach(DataColumn col in dt.Columns)
				{
					colIndex++;
					//.cells[row, col]

					//特别解释：excel中的“A,B,C,D”等列头标签，在这里是由1,2,3,4，等数字来完成的
					xlApp.Cells[rowIndex,colIndex] = col.ColumnName; //加入列头
					//加粗
					xlSheet.get_Range(xlApp.Cells[rowIndex,colIndex],xlApp.Cells[rowIndex,colIndex]).Font.Bold =true;
					//水平居中
					xlSheet.get_Range(xlApp.Cells[rowIndex,colIndex],xlApp.Cells[rowIndex,colIndex]).HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
					//选择范围
					xlSheet.get_Range(xlApp.Cells[rowIndex,colIndex],xlApp.Cells[rowIndex,colIndex]).Select();
					//背景色
					xlSheet.get_Range(xlApp.Cells[rowIndex,colIndex],xlApp.Cells[rowIndex,colIndex]).Interior.ColorIndex = this.titleColorindex;
				}

				//数据
				foreach(DataRow row in dt.Rows)
				{
					// Each data row goes one row below the previous one; after the loop rowIndex is
					// the last data row (4 if the table is empty).
					rowIndex++;

					// Reset for each row so that every data row also starts in column 2.
					colIndex = 1;
					foreach(DataColumn col in dt.Columns)
					{
						colIndex++;
						// Dates are written as "yyyy-MM-dd" text; a DBNull value leaves the cell empty.
						if(col.DataType == System.Type.GetType("System.DateTime"))  //当这一列是DateTime类型时，设置单元格为"yyyy-MM-dd"格式
						{
							// The value goes through ToString and then Convert.ToDateTime before
							// formatting, so its string form must parse under the current culture;
							// the centring below runs even when the cell is left empty.
							if(!(row[col.ColumnName] is DBNull))
							xlApp.Cells[rowIndex,colIndex] = Convert.ToDateTime(row[col.ColumnName].ToString()).ToString("yyyy-MM-dd");
							xlSheet.get_Range(xlApp.Cells[rowIndex,colIndex],xlApp.Cells[rowIndex,colIndex]).HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
						}
						else if(col.DataType == System.Type.GetType("System.String"))   //当这一列是String类型时，加入"'"
						{
							// The leading apostrophe makes Excel keep the value as text, so "007"
							// keeps its zeros; an empty or DBNull value becomes a lone apostrophe.
							xlApp.Cells[rowIndex,colIndex] = "'" + row[col.ColumnName].ToString();
							xlSheet.get_Range(xlApp.Cells[rowIndex,colIndex],xlApp.Cells[rowIndex,colIndex]).HorizontalAlignment = Excel.XlVAlign.xlVAlignCenter;
						}
						else
						{
							// Other types are written as their ToString text, with no alignment
							// set.
							xlApp.Cells[rowIndex,colIndex] = row[col.ColumnName].ToString();		
						}
					}
				}
			
				//添加合计行
				int rowCount = rowIndex + 1;

				// The label row sits right below the last data row: with two data rows, rows 5–6
				// hold data and the label goes on row 7. Only column 2 is written; the other cells
				// stay empty.
				xlApp.Cells[rowCount,2] = "合计";
				xlSheet.get_Range(xlApp.Cells[rowCount,2],xlApp.Cells[rowCount,2]).HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter ;
				xlSheet.get_Range(xlApp.Cells[rowCount,2],xlApp.Cells[rowCount,colIndex]).Select();

				// Title goes on row 2 and is centred across columns 2..colIndex without merging the
				// cells.
				xlApp.Cells[2,2] = strTitle;
				xlSheet.get_Range(xlApp.Cells[2,2],xlApp.Cells[2,2]).Font.Bold = true;
				xlSheet.get_Range(xlApp.Cells[2,2],xlApp.Cells[2,2]).Font.Size = 22;
				xlSheet.get_Range(xlApp.Cells[2,2],xlApp.Cells[2,colIndex]).Select();
				xlSheet.get_Range(xlApp.Cells[2,2],xlApp.Cells[2,colIndex]).HorizontalAlignment = Excel.XlHAlign.xlHAlignCenterAcrossSelection;

				// Thin continuous borders cover header through label row across columns
				// 2..colIndex; the next four lines then thicken the left, top, right and bottom
				// edges of that box.
				xlSheet.get_Range(xlApp.Cells[4,2],xlApp.Cells[rowCount,colIndex]).Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
				xlSheet.get_Range(xlApp.Cells[4,2],xlApp.Cells[rowCount,2]).Borders[Excel.XlBordersIndex.xlEdgeLeft].Weight = Excel.XlBorderWeight.xlThick;
				xlSheet.get_Range(xlApp.Cells[4,2],xlApp.Cells[4,colIndex]).Borders[Excel.XlBordersIndex.xlEdgeTop].Weight = Excel.XlBorderWeight.xlThick;
				xlSheet.get_Range(xlApp.Cells[4,colIndex],xlApp.Cells[rowCount,colIndex]).Borders[Excel.XlBordersIndex.xlEdgeRight].Weight = Excel.XlBorderWeight.xlThick;
				xlSheet.get_Range(xlApp.Cells[rowCount,2],xlApp.Cells[rowCount,colIndex]).Borders[Excel.XlBordersIndex.xlEdgeBottom].Weight = Excel.XlBorderWeight.xlThick;

				xlApp.Visible = false;
				// With alerts off, SaveAs shows no dialog while it saves in the Excel 97–95
				// format.
				xlApp.DisplayAlerts = false;
				xlApp.ActiveWorkbook.SaveAs(filename,XlFileFormat.xlExcel9795,null,null,false,false,XlSaveAsAccessMode.xlNoChange,null,null,null,null); //保存工作薄
			}
			finally
			{
				//释放ole对象
				xlBook.Close(null,null,null); //关闭工作簿
				// Cleanup order: close the workbook, close the collection, quit Excel, release
				// sheet, book and application in that order, collect garbage, and only then look
				// for leftover processes.
				xlApp.Workbooks.Close();  //关闭工作簿集合
				xlApp.Quit();			//退出Excel实例
			
				if(xlSheet != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(xlSheet);
					xlSheet = null;
				}

				if(xlBook != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(xlBook);
					xlBook = null;
				}

				if(xlApp != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(xlApp);
					xlApp = null;
				}
				System.GC.Collect();

				// Runs even when the export threw, and depends on the beforeTime and afterTime
				// that this same call set above.
				KillExcelProcess();  //结束残余进程
			}
			// The filename comes back unchanged on success; on failure the exception propagates
			// after the finally block, and nothing is returned.
			return filename;
		}

		//导出到Excel
		public string OutputExcel(XmlDocument doc,string filename)
		{
			//记录当前时间
			this.beforeTime = DateTime.Now;

			// Wait cursor stays on until the export ends, also when it fails.
			Cursor.Current = Cursors.WaitCursor;

			Excel.Application xlApp = new Excel.ApplicationClass(); //Excel程序
			// The window closes once this export's Excel has started.
			this.afterTime =DateTime.Now;
			Excel.Workbooks xlBooks = xlApp.Workbooks ;
			Excel._Workbook xlBook = xlBooks.Add(true) ;
			Excel._Worksheet xlSheet = (Excel._Worksheet)xlBook.ActiveSheet ;
			try
			{


				// Rows 1–100 and columns 1–100 get a uniform height and width, forming the grid
				// onto which layout coordinates map; cells outside it keep Excel's defaults.
				xlSheet.get_Range(xlApp.Cells[1,1],xlApp.Cells[100,100]).RowHeight  = 18 ;
				xlSheet.get_Range(xlApp.Cells[1,1],xlApp.Cells[100,100]).ColumnWidth =  2.095 ;

				// doc needs root/reporttable, or the indexer yields null and this line throws (the
				// finally block still cleans up); children named anything other than text or table
				// are skipped.
				foreach(XmlNode node in doc["root"]["reporttable"].ChildNodes)
				{
					switch(node.Name)
					{
						case "text" :
							this.DrawText(node, xlSheet);
							break;
						case "table" :
							this.DrawTable(doc, node, xlSheet);
							break;
					}
				}

				xlApp.Visible = false;
				xlApp.DisplayAlerts = false;
				xlApp.ActiveWorkbook.SaveAs(filename,XlFileFormat.xlExcel9795,null,null,false,false,
					XlSaveAsAccessMode.xlNoChange,null,null,null,null); //保存工作薄
			}
			finally
			{
				xlBook.Close(null,null,null); //关闭工作簿
				xlApp.Workbooks.Close();  //关闭工作簿集合
				xlApp.Quit();

				if(xlSheet != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(xlSheet);
					xlSheet = null;
				}

				if(xlBook != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(xlBook);
					xlBook = null;
				}

				if(xlApp != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(xlApp);
					xlApp = null;
				}
				System.GC.Collect();

				this.KillExcelProcess();

				// The default cursor comes back only after Excel has been closed and leftover
				// processes have been checked.
				Cursor.Current = Cursors.Default;
			}

			return filename;
		}

		/// <summary>
		/// Maps y to a 1-based row at 24 units per row: y 0..23 gives row 1 and y 48 gives row 3;
		/// because integer division truncates toward zero, y -23..-1 also gives row 1.
		/// </summary>
		private int GetRowIndex(int y)
		{
			return y/24 + 1;
		}

		/// <summary>
		/// 18 units per column: x 0 gives column 1 and x 40 gives 2+1 = 3; Convert.ToInt16 throws
		/// OverflowException once x/18 exceeds 32767.
		/// </summary>
		private int GetColIndex(int x)
		{
			return Convert.ToInt16(x/18) + 1;
		}

		//输入表格标题
		private bool  DrawText(XmlNode node,Excel._Worksheet xSt)
		{
			// x, y, h and w must all be present integer attributes; a missing one makes InnerText
			// throw on null, and a non-numeric one makes Int32.Parse throw.
			int nX = this.GetColIndex(Int32.Parse(node.Attributes["x"].InnerText));
			int nY = this.GetRowIndex(Int32.Parse(node.Attributes["y"].InnerText));
			int h = Int32.Parse(node.Attributes["h"].InnerText);
			int w = Int32.Parse(node.Attributes["w"].InnerText);
			string strText = node.InnerText ;

			Excel.XlHAlign align;

			// Only text longer than one character that starts with 0 gets the apostrophe, so "012"
			// keeps its zero while a lone "0" stays numeric.
			if(node.InnerText.Length>1 && node.InnerText.Substring(0,1) == "0")
			{
				//Excel中0默认为数字，文字的话填充到前面
				strText = "'" + strText;
			}

			// A w of 0 formats a single cell. DrawTable always passes h 0 but takes w from the
			// cell's width, so table cells go to the else branch unless their width is 0.
			if(w==0)
			{
				xSt.Cells[nY,nX] = strText;
				if(node.Attributes["fontname"]!= null)
				{
					xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX]).Font.Name = node.Attributes["fontname"].InnerText;
				}
				if(node.Attributes["fontsize"]!= null)
				{
					xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX]).Font.Size = node.Attributes["fontsize"].InnerText;
				}
                
				// b, i and u can only switch a style on, and only for the exact lowercase string
				// "true"; any other value leaves the cell as it was.
				if(node.Attributes["b"]!= null)
				{
					if(node.Attributes["b"].InnerText == "true")
					{
						xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX]).Font.Bold = true;
					}
				}
				if(node.Attributes["i"]!= null)
				{
					if(node.Attributes["i"].InnerText == "true")
					{
						xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX]).Font.Italic = true;
					}
				}
				if(node.Attributes["u"]!= null)
				{
					if(node.Attributes["u"].InnerText == "true")
					{
						xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX]).Font.Underline = true;
					}
				}
                
				align = Excel.XlHAlign.xlHAlignLeft;
				// An absent or unrecognised align value falls back to left.
				if(node.Attributes["align"]!= null)
				{
					switch(node.Attributes["align"].InnerText)
					{
						case "left":
							align = Excel.XlHAlign.xlHAlignLeft;
							break;
						case "center":
							align = Excel.XlHAlign.xlHAlignCenter;
							break;
						case "right":
							align = Excel.XlHAlign.xlHAlignRight;
							break;
						default:
							align = Excel.XlHAlign.xlHAlignLeft;
							break;
					}
				}
				
				xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX]).HorizontalAlignment = align;
			}
			else
			{
				xSt.Cells[nY,nX] = strText;

				// The far corner comes from x+w and y+h, and the block stops one cell before it:
				// with x 36 and w 54, nX is 3 and nX2 is 90/18+1 = 6, so columns 3..5 are used.
				int nX2 = this.GetColIndex(Int32.Parse(node.Attributes["x"].InnerText)+w);
				int nY2 = this.GetRowIndex(Int32.Parse(node.Attributes["y"].InnerText)+h);
                
				// A span of less than one column leaves only the written value, with no font or
				// alignment applied.
				if((nX2-nX)<1)
				{
				}
				else if((nY2-nY)>1)
				{
					// Taller than one row: with y 0 and h 72, nY is 1 and nY2 is 4, so rows 1..3
					// and columns nX..nX2-1 merge into one wrapped, top-aligned cell.
					xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).Merge(false);
					xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).WrapText = true;
					
					if(node.Attributes["fontname"]!= null)
					{
						xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).Font.Name = node.Attributes["fontname"].InnerText;
					}

					if(node.Attributes["fontsize"]!= null)
					{
						xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).Font.Size = node.Attributes["fontsize"].InnerText;
					}
                    
					if(node.Attributes["b"]!= null)
					{
						if(node.Attributes["b"].InnerText == "true")
						{
							xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).Font.Bold = true;
						}
					}

					if(node.Attributes["i"]!= null)
					{
						if(node.Attributes["i"].InnerText == "true")
						{
							xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).Font.Italic = true;
						}
					}
                
					if(node.Attributes["u"]!= null)
					{
						if(node.Attributes["u"].InnerText == "true")
						{
							xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).Font.Underline = true;
						}
					}

					align = Excel.XlHAlign.xlHAlignLeft;
                
					if(node.Attributes["align"]!= null)
					{
						switch(node.Attributes["align"].InnerText)
						{
							case "left":
								align = Excel.XlHAlign.xlHAlignLeft;
								break;
							case "center":
								align = Excel.XlHAlign.xlHAlignCenter;
								break;
							case "right":
								align = Excel.XlHAlign.xlHAlignRight;
								break;
							default:
								align = Excel.XlHAlign.xlHAlignLeft;
								break;
						}
					}
					
					xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).HorizontalAlignment = align;
					xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY2-1,nX2-1]).VerticalAlignment = Excel.XlVAlign.xlVAlignTop;
				}
				else
				{
					// Covers h giving a span of 0 or 1 rows, such as every h 0 from DrawTable;
					// Merge(true) merges each row separately, and here the range is the single row
					// nY.
					xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX2-1]).Merge(true);

					if(node.Attributes["fontname"]!= null)
					{
						xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX2-1]).Font.Name = node.Attributes["fontname"].InnerText;
					}

					if(node.Attributes["fontsize"]!= null)
					{
						xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX2-1]).Font.Size = node.Attributes["fontsize"].InnerText;
					}
                
					if(node.Attributes["b"]!= null)
					{
						if(node.Attributes["b"].InnerText == "true")
						{
							xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX2-1]).Font.Bold = true;
						}
					}

					if(node.Attributes["i"]!= null)
					{
						if(node.Attributes["i"].InnerText == "true")
						{
							xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX2-1]).Font.Italic = true;
						}
					}
                
					if(node.Attributes["u"]!= null)
					{
						if(node.Attributes["u"].InnerText == "true")
						{
							xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX2-1]).Font.Underline = true;
						}
					}

					align = Excel.XlHAlign.xlHAlignLeft;
                
					if(node.Attributes["align"]!= null)
					{
						switch(node.Attributes["align"].InnerText)
						{
							case "left":
								align = Excel.XlHAlign.xlHAlignLeft;
								break;
							case "center":
								align = Excel.XlHAlign.xlHAlignCenter;
								break;
							case "right":
								align = Excel.XlHAlign.xlHAlignRight;
								break;
							default:
								align = Excel.XlHAlign.xlHAlignLeft;
								break;
						}
					}
					
					xSt.get_Range(xSt.Cells[nY,nX],xSt.Cells[nY,nX2-1]).HorizontalAlignment = align;
				}

			}
			
			return true;
		}
		//输入表格
		private bool DrawTable(XmlDocument doc,XmlNode node,Excel._Worksheet xSt)
		{
			// The table's origin; nX2 and nY2 keep its top-left cell for the header fill and the
			// outer borders drawn at the end.
			int x = Int32.Parse(node.Attributes["x"].InnerText);
			int y = Int32.Parse(node.Attributes["y"].InnerText);

			int nX2 = this.GetColIndex(x);
			int nY2 = this.GetRowIndex(y);

			// Header cells are the children of the first tr element under tablehead, all drawn on
			// the single row at y; a missing tablehead, tablebody or tablefoot yields null, and
			// its loop throws.
			XmlNode tablehead = node["tablehead"]["tr"];

			XmlNode newNode; //根据表格注释生成的发送节点
			XmlNode newAttribute; //根据表格注释生成的发送节点属性

			//表头
			foreach(XmlNode tr in tablehead)
			{
			
				// Cloning keeps the added x, y, h and w off the source document, and SetNamedItem
				// replaces any the cell already had; h 0 keeps DrawText on a single row, and each
				// width attribute must be an integer because it also advances x.
				newNode = tr.Clone();
			
				newAttribute = doc.CreateNode(XmlNodeType.Attribute,"x","");
				newAttribute.Value = x.ToString();
				newNode.Attributes.SetNamedItem(newAttribute);
            
				newAttribute = doc.CreateNode(XmlNodeType.Attribute,"y","");
				newAttribute.Value = y.ToString();
				newNode.Attributes.SetNamedItem(newAttribute);
			
				newAttribute = doc.CreateNode(XmlNodeType.Attribute,"h","");
				newAttribute.Value = "0";
				newNode.Attributes.SetNamedItem(newAttribute);
            
				newAttribute = doc.CreateNode(XmlNodeType.Attribute,"w","");
				newAttribute.Value = tr.Attributes["width"].InnerText;
				newNode.Attributes.SetNamedItem(newAttribute);

				x+= Int32.Parse(tr.Attributes["width"].InnerText);

				this.DrawText(newNode,xSt);

			}

			// After the loop x is the header's right edge: with origin x 0 and widths 36 and 36, x
			// is 72 and the header spans columns 1..4. The centring set here runs after DrawText
			// and overrides any align attribute on these cells.
			xSt.get_Range(xSt.Cells[nY2,nX2],xSt.Cells[nY2,GetColIndex(x)-1]).HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
			xSt.get_Range(xSt.Cells[nY2,nX2],xSt.Cells[nY2,GetColIndex(x)-1]).Select();
			xSt.get_Range(xSt.Cells[nY2,nX2],xSt.Cells[nY2,GetColIndex(x)-1]).Interior.ColorIndex = this.titleColorindex;

			//表身
			 
			y += 24;

			// Body rows start 24 units below the header, one grid row, and each tr restarts x at
			// the table's origin and then moves y down by 24: with the header at y 0, the first
			// body row is row 2.
			XmlNode tbody = node["tablebody"] ;

			foreach(XmlNode tr in tbody)
			{
				x = Int32.Parse(node.Attributes["x"].InnerText);

				foreach(XmlNode td in tr)
				{
					newNode = td.Clone();
			
					newAttribute = doc.CreateNode(XmlNodeType.Attribute,"x","");
					newAttribute.Value = x.ToString();
					newNode.Attributes.SetNamedItem(newAttribute);
            
					newAttribute = doc.CreateNode(XmlNodeType.Attribute,"y","");
					newAttribute.Value = y.ToString();
					newNode.Attributes.SetNamedItem(newAttribute);
			
					newAttribute = doc.CreateNode(XmlNodeType.Attribute,"h","");
					newAttribute.Value = "0";
					newNode.Attributes.SetNamedItem(newAttribute);
            
					newAttribute = doc.CreateNode(XmlNodeType.Attribute,"w","");
					newAttribute.Value = td.Attributes["width"].InnerText;
					newNode.Attributes.SetNamedItem(newAttribute);

					x+= Int32.Parse(td.Attributes["width"].InnerText);

					this.DrawText(newNode,xSt);
				}
				y+=24;
			}

			//表尾
			XmlNode tablefoot = node["tablefoot"]  ;

			// Footer rows continue directly below the last body row, laid out the same way as body
			// rows.
			foreach(XmlNode tr in tablefoot)
			{
				x = Int32.Parse(node.Attributes["x"].InnerText);

				foreach(XmlNode th in tr)
				{
					newNode = th.Clone();
			
					newAttribute = doc.CreateNode(XmlNodeType.Attribute,"x","");
					newAttribute.Value = x.ToString();
					newNode.Attributes.SetNamedItem(newAttribute);
            
					newAttribute = doc.CreateNode(XmlNodeType.Attribute,"y","");
					newAttribute.Value = y.ToString();
					newNode.Attributes.SetNamedItem(newAttribute);
			
					newAttribute = doc.CreateNode(XmlNodeType.Attribute,"h","");
					newAttribute.Value = "0";
					newNode.Attributes.SetNamedItem(newAttribute);
            
					newAttribute = doc.CreateNode(XmlNodeType.Attribute,"w","");
					newAttribute.Value = th.Attributes["width"].InnerText;
					newNode.Attributes.SetNamedItem(newAttribute);

					x+= Int32.Parse(th.Attributes["width"].InnerText);

					this.DrawText(newNode,xSt);
				}
				y+=24;
			}

			// nX3-1 and nY3-1 are the table's last column and row. x is the right edge of the last
			// footer row, or of the last body row if the footer is empty, or of the header if both
			// are empty.
			int nX3 = this.GetColIndex(x);
			int nY3 = this.GetRowIndex(y);

			xSt.get_Range(xSt.Cells[nY2,nX2],xSt.Cells[nY3-1,nX3-1]).Select();
			// AutoFit resizes the table's columns and replaces the uniform width set before
			// drawing.
			xSt.get_Range(xSt.Cells[nY2,nX2],xSt.Cells[nY3-1,nX3-1]).Columns.AutoFit();
			xSt.get_Range(xSt.Cells[nY2,nX2],xSt.Cells[nY3-1,nX3-1]).Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
			xSt.get_Range(xSt.Cells[nY2,nX2],xSt.Cells[nY3-1,nX2]).Borders[Excel.XlBordersIndex.xlEdgeLeft].Weight = Excel.XlBorderWeight.xlThick;
			xSt.get_Range(xSt.Cells[nY2,nX2],xSt.Cells[nY2,nX3-1]).Borders[Excel.XlBordersIndex.xlEdgeTop].Weight = Excel.XlBorderWeight.xlThick;
			xSt.get_Range(xSt.Cells[nY2,nX3-1],xSt.Cells[nY3-1,nX3-1]).Borders[Excel.XlBordersIndex.xlEdgeRight].Weight = Excel.XlBorderWeight.xlThick;
			xSt.get_Range(xSt.Cells[nY3-1,nX2],xSt.Cells[nY3-1,nX3-1]).Borders[Excel.XlBordersIndex.xlEdgeBottom].Weight = Excel.XlBorderWeight.xlThick;

			return true;
		}

		/// <summary>
		/// 结束残余进程
		/// </summary>
		public void KillExcelProcess()
		{
			Process[] myProcesses;
			DateTime startTime;

			// If no export has run yet, both bounds are MinValue and no start time can fall
			// strictly between them, so nothing is killed.
			myProcesses = Process.GetProcessesByName("Excel");

			//得不到Excel进程ID，暂时只能判断进程启动时间
			foreach(Process myProcess in myProcesses)
			{
				startTime = myProcess.StartTime ;
				
				// Only processes started strictly within the window are ended: while this export's
				// Excel was starting.
				if( startTime>this.beforeTime && startTime<this.afterTime)
				{
					// Every matching process is ended, whichever code started it, as long as it
					// started inside the window.
					myProcess.Kill();
				}
			}

		}
	}

}
