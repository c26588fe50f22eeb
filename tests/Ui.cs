using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives WinForms controls as a user would: protected event raisers, and modal dialogs answered by
/// a timer while they are shown.
/// </summary>
static class Ui
{
	public static void Raise(object control, string method, EventArgs e)
	{
		control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
	}

	/// <summary>
	/// The next modal form that opens is passed to answer, until the returned timer is stopped.
	/// </summary>
	public static Timer OnDialog(Action<Form> answer)
	{
		var open = Application.OpenForms.Cast<Form>().ToList();
		var timer = new Timer { Interval = 50 };
		timer.Tick += (s, e) =>
		{
			var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !open.Contains(f) && f.Visible);
			if (dialog == null)
				return;
			timer.Stop();
			answer(dialog);
		};
		timer.Start();
		return timer;
	}

	public static void Click(Form dialog, string text)
	{
		dialog.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>()))
			.OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
	}
}
