// Stand-in for the host program's internal Excel helper, written over the Open XML SDK: a workbook
// made from a template, whose template sheets are copied per data set and removed at the end.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ABBInternal.Common
{
	public sealed class ExcelDocument : IDisposable
	{
		/// <summary>
		/// Columns in a worksheet (A to XFD).
		/// </summary>
		public const int MaxColumnCount = 16384;

		private readonly SpreadsheetDocument _document;
		private readonly string[] _templateSheets;

		public ExcelDocument(string fileName, string templateFileName)
		{
			File.Copy(templateFileName, fileName, true);
			_document = SpreadsheetDocument.Open(fileName, true);
			_templateSheets = Sheets.Elements<Sheet>().Select(s => s.Name.Value).ToArray();
		}

		private Sheets Sheets
		{
			get { return _document.WorkbookPart.Workbook.Sheets; }
		}

		public ExcelSheet CopySheet(string name, string templateSheetName)
		{
			WorkbookPart workbookPart = _document.WorkbookPart;
			Sheet template = Sheets.Elements<Sheet>().First(s => s.Name == templateSheetName);
			var templatePart = (WorksheetPart)workbookPart.GetPartById(template.Id);
			WorksheetPart part = workbookPart.AddNewPart<WorksheetPart>();
			part.Worksheet = (Worksheet)templatePart.Worksheet.CloneNode(true);
			uint sheetId = Sheets.Elements<Sheet>().Max(s => s.SheetId.Value) + 1;
			Sheets.AppendChild(new Sheet { Id = workbookPart.GetIdOfPart(part), SheetId = sheetId, Name = name });
			return new ExcelSheet(part.Worksheet);
		}

		public void RemoveTemplateSheets()
		{
			foreach (Sheet sheet in Sheets.Elements<Sheet>().Where(s => _templateSheets.Contains(s.Name.Value)).ToArray())
			{
				_document.WorkbookPart.DeletePart(sheet.Id);
				sheet.Remove();
			}
		}

		public void Save()
		{
			_document.WorkbookPart.Workbook.Save();
		}

		public void Dispose()
		{
			_document.Dispose();
		}
	}

	public sealed class ExcelSheet
	{
		private readonly Worksheet _worksheet;

		internal ExcelSheet(Worksheet worksheet)
		{
			_worksheet = worksheet;
		}

		public uint? GetCellFormat(uint row, string column)
		{
			Cell cell = _worksheet.Descendants<Cell>().FirstOrDefault(c => c.CellReference == column + row);
			return cell == null || cell.StyleIndex == null ? (uint?)null : cell.StyleIndex.Value;
		}

		/// <summary>
		/// Column 0 is A.
		/// </summary>
		public void SetCellValue(uint row, int column, object value, CellValues type, uint? style)
		{
			string name = "";
			for (int i = column + 1; i > 0; i = (i - 1) / 26)
				name = (char)('A' + (i - 1) % 26) + name;
			SetCellValue(row, name, value, type, style);
		}

		public void SetCellValue(uint row, string column, object value, CellValues type, uint? style)
		{
			SheetData data = _worksheet.GetFirstChild<SheetData>();
			Row sheetRow = data.Elements<Row>().FirstOrDefault(r => r.RowIndex == row);
			if (sheetRow == null)
			{
				sheetRow = new Row { RowIndex = row };
				data.InsertBefore(sheetRow, data.Elements<Row>().FirstOrDefault(r => r.RowIndex > row));
			}
			string reference = column + row;
			Cell cell = sheetRow.Elements<Cell>().FirstOrDefault(c => c.CellReference == reference);
			if (cell == null)
			{
				cell = new Cell { CellReference = reference };
				sheetRow.InsertBefore(cell, sheetRow.Elements<Cell>().FirstOrDefault(c => string.CompareOrdinal(ColumnOrder(c.CellReference), ColumnOrder(reference)) > 0));
			}
			cell.StyleIndex = style.HasValue ? new DocumentFormat.OpenXml.UInt32Value(style.Value) : null;
			cell.DataType = value == null ? null : new DocumentFormat.OpenXml.EnumValue<CellValues>(type);
			cell.CellValue = value == null ? null : new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		private static string ColumnOrder(string reference)
		{
			string letters = new string(reference.TakeWhile(char.IsLetter).ToArray());
			return letters.PadLeft(3);
		}
	}
}
