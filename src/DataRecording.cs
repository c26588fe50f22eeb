/*
 * Static entry points for the signal recorder UI. They keep a cached list of the signals offered
 * by a recorder's sources, look up and filter URLs against that list, open the analyzer window for
 * a database sink, and run the export flow that asks for a file and hands it to DataExporter.
 * UpdateAvailableSignals must run before FindSignal, because the list is null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using System.IO;
using DocumentFormat.OpenXml.Spreadsheet;
using ABBInternal.GUISupport;
using ABB.Robotics.RobotStudio.Environment;
using System.Xml.Serialization;
using System.Windows;

namespace RobotStudio.UI.DataRecorder
{
	public static class DataRecording
	{
		private static string FileExtensionExcel = "xlsx";
		private static string FileExtensionText = "txt";

		private static string FileFilterExcel = string.Format(Resources.FileFilterExcel, FileExtensionExcel);
		private static string FileFilterTextDelimited = string.Format(Resources.FileFilterTextDelimited, FileExtensionText);

		internal static string SinkIdPrefix = "61421A1D-DD2F-4385-92AB-9A8D7225B4C6_";
		internal const string UniqueChar = "#";

		internal static List<DataRecorderSignal> AvailableSignals
		{
			get;
			private set;
		}

		internal static DataRecorderSignal FindSignal(string signalUrl)
		{
			return AvailableSignals.FirstOrDefault(s => s.Equals(signalUrl));
		}

		/// <summary>
		/// Drops every path parameter beginning with "#", so a URL whose parameters are a, #2 and b
		/// is rebuilt from a and b only.
		/// </summary>
		internal static string GetFilteredUrl(string url)
		{
			return DataRecorderSignal.GetPathFromParameters(
				DataRecorderSignal.GetParametersFromPath(url).Where(
					p => !p.StartsWith(UniqueChar))
					.ToArray());
		}

		public static void LaunchSignalAnalyzer(DataRecorderSinkBase sink, DataRecorderDBSink.Session session)
		{
			DataRecorderDBSink dbSink = sink as DataRecorderDBSink;
			// An open window tagged with the same sink is reused. A new one is created and tagged
			// only when the sink is a database sink.
			SignalAnalyzerWindow window = UIEnvironment.Windows.OfType<SignalAnalyzerWindow>().Where(w => w.Tag == dbSink).FirstOrDefault();
			if (window == null && dbSink != null)
			{
				window = new SignalAnalyzerWindow(dbSink);
				window.Tag = dbSink;
				UIEnvironment.Windows.Add(window);
			}
			// A sink that is not a database sink has no recordings to analyze.
			if (window == null)
			{
				return;
			}
			window.Visible = true;
			DocumentWindow.ActiveDocumentWindow = window;
			if (session != null)
			{
				window.ActivateSession(session);
			}
		}

		internal static void TryExportSession(DataRecorderDBSink dbSink, int[] sessionIds)
		{
			ShellSaveFileDialog dlg = new ShellSaveFileDialog();

			dlg.DefaultExt = FileExtensionExcel;
			dlg.SetFilter(FileFilterExcel + "|" + FileFilterTextDelimited);
			dlg.InitialDirectory = AppConfiguration.GetLastUsedPath("SignalAnalyzer", null);

			dlg.DefaultFileName = Resources.SignalRecordingNoSpace;
			dlg.AddPlaces(AppConfiguration.GetDocumentFolder(FolderType.CommonDocuments, true), AppConfiguration.UserProjectDirectory);
			DialogCheckBox checkOpenCreatedFile = new DialogCheckBox(Resources.OpenCreatedFile, true);
			DialogCheckBox checkUseSI = new DialogCheckBox(Resources.UseSiUnits, false);
			dlg.AddControls(new DialogControl[] { checkOpenCreatedFile, checkUseSI });

			if (dlg.ShowDialog(UIEnvironment.MainWindow) != System.Windows.Forms.DialogResult.OK)
			{
				return;
			}
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			try
			{
				DataExporter exporter = new DataExporter(dbSink.DBStuff);
				// The extension decides the format; anything other than xlsx, including no
				// extension, produces a tab-delimited text file.
				if (Path.GetExtension(dlg.FileName).Replace(".", string.Empty) == FileExtensionExcel)
				{
					exporter.ExportExcel(sessionIds, dlg.FileName, checkUseSI.Checked);
				}
				else
				{
					exporter.ExportText(sessionIds, dlg.FileName, checkUseSI.Checked, "\t");
				}
			}
			catch
			{
				// Any failure during export shows one error and returns, so the last-used folder
				// is not updated and the file is not opened. The finally block still restores the
				// cursor.
				ShellTaskDialog.ShowErrorMessage(Resources.InfoFileNotCreated);
				return;
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}

			AppConfiguration.SetLastUsedPath("SignalAnalyzer",
					System.IO.Path.GetDirectoryName(dlg.FileName));

			try
			{
				if (checkOpenCreatedFile.Checked)
				{
					// Opens the file with its associated program. A failure to start it is
					// ignored, since the export itself has already completed.
					System.Diagnostics.Process.Start(dlg.FileName);
				}
			}
			catch { }
		}

		internal static void UpdateAvailableSignals(DataRecorderBase recorder)
		{
			List<DataRecorderSignal> availableSignals = new List<DataRecorderSignal>();
			
			foreach (var signals in recorder.Sources.Select(s => s.GetSignals()))
			{
				availableSignals.AddRange(signals);
			}

			// The list is built in full and then replaces the previous one in a single assignment.
			AvailableSignals = availableSignals;
		}
	}
}
