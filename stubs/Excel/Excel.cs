// Stand-in for Excel's COM library (namespace Excel): Excel is a host program that can't be had
// here. Only the members XmlToExcel uses. Cells live in memory; formatting calls are accepted and
// kept but change nothing; SaveAs writes the active sheet's values as plain text, a line per row,
// a tab between cells.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Excel
{
	public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignCenterAcrossSelection = 7, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
	public enum XlVAlign { xlVAlignCenter = -4108, xlVAlignTop = -4160 }
	public enum XlLineStyle { xlContinuous = 1 }
	public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
	public enum XlBorderWeight { xlThick = 4 }
	public enum XlFileFormat { xlExcel9795 = 43 }
	public enum XlSaveAsAccessMode { xlNoChange = 1 }

	public class Application
	{
		public Workbooks Workbooks;
		public bool Visible;
		public bool DisplayAlerts;
		public Application() { Workbooks = new Workbooks(); }
		public _Workbook ActiveWorkbook { get { return Workbooks.Active; } }
		public Range Cells { get { return ((_Worksheet)ActiveWorkbook.ActiveSheet).Cells; } }
		/// <summary>
		/// Quit does nothing in this stub; in Excel it closes the application.
		/// </summary>
		public void Quit() { }
	}

	public class ApplicationClass : Application { }

	public class Workbooks
	{
		private readonly List<_Workbook> books = new List<_Workbook>();
		internal _Workbook Active { get { return books.Count == 0 ? null : books[books.Count - 1]; } }
		/// <summary>
		/// The template argument is ignored here; Excel bases the new workbook on it when one is
		/// given.
		/// </summary>
		public _Workbook Add(object template)
		{
			_Workbook book = new _Workbook();
			books.Add(book);
			return book;
		}
		public void Close() { books.Clear(); }
	}

	public class _Workbook
	{
		public object ActiveSheet = new _Worksheet();

		public void SaveAs(object filename, object format, object password, object writePassword, object readOnlyRecommended,
			object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout)
		{
			_Worksheet sheet = (_Worksheet)ActiveSheet;
			int rows = 0, cols = 0;
			foreach (KeyValuePair<int, int> key in sheet.Values.Keys)
			{
				rows = Math.Max(rows, key.Key);
				cols = Math.Max(cols, key.Value);
			}
			StringBuilder text = new StringBuilder();
			for (int r = 1; r <= rows; r++)
			{
				for (int c = 1; c <= cols; c++)
				{
					object value;
					if (c > 1) text.Append('\t');
					if (sheet.Values.TryGetValue(new KeyValuePair<int, int>(r, c), out value)) text.Append(value);
				}
				text.Append("\r\n");
			}
			File.WriteAllText(filename.ToString(), text.ToString(), new UTF8Encoding(false));
		}

		/// <summary>
		/// Close ignores saveChanges here, so nothing is written; Excel saves first when it is
		/// true.
		/// </summary>
		public void Close(object saveChanges, object filename, object routeWorkbook) { }
	}

	public class _Worksheet
	{
		internal readonly Dictionary<KeyValuePair<int, int>, object> Values = new Dictionary<KeyValuePair<int, int>, object>();
		public Range Cells { get { return new Range(this, 1, 1, int.MaxValue, int.MaxValue); } }
		public Range get_Range(object cell1, object cell2)
		{
			Range a = (Range)cell1, b = (Range)cell2;
			return new Range(this, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column), Math.Max(a.Row2, b.Row2), Math.Max(a.Column2, b.Column2));
		}
	}

	public class Range
	{
		private readonly _Worksheet sheet;
		internal readonly int Row, Column, Row2, Column2;
		public Font Font = new Font();
		public Interior Interior = new Interior();
		public Borders Borders = new Borders();
		public object HorizontalAlignment, VerticalAlignment, WrapText, RowHeight, ColumnWidth;

		internal Range(_Worksheet sheet, int row, int column, int row2, int column2)
		{
			this.sheet = sheet; Row = row; Column = column; Row2 = row2; Column2 = column2;
		}

		// Cells[row, column]: the cell, counted from this range's top left corner. A leading
		// apostrophe marks a value as text and is not part of it.
		public object this[object row, object column]
		{
			get { return Cell(row, column); }
			set
			{
				Range cell = Cell(row, column);
				string text = value as string;
				sheet.Values[new KeyValuePair<int, int>(cell.Row, cell.Column)] = text != null && text.StartsWith("'") ? text.Substring(1) : value;
			}
		}

		private Range Cell(object row, object column)
		{
			int r = Row + Convert.ToInt32(row) - 1, c = Column + Convert.ToInt32(column) - 1;
			return new Range(sheet, r, c, r, c);
		}

		public Range Columns { get { return this; } }
		public object Select() { return true; }
		public object Merge(object across) { return null; }
		public object AutoFit() { return null; }
	}

	public class Font { public object Bold, Italic, Underline, Name, Size; }
	public class Interior { public object ColorIndex; }
	public class Border { public object Weight; }

	public class Borders
	{
		private readonly Dictionary<XlBordersIndex, Border> edges = new Dictionary<XlBordersIndex, Border>();
		public object LineStyle;
		public Border this[XlBordersIndex index]
		{
			get
			{
				Border border;
				if (!edges.TryGetValue(index, out border)) edges[index] = border = new Border();
				return border;
			}
		}
	}
}
