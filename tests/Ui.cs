using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
	// Bedient modale Fenster, die den Test blockieren: ein Timer ruft act für jedes sichtbare Fenster
	// mit dem Typnamen auf, bis act true zurückgibt.
	public class Watch : IDisposable
	{
		public readonly List<string> Messages = new List<string>();
		readonly List<Form> done = new List<Form>();
		readonly Timer timer = new Timer();

		public Watch(string typeName, Func<Form, bool> act)
		{
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
					if (form.GetType().Name == typeName && form.Visible && !done.Contains(form) && act(form))
						done.Add(form);
			};
			timer.Start();
		}

		// Schließt jede MessageBox und merkt sich ihren Text (Monos MessageBoxForm zeichnet ihn selbst).
		public static Watch MessageBoxes()
		{
			Watch watch = null;
			watch = new Watch("MessageBoxForm", box =>
			{
				watch.Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
				box.Close();
				return true;
			});
			return watch;
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}

	// Löst Click und Paint eines Controls aus, wie ein Mausklick und das Neuzeichnen es tun.
	public class Ui : Control
	{
		public static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public static void Click(Control control)
		{
			new Ui().InvokeOnClick(control, EventArgs.Empty);
		}

		public static Bitmap Paint(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
				new Ui().InvokePaint(control, new PaintEventArgs(graphics, control.ClientRectangle));
			return bitmap;
		}
	}
}
