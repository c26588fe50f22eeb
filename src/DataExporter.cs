/*
 * Exports recorded sessions from the data store to a delimited text file or to an Excel workbook
 * built from a template. Both exports share one pipeline: GetSignalList picks the signal columns
 * and their order, LoadData turns a session's log items into rows of time plus one value per
 * signal, and the writer for the chosen format emits those rows. Each caller re-queries
 * GetSignalList, so headers and data stay aligned only while the store returns signals in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABBInternal.GUISupport;
using System.IO;
using System.Globalization;
using ABBInternal.Common;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Text.RegularExpressions;

namespace RobotStudio.UI.DataRecorder
{
	class DataExporter
	{
		private DataRecorderDBSink.DataStore _dataStore;

		public DataExporter(DataRecorderDBSink.DataStore dataStore)
		{
			_dataStore = dataStore;
		}
		/// <summary>
		/// All sessions go into one file, each written as a header line, a blank line, a title row,
		/// one row per time step and two closing blank lines.
		/// </summary>
		public void ExportText(IEnumerable<int> sessionIds, string fileName, bool useSI, string delimiter)
		{
			IEnumerable<DataRecorderDBSink.Session> sessions = sessionIds.Select(id => _dataStore.GetSession(id));

			using (StreamWriter writer = new StreamWriter(fileName))
			{
				foreach (DataRecorderDBSink.Session session in sessions)
				{
					var signals = GetSignalList(session);
					writer.WriteLine(string.Format(Resources.ExporterHeaderFormat,
						session.SessionId, session.Start.ToLocalTime().ToString(@"HH:mm:ss"),
						session.End.HasValue ? session.End.Value.ToLocalTime().ToString(@"HH:mm:ss") : Resources.SessionNotComplete));
					writer.WriteLine();
					writer.Write(Resources.ExporterHeaderTime);

					foreach (var signal in signals)
					{
						writer.Write(delimiter + GetSignalName(signal));
					}
					writer.WriteLine();

					foreach (var values in LoadData(session, useSI))
					{
						writer.Write(Convert.ToString(values[0], CultureInfo.InvariantCulture));
						for (int j = 0; j < signals.Count; j++)
						{
							object val = values[j + 1];
							if (val != null)
							{
								// A value holding the delimiter or a line break is quoted, so it stays
								// one field.
								string text = Convert.ToString(val, CultureInfo.InvariantCulture);
								if (text.IndexOfAny((delimiter + "\r\n").ToCharArray()) >= 0)
									text = "\"" + text.Replace("\"", "\"\"") + "\"";
								writer.Write(delimiter + text);
							}
							else
							{
								// An empty value still writes its delimiter, which keeps every row
								// as wide as the title row.
								writer.Write(delimiter);
							}
						}
						writer.WriteLine();
					}

					writer.WriteLine();
					writer.WriteLine();
				}
			}
		}

		/// <summary>
		/// Each session gets a copy of the template's "Data" sheet, named after the session. The
		/// template sheets are removed only after all copies are made, and the workbook is saved
		/// last.
		/// </summary>
		public void ExportExcel(IEnumerable<int> sessionIds, string fileName, bool useSI)
		{
			IEnumerable<DataRecorderDBSink.Session> sessions = sessionIds.Select(id => _dataStore.GetSession(id));
			string templateDocument = Path.Combine(AppConfiguration.DataDirectory, "DocumentTemplates\\SignalDataTemplate.xlsx");

			using (ExcelDocument document = new ExcelDocument(fileName, templateDocument))
			{
				foreach (DataRecorderDBSink.Session session in sessions)
				{
					ExcelSheet sheet = document.CopySheet(MakeValidSheetName(session.Name), "Data");
					SaveSession(session, sheet, useSI);
				}
				document.RemoveTemplateSheets();
				document.Save();
			}
		}

		/// <summary>
		/// At most MaxColumnCount-1 signals are kept, which leaves one column for time. The limit
		/// applies to the store's order, and the kept signals are then sorted by data type.
		/// </summary>
		private List<DataRecorderDBSink.Signal> GetSignalList(DataRecorderDBSink.Session session)
		{
			return _dataStore.GetSignals(session.SessionId)
				.Take(ExcelDocument.MaxColumnCount-1)	// First col is time
				.OrderBy(s => s.DataType)
				.ToList();
		}

		/// <summary>
		/// Each row holds the rounded time at index 0, then one value per signal in GetSignalList
		/// order, with null where nothing is shown.
		/// </summary>
		private List<List<object>> LoadData(DataRecorderDBSink.Session session, bool useSI)
		{
			List<List<object>> rowSet = new List<List<object>>();

			var signals = GetSignalList(session);
			var signalColumn =signals.ToDictionary(s => s.SignalId, s => signals.IndexOf(s));

			// Holds the last value seen for each signal id, so numbers and booleans repeat in
			// every later row until a new value is logged.
			Dictionary<int, object> lastValues = new Dictionary<int, object>();

			// Times are rounded to three decimals using decimal's default to-even rounding: 0.0004
			// and 0.0005 share the 0.000 row, while 0.0015 goes to 0.002.
			var rows = _dataStore.GetAllLogItems(session.SessionId)
				.GroupBy(item => Math.Round((decimal)item.Time, 3))
				.OrderBy(item => item.Key);

			foreach (var timeRow in rows)
			{
				var rowValues = new List<object>();
				rowSet.Add(rowValues);

				rowValues.Add(timeRow.Key);
				foreach (var item in timeRow)
				{
					lastValues[item.SignalId] = item.ValueObject;
				}

				for (int i = 0; i < signals.Count; i++)
				{
					object value = null;
					lastValues.TryGetValue(signals[i].SignalId, out value);

					if (value != null)
					{
						if (value is float)
						{
							// Only float values count as numbers. Booleans become 1 or 0, and
							// values of any other type give an empty value.
							double val = Convert.ToDouble(value);

							if (!useSI)
							{
								// Without SI, the stored SI value is converted to the active unit
								// of the signal's quantity.
								val = Quantity.GetBuiltinQuantity(signals[i].Quantity).ActiveMeasuringUnit.ConvertFromSI(val);
							}
							rowValues.Add(val);
						}
						else if (value is bool)
							rowValues.Add((bool)value ? 1 : 0);
						else if (value is string)
						{
							rowValues.Add(ConvertStringData(signals[i], (string)value));
							// Text is removed once written, so an event string appears only in the
							// row of its own time step.
							lastValues.Remove(signals[i].SignalId);
						}
						else
							rowValues.Add(null);
					}
					else
						rowValues.Add(null);
				}
			}
			return rowSet;
		}

		private string ConvertStringData(DataRecorderDBSink.Signal signal, string str)
		{
			//The EventLog resource stores the category and the text in the same logged string, so
			//it needs to be split into two values in order to not look extremely weird in the Excel document.
			if (signal.Id.Contains(@"\EventLog"))
			{
				// Expects category and text separated by a pipe, and joins the first two parts
				// with a space.
				string[] values = str.Split('|');
				return values[0] + " " + values[1];
			}
			//The UserEvent resource includes a suffix that we really don't want in the export data.
			if (signal.Id.Contains(@"\MotionSignal\9875"))
			{
				return str.Split('|')[0];
			}
			return str;
		}

		private static string MakeValidSheetName(string name)
		{
			string invalidChars = Regex.Escape(new string(System.IO.Path.GetInvalidPathChars()) + new string(System.IO.Path.GetInvalidFileNameChars()));
			string invalidRegStr = string.Format(@"[{0}]+", invalidChars);

			// Runs of characters that are invalid in paths or file names are deleted, so on
			// Windows "Run: 1/2" becomes "Run 12".
			return Regex.Replace(name, invalidRegStr, "");
		}

		private void SaveSession(DataRecorderDBSink.Session session, ExcelSheet sheet, bool useSI)
		{
			// Styles come from fixed template cells: A1 for headers, then A2 for time, B2 for
			// numbers, C2 for booleans and D2 for text.
			uint? bold = sheet.GetCellFormat(1, "A");
			uint? timeFormat = sheet.GetCellFormat(2, "A");
			uint? numberFormat = sheet.GetCellFormat(2, "B");
			uint? booleanFormat = sheet.GetCellFormat(2, "C");
			uint? textFormat = sheet.GetCellFormat(2, "D");

			// The first two rows of columns A to D are rewritten with a null value and the styles
			// just read, before any header or data is placed.
			sheet.SetCellValue(1, "A", null, CellValues.String, bold);
			sheet.SetCellValue(1, "B", null, CellValues.String, bold);
			sheet.SetCellValue(1, "C", null, CellValues.String, bold);
			sheet.SetCellValue(1, "D", null, CellValues.String, bold);

			sheet.SetCellValue(2, "A", null, CellValues.Number, timeFormat);
			sheet.SetCellValue(2, "B", null, CellValues.Number, numberFormat);
			sheet.SetCellValue(2, "C", null, CellValues.Number, booleanFormat);
			sheet.SetCellValue(2, "D", null, CellValues.String, textFormat);

			var signals = GetSignalList(session);
			sheet.SetCellValue(1, "A", Resources.ExporterHeaderTime, CellValues.String, bold);
			for (int i = 0; i < signals.Count; i++)
			{
				sheet.SetCellValue(1, i + 1, GetSignalName(signals[i]), CellValues.String, bold);
			}

			uint row = 2;
			foreach (var values in LoadData(session, useSI))
			{
				sheet.SetCellValue(row, "A", values[0], CellValues.Number, timeFormat);
				for (int j = 0; j < signals.Count; j++)
				{
					object val = values[j + 1];

					// Cell type and style follow the signal's data type; a signal of any other
					// type leaves its cell unwritten.
					if (signals[j].DataType == SignalDataType.SignalNumber)
					{
						sheet.SetCellValue(row, j + 1, val, CellValues.Number, numberFormat);
					}
					else if (signals[j].DataType == SignalDataType.SignalBoolean)
					{
						sheet.SetCellValue(row, j + 1, val, CellValues.Number, booleanFormat);
					}
					else if (signals[j].DataType == SignalDataType.SignalText)
					{
						sheet.SetCellValue(row, j + 1, val, CellValues.String, textFormat);
					}
				}
				row++;
			}
		}

		private string GetSignalName(DataRecorderDBSink.Signal signal)
		{
			string s = signal.DisplayPath;
			// Keeps the text after the last backslash, so "Robot\IO\Speed" gives "Speed". A path
			// without a backslash is kept whole because LastIndexOf returns -1.
			return s.Substring(s.LastIndexOf('\\') + 1);
		}
	}
}
