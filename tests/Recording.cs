using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using RobotStudio.UI.DataRecorder;

/// <summary>
/// Signals of the three data types and a recorder driving a database sink, as the host does.
/// </summary>
class Recording : IDisposable
{
	public static readonly DataRecorderSignal Analog = Signal(@"Station\R1\Joint1", SignalDataType.SignalNumber, BuiltinQuantity.Angle, "JointSignal");
	public static readonly DataRecorderSignal Digital = Signal(@"Station\IO\do1", SignalDataType.SignalBoolean, BuiltinQuantity.None, "IOSignal");
	public static readonly DataRecorderSignal Event = Signal(@"Station\EventLog", SignalDataType.SignalText, BuiltinQuantity.None, "EventLogSignal");

	public readonly string File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
	public readonly DataRecorderBase Recorder = new DataRecorderBase();
	public DataRecorderDBSink Sink;
	readonly Form _form = new Form();

	public Recording()
	{
		Open();
	}

	public static DataRecorderSignal Signal(string path, SignalDataType type, BuiltinQuantity quantity, string tag)
	{
		var info = new DataRecorderSignalInfo { DataType = type, Quantity = quantity, Tag = tag };
		return new DataRecorderSignal(path, path, "Station", info);
	}

	public void Open()
	{
		Sink = new DataRecorderDBSink("StationSink", File, new List<DataRecorderSignal> { Analog, Digital, Event });
		Sink.Enabled = true;
		Recorder.Sinks.Add(Sink);
	}

	public void Reopen()
	{
		Sink.Dispose();
		Recorder.Sinks.Remove(Sink);
		Open();
	}

	/// <summary>
	/// Records one session of (time, signal, value) samples and returns its id.
	/// </summary>
	public int Record(double duration, params object[] samples)
	{
		Recorder.Start();
		for (int i = 0; i < samples.Length; i += 3)
			Recorder.Write((double)samples[i], ((DataRecorderSignal)samples[i + 1]).Id, samples[i + 2]);
		Recorder.Stop(duration);
		return Sink.DBStuff.GetSessions().Select(s => s.SessionId).DefaultIfEmpty().Max();
	}

	public int RecordSample()
	{
		return Record(2.0, 0.1, Analog, 0.5, 0.2, Digital, true, 1.2345, Event, "10002|Started|x", 1.5, Analog, 1.0, 1.6, Digital, false);
	}

	/// <summary>
	/// Shows the Signal Recordings window of the sink in a form and returns its list.
	/// </summary>
	public ListView ShowWindow()
	{
		Application.EnableVisualStyles();
		var window = new SignalRecordingsWindow(Sink);
		_form.Controls.Add(window.Control);
		_form.Show();
		Application.DoEvents();
		return window.Control.Controls.OfType<ListView>().Single();
	}

	public void Dispose()
	{
		_form.Dispose();
		Sink.Dispose();
	}
}
