/*
 * Checks the shared online recording sink. It must not exist until asked for, and is then created
 * in a file under a fresh app-data folder. It is registered with the controller data recorder and
 * returned again on every later call. It stores a session recorded through that recorder. After
 * disposal it warns in the log only once its file is large.
 */
using System;
using System.IO;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using RobotStudio.API.Internal;
using RobotStudio.UI.DataRecorder;
using Xunit;

public class OnlineSinkTests
{
	[Fact]
	public void CreatesRegistersAndWarnsAboutTheSharedOnlineSink()
	{
		ApiConfiguration.LocalAppDataDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		string file = Path.Combine(ApiConfiguration.LocalAppDataDirectory, "SignalAnalyzer", "SignalRecordings.sdf");
		Assert.Null(OnlineSinkManager.GetDBSink(false));

		var sink = OnlineSinkManager.GetDBSink(true);

		Assert.True(File.Exists(file));
		Assert.True(sink.Enabled && sink.UIVisible);
		Assert.Equal("Online recordings", sink.ToString());
		Assert.Contains(sink, ControllerManager.DataRecorder.Sinks);
		Assert.Same(sink, OnlineSinkManager.GetDBSink(true));
		Assert.Same(sink, OnlineSinkManager.GetDBSink(false));

		sink.Signals.Add(Recording.Analog);
		ControllerManager.DataRecorder.Start();
		ControllerManager.DataRecorder.Write(0.5, Recording.Analog.Id, 1.0);
		ControllerManager.DataRecorder.Stop(1.0);
		Assert.Single(sink.DBStuff.GetSessions());

		sink.Dispose();
		int messages = Logger.Messages.Count;
		OnlineSinkManager.CheckDBSinkFileSize();
		Assert.Equal(messages, Logger.Messages.Count);
		// 3L << 30 bytes is 3 GiB. Lengthening the file this way must raise a warning that names
		// "3 GB".
		using (var stream = new FileStream(file, FileMode.Open))
			stream.SetLength(3L << 30);
		OnlineSinkManager.CheckDBSinkFileSize();
		Assert.Equal(LogMessageSeverity.Warning, Logger.Messages.Last().Severity);
		Assert.Contains("3 GB", Logger.Messages.Last().Text);
		Directory.Delete(ApiConfiguration.LocalAppDataDirectory, true);
	}
}
