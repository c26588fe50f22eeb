// Does the host program's part: creates the recorder with the signals of a samples file, a database
// sink on a file (or the shared online sink with --online), shows the Signal Recordings tool window
// and, once it is shown, records one session from the samples in their own time.
//
// Usage: RecorderExample (<database file> | --online) [<samples file>]
// A samples line is tab-separated: time in seconds, signal path, value. The data type follows the
// values: numbers, true/false, or text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.DataRecorder;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		Application.EnableVisualStyles();
		if (args.Length < 1)
		{
			Console.Error.WriteLine("Usage: RecorderExample (<database file> | --online) [<samples file>]");
			return;
		}
		bool online = args[0] == "--online";
		var samples = args.Length > 1 ? File.ReadAllLines(args[1]).Where(l => l.Trim() != "").Select(l => l.Split('\t')).ToList() : new List<string[]>();
		var signals = samples.GroupBy(s => s[1]).Select(g => NewSignal(g.Key, g.Select(s => s[2]))).ToList();

		DataRecorderBase recorder = online ? ControllerManager.DataRecorder : Simulator.DataRecorder;
		recorder.Sources.Add(new DataRecorderSourceBase("Samples", signals));
		DataRecorderDBSink sink;
		if (online)
		{
			sink = OnlineSinkManager.GetDBSink(true);
			signals.ForEach(s => sink.Signals.Add(s));
		}
		else
		{
			sink = new DataRecorderDBSink("StationSink", args[0], signals) { Enabled = true, UIVisible = true, DisplayName = Resources.StationDB };
			recorder.Sinks.Add(sink);
		}

		var window = new SignalRecordingsWindow(sink);
		UIEnvironment.Windows.Add(window);
		window.Visible = true;
		UIEnvironment.MainWindow = window.Form;
		if (samples.Count > 0)
			Replay(recorder, samples);
		Application.Run(window.Form);
		sink.Dispose();
	}

	static DataRecorderSignal NewSignal(string path, IEnumerable<string> values)
	{
		double number;
		bool flag;
		SignalDataType type = values.All(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) ? SignalDataType.SignalNumber
			: values.All(v => bool.TryParse(v, out flag)) ? SignalDataType.SignalBoolean : SignalDataType.SignalText;
		return new DataRecorderSignal(path, path, "Samples", new DataRecorderSignalInfo { DataType = type, Tag = "" });
	}

	/// <summary>
	/// Writes each sample when its time has come, then stops at the last sample's time.
	/// </summary>
	static void Replay(DataRecorderBase recorder, List<string[]> samples)
	{
		var clock = Stopwatch.StartNew();
		var timer = new Timer { Interval = 50 };
		int next = 0;
		recorder.Start();
		timer.Tick += (s, e) =>
		{
			for (; next < samples.Count && Time(samples[next]) <= clock.Elapsed.TotalSeconds; next++)
				recorder.Write(Time(samples[next]), samples[next][1], samples[next][2] == "true" || samples[next][2] == "false" ? (object)bool.Parse(samples[next][2]) : samples[next][2]);
			if (next == samples.Count)
			{
				timer.Stop();
				recorder.Stop(Time(samples[samples.Count - 1]));
			}
		};
		timer.Start();
	}

	static double Time(string[] sample)
	{
		return double.Parse(sample[0], CultureInfo.InvariantCulture);
	}
}
