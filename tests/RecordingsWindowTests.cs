/*
 * Tests the Signal Recordings window's list. It covers grouping into Today and History by start
 * date and following the sink while a session records. It also covers sorting by column, renaming
 * through a label edit, deleting after confirmation, and which context-menu commands are enabled.
 * Each test stores its sessions before opening the window, so the list reads them when it is
 * built.
 */
using System;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows.Forms;
using RobotStudio.UI.DataRecorder;
using Xunit;

public class RecordingsWindowTests : IDisposable
{
	readonly Recording _recording = new Recording();
	ListView _list;

	ListView Open()
	{
		return _list = _recording.ShowWindow();
	}

	void Key(Keys key)
	{
		Ui.Raise(_list, "OnKeyDown", new KeyEventArgs(key));
		// DoEvents lets messages queued by the key handling run before the test checks the result.
		Application.DoEvents();
	}

	public void Dispose()
	{
		_recording.Dispose();
	}

	[Fact]
	public void ListsGroupsAndFollowsTheSink()
	{
		int old = _recording.RecordSample();
		// A session stopped at 90.5 with one item. It is the row whose item count is "1", and its
		// duration reads "0:01:30.5".
		int today = _recording.Record(90.5, 0.1, Recording.Analog, 1.0);
		// Moves the first session's start two days back, straight in the file, so that it falls
		// under History.
		using (var connection = new SqlCeConnection("Data Source = " + _recording.File))
		using (var command = new SqlCeCommand("UPDATE Session SET SessionStart = @start WHERE SessionId = @id", connection))
		{
			connection.Open();
			command.Parameters.Add("start", DateTime.UtcNow.AddDays(-2));
			command.Parameters.Add("id", old);
			command.ExecuteNonQuery();
		}
		var list = Open();

		Assert.Equal(DockStyle.Fill, list.Dock);
		Assert.Equal(2, list.Items.Count);
		var item = list.Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == "1");
		Assert.Equal(_recording.Sink.DBStuff.GetSession(today).Name, item.Text);
		Assert.Equal("0:01:30.5", item.SubItems[1].Text);
		Assert.Equal("Started " + _recording.Sink.DBStuff.GetSession(today).Start.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), item.ToolTipText);
		Assert.Equal(new[] { "Today", "History" }, list.Groups.Cast<ListViewGroup>().Select(g => g.Header));
		Assert.Equal("Today", item.Group.Header);
		Assert.Equal("History", list.Items.Cast<ListViewItem>().Single(i => i != item).Group.Header);

		var viewBy = list.Parent.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripSplitButton>().Single();
		// Each click of the split button toggles between no grouping and the Today and History
		// groups.
		viewBy.PerformButtonClick();
		Assert.Equal("No grouping", viewBy.Text);
		Assert.Empty(list.Groups);
		viewBy.PerformButtonClick();
		Assert.Equal("Today and history", viewBy.Text);
		Assert.Equal(2, list.Groups.Count);

		_recording.Recorder.Start();
		Application.DoEvents();
		Assert.Equal(3, list.Items.Count);
		// Starting a recording adds a row at once, with "---" for its duration and 0 items.
		Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.SubItems[1].Text == "---" && i.SubItems[2].Text == "0");
		_recording.Recorder.Write(0.5, Recording.Digital.Id, true);
		_recording.Recorder.Stop(2.0);
		Application.DoEvents();
		Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.SubItems[1].Text == "0:00:02" && i.SubItems[2].Text == "1");
		// Stopping updates that same row in place rather than adding another.
		Assert.Equal(3, list.Items.Count);

		// A session with no data is dropped by the sink, so its running row must go away and leave
		// three rows.
		_recording.Recorder.Start();
		_recording.Recorder.Stop(1.0);
		Application.DoEvents();
		Assert.Equal(3, list.Items.Count);
	}

	[Fact]
	public void SortsByTheClickedColumnAndReversesOnASecondClick()
	{
		// Three sessions with 2, 1 and 3 items and durations of 3, 1 and 2 seconds, so each column
		// gives a different order.
		_recording.Record(3.0, 0.1, Recording.Analog, 1.0, 0.2, Recording.Analog, 1.0);
		_recording.Record(1.0, 0.1, Recording.Analog, 1.0);
		_recording.Record(2.0, 0.1, Recording.Analog, 1.0, 0.2, Recording.Analog, 1.0, 0.3, Recording.Analog, 1.0);
		var list = Open();

		Ui.Raise(list, "OnColumnClick", new ColumnClickEventArgs(2));
		Assert.Equal(new[] { "1", "2", "3" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
		Ui.Raise(list, "OnColumnClick", new ColumnClickEventArgs(2));
		Assert.Equal(new[] { "3", "2", "1" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
		// A newly clicked column starts in ascending order, here by duration.
		Ui.Raise(list, "OnColumnClick", new ColumnClickEventArgs(1));
		Assert.Equal(new[] { "0:00:01", "0:00:02", "0:00:03" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
	}

	[Fact]
	public void RenamesWithALabelEditAndRefusesAnEmptyName()
	{
		int id = _recording.RecordSample();
		var list = Open();
		list.Items[0].Selected = true;
		Key(Keys.F2);

		// An empty new name must cancel the edit and keep the stored name.
		var edit = new LabelEditEventArgs(0, "");
		Ui.Raise(list, "OnAfterLabelEdit", edit);
		Assert.True(edit.CancelEdit);
		Assert.NotEqual("", _recording.Sink.DBStuff.GetSession(id).Name);

		edit = new LabelEditEventArgs(0, "Pick and place");
		Ui.Raise(list, "OnAfterLabelEdit", edit);
		Assert.False(edit.CancelEdit);
		Assert.Equal("Pick and place", _recording.Sink.DBStuff.GetSession(id).Name);
		Assert.Equal("Pick and place", list.Items[0].Text);
	}

	[Fact]
	public void DeletesTheSelectionAfterConfirmation()
	{
		int first = _recording.RecordSample();
		int second = _recording.RecordSample();
		_recording.Sink.DBStuff.SetSessionName(first, "First");
		var list = Open();
		list.SelectedItems.Clear();
		list.Items.Cast<ListViewItem>().Single(i => i.Text == "First").Selected = true;

		// Answering No keeps both rows. Answering Yes below removes only the selected session and
		// its log items.
		Ui.OnDialog(d => Ui.Click(d, "No"));
		Key(Keys.Delete);
		Assert.Equal(2, list.Items.Count);

		Ui.OnDialog(d => Ui.Click(d, "Yes"));
		Key(Keys.Delete);
		Assert.Single(list.Items);
		Assert.Null(_recording.Sink.DBStuff.GetSession(first));
		Assert.Empty(_recording.Sink.DBStuff.GetAllLogItems(first));
		Assert.NotNull(_recording.Sink.DBStuff.GetSession(second));
	}

	[Fact]
	public void SelectsAllAndEnablesSingleSessionCommandsForOneRow()
	{
		_recording.RecordSample();
		_recording.RecordSample();
		var list = Open();
		var menu = list.ContextMenuStrip;
		var analyze = menu.Items[0];
		var rename = menu.Items[4];

		list.SelectedItems.Clear();
		var opening = new System.ComponentModel.CancelEventArgs();
		// With nothing selected, the menu is expected to cancel its own opening.
		Ui.Raise(menu, "OnOpening", opening);
		Assert.True(opening.Cancel);

		Key(Keys.A | Keys.Control);
		Assert.Equal(2, list.SelectedItems.Count);
		Ui.Raise(menu, "OnOpening", new System.ComponentModel.CancelEventArgs());
		// With two rows selected, only the entries at 1 and 3 (export among them) stay enabled.
		// Analyze and rename, at 0 and 4, work on a single session.
		Assert.False(analyze.Enabled || rename.Enabled);
		Assert.True(menu.Items[1].Enabled && menu.Items[3].Enabled);

		list.Items[1].Selected = false;
		Ui.Raise(menu, "OnOpening", new System.ComponentModel.CancelEventArgs());
		Assert.True(analyze.Enabled && rename.Enabled);
	}
}
