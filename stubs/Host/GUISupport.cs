// Stand-in for the host program's WinForms support library: message boxes, the save file dialog
// with extra controls, images, dialog pages and the application settings.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ABBInternal.GUISupport
{
	public static class Images
	{
		public static Image SaveAs { get { return new Bitmap(16, 16); } }
	}

	public enum MessageBoxExButtons
	{
		YesNo
	}

	public enum MessageBoxExResult
	{
		Yes,
		No
	}

	public static class MessageBoxEx
	{
		public static MessageBoxExResult Show(IWin32Window owner, string text, string caption, MessageBoxExButtons buttons, Icon icon)
		{
			return MessageBox.Show(owner, text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes
				? MessageBoxExResult.Yes : MessageBoxExResult.No;
		}
	}

	public static class ShellTaskDialog
	{
		public static void ShowErrorMessage(string text)
		{
			MessageBox.Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	public abstract class DialogControl
	{
		internal abstract Control CreateControl();
	}

	public class DialogCheckBox : DialogControl
	{
		private readonly string _text;

		public DialogCheckBox(string text, bool isChecked)
		{
			_text = text;
			Checked = isChecked;
		}

		public bool Checked { get; set; }

		internal override Control CreateControl()
		{
			var box = new CheckBox { Text = _text, Checked = Checked, AutoSize = true };
			box.CheckedChanged += (s, e) => Checked = box.Checked;
			return box;
		}
	}

	/// <summary>
	/// Save dialog: a folder taken from the places or typed, a file name, the file type filter and
	/// the added controls. A name without extension gets the chosen filter's.
	/// </summary>
	public class ShellSaveFileDialog
	{
		private readonly List<string> _places = new List<string>();
		private readonly List<DialogControl> _controls = new List<DialogControl>();
		private string[] _filter = new string[0];

		public string DefaultExt { get; set; }
		public string InitialDirectory { get; set; }
		public string DefaultFileName { get; set; }
		public string FileName { get; set; }

		public void SetFilter(string filter)
		{
			_filter = filter.Split('|');
		}

		public void AddPlaces(params string[] places)
		{
			_places.AddRange(places.Where(p => !string.IsNullOrEmpty(p)));
		}

		public void AddControls(DialogControl[] controls)
		{
			_controls.AddRange(controls);
		}

		public DialogResult ShowDialog(IWin32Window owner)
		{
			var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
			var folder = new ComboBox { Width = 360, Text = InitialDirectory ?? _places.FirstOrDefault() ?? "" };
			folder.Items.AddRange(_places.ToArray());
			var name = new TextBox { Width = 360, Text = DefaultFileName + "." + DefaultExt };
			var types = new ComboBox { Width = 360, DropDownStyle = ComboBoxStyle.DropDownList };
			for (int i = 0; i + 1 < _filter.Length; i += 2)
				types.Items.Add(_filter[i]);
			if (types.Items.Count > 0)
				types.SelectedIndex = 0;
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			panel.Controls.AddRange(new Control[] { folder, name, types });
			panel.Controls.AddRange(_controls.Select(c => c.CreateControl()).ToArray());
			panel.Controls.AddRange(new Control[] { ok, cancel });
			using (var form = new Form { Text = "Save As", Width = 400, Height = 320, AcceptButton = ok, CancelButton = cancel })
			{
				form.Controls.Add(panel);
				DialogResult result = form.ShowDialog(owner);
				string file = name.Text;
				if (!Path.HasExtension(file) && types.SelectedIndex >= 0)
					file += Path.GetExtension(_filter[types.SelectedIndex * 2 + 1]);
				FileName = Path.Combine(folder.Text, file);
				return result;
			}
		}
	}

	public enum FolderType
	{
		CommonDocuments
	}

	/// <summary>
	/// Settings: DataDirectory, the folder that holds the host's data files (SIGNALRECORDER_DATADIR, by
	/// default the program's folder), and the last used path per key, kept while the program runs.
	/// </summary>
	public static class AppConfiguration
	{
		private static readonly Dictionary<string, string> _lastUsedPaths = new Dictionary<string, string>();

		public static string DataDirectory { get; set; } =
			Environment.GetEnvironmentVariable("SIGNALRECORDER_DATADIR") ?? AppDomain.CurrentDomain.BaseDirectory;

		public static string UserProjectDirectory
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
		}

		public static string GetDocumentFolder(FolderType folderType, bool create)
		{
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
			if (create && folder != "")
				Directory.CreateDirectory(folder);
			return folder;
		}

		public static string GetLastUsedPath(string key, string defaultPath)
		{
			string path;
			return _lastUsedPaths.TryGetValue(key, out path) ? path : defaultPath;
		}

		public static void SetLastUsedPath(string key, string path)
		{
			_lastUsedPaths[key] = path;
		}
	}

	public interface IDialogPage
	{
		string Caption { get; }
		Bitmap Icon { get; }
		bool CanApply { get; }
		bool Apply();
		event EventHandler Activated;
		event EventHandler CanApplyChanged;
	}
}
