/*
 * Provides a WPF control with two trees: the recorder's available signals grouped by their display
 * path, and each UI-visible sink with its signals. Checking a source signal adds it to the
 * selected sink, and unchecking removes it. Recorder, project and undo events only set dirty
 * flags, and changed check boxes are queued. Refresh runs on every UI idle tick and from the
 * Refresh button; it applies the queued checks to the selected sink in one undo step, then
 * reconciles both trees by diffing ids. While online, a cap limits motion, joint and IO signals
 * per sink, and Dispose must run to unhook the recorder, project and idle events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using ABB.Robotics.RobotStudio.Controllers;

namespace RobotStudio.UI.DataRecorder
{
	/// <summary>
	/// WPF User Control which contains the functionality for setting up Robot Data Recorder sinks and signals.
	/// </summary>
	public partial class SignalSetupWpf : UserControl, IDisposable
	{
		/// <summary>
		/// Recorder whose sinks and sources the trees show; Dispose sets it to null.
		/// </summary>
		private DataRecorderBase _recorder;
		/// <summary>
		/// Sink that receives queued checks and decides which source signals show as checked; null
		/// when no sink is selected.
		/// </summary>
		private DataRecorderSinkBase _selectedSink;
		private WpfTreeModel _sourceModel;
		private WpfTreeModel _sinkModel;
		/// <summary>
		/// When true, checking motion, joint or IO signals is limited by MaxOnlineSignals.
		/// </summary>
		private bool _online;
		/// <summary>
		/// Dirty flags read and cleared by Refresh on the next idle tick; handlers only set them,
		/// so a burst of events costs one refresh.
		/// </summary>
		private bool _needUpdateCheckState;
		private bool _needRefreshSources;
		private bool _needRefreshSinks;
		private string _sourceFilter;

		/// <summary>
		/// Creates a new instance of <see cref="SignalSetupWpf"/>.
		/// </summary>
		/// <param name="recorder">The recorder object (can be DataRecorder or ExtendedDataRecorder).</param>
		public SignalSetupWpf(DataRecorderBase recorder, bool online = false)
		{
			this.InitializeComponent();

			_recorder = recorder;
			_online = online;

			_sourceModel = new WpfTreeModel();
			treeViewSources.TreeModel = _sourceModel;
			// Both refresh flags start true so the first idle Refresh fills the trees.
			_needRefreshSources = true;

			_sinkModel = new WpfTreeModel();
			treeViewSinks.TreeModel = _sinkModel;
			_needRefreshSinks = true;

			// Source checks are vetted in the Changing handler and queued in the Changed handler;
			// selection in the sink tree drives SelectedSink.
			_sourceModel.NodePropertyChanging += new PropertyChangingEventHandler(_sourceModel_NodePropertyChanging);
			_sourceModel.NodePropertyChanged += new PropertyChangedEventHandler(_sourceModel_NodePropertyChanged);
			_sinkModel.NodePropertyChanged += new PropertyChangedEventHandler(_sinkModel_NodePropertyChanged);
			_sinkModel.ShowContextMenu += new Action<Point>(_sinkModel_ShowContextMenu);

			_recorder.Sinks.DataRecorderSinkAdded += new EventHandler<DataRecorderSinkAddedEventArgs>(Sinks_DataRecorderSinkAdded);
			_recorder.Sinks.DataRecorderSinkRemoved += new EventHandler<DataRecorderSinkRemovedEventArgs>(Sinks_DataRecorderSinkRemoved);
			_recorder.Sources.DataRecorderSourceAdded += new EventHandler<DataRecorderSourceAddedEventArgs>(Sources_DataRecorderSourceAdded);
			_recorder.Sources.DataRecorderSourceRemoved += new EventHandler<DataRecorderSourceRemovedEventArgs>(Sources_DataRecorderSourceRemoved);
			// These events are reached through the types rather than an instance, so the
			// subscriptions keep calling into this control until Dispose removes them.
			Project.ActiveProjectChanged += new EventHandler(Project_ActiveProjectChanged);
			Project.UndoContext.Undone += new EventHandler(UndoContext_UndoRedo);
			Project.UndoContext.Redone += new EventHandler(UndoContext_UndoRedo);
			UIEnvironment.Idle += new EventHandler(UIEnvironment_Idle);

			DataRecording.UpdateAvailableSignals(recorder);
		}

		/// <summary>
		/// Unhooks all events.
		/// </summary>
		public void Dispose()
		{
			// Refresh hooks EnabledChanged on each sink it adds as a root child and unhooks each
			// one it removes, so the current root children are exactly the sinks to unhook.
			foreach (DataRecorderSinkBase sink in _sinkModel.Root.Children.Select(n => (n.Tag as DataRecorderSinkBase)))
			{
				sink.EnabledChanged -= new EventHandler<EventArgs>(sink_EnabledChanged);
			}

			_recorder.Sinks.DataRecorderSinkAdded -= new EventHandler<DataRecorderSinkAddedEventArgs>(Sinks_DataRecorderSinkAdded);
			_recorder.Sinks.DataRecorderSinkRemoved -= new EventHandler<DataRecorderSinkRemovedEventArgs>(Sinks_DataRecorderSinkRemoved);
			_recorder.Sources.DataRecorderSourceAdded -= new EventHandler<DataRecorderSourceAddedEventArgs>(Sources_DataRecorderSourceAdded);
			_recorder.Sources.DataRecorderSourceRemoved -= new EventHandler<DataRecorderSourceRemovedEventArgs>(Sources_DataRecorderSourceRemoved);
			_recorder = null;
			Project.ActiveProjectChanged -= new EventHandler(Project_ActiveProjectChanged);
			Project.UndoContext.Undone -= new EventHandler(UndoContext_UndoRedo);
			Project.UndoContext.Redone -= new EventHandler(UndoContext_UndoRedo);
			UIEnvironment.Idle -= new EventHandler(UIEnvironment_Idle);
		}

		/// <summary>
		/// Gets or sets a filter used in the avilable source signal view
		/// </summary>
		public string SourceFilter
		{
			get { return _sourceFilter; }
			set
			{
				_sourceFilter = value;
				// Null or empty clears the filter; otherwise a node is kept when its Text contains
				// the filter ignoring case, so "axis" keeps "Axis1".
				if (string.IsNullOrEmpty(_sourceFilter))
				{
					_sourceModel.Filter = null;
				}
				else
				{
					_sourceModel.Filter = n => n.Text.IndexOf(_sourceFilter, StringComparison.OrdinalIgnoreCase) != -1;
				}
			}
		}

		#region Event handlers

		/// <summary>
		/// Runs on every idle tick; Refresh does only the tree work whose flag is set or whose
		/// checks are queued.
		/// </summary>
		void UIEnvironment_Idle(object sender, EventArgs e)
		{
			Refresh();
		}

		void Project_ActiveProjectChanged(object sender, EventArgs e)
		{
			_needRefreshSinks = true;
			_needRefreshSources = true;
		}

		/// <summary>
		/// Undo or redo can change sink contents behind the trees, so both trees and the check
		/// boxes are rebuilt.
		/// </summary>
		void UndoContext_UndoRedo(object sender, EventArgs e)
		{
			_needRefreshSources = true;
			_needRefreshSinks = true;
			_needUpdateCheckState = true;
		}

		void Sources_DataRecorderSourceRemoved(object sender, DataRecorderSourceRemovedEventArgs e)
		{
			_needRefreshSources = true;
		}

		void Sources_DataRecorderSourceAdded(object sender, DataRecorderSourceAddedEventArgs e)
		{
			_needRefreshSources = true;
		}

		void Sinks_DataRecorderSinkRemoved(object sender, DataRecorderSinkRemovedEventArgs e)
		{
			_needRefreshSinks = true;
		}

		void Sinks_DataRecorderSinkAdded(object sender, DataRecorderSinkAddedEventArgs e)
		{
			_needRefreshSinks = true;
		}

		/// <summary>
		/// Redraws the sink node's database image with a tick overlay while the sink is enabled; a
		/// sender with no node in the tree is ignored.
		/// </summary>
		void sink_EnabledChanged(object sender, EventArgs e)
		{
			WpfTreeNode node = _sinkModel.Root.Descendants(sender).FirstOrDefault();
			if (node != null)
			{
				node.Image = TreeImageHelper.GetImage("DataBase", (sender as DataRecorderSinkBase).Enabled ? TreeImageOverlay.Tick : TreeImageOverlay.None);
			}
		}

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			_needRefreshSources = true;
			_needRefreshSinks = true;
			Refresh();
		}

		/// <summary>
		/// Cap on motion, joint and IO signals per sink while online; see IsAllowedToAddSignal.
		/// </summary>
		static readonly int MaxOnlineSignals = 12;
		/// <summary>
		/// Source nodes whose IsChecked changed since the last Refresh; Refresh applies them to the
		/// selected sink and then clears the list.
		/// </summary>
		List<VmSignalNode> _pendingSignals = new List<VmSignalNode>();

		/// <summary>
		/// Vetoes a check that would exceed the online cap before it takes effect and logs it;
		/// unchecking, offline use and having no selected sink pass through untouched.
		/// </summary>
		void _sourceModel_NodePropertyChanging(object sender, PropertyChangingEventArgs e)
		{
			PropertyChangingCancelEventArgs pcce = e as PropertyChangingCancelEventArgs;
			if (pcce == null || pcce.PropertyName != "IsChecked")
			{
				return;
			}

			VmSignalNode signalNode = sender as VmSignalNode;
			if (signalNode == null || signalNode.IsChecked == true)
			{
				return;
			}

			if (!_online || SelectedSink == null)
			{
				return;
			}

			if (IsAllowedToAddSignal(signalNode))
			{
				return;
			}

			pcce.Cancel = true;

			Logger.AddMessage(new LogMessage(DataRecorder.Resources.MaxOnlineSignalsExceeded));
		}

		/// <summary>
		/// Second guard after the change: a check that breaks the cap is reverted and logged
		/// without being queued. Every other IsChecked change, checks and unchecks alike, is queued
		/// for Refresh.
		/// </summary>
		void _sourceModel_NodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			VmSignalNode signalNode = sender as VmSignalNode;
			if (signalNode != null && e.PropertyName == "IsChecked")
			{
				if (_online && signalNode.IsChecked == true) 
				{ 
					if (SelectedSink != null && !IsAllowedToAddSignal(signalNode))
					{
						signalNode.SetCheckState(false, true, true);
						Logger.AddMessage(new LogMessage(DataRecorder.Resources.MaxOnlineSignalsExceeded));
						return;
					}
				}

				_pendingSignals.Add(signalNode);
			}
		}

		/// <summary>
		/// Selecting a sink or one of its signals makes the nearest node in its ancestor chain
		/// whose Tag is a sink the selected sink.
		/// </summary>
		void _sinkModel_NodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			WpfTreeNode sinkNode = sender as WpfTreeNode;
			if (e.PropertyName == "IsSelected" && sinkNode.IsSelected)
			{
				WpfTreeNode ancestor = sinkNode.Ancestors(true).Where(n => n.Tag is DataRecorderSinkBase).FirstOrDefault();
				if (ancestor != null)
				{
					SelectedSink = ancestor.Tag as DataRecorderSinkBase;
				}
			}
		}

		/// <summary>
		/// One selected node that is the selected sink shows the sink menu, its first item checked
		/// to mirror Enabled. A selection made only of signals shows the signal menu, its first
		/// item disabled while a simulation runs. Mixed selections get no menu.
		/// </summary>
		void _sinkModel_ShowContextMenu(Point point)
		{
			ContextMenu menu = null;

			var selectedNodes = _sinkModel.SelectedNodes;
			if (selectedNodes.Count() == 1 && selectedNodes.First().Tag == SelectedSink)
			{
				// A sink is selected
				menu = FindResource("ctxMenuSink") as ContextMenu;

				((MenuItem)menu.Items[0]).IsChecked = SelectedSink.Enabled;
			}
			else if (selectedNodes.Count() > 0)
			{
				if (selectedNodes.All(n => n is VmSignalNode))
				{
					// One or more signals are selected
					menu = FindResource("ctxMenuSinkItem") as ContextMenu;

					((MenuItem)menu.Items[0]).IsEnabled = !_simulationRunning;
				}
			}

			if (menu != null)
			{
				menu.PlacementTarget = treeViewSinks;
				menu.IsOpen = true;
			}
		}

		private void Enabled_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the selected sink, which is the node the sink menu was opened for.
			SelectedSink.Enabled = !SelectedSink.Enabled;
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			DeleteSelectedSinkSignals();
		}

		private void treeViewSinks_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Delete)
			{
				DeleteSelectedSinkSignals();
			}
		}

		/// <summary>
		/// Removes each selected signal node's id from the selected sink in one undo step.
		/// EndUndoStep in finally closes the step even if a removal throws. Nothing happens while a
		/// simulation runs, and the trees catch up on the next idle Refresh.
		/// </summary>
		private void DeleteSelectedSinkSignals()
		{
			// With no sink there are no sink signals to delete.
			if (_simulationRunning || SelectedSink == null)
			{
				return;
			}

			Project.UndoContext.BeginUndoStep(string.Format(DataRecorder.Resources.UndoModify, SelectedSink.DisplayName));
			try
			{
				foreach (var node in _sinkModel.SelectedNodes.OfType<VmSignalNode>())
				{
					SelectedSink.Signals.Remove(node.Id);
				}
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}

			_needRefreshSinks = true;
			_needUpdateCheckState = true;
		}

		private void treeViewSources_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Space)
			{
				foreach (VmSignalNode node in _sourceModel.SelectedNodes.OfType<VmSignalNode>())
				{
					// Space toggles each selected source signal's check; an indeterminate (null)
					// state stays null.
					node.SetCheckState(node.IsChecked == null ? null : (bool?)!node.IsChecked.Value , true, false);
				}
			}
		}

		#endregion

		/// <summary>
		/// The setter ignores an unchanged value. A new sink forces the source check boxes to be
		/// recomputed and re-evaluates whether the source tree is enabled, keeping the current
		/// simulation flag.
		/// </summary>
		DataRecorderSinkBase SelectedSink 
		{
			set
			{
				if (value == _selectedSink)
				{
					return;
				}

				_selectedSink = value;

				_needUpdateCheckState = true;
				UpdateStatus(_simulationRunning);
			}
			get
			{
				return _selectedSink;
			}
		}

		/// <summary>
		/// Order matters. Queued checks go in first so the sink diff below sees them. Sinks are
		/// reconciled before sources so that new source nodes and check states use the settled
		/// SelectedSink.
		/// </summary>
		void Refresh()
		{
			// With no selected sink, queued checks are not applied and the Clear at the end drops
			// them.
			if (_pendingSignals.Count > 0 && SelectedSink != null)
			{
				Project.UndoContext.BeginUndoStep(string.Format(DataRecorder.Resources.UndoModify, SelectedSink.DisplayName));
				try
				{
					foreach (var node in _pendingSignals.ToArray())
					{
						// A checked node missing from the sink is added if its signal still
						// exists, and an empty sink is enabled on its first signal. An unchecked
						// node that is present is removed. Null (indeterminate) nodes change
						// nothing.
						if (node.IsChecked == true && !SelectedSink.Signals.Contains(node.Id))
						{
							DataRecorderSignal signal = DataRecording.FindSignal(node.Id);
							if (signal != null)
							{
								if (SelectedSink.Signals.Count == 0)
								{
									SelectedSink.Enabled = true;
								}
								SelectedSink.Signals.Add(signal);
							}
						}
						else if (node.IsChecked == false && SelectedSink.Signals.Contains(node.Id))
						{
							SelectedSink.Signals.Remove(node.Id);
						}
						_needRefreshSinks = true;
					}
				}
				finally
				{
					Project.UndoContext.EndUndoStep();
				}
			}

			// The flag stays set here so the per-sink signal diff further down also runs.
			if (_needRefreshSinks)
			{
				DataRecorderSinkBase[] oldSinks
					= _sinkModel.Root.Children.Select(n => n.Tag as DataRecorderSinkBase).ToArray();

				var visibleSinks = _recorder.Sinks.Where(s => s.UIVisible);

				// A sink that is no longer visible loses its node and handler, and the selection
				// is cleared if it was the selected one.
				foreach (DataRecorderSinkBase sink in oldSinks.Except(visibleSinks))
				{
					sink.EnabledChanged -= sink_EnabledChanged;
					_sinkModel.Root.Children.Remove(sink);
					
					if (sink == SelectedSink)
					{
						SelectedSink = null;
					}
				}

				// A newly visible sink gets an expanded node tagged with the sink; only database
				// sinks get an image. The first sink added becomes selected when none is.
				foreach (DataRecorderSinkBase sink in visibleSinks.Except(oldSinks))
				{
					WpfTreeNode sinkNode = new WpfTreeNode()
					{
						Text = sink.DisplayName, 
						Tag = sink, 
						StartExpanded = true
					};
					if (sink is DataRecorderDBSink)
					{
						sinkNode.Image = TreeImageHelper.GetImage("DataBase", sink.Enabled ? TreeImageOverlay.Tick : TreeImageOverlay.None);
					}

					_sinkModel.Root.Children.Add(sinkNode);
					sink.EnabledChanged += new EventHandler<EventArgs>(sink_EnabledChanged);
					if (SelectedSink == null)
					{
						SelectedSink = sink;
					}
				}
			}

			if (_needRefreshSources)
			{
				_needRefreshSources = false;

				// Diffed by signal id against the recorder's current available signals: vanished
				// ids lose their leaf and any emptied folders, and new ids are inserted under
				// their path.
				DataRecording.UpdateAvailableSignals(_recorder);

				string[] oldSignals = _sourceModel.Root.Descendants<VmSignalNode>().Select(n => n.Id).ToArray();
				var newSignals = DataRecording.AvailableSignals.Select(s => s.Id);

				foreach (string oldSignal in oldSignals.Except(newSignals))
				{
					RemoveSourceSignal(oldSignal);
				}

				foreach (string newSignal in newSignals.Except(oldSignals))
				{
					AddSourceSignal(newSignal);
				}
			}

			if (_needRefreshSinks)
			{
				_needRefreshSinks = false;

				// Each sink node's children are diffed by Tag against the sink's signal ids. A
				// signal still in the sink that DataRecording.FindSignal no longer finds stays
				// listed with IsValid false.
				foreach (WpfTreeNode sinkNode in _sinkModel.Root.Children)
				{
					DataRecorderSinkBase sink = (DataRecorderSinkBase)sinkNode.Tag;
					string[] oldSignals = sinkNode.Children.Select(n => n.Tag as string).ToArray();
					var newSignals = sink.Signals.Select(s => s.Id);

					foreach (string oldSignal in oldSignals.Except(newSignals))
					{
						sinkNode.Children.Remove(oldSignal);
					}

					foreach (string newSignal in newSignals.Except(oldSignals))
					{
						DataRecorderSignal signal = sink.Signals[newSignal];

						sinkNode.Children.Add(new VmSignalNode(signal));
					}

					foreach (VmSignalNode child in sinkNode.Children)
					{
						child.IsValid = DataRecording.FindSignal(child.Id) != null;
					}
				}
			}

			if (_needUpdateCheckState)
			{
				_needUpdateCheckState = false;
				// Each source signal is checked exactly when the selected sink contains it; with
				// no selected sink all become unchecked.
				foreach (VmSignalNode signalNode in _sourceModel.Root.Descendants<VmSignalNode>())
				{
					signalNode.IsChecked = SelectedSink != null && SelectedSink.Signals.Contains(signalNode.Id);
				}
			}

			// Clearing after the updates also drops entries queued by the IsChecked assignments
			// above, so Refresh's own changes are not replayed into the sink on the next tick.
			_pendingSignals.Clear();
		}

		/// <summary>
		/// Looks up the signal and inserts it checked when the selected sink already records it;
		/// ids with no signal are skipped.
		/// </summary>
		void AddSourceSignal(string signalId)
		{
			DataRecorderSignal signal = DataRecording.FindSignal(signalId);
			if (signal == null)
			{
				return;
			}

			AddSourceSignal(_recorder, _sourceModel, signal, SelectedSink != null && SelectedSink.Signals.Contains(signal.Id));
		}

		/// <summary>
		/// Walks the signal's display path from the root, reusing or creating one node per part. A
		/// part starting with UniqueChar creates no node; it tags the next folder so that
		/// same-named folders under one parent stay apart. For parts "Robot", UniqueChar+"1",
		/// "Axis", "Pos" this gives folder Robot (empty Tag), folder Axis (Tag "1") and leaf Pos.
		/// Axis's image key is requested for the first three parts joined with backslashes, marker
		/// part included.
		/// </summary>
		internal static void AddSourceSignal(DataRecorderBase recorder, WpfTreeModel treeModel, DataRecorderSignal signal, bool isChecked, bool forceExpand = false)
		{
			DataRecorderSourceBase source = recorder.Sources[signal.SourceId];

			string[] parts = DataRecorderSignal.GetParametersFromPath(signal.DisplayPath);

			WpfTreeNode currentNode = treeModel.Root;

			string uniqueId = string.Empty;
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (part.StartsWith(DataRecording.UniqueChar))
				{
					uniqueId = part.Substring(DataRecording.UniqueChar.Length);
				}
				else
				{
					// An existing child matches when it is this signal's own leaf, or when it has
					// the same text and the same unique tag (empty when no marker came before it).
					WpfTreeNode node = currentNode.Children.FirstOrDefault(
							n => signal.Id == n.Tag as string ||
							(n.Text == part && uniqueId == n.Tag as string));

					if (node == null)
					{
						// Only the last part becomes the signal leaf; earlier parts become
						// check-box folders that list leaves after subfolders.
						if (i == parts.Length - 1)
						{
							node = new VmSignalNode(signal)
							{
								IsChecked = isChecked
							};
						}
						else
						{
							node = new WpfCheckedTreeNode()
							{
								Text = part,
								Tag = uniqueId
							};
							node.Children.DisplayLeafsLast = true;
							string imageKey = source.GetImageKey(string.Join("\\", parts.Take(i + 1)));
							if (!string.IsNullOrEmpty(imageKey))
							{
								node.Image = TreeImageHelper.GetImage(imageKey);
							}
						}
						currentNode.Children.Add(node);
					}
					// A checked signal or forceExpand opens every node on the path, existing ones
					// included.
					if (isChecked || forceExpand)
					{
						node.StartExpanded = true;
					}

					// A unique tag applies to only the one part that follows it.
					uniqueId = string.Empty;
					currentNode = node;
				}
			}
		}

		/// <summary>
		/// Removes the signal's node, then climbs, removing each parent left empty and stopping at
		/// the first ancestor that still has children; an id not in the tree does nothing.
		/// </summary>
		public void RemoveSourceSignal(string signalId)
		{
			WpfTreeNode node = _sourceModel.Root.Descendants(signalId).FirstOrDefault();
			while (node != null)
			{
				WpfTreeNode parent = node.Parent;
				node.Remove();
				node = parent;
				// Only remove parent nodes that have no children.
				if (node != null && node.Children.Count > 0)
				{
					break;
				}
			}
		}

		bool _simulationRunning;

		/// <summary>
		/// The source tree accepts checks only with a selected sink and no running simulation; the
		/// stored flag also gates signal deletion and the signal menu.
		/// </summary>
		internal void UpdateStatus(bool simulationRunning)
		{
			_simulationRunning = simulationRunning;
			treeViewSources.IsEnabled = SelectedSink != null && !_simulationRunning;
		}

		/// <summary>
		/// Signals without a motion, joint or IO tag, and signals already in the sink, are always
		/// allowed. Otherwise the sink's tagged signals plus the whole queued list must stay below
		/// MaxOnlineSignals. With 10 tagged and 1 queued, 11 &lt; 12 allows the check; with 11
		/// tagged and 1 queued, 12 is refused.
		/// </summary>
		bool IsAllowedToAddSignal(VmSignalNode signalNode)
		{
			DataRecorderSignal onlineSignal = DataRecording.FindSignal(signalNode.Id);

			// We're only interested in IO, MOTION and JOINT signals
			if (!onlineSignal.Info.Tag.Contains(BuiltInOnlineControllerSourceSignals.MotionSignalTag) &&
				!onlineSignal.Info.Tag.Contains(BuiltInOnlineControllerSourceSignals.JointSignalTag) &&
				!onlineSignal.Info.Tag.Contains(BuiltInOnlineControllerSourceSignals.IOSignalTag))
			{
				return true;
			}

			// A signal already in the sink is not being added, so the cap doesn't apply to it.
			if (SelectedSink.Signals.Contains(signalNode.Id))
			{
				return true;
			}

			return SelectedSink.Signals.Count(
				signal => signal.Info.Tag.Contains(BuiltInOnlineControllerSourceSignals.MotionSignalTag) ||
							signal.Info.Tag.Contains(BuiltInOnlineControllerSourceSignals.JointSignalTag) ||
							signal.Info.Tag.Contains(BuiltInOnlineControllerSourceSignals.IOSignalTag)) +
			       _pendingSignals.Count <
			       MaxOnlineSignals;
		}
	}
}
