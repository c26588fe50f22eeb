using System;
using System.IO;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio;
using RobotStudio.UI.DataRecorder;
using Xunit;

public class SmokeTests
{
	[Fact]
	public void Smoke()
	{
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
		var info = new DataRecorderSignalInfo { DataType = SignalDataType.SignalNumber, Quantity = BuiltinQuantity.Length, Tag = "MotionSignal" };
		var sig = new DataRecorderSignal("A\\x", "Station\\A\\x", "src", info);
		var sink = new DataRecorderDBSink("s", file, new List<DataRecorderSignal> { sig });
		sink.Enabled = true;
		var rec = new DataRecorderBase();
		rec.Sinks.Add(sink);
		rec.Start();
		rec.Write(0.5, "A\\x", 1.5);
		rec.Write(1.0, "A\\x", 2.5);
		rec.Stop(1.2);
		var sessions = sink.DBStuff.GetSessions();
		Assert.Single(sessions);
		Assert.Equal(2, sink.DBStuff.GetNumberLogItems(sessions[0].SessionId).Count);
		Assert.Equal("Signal Recordings", Resources.SignalRecordingsCaption);
		var ctrl = new SignalRecordingsCtrl(sink);
		var f = new System.Windows.Forms.Form(); f.Controls.Add(ctrl); f.Show(); System.Windows.Forms.Application.DoEvents(); Assert.Equal(System.Windows.Forms.DockStyle.Fill, ((System.Windows.Forms.Control)ctrl.Controls[0]).Dock);
	}
}
