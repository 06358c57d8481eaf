using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;

// Windows Forms objects belong to the thread that made them, so the tests share one UI thread
// and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerBlog.Tests
{
	/// <summary>Runs test code on the one UI thread and helps tests reach the form's parts.</summary>
	public static class Ui
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

		static Ui()
		{
			// The program's user folder (powerblog.config, cached feeds) lies under the XDG config folder:
			// the tests get their own, so they leave the user's remembered blogs alone.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "powerblog-tests-" + Guid.NewGuid().ToString("N")));
			Thread t = new Thread(() =>
			{
				while (true)
				{
					Action a;
					if (queue.TryTake(out a, 10)) a();
					Application.DoEvents();
				}
			});
			t.IsBackground = true;
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
		}

		/// <summary>Runs the action on the UI thread and rethrows what it throws.</summary>
		public static void Run(Action action)
		{
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			queue.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
			if (!done.Wait(TimeSpan.FromMinutes(2))) throw new TimeoutException("UI thread hung");
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Processes window messages for a while (inside Run).</summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(5); }
		}

		static MainForm current;

		/// <summary>Starts the main form as App.Main does, without the update check, with these arguments; a form a test left open goes first.</summary>
		public static MainForm StartMainForm(params string[] args)
		{
			if (current != null) current.Dispose();
			bool autoUpdate = UserConfig.AutoUpdate;
			UserConfig.AutoUpdate = false;
			Globals.LicenseKey = App.AppKey;
			Globals.AppUserPath = App.UserDir;
			App.StartupArgs = args;
			MainForm form = new MainForm();
			App.fMainForm = current = form;
			try
			{
				form.Show();
				Pump(200);
			}
			finally
			{
				UserConfig.AutoUpdate = autoUpdate;
			}
			return form;
		}

		/// <summary>Closes the form as the user would, answering no prompts.</summary>
		public static void Close(MainForm form)
		{
			form.Close();
			Pump(100);
			form.Dispose();
		}

		public static T Get<T>(object target, string name)
		{
			Type t = target.GetType();
			while (t != null)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null) return (T)f.GetValue(target);
				PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (p != null) return (T)p.GetValue(target, null);
				t = t.BaseType;
			}
			throw new MissingMemberException(target.GetType().Name, name);
		}

		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}
	}
}
