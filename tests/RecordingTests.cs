/*
 * Exercises the database sink through the Recording helper. The tests cover the order of sink
 * events and every value read back by session and by signal. They also cover dropping sessions
 * without data, converting values on write, and cleanup with compaction on reopen. Finally they
 * cover deleting while the writer runs, renaming, and signal-id updates.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class RecordingTests
{
	[Fact]
	public void RecordsASessionAndReadsEveryValueBack()
	{
		using (var r = new Recording())
		{
			var events = new List<string>();
			r.Sink.SessionStarted += (s, e) => events.Add("Started");
			r.Sink.DataAdded += (s, e) => events.Add("Data");
			r.Sink.SessionEnded += (s, e) => events.Add("Ended");
			r.Sink.SessionAdded += (s, e) => events.Add("Added");

			int id = r.RecordSample();

			// One Data event for each of the sample's five items. SessionAdded comes only after
			// the session has ended.
			Assert.Equal(new[] { "Started", "Data", "Data", "Data", "Data", "Data", "Ended", "Added" }, events);
			var session = r.Sink.DBStuff.GetSession(id);
			Assert.Equal(5, session.NumberLogItems);
			Assert.Equal(2.0, session.Duration);
			Assert.True(session.End.HasValue);
			var signals = r.Sink.DBStuff.GetSignals(id);
			Assert.Equal(3, signals.Count);
			// Id is the signal path and SignalId its database key; the by-signal queries take the
			// key.
			int analog = signals.Single(s => s.Id == Recording.Analog.Id).SignalId;
			int digital = signals.Single(s => s.Id == Recording.Digital.Id).SignalId;
			int text = signals.Single(s => s.Id == Recording.Event.Id).SignalId;
			Assert.Equal(new[] { 0.5f, 1.0f }, r.Sink.DBStuff.GetNumberLogItemsBySignal(analog).Select(i => i.Value));
			Assert.Equal(new[] { 0.1, 1.5 }, r.Sink.DBStuff.GetNumberLogItems(id).Select(i => i.Time));
			Assert.Equal(new[] { true, false }, r.Sink.DBStuff.GetBitLogItemsBySignal(digital).Select(i => i.Value));
			Assert.Equal(new[] { 0.2, 1.6 }, r.Sink.DBStuff.GetBitLogItems(id).Select(i => i.Time));
			// Times are kept in whole milliseconds, truncated.
			var item = r.Sink.DBStuff.GetStringLogItemsBySignal(text).Single();
			Assert.Equal(1234, item.InternalTime);
			// Event items are stored as one string with | between their parts.
			Assert.Equal("10002|Started|x", r.Sink.DBStuff.GetStringLogItems(id).Single().Value);
			Assert.Equal(5, r.Sink.DBStuff.GetAllLogItems(id).Count);
			// Every signal is expected to be enabled from 0.0 to the stop time of 2.0.
			Assert.All(r.Sink.DBStuff.GetSignalEnabledList(id), e => Assert.Equal((0.0, 2.0), (e.Start, e.End)));
			Assert.Equal(3, r.Sink.DBStuff.GetSignalEnabledList(id).Count);
			Assert.Equal(Recording.Event.Id, r.Sink.DBStuff.GetSignalId(text));
			// An unknown key gives an empty string rather than null.
			Assert.Equal("", r.Sink.DBStuff.GetSignalId(-1));
		}
	}

	[Fact]
	public void ASessionWithoutDataIsDropped()
	{
		using (var r = new Recording())
		{
			bool added = false;
			r.Sink.SessionAdded += (s, e) => added = true;
			// A session stopped at 1.0 with no items written must leave no row and raise no
			// SessionAdded.
			r.Record(1.0);
			Assert.Empty(r.Sink.DBStuff.GetSessions());
			Assert.False(added);
		}
	}

	[Fact]
	public void TheStoredCountIncludesItemsOfTheLastDrain()
	{
		using (var r = new Recording())
		{
			// Stopped at once: every item is written in the writer's last drain.
			int id = r.Record(1.0, 0.1, Recording.Analog, 1.0, 0.2, Recording.Analog, 2.0);
			Assert.Equal(2, r.Sink.DBStuff.GetSession(id).NumberLogItems);
			// After reopening, the count comes from the file, so the count kept in memory must
			// already have been written there.
			r.Reopen();
			Assert.Equal(2, r.Sink.DBStuff.GetSession(id).NumberLogItems);
		}
	}

	[Fact]
	public void ValuesAreConvertedOrSkippedByDataType()
	{
		using (var r = new Recording())
		{
			var unknown = Recording.Signal(@"Station\Other", ABB.Robotics.RobotStudio.SignalDataType.SignalNumber, 0, "");
			r.Sink.Signals.Add(unknown);
			r.Recorder.Start();
			r.Sink.Signals.Remove(unknown.Id);
			// Each value is written in a type other than the signal's. The string "1" must become
			// true, "2.5" the float 2.5 and the int 42 the string "42".
			r.Recorder.Write(0.1, Recording.Digital.Id, "1");
			r.Recorder.Write(0.2, Recording.Analog.Id, "2.5");
			r.Recorder.Write(0.3, Recording.Event.Id, 42);
			r.Recorder.Stop(1.0);
			int id = r.Sink.DBStuff.GetSessions().Single().SessionId;
			Assert.True(r.Sink.DBStuff.GetBitLogItems(id).Single().Value);
			Assert.Equal(2.5f, r.Sink.DBStuff.GetNumberLogItems(id).Single().Value);
			Assert.Equal("42", r.Sink.DBStuff.GetStringLogItems(id).Single().Value);
		}
	}

	[Fact]
	public void ReopeningRemovesUnfinishedSessionsAndCompactsTheFile()
	{
		using (var r = new Recording())
		{
			int kept = r.RecordSample();
			r.Recorder.Start();
			for (int i = 0; i < 20000; i++)
				r.Recorder.Write(i * 0.01, Recording.Event.Id, "a message long enough to fill many pages of the file " + i);
			// The unfinished session is expected to get the next id, kept + 1. The loop waits
			// until the writer has stored all 20000 long messages, so the file has grown before
			// its size is taken.
			while (r.Sink.DBStuff.GetStringLogItems(kept + 1).Count < 20000)
				Thread.Sleep(100);
			long size = new FileInfo(r.File).Length;

			// The second session was never stopped. Reopening is expected to delete it and compact
			// the file to below a quarter of its former size.
			r.Reopen();

			Assert.Equal(new[] { kept }, r.Sink.DBStuff.GetSessions().Select(s => s.SessionId));
			Assert.Equal(1, r.Sink.NumberSessions);
			Assert.Empty(r.Sink.DBStuff.GetStringLogItems(kept + 1));
			Assert.True(new FileInfo(r.File).Length < size / 4);
		}
	}

	[Fact]
	public void DeletingARecordingWhileTheWriterWritesLosesNoData()
	{
		using (var r = new Recording())
		{
			int old = r.RecordSample();
			r.Recorder.Start();
			for (int i = 0; i < 20000; i++)
				r.Recorder.Write(i * 0.01, Recording.Event.Id, "message " + i);
			// The sleep lets the writer get going, so the delete and the compaction run while it
			// is still writing.
			Thread.Sleep(300);
			// As the Signal Recordings window deletes: the row, then compaction.
			Assert.True(r.Sink.DBStuff.DeleteSession(old));
			r.Sink.DBStuff.CompactDB();
			r.Recorder.Stop(200.0);
			Assert.Equal(20000, r.Sink.DBStuff.GetSessions().Single().NumberLogItems);
		}
	}

	[Fact]
	public void RenamesDeletesAndUpdatesSignalIds()
	{
		using (var r = new Recording())
		{
			int id = r.RecordSample();
			int other = r.RecordSample();
			string oldName = null;
			r.Sink.SessionNameChanged += (s, e) => oldName = e.OldName;

			// An empty name and an unknown id are both refused with false.
			Assert.False(r.Sink.DBStuff.SetSessionName(id, ""));
			Assert.False(r.Sink.DBStuff.SetSessionName(-1, "x"));
			string name = r.Sink.DBStuff.GetSession(id).Name;
			Assert.True(r.Sink.DBStuff.SetSessionName(id, "Run 1"));
			Assert.Equal(name, oldName);
			Assert.Equal("Run 1", r.Sink.DBStuff.GetSession(id).Name);

			// Renaming a signal path is expected to change it in every session, not only in the
			// one given.
			r.Sink.DBStuff.UpdateValue(Recording.Analog.Id, @"Station\R2\Joint1");
			Assert.Single(r.Sink.DBStuff.GetSignals(other), s => s.Id == @"Station\R2\Joint1");
			Assert.DoesNotContain(r.Sink.DBStuff.GetSignals(id), s => s.Id.Contains(@"\R1\"));

			object sender = null;
			r.Sink.SessionRemoved += (s, e) => sender = s;
			Assert.True(r.Sink.DBStuff.DeleteSession(id));
			Assert.False(r.Sink.DBStuff.DeleteSession(id));
			// SessionRemoved is raised with the recorder, not the sink, as its sender.
			Assert.Same(r.Recorder, sender);
			Assert.Empty(r.Sink.DBStuff.GetSignals(id));
			Assert.Empty(r.Sink.DBStuff.GetAllLogItems(id));
			Assert.Empty(r.Sink.DBStuff.GetSignalEnabledList(id));
			// Deleting one session must leave the other session's five items intact.
			Assert.Equal(5, r.Sink.DBStuff.GetAllLogItems(other).Count);
		}
	}
}
