using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TubePreview;
using VirtestApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Starts MainForm as Main does, with the shipped config.xml in the program's folder
	/// (Application.StartupPath, the test host's folder here), and reaches its parts by name.
	/// </summary>
	public class Program : IDisposable
	{
		protected static readonly string Config = Path.Combine(Application.StartupPath, "config.xml");
		static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
		readonly string backup = Path.GetTempFileName();
		readonly bool hadConfig = File.Exists(Config);

		public Program()
		{
			if (hadConfig) File.Copy(Config, backup, true);
			File.Copy(Shipped, Config, true);
		}

		public void Dispose()
		{
			if (hadConfig) File.Copy(backup, Config, true);
			else File.Delete(Config);
			File.Delete(backup);
		}

		protected static MainForm Start()
		{
			MainForm form = new MainForm();
			form.Show();
			Assert.True(Pump(() => Tube(form).PreviewState == PreviewStates.Running));
			return form;
		}

		protected static void Close(MainForm form)
		{
			form.Close();
			form.Dispose();
			Application.DoEvents();
		}

		protected static TubePreviewCtl Tube(Form form)
		{
			return Get<TubePreviewCtl>(form, "tubePreviewCtl");
		}

		protected static T Get<T>(object owner, string field)
		{
			return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		protected static object Call(object owner, string method, params object[] args)
		{
			return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
		}

		/// <summary>Runs the message loop until the condition holds or the time is up.</summary>
		protected static bool Pump(Func<bool> until, int milliseconds = 8000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				if (until()) return true;
				Thread.Sleep(10);
			}
			return until();
		}

		/// <summary>Waits until the control has shown this many new frames.</summary>
		protected static Bitmap NextFrame(TubePreviewCtl tube, int frames = 3)
		{
			Image shown = tube.Image;
			for (int i = 0; i < frames; i++)
			{
				Assert.True(Pump(() => tube.Image != null && tube.Image != shown));
				shown = tube.Image;
			}
			return new Bitmap(shown);
		}

		/// <summary>Mean grey of a shown frame over a rectangle.</summary>
		protected static double Mean(Bitmap bm, Rectangle r)
		{
			double sum = 0;
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++)
					sum += bm.GetPixel(x, y).G;
			return sum / (r.Width * r.Height);
		}
	}
}
