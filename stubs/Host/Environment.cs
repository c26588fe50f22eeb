// Stand-in for the host program's shell: tool and document windows, each shown in a WinForms form,
// the command bar buttons and the ribbon tabs.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
	public static class UIEnvironment
	{
		public static List<Window> Windows { get; } = new List<Window>();

		public static IWin32Window MainWindow { get; set; }

		public static event EventHandler Idle
		{
			add { Application.Idle += value; }
			remove { Application.Idle -= value; }
		}

		public static Dictionary<string, RibbonTab> RibbonTabs { get; } = new Dictionary<string, RibbonTab>
		{
			{ "Simulation", new RibbonTab() }, { "Controller", new RibbonTab() }, { "RAPID", new RibbonTab() }
		};

		public static RibbonTab ActiveRibbonTab { get; set; }
	}

	public class RibbonTab
	{
	}

	/// <summary>
	/// A shell window shows its Control in a form of its own while Visible; once its form is closed
	/// the shell forgets it.
	/// </summary>
	public abstract class Window
	{
		private Form _form;

		public event EventHandler Closed;

		public string Caption { get; set; }
		public Control Control { get; set; }
		public object Tag { get; set; }
		public bool DefaultTabVisibility { get; set; }

		/// <summary>
		/// Does nothing in this stub, and DefaultTabVisibility is never read either, whereas in
		/// RobotStudio these settings decide on which ribbon tabs the window is shown.
		/// </summary>
		public void SetTabVisibility(string tab, bool visible) { }

		public Form Form { get { return _form; } }

		public bool Visible
		{
			get { return _form != null && _form.Visible; }
			set
			{
				if (value && _form == null)
				{
					_form = new Form { Text = Caption, Width = 500, Height = 400 };
					Control.Dock = DockStyle.Fill;
					_form.Controls.Add(Control);
					_form.FormClosed += (s, e) => { _form = null; UIEnvironment.Windows.Remove(this); Closed?.Invoke(this, EventArgs.Empty); };
				}
				if (_form != null)
					_form.Visible = value;
			}
		}
	}

	public class ToolWindow : Window
	{
	}

	public class DocumentWindow : Window
	{
		public static DocumentWindow ActiveDocumentWindow { get; set; }
	}

	public class UpdateCommandUIEventArgs : EventArgs
	{
		public bool Enabled { get; set; }
		public bool Visible { get; set; }
	}

	public class CommandBarControl
	{
		private static readonly Dictionary<string, CommandBarControl> _controls = new Dictionary<string, CommandBarControl>();

		public event EventHandler<UpdateCommandUIEventArgs> UpdateCommandUI;

		public string Caption { get; set; }

		public static CommandBarControl FromID(string id)
		{
			CommandBarControl control;
			if (!_controls.TryGetValue(id, out control))
			{
				control = new CommandBarButton { Caption = id };
				_controls.Add(id, control);
			}
			return control;
		}

		internal void RaiseUpdateCommandUI(UpdateCommandUIEventArgs e)
		{
			UpdateCommandUI?.Invoke(this, e);
		}
	}

	/// <summary>
	/// A command that the host handles through ExecuteCommand.
	/// </summary>
	public class CommandBarButton : CommandBarControl
	{
		public event EventHandler ExecuteCommand;

		public void Execute()
		{
			ExecuteCommand?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace ABBInternal.EnvironmentAPI
{
	using ABB.Robotics.RobotStudio.Environment;

	public static class EventDispatcher
	{
		public static void RaiseUpdateUI(CommandBarControl control, out bool enabled, out bool visible)
		{
			var e = new UpdateCommandUIEventArgs { Enabled = true, Visible = true };
			control.RaiseUpdateCommandUI(e);
			enabled = e.Enabled;
			visible = e.Visible;
		}
	}
}
