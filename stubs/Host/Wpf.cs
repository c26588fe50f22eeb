// Stand-in for the host program's WPF support: the tree model and tree view, tree images, printable
// windows, data grid helpers and the visual tree helper.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RobotStudio.API.Internal;

namespace ABB.Robotics.RobotStudio.UI
{
	public class PropertyChangingCancelEventArgs : PropertyChangingEventArgs
	{
		public PropertyChangingCancelEventArgs(string propertyName)
			: base(propertyName)
		{
		}

		public bool Cancel { get; set; }
	}

	public class WpfTreeNodeCollection : ObservableCollection<WpfTreeNode>
	{
		private readonly WpfTreeNode _owner;

		internal WpfTreeNodeCollection(WpfTreeNode owner)
		{
			_owner = owner;
		}

		public bool DisplayLeafsLast { get; set; }

		/// <summary>
		/// Removes the node passed in, or else the child whose Tag equals tag.
		/// </summary>
		public void Remove(object tag)
		{
			var node = tag as WpfTreeNode ?? this.FirstOrDefault(n => Equals(n.Tag, tag));
			if (node != null)
				base.Remove(node);
		}

		protected override void InsertItem(int index, WpfTreeNode item)
		{
			item.Parent = _owner;
			base.InsertItem(index, item);
			var checkedItem = item as WpfCheckedTreeNode;
			if (checkedItem != null)
				checkedItem.UpdateParentState();
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
		}
	}

	/// <summary>
	/// A node reports its property changes to the model of the tree it is in.
	/// </summary>
	public class WpfTreeNode : INotifyPropertyChanged
	{
		private WpfTreeModel _model;
		private string _text;
		private ImageSource _image;
		private object _toolTip;
		private bool _isSelected;

		public WpfTreeNode()
		{
			Children = new WpfTreeNodeCollection(this);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public WpfTreeNodeCollection Children { get; private set; }
		public WpfTreeNode Parent { get; internal set; }
		public object Tag { get; set; }
		public bool StartExpanded { get; set; }

		public string Text { get { return _text; } set { _text = value; RaisePropertyChanged("Text"); } }
		public ImageSource Image { get { return _image; } set { _image = value; RaisePropertyChanged("Image"); } }
		public object ToolTip { get { return _toolTip; } set { _toolTip = value; RaisePropertyChanged("ToolTip"); } }

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected == value)
					return;
				_isSelected = value;
				RaisePropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// Shown when the model has no filter, the filter takes the node, or it takes a descendant.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				var filter = Model == null ? null : Model.Filter;
				return filter == null || filter(this) || Children.Any(c => c.IsVisible);
			}
		}

		internal WpfTreeModel Model
		{
			get { return Parent != null ? Parent.Model : _model; }
			set { _model = value; }
		}

		public void Remove()
		{
			if (Parent != null)
				Parent.Children.Remove(this);
		}

		public IEnumerable<WpfTreeNode> Descendants()
		{
			return Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
		}

		public IEnumerable<WpfTreeNode> Descendants(object tag)
		{
			return Descendants().Where(n => Equals(n.Tag, tag));
		}

		public IEnumerable<T> Descendants<T>()
		{
			return Descendants().OfType<T>();
		}

		public IEnumerable<WpfTreeNode> Ancestors(bool includeSelf)
		{
			for (var node = includeSelf ? this : Parent; node != null; node = node.Parent)
				yield return node;
		}

		internal void RaisePropertyChanged(string name)
		{
			var e = new PropertyChangedEventArgs(name);
			PropertyChanged?.Invoke(this, e);
			if (Model != null)
				Model.RaiseNodePropertyChanged(this, e);
		}
	}

	/// <summary>
	/// A node with a check box. Checking a node checks its children; a parent shows checked,
	/// unchecked, or null when its children differ. The model may cancel a change.
	/// </summary>
	public class WpfCheckedTreeNode : WpfTreeNode
	{
		private bool? _isChecked = false;

		public bool? IsChecked
		{
			get { return _isChecked; }
			set { SetCheckState(value, true, true); }
		}

		public void SetCheckState(bool? value, bool updateChildren, bool updateParent)
		{
			if (_isChecked == value)
				return;
			var changing = new PropertyChangingCancelEventArgs("IsChecked");
			if (Model != null)
				Model.RaiseNodePropertyChanging(this, changing);
			if (changing.Cancel)
			{
				RaisePropertyChanged("IsChecked");
				return;
			}
			_isChecked = value;
			RaisePropertyChanged("IsChecked");
			if (updateChildren && value.HasValue)
			{
				foreach (var child in Children.OfType<WpfCheckedTreeNode>())
					child.SetCheckState(value, true, false);
			}
			if (updateParent)
				UpdateParentState();
		}

		/// <summary>
		/// The parent's state follows its children: also when a child is added.
		/// </summary>
		internal void UpdateParentState()
		{
			var parent = Parent as WpfCheckedTreeNode;
			if (parent != null)
			{
				var states = parent.Children.OfType<WpfCheckedTreeNode>().Select(c => c.IsChecked).Distinct().ToList();
				parent.SetCheckState(states.Count == 1 ? states[0] : null, false, true);
			}
		}
	}

	public class WpfTreeModel
	{
		private Predicate<WpfTreeNode> _filter;

		public WpfTreeModel()
		{
			Root = new WpfTreeNode { Model = this };
		}

		public event PropertyChangingEventHandler NodePropertyChanging;
		public event PropertyChangedEventHandler NodePropertyChanged;
		public event Action<Point> ShowContextMenu;

		public WpfTreeNode Root { get; private set; }

		public IEnumerable<WpfTreeNode> SelectedNodes
		{
			get { return Root.Descendants().Where(n => n.IsSelected); }
		}

		public Predicate<WpfTreeNode> Filter
		{
			get { return _filter; }
			set
			{
				_filter = value;
				foreach (var node in Root.Descendants())
					node.RaisePropertyChanged("IsVisible");
			}
		}

		internal void RaiseNodePropertyChanging(WpfTreeNode node, PropertyChangingEventArgs e)
		{
			NodePropertyChanging?.Invoke(node, e);
		}

		internal void RaiseNodePropertyChanged(WpfTreeNode node, PropertyChangedEventArgs e)
		{
			NodePropertyChanged?.Invoke(node, e);
		}

		internal void RaiseShowContextMenu(Point point)
		{
			ShowContextMenu?.Invoke(point);
		}
	}

	/// <summary>
	/// Shows a WpfTreeModel: image and text per node, with a check box on checked nodes.
	/// </summary>
	public class WpfTreeView : TreeView
	{
		private WpfTreeModel _treeModel;

		public WpfTreeView()
		{
			Resources.Add(new DataTemplateKey(typeof(WpfTreeNode)), CreateTemplate(typeof(WpfTreeNode), false));
			Resources.Add(new DataTemplateKey(typeof(WpfCheckedTreeNode)), CreateTemplate(typeof(WpfCheckedTreeNode), true));
			var style = new Style(typeof(TreeViewItem));
			style.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
			style.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding("StartExpanded") { Mode = BindingMode.OneTime }));
			style.Setters.Add(new Setter(VisibilityProperty, new Binding("IsVisible") { Converter = new BooleanToVisibilityConverter() }));
			ItemContainerStyle = style;
			PreviewMouseRightButtonUp += (s, e) => { if (_treeModel != null) _treeModel.RaiseShowContextMenu(e.GetPosition(this)); };
		}

		public bool GridMode { get; set; }

		public WpfTreeModel TreeModel
		{
			get { return _treeModel; }
			set
			{
				_treeModel = value;
				ItemsSource = value == null ? null : value.Root.Children;
			}
		}

		private static HierarchicalDataTemplate CreateTemplate(Type type, bool checkBox)
		{
			var panel = new FrameworkElementFactory(typeof(StackPanel));
			panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			panel.SetBinding(ToolTipProperty, new Binding("ToolTip"));
			if (checkBox)
			{
				var check = new FrameworkElementFactory(typeof(CheckBox));
				check.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsChecked") { Mode = BindingMode.TwoWay });
				panel.AppendChild(check);
			}
			var image = new FrameworkElementFactory(typeof(Image));
			image.SetBinding(Image.SourceProperty, new Binding("Image"));
			panel.AppendChild(image);
			var text = new FrameworkElementFactory(typeof(TextBlock));
			text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
			panel.AppendChild(text);
			return new HierarchicalDataTemplate(type) { ItemsSource = new Binding("Children"), VisualTree = panel };
		}
	}
}

namespace ABBInternal.GUISupport
{
	public enum TreeImageOverlay
	{
		None,
		Normal,
		Gray,
		Tick
	}

	/// <summary>
	/// Tree images are blank placeholders.
	/// </summary>
	public static class TreeImageHelper
	{
		public static ImageSource GetImage(string key, TreeImageOverlay overlay = TreeImageOverlay.None)
		{
			return BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
		}
	}

	public interface IWpfPrintableWindow
	{
		FixedDocument GetPrintDocument(double width, double height);
	}

	public static class WpfDataGridUtils
	{
		/// <summary>
		/// Selects and focuses the clicked cell at once, so one click starts editing it.
		/// </summary>
		public static void DataGridSingleClickToSelectHandler(object sender, MouseButtonEventArgs e)
		{
			var cell = sender as DataGridCell;
			if (cell == null || cell.IsEditing || cell.IsReadOnly)
				return;
			if (!cell.IsFocused)
				cell.Focus();
			var row = cell.FindVisualParent<DataGridRow>();
			if (row != null && !row.IsSelected)
				row.IsSelected = true;
		}
	}
}

namespace RobotStudio.API.Internal
{
	public static class VisualTreeExtensions
	{
		public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
		{
			for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
			{
				if (parent is T)
					return (T)parent;
			}
			return null;
		}
	}
}
