/*
 * Lists recorded signal sessions from the data recorder's database sink in a details list view.
 * Each item keeps its Session object in Tag and shows the name, duration and log item count. The
 * constructor sets the sorter and the default Today grouping. Load fills the list and then
 * subscribes to the sink's session events, so rows are added, refreshed or removed as sessions
 * start, end, get renamed or are deleted; the handlers are unsubscribed when the handle is
 * destroyed. Menu, keyboard and toolbar handlers share helpers for analysing, exporting, deleting,
 * renaming and regrouping, with the grouping mode held in CurrentGrouping.
 */
using ABBInternal.GUISupport;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.DataRecorder
{
   [DesignTimeVisible(false)]
   public partial class SignalRecordingsCtrl : UserControl
   {
      /// <summary>
      /// Indices into each item's SubItems. They must match the order of the columns added in the
      /// designer: name, duration, size.
      /// </summary>
      private enum Column
      {
         Name,
         Duration,
         Size
      }

      /// <summary>
      /// Names of the ListViewGroups used by the Today grouping. GroupBy looks groups up by these
      /// ToString() names, so the keys given to EnsureGroup's groups must match them.
      /// </summary>
      private enum GroupKey
      {
         Today,
         History
      }

      /// <summary>
      /// View modes chosen from the view-by button. Only Today assigns items to groups; the other
      /// modes leave items ungrouped.
      /// </summary>
      private enum Grouping
      {
         None,
         Today,
         Date,
         Duration
      }

      /// <summary>
      /// Orders groups before EnsureGroup adds them to the list view. Under Today grouping the
      /// Today group comes first; under any other mode groups are ordered by header text.
      /// </summary>
      private class GroupComparer : IComparer<ListViewGroup>
      {
         private Grouping Grouping { get; set; }

         public GroupComparer(Grouping grouping)
         {
            Grouping = grouping;
         }

         /// <summary>
         /// Example: under Today grouping, Compare(History, Today) returns 1 because groupX is not
         /// named Today, so Today sorts ahead of History.
         /// </summary>
         public int Compare(ListViewGroup groupX, ListViewGroup groupY)
         {
            switch (Grouping)
            {
            case Grouping.Today:
               if (groupX.Equals(groupY))
                  return 0;
               if (groupX.Name == GroupKey.Today.ToString())
                  return -1;
               return 1;
            default:
               return string.Compare(groupX.Header, groupY.Header);
            }
         }
      }

      /// <summary>
      /// Sorts list items on one column in one direction. It is installed as ListViewItemSorter,
      /// and a column click replaces it with a new instance rather than changing this one.
      /// </summary>
      private class ItemComparer : IComparer
      {
         public SortOrder Sorting { get; private set; }
         public int Column { get; private set; }

         public ItemComparer(int column, SortOrder sortOrder)
         {
            Column = column;
            Sorting = sortOrder;
         }

         public int Compare(object x, object y)
         {
            int comparison = 0;
            // Every item must carry a Session in Tag, as AddSession sets it, or these casts throw.
            DataRecorderDBSink.Session sessionX = (DataRecorderDBSink.Session)((ListViewItem)x).Tag;
            DataRecorderDBSink.Session sessionY = (DataRecorderDBSink.Session)((ListViewItem)y).Tag;
            switch (Column)
            {
            // Durations are compared on the Session values, not on the display text. A missing
            // duration counts as smaller than any present one, and two missing durations count as
            // equal.
            case (int)SignalRecordingsCtrl.Column.Duration:
               if (!sessionX.Duration.HasValue)
               {
                  comparison = sessionY.Duration.HasValue ? -1 : 0;
               }
               else if (!sessionY.Duration.HasValue)
               {
                  comparison = 1;
               }
               else
               {
                  comparison = sessionX.Duration.Value.CompareTo(sessionY.Duration.Value);
               }
               break;

            case (int)SignalRecordingsCtrl.Column.Size:
               {
                  // The size text is the log item count written by AddSession or
                  // DBSink_SessionEnded, so it parses as an integer and sorts by number: 9 comes
                  // before 10, where text order would put "10" first.
                  int valueX = Convert.ToInt32(((ListViewItem)x).SubItems[Column].Text);
                  int valueY = Convert.ToInt32(((ListViewItem)y).SubItems[Column].Text);
                  comparison = valueX.CompareTo(valueY);
               }
               break;

            default:
               // Name, and any column not handled above, is compared as culture-sensitive text.
               comparison = string.Compare(((ListViewItem)x).SubItems[Column].Text, ((ListViewItem)y).SubItems[Column].Text);
               break;
            }
            // Any order other than Ascending, including None, reverses the result.
            if (Sorting != SortOrder.Ascending)
               return -comparison;
            return comparison;
         }
      }

      /// <summary>
      /// Holds the group objects for each grouping mode. EnsureGroup fills it on first use, and
      /// GroupBy reuses the same objects each time it rebuilds the list's groups.
      /// </summary>
      private Dictionary<Grouping, List<ListViewGroup>> Groups = new Dictionary<Grouping, List<ListViewGroup>>();
      private DataRecorderDBSink DBSink { get; set; }
      private Grouping CurrentGrouping { get; set; }
      /// <summary>
      /// Format for the start time shown in each item's tooltip.
      /// </summary>
      private string DateFormat = "yyyy-MM-dd HH:mm:ss";
      /// <summary>
      /// The TimeSpan general short format: 65.5 seconds displays as 0:01:05.5.
      /// </summary>
      private string DurationFormat = "g";
      /// <summary>
      /// Shown in the Duration column while a session has no duration.
      /// </summary>
      private string NoValue = "---";

      /// <summary>
      /// The sink must be usable before Load, because Load reads its sessions and subscribes to its
      /// events.
      /// </summary>
      internal SignalRecordingsCtrl(DataRecorderDBSink dbSink)
      {
         InitializeComponent();

         DBSink = dbSink;
         menuItemAnalyze.Image = new Bitmap(this.GetType(), "Images.DataRecorderSignalAnalyzer.png");
         menuItemDelete.Image = new Bitmap(this.GetType(), "Images.EditDelete.png");
         menuItemExport.Image = ABBInternal.GUISupport.Images.SaveAs;
         menuItemAnalyze.ToolTipText = string.Format(Resources.TooltipAnalyzeSignalHistory, Resources.SignalAnalyzerCaption);
         // The list starts sorted ascending by name, so the first click on the Name header
         // switches to descending.
         listViewRecordings.ListViewItemSorter = new ItemComparer((int)Column.Name, SortOrder.Ascending);

         // Starts in Today grouping. The Date and Duration items are hidden, which leaves only
         // Today and plain order to choose from.
         UpdateViewByGrouping(stripItemViewByToday);
         stripItemViewByDate.Visible = stripItemViewByDuration.Visible = false;
      }

      /// <summary>
      /// Cancels the menu when nothing is selected. Analyze and Rename need exactly one selected
      /// item; Export and Delete act on any number.
      /// </summary>
      private void contextMenuSessions_Opening(object sender, CancelEventArgs e)
      {
         int itemCount = listViewRecordings.SelectedItems.Count;
         if (itemCount == 0)
         {
            // No selection
            e.Cancel = true;
            return;
         }
         bool singleSelection = itemCount == 1;
         menuItemAnalyze.Enabled = menuItemRename.Enabled = singleSelection;
      }

      /// <summary>
      /// Does nothing when the session is already listed or is no longer in the database. Otherwise
      /// it adds the row and regroups, so the new row lands in the right group.
      /// DBSink_SessionStarted does the same.
      /// </summary>
      private void DBSink_SessionAdded(object sender, DataRecorderDBSink.SessionAddedEventArgs e)
      {
         if (GetItem(e.SessionId) != null)
            return;

         DataRecorderDBSink.Session session = DBSink.DBStuff.GetSession(e.SessionId);
         if (session == null)
            return;

         listViewRecordings.BeginUpdate();
         AddSession(session);
         GroupBy(CurrentGrouping);
         listViewRecordings.EndUpdate();
      }

      /// <summary>
      /// Refreshes a finished session's row from the database. The row is removed instead when the
      /// session is gone or recorded no log items.
      /// </summary>
      private void DBSink_SessionEnded(object sender, DataRecorderDBSink.SessionEndedEventArgs e)
      {
         var item = GetItem(e.SessionId);
         if (item == null)
            return;

         DataRecorderDBSink.Session session = DBSink.DBStuff.GetSession(e.SessionId);
         if (session == null || session.NumberLogItems == 0)
         {
            listViewRecordings.Items.Remove(item);
            return;
         }

         listViewRecordings.BeginUpdate();
         // Swaps in the fresh Session, so that sorting by duration and later lookups see the final
         // values.
         item.Tag = session;
         item.SubItems[(int)Column.Name].Text = session.Name;
         // Duration is in seconds: 2.5 becomes 25,000,000 ticks and displays as 0:00:02.5.
         item.SubItems[(int)Column.Duration].Text = session.Duration.HasValue ? new TimeSpan((long)(session.Duration.Value * TimeSpan.TicksPerSecond)).ToString(DurationFormat) : NoValue;
         item.SubItems[(int)Column.Size].Text = session.NumberLogItems.ToString();
         // Re-sorts because the new name, duration or size may move the row.
         listViewRecordings.Sort();
         listViewRecordings.EndUpdate();
      }

      /// <summary>
      /// The renamed session comes from the sender, not from the event args. Events from any other
      /// sender are ignored.
      /// </summary>
      private void DBSink_SessionNameChanged(object sender, DataRecorderDBSink.SessionNameChangedEventArgs e)
      {
         var session = sender as DataRecorderDBSink.Session;
         if (session == null)
            return;

         var item = GetItem(session.SessionId);
         if (item == null)
            return;

         listViewRecordings.BeginUpdate();
         item.SubItems[(int)Column.Name].Text = session.Name;
         item.Tag = session;
         listViewRecordings.EndUpdate();
      }

      private void DBSink_SessionRemoved(object sender, DataRecorderDBSink.SessionRemovedEventArgs e)
      {
         var item = GetItem(e.Session.SessionId);
         if (item != null)
            listViewRecordings.Items.Remove(item);
      }

      private void DBSink_SessionStarted(object sender, DataRecorderDBSink.SessionStartedEventArgs e)
      {
         if (GetItem(e.SessionId) != null)
            return;

         DataRecorderDBSink.Session session = DBSink.DBStuff.GetSession(e.SessionId);
         if (session == null)
            return;

         listViewRecordings.BeginUpdate();
         AddSession(session);
         GroupBy(CurrentGrouping);
         listViewRecordings.EndUpdate();
      }

      /// <summary>
      /// Saves an in-place rename to the database. If the database rejects the name, the edit is
      /// cancelled and the old label stays.
      /// </summary>
      private void listViewRecordings_AfterLabelEdit(object sender, LabelEditEventArgs e)
      {
         ListViewItem item = listViewRecordings.Items[e.Item];
         int sessionId = ((DataRecorderDBSink.Session)item.Tag).SessionId;
         DataRecorderDBSink.Session session = DBSink.DBStuff.GetSession(sessionId);
         e.CancelEdit = !DBSink.DBStuff.SetSessionName(session.SessionId, e.Label);
      }

      /// <summary>
      /// Clicking the current sort column while it is ascending switches to descending. Any other
      /// click sorts the clicked column ascending. Assigning a new sorter makes the list view
      /// re-sort.
      /// </summary>
      private void listViewRecordings_ColumnClick(object sender, ColumnClickEventArgs e)
      {
         ItemComparer sorter = (ItemComparer)listViewRecordings.ListViewItemSorter;
         SortOrder sorting = sorter.Column == e.Column && sorter.Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
         listViewRecordings.ListViewItemSorter = new ItemComparer(e.Column, sorting);
      }

      private void listViewRecordings_ItemActivate(object sender, EventArgs e)
      {
         ActivateSelectedItem();
      }

      /// <summary>
      /// Delete and F2 trigger the same actions as the menu items. KeyData includes the modifiers,
      /// so only Ctrl+A with no other modifier selects every item, inside one update batch so the
      /// list redraws once.
      /// </summary>
      private void listViewRecordings_KeyDown(object sender, KeyEventArgs e)
      {
         if (e.KeyCode == Keys.Delete)
         {
            DeleteSelection();
         }
         else if (e.KeyCode == Keys.F2)
         {
            RenameSelection();
         }
         else if (e.KeyData == (Keys.A | Keys.Control))
         {
            listViewRecordings.BeginUpdate();
            foreach (ListViewItem item in listViewRecordings.Items)
               item.Selected = true;
            listViewRecordings.EndUpdate();
         }
      }

      private void menuItemAnalyze_Click(object sender, EventArgs e)
      {
         ActivateSelectedItem();
      }

      private void menuItemDelete_Click(object sender, EventArgs e)
      {
         DeleteSelection();
      }

      /// <summary>
      /// Exports all selected sessions by id in a single call. An empty selection does nothing.
      /// </summary>
      private void menuItemExport_Click(object sender, EventArgs e)
      {
         var idList = listViewRecordings.SelectedItems.Cast<ListViewItem>().Select(lvi => ((DataRecorderDBSink.Session)lvi.Tag).SessionId).ToArray();
         if (!idList.Any())
            return;
         DataRecording.TryExportSession(DBSink, idList);
      }

      private void menuItemRename_Click(object sender, EventArgs e)
      {
         RenameSelection();
      }

      /// <summary>
      /// Detaches every handler that Load attached, so the sink no longer calls into this control
      /// once its window handle is gone.
      /// </summary>
      private void SignalRecordingsCtrl_HandleDestroyed(object sender, EventArgs e)
      {
         DBSink.SessionAdded -= DBSink_SessionAdded;
         DBSink.SessionEnded -= DBSink_SessionEnded;
         DBSink.SessionNameChanged -= DBSink_SessionNameChanged;
         DBSink.SessionRemoved -= DBSink_SessionRemoved;
         DBSink.SessionStarted -= DBSink_SessionStarted;
      }

      /// <summary>
      /// Loads the existing sessions and sizes the columns before subscribing to the sink. The add
      /// and start handlers check GetItem, so a session that is already listed is not added twice.
      /// </summary>
      private void SignalRecordingsCtrl_Load(object sender, EventArgs e)
      {
         Cursor cursor = Cursor.Current;
         Cursor.Current = Cursors.WaitCursor;
         InitializeContent();
         ResizeListViewColumns();
         this.HandleDestroyed += SignalRecordingsCtrl_HandleDestroyed;
         DBSink.SessionAdded += DBSink_SessionAdded;
         DBSink.SessionEnded += DBSink_SessionEnded;
         DBSink.SessionNameChanged += DBSink_SessionNameChanged;
         DBSink.SessionRemoved += DBSink_SessionRemoved;
         DBSink.SessionStarted += DBSink_SessionStarted;
         Cursor.Current = cursor;
      }

      /// <summary>
      /// Serves both the face of the split button and its drop-down items. A click on the face
      /// switches between Today grouping and plain order. A drop-down item applies its own mode
      /// unless it is already checked.
      /// </summary>
      private void toolStripViewBy_ButtonClick(object sender, EventArgs e)
      {
         Cursor cursor = Cursor.Current;
         Cursor.Current = Cursors.WaitCursor;

         var viewByButton = sender as ToolStripMenuItem;
         if (viewByButton == null)
         {
            // Top button was clicked
            if (stripItemViewByToday.Checked)
               // Grouped by Today, toggle to No Group;
               viewByButton = stripItemViewByOrder;
            else if (stripItemViewByOrder.Checked)
               // No grouping, toggle to Grouped by Today
               viewByButton = stripItemViewByToday;
         }
         else
         {
            // Drop down item was clicked
            if (viewByButton.Checked)
               // Already checked
               return;
         }

         // Sets the check marks and CurrentGrouping first, then regroups with the new mode.
         UpdateViewByGrouping(viewByButton);
         GroupBy(CurrentGrouping);
         Cursor.Current = cursor;
      }

      /// <summary>
      /// Opens the analyzer only when exactly one item is selected. The session is read again from
      /// the database, so a session no longer stored opens nothing.
      /// </summary>
      private void ActivateSelectedItem()
      {
         DataRecorderDBSink.Session session = listViewRecordings.SelectedItems.Count == 1 ? DBSink.DBStuff.GetSession(((DataRecorderDBSink.Session)listViewRecordings.SelectedItems[0].Tag).SessionId) : null;
         if (session == null)
            return;
         LaunchAnalyzer(session);
      }

      /// <summary>
      /// Builds a row from the session's name, duration text, log item count and id; the id is a
      /// fourth subitem beyond the three declared columns. The tooltip shows the start time
      /// converted to local time.
      /// </summary>
      private void AddSession(DataRecorderDBSink.Session session)
      {
         string duration = session.Duration.HasValue ? new TimeSpan((long)(session.Duration.Value * TimeSpan.TicksPerSecond)).ToString(DurationFormat) : NoValue;
         var item = new ListViewItem(new string[] { session.Name, duration, session.NumberLogItems.ToString(), session.SessionId.ToString() });
         item.Tag = session;
         item.ToolTipText = string.Format(Resources.Started, session.Start.ToLocalTime().ToString(DateFormat));
         listViewRecordings.Items.Add(item);
      }

      /// <summary>
      /// Asks for confirmation first, naming the item when one is selected and using generic text
      /// when several are. It then deletes each selected session in the database and compacts the
      /// database once if any delete succeeded. The rows stay in place here; DBSink_SessionRemoved
      /// removes them.
      /// </summary>
      private void DeleteSelection()
      {
         string question = string.Empty;
         int selectionCount = listViewRecordings.SelectedIndices.Count;
         if (selectionCount == 1)
         {
            var item = listViewRecordings.SelectedItems[0];
            question = string.Format(Resources.QuestionDelete, item.SubItems[(int)Column.Name].Text);
         }
         else if (selectionCount > 1)
         {
            question = string.Format(Resources.QuestionDeleteNoName, Resources.InfoSelectedRecordings);
         }
         else
         {
            return;
         }

         if (MessageBoxEx.Show(this, question, Text, MessageBoxExButtons.YesNo, SystemIcons.Question) == MessageBoxExResult.No)
            return;

         Cursor cursor = Cursor.Current;
         Cursor.Current = Cursors.WaitCursor;
         // The finally block restores the cursor even if a delete or the compaction throws.
         try
         {
            bool deleted = false;
            foreach (ListViewItem item in listViewRecordings.SelectedItems)
            {
               if (DBSink.DBStuff.DeleteSession(((DataRecorderDBSink.Session)item.Tag).SessionId))
                  deleted = true;
            }
            if (deleted)
               // Compact database to clean up after deletion
               DBSink.DBStuff.CompactDB();
         }
         finally
         {
            Cursor.Current = cursor;
         }
      }

      /// <summary>
      /// Searches linearly for the row whose Tag has this session id, and returns null when none
      /// matches.
      /// </summary>
      private ListViewItem GetItem(int sessionId)
      {
         return listViewRecordings.Items.Cast<ListViewItem>().FirstOrDefault(i => ((DataRecorderDBSink.Session)i.Tag).SessionId == sessionId);
      }

      /// <summary>
      /// Rebuilds the grouping from scratch: it clears the list's groups, re-adds the cached groups
      /// for the mode, assigns each item to a group, then sorts.
      /// </summary>
      private void GroupBy(Grouping grouping)
      {
         listViewRecordings.BeginUpdate();
         listViewRecordings.Groups.Clear();

         EnsureGroup(grouping);

         // Group the items
         foreach (ListViewItem item in listViewRecordings.Items)
         {
            var session = (DataRecorderDBSink.Session)item.Tag;
            switch (grouping)
            {
            case Grouping.Today:
               // A session that started on the current local date goes to Today; all others go to
               // History.
               item.Group = listViewRecordings.Groups[(session.Start.Date == DateTime.Today.Date ? GroupKey.Today : GroupKey.History).ToString()];
               break;

            case Grouping.None:
            case Grouping.Date:
            case Grouping.Duration:
               break;
            }
         }
         listViewRecordings.Sort();
         listViewRecordings.EndUpdate();
      }

      /// <summary>
      /// Creates the cache entry for a mode on first use, and adds Today's two groups only once. It
      /// then sorts the groups and adds them to the list view. Every other mode has an empty list,
      /// so nothing is added for it.
      /// </summary>
      private List<ListViewGroup> EnsureGroup(Grouping grouping)
      {
         List<ListViewGroup> groups = null;
         if (!Groups.TryGetValue(grouping, out groups))
         {
            groups = new List<ListViewGroup>();
            Groups.Add(grouping, groups);
         }

         // Make sure group metadata is complete for selected grouping
         switch (grouping)
         {
         case Grouping.Today:
            if (groups.Count == 0)
            {
               groups.Add(new ListViewGroup(GroupKey.Today.ToString(), Resources.GroupNameToday));
               groups.Add(new ListViewGroup(GroupKey.History.ToString(), Resources.GroupNameHistory));
            }
            break;

         case Grouping.None:
         case Grouping.Date:
         case Grouping.Duration:
            break;
         }

         // Sort groups by name before adding them to the ListView
         groups.Sort(new GroupComparer(grouping));
         // GroupBy clears the list's groups just before this call, so the same cached group
         // objects can be added again.
         listViewRecordings.Groups.AddRange(groups.ToArray());
         return groups;
      }

      /// <summary>
      /// Runs from Load inside one update batch. The first row is selected when any rows exist, and
      /// then the current grouping and sort are applied.
      /// </summary>
      private void InitializeContent()
      {
         listViewRecordings.BeginUpdate();
         foreach (var session in DBSink.DBStuff.GetSessions())
            AddSession(session);

         // Select the first item in the list
         if (listViewRecordings.Items.Count > 0)
            listViewRecordings.Items[0].Selected = true;

         GroupBy(CurrentGrouping);
         listViewRecordings.EndUpdate();
      }

      private void LaunchAnalyzer(DataRecorderDBSink.Session session)
      {
         DataRecording.LaunchSignalAnalyzer(DBSink, session);
      }

      /// <summary>
      /// Starts in-place editing of the label, which finishes in listViewRecordings_AfterLabelEdit.
      /// It needs exactly one selected item.
      /// </summary>
      private void RenameSelection()
      {
         ListViewItem itemToEdit = listViewRecordings.SelectedItems.Count == 1 ? listViewRecordings.SelectedItems[0] : null;
         if (itemToEdit != null)
            itemToEdit.BeginEdit();
      }

      /// <summary>
      /// Only the name and duration columns are fitted to their content; the size column keeps its
      /// designer width.
      /// </summary>
      private void ResizeListViewColumns()
      {
         headerName.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
         headerDuration.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
      }

      /// <summary>
      /// Checks only the given item among the four view items and copies its text and tooltip onto
      /// the split button face. It then maps the checked item to CurrentGrouping; an item that is
      /// none of the four leaves all unchecked and falls back to None.
      /// </summary>
      private void UpdateViewByGrouping(ToolStripMenuItem activeViewByButton)
      {
         stripItemViewByDate.Checked = activeViewByButton.Equals(stripItemViewByDate);
         stripItemViewByDuration.Checked = activeViewByButton.Equals(stripItemViewByDuration);
         stripItemViewByOrder.Checked = activeViewByButton.Equals(stripItemViewByOrder);
         stripItemViewByToday.Checked = activeViewByButton.Equals(stripItemViewByToday);
         stripItemViewBy.Text = activeViewByButton.Text;
         stripItemViewBy.ToolTipText = activeViewByButton.ToolTipText;
         if (stripItemViewByDate.Checked)
            CurrentGrouping = Grouping.Date;
         else if (stripItemViewByDuration.Checked)
            CurrentGrouping = Grouping.Duration;
         else if (stripItemViewByOrder.Checked)
            CurrentGrouping = Grouping.None;
         else if (stripItemViewByToday.Checked)
            CurrentGrouping = Grouping.Today;
         else
            CurrentGrouping = Grouping.None;
      }
   }
}
