/*
 * Drives the recordings export from start to end. Each test stores two sessions named Run A and
 * Run B, opens the recordings list and selects rows by name. It then clicks the export entry of
 * the context menu and fills in the save dialog. Finally it reads back the text or Excel file that
 * was written. Block builds the expected text from the sample's known values, in degrees unless SI
 * units are chosen. xUnit makes a new instance for each test, so every test gets its own recording
 * and temporary folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABBInternal.GUISupport;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

public class ExportTests : IDisposable
{
	readonly Recording _recording = new Recording();
	readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
	ListView _list;
	int _first, _second;

	public ExportTests()
	{
		_first = _recording.RecordSample();
		_second = _recording.Record(1.0, 0.25, Recording.Analog, -1.0);
		_recording.Sink.DBStuff.SetSessionName(_first, "Run A");
		_recording.Sink.DBStuff.SetSessionName(_second, "Run B");
		_list = _recording.ShowWindow();
	}

	public void Dispose()
	{
		_recording.Dispose();
	}

	/// <summary>
	/// Exports the named rows through the context menu, answering the save dialog with folder and
	/// file name; null for the file name cancels. Returns the caption of an error shown.
	/// </summary>
	string Export(string folder, string fileName, bool useSI, params string[] rows)
	{
		string error = null;
		Timer errorDialog = null;
		_list.SelectedItems.Clear();
		foreach (ListViewItem item in _list.Items)
			item.Selected = rows.Contains(item.Text);
		Ui.OnDialog(d =>
		{
			var controls = d.Controls[0].Controls;
			controls.OfType<ComboBox>().First().Text = folder;
			controls.OfType<TextBox>().Single().Text = fileName;
			controls.OfType<CheckBox>().Single(c => c.Text == "Open the created file").Checked = false;
			controls.OfType<CheckBox>().Single(c => c.Text == "Use SI units").Checked = useSI;
			Ui.Click(d, fileName == null ? "Cancel" : "OK");
			errorDialog = Ui.OnDialog(e => { error = e.Text; Ui.Click(e, "OK"); });
		});
		// The second context-menu entry is export. The dialog handlers set up above must already
		// be in place, because the click opens the save dialog.
		_list.ContextMenuStrip.Items[1].PerformClick();
		errorDialog.Stop();
		return error;
	}

	static string Deg(double rad)
	{
		// Display units are degrees: 0.5 rad gives about 28.65. Formatting uses the invariant
		// culture, so the decimal point matches the file on any machine locale.
		return (rad * 180 / Math.PI).ToString(CultureInfo.InvariantCulture);
	}

	string[] Block(int id, bool useSI)
	{
		var session = _recording.Sink.DBStuff.GetSession(id);
		// Start and end appear in local time. End.Value requires a session that has already been
		// stopped.
		string header = string.Format("Session {0}: {1:HH:mm:ss} - {2:HH:mm:ss}", id, session.Start.ToLocalTime(), session.End.Value.ToLocalTime());
		Func<double, string> unit = v => useSI ? v.ToString(CultureInfo.InvariantCulture) : Deg(v);
		// One line per distinct time. The do1 cell stays empty until its first value and then
		// repeats (1 at 1.234 and 1.5). The event appears only on its own row, with its stored
		// text 10002|Started|x shown as "10002 Started". Run B keeps the do1 and EventLog columns,
		// left empty. Each block ends with two empty lines.
		return id == _first
			? new[] { header, "", "Time\tJoint1\tdo1\tEventLog", "0.1\t" + unit(0.5) + "\t\t", "0.2\t" + unit(0.5) + "\t1\t",
				"1.234\t" + unit(0.5) + "\t1\t10002 Started", "1.5\t" + unit(1) + "\t1\t", "1.6\t" + unit(1) + "\t0\t", "", "" }
			: new[] { header, "", "Time\tJoint1\tdo1\tEventLog", "0.25\t" + unit(-1) + "\t\t", "", "" };
	}

	[Fact]
	public void ExportsTextInDisplayOrSIUnits()
	{
		Export(_folder, "one.txt", false, "Run A");
		Assert.Equal(Block(_first, false), File.ReadAllLines(Path.Combine(_folder, "one.txt")));
		// A successful export is expected to remember its folder as the last used path under
		// SignalAnalyzer.
		Assert.Equal(_folder, AppConfiguration.GetLastUsedPath("SignalAnalyzer", null));

		Export(_folder, "two.txt", true, "Run A", "Run B");
		// With two sessions selected, their blocks are written one after the other in list order.
		Assert.Equal(Block(_first, true).Concat(Block(_second, true)), File.ReadAllLines(Path.Combine(_folder, "two.txt")));
	}

	[Fact]
	public void ExportsOneExcelSheetPerSession()
	{
		Export(_folder, "book.xlsx", false, "Run A", "Run B");

		using (var document = SpreadsheetDocument.Open(Path.Combine(_folder, "book.xlsx"), false))
		{
			var sheets = document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ToList();
			// Sheet names are sorted, so the order of sheets in the workbook does not matter.
			Assert.Equal(new[] { "Run A", "Run B" }, sheets.Select(s => s.Name.Value).OrderBy(n => n));
			Func<string, string[][]> rows = name =>
			{
				var part = (WorksheetPart)document.WorkbookPart.GetPartById(sheets.Single(s => s.Name == name).Id);
				return part.Worksheet.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => c.CellValue == null ? "" : c.CellValue.Text).ToArray()).ToArray();
			};
			var a = rows("Run A");
			Assert.Equal(new[] { "Time", "Joint1", "do1", "EventLog" }, a[0]);
			Assert.Equal(new[] { "0.1", Deg(0.5), "", "" }, a[1]);
			Assert.Equal(new[] { "1.234", Deg(0.5), "1", "10002 Started" }, a[3]);
			// One header row plus one row for each of the five sample times.
			Assert.Equal(6, a.Length);
			Assert.Equal(new[] { "0.25", Deg(-1) }, rows("Run B")[1].Take(2));
		}
	}

	[Fact]
	public void AFailedOrCancelledExportWritesNothing()
	{
		string last = AppConfiguration.GetLastUsedPath("SignalAnalyzer", null);
		// The folder does not exist, so the export must report an error and leave the remembered
		// path as it was.
		Assert.NotNull(Export(Path.Combine(_folder, "missing"), "x.txt", false, "Run A"));
		Assert.Equal(last, AppConfiguration.GetLastUsedPath("SignalAnalyzer", null));

		// A null file name cancels the dialog: no error box is expected, and no file may appear in
		// the folder.
		Assert.Null(Export(_folder, null, false, "Run A"));
		Assert.Empty(Directory.GetFiles(_folder));
	}
}
