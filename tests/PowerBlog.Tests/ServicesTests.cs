using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Galvirel.Applications.PowerBlog.PersonalClient.net.powerblog.services.version;
using Xunit;

namespace PowerBlog.Tests
{
	/// <summary>
	/// J36: the program's version service client and the update check at start against
	/// stubs/services_server.py; J37: the crash report sent to it.
	/// </summary>
	public class ServicesTests : IDisposable
	{
		private const string DownloadUrl = "http://127.0.0.1:8000/download.html";
		private readonly Process server;
		private readonly int port;

		public ServicesTests()
		{
			port = WebJobsTests.FreePort();
			server = StartServer(port, "2.0.0.0");
		}

		/// <summary>Starts the stand-in saying version is current; its reports go to Reports(port).</summary>
		private static Process StartServer(int port, string version)
		{
			ProcessStartInfo psi = new ProcessStartInfo("python3",
				"\"" + Path.Combine(WebJobsTests.RepoDir(), "stubs", "services_server.py") + "\" --port " + port +
				" --current-version " + version + " --download-url " + DownloadUrl +
				" --reports \"" + Reports(port) + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			Process p = Process.Start(psi);
			p.StandardOutput.ReadLine();	// "services stand-in on ..." once it listens
			return p;
		}

		private static string Reports(int port)
		{
			return Path.Combine(Path.GetTempPath(), "pb-reports-" + port);
		}

		public void Dispose()
		{
			server.Kill();
			server.WaitForExit();
		}

		private VersionSvc Client()
		{
			VersionSvc vs = new VersionSvc();
			vs.Url = "http://127.0.0.1:" + port + "/VersionSvc.asmx";
			return vs;
		}

		[Fact]
		public void InstalledVersionIsCurrent()
		{
			Assert.True(Client().isCurrentVersion("YOUR-PRODUCT-KEY", "YOUR-CLIENT-SOFTWARE-ID", "2.0.0.0"));
		}

		[Fact]
		public void NewerVersionGivesVersionAndDownloadUrl()
		{
			VersionSvc vs = Client();
			Assert.False(vs.isCurrentVersion("YOUR-PRODUCT-KEY", "YOUR-CLIENT-SOFTWARE-ID", "1.0.0"));
			Assert.Equal(new Version(2, 0, 0, 0), new Version(vs.getCurrentVersion("YOUR-PRODUCT-KEY", "YOUR-CLIENT-SOFTWARE-ID")));
			Assert.Equal(DownloadUrl, vs.getCurrentDownloadURL("YOUR-PRODUCT-KEY", "YOUR-CLIENT-SOFTWARE-ID"));
		}

		/// <summary>Shows a new main form with the update check on, as App.Main does; returns the message boxes' captions.</summary>
		private static List<string> Start(string serviceUrl, out MainForm form, params DialogResult[] answers)
		{
			WebJobsTests.SetAppSetting("VersionServiceUrl", serviceUrl);
			MainForm f = null;
			List<string> captions = null;
			Ui.Run(() =>
			{
				bool autoUpdate = UserConfig.AutoUpdate;
				UserConfig.AutoUpdate = true;
				App.StartupArgs = new string[0];
				using (WebJobsTests.MessageBoxAnswers boxes = new WebJobsTests.MessageBoxAnswers(answers))
				{
					try
					{
						f = App.fMainForm = new MainForm();
						// A form that closes itself in Load ends Application.Run; a bare Show then throws.
						try { f.Show(); } catch (ObjectDisposedException) when (f.IsDisposed) { }
						Ui.Pump(500);
					}
					finally
					{
						UserConfig.AutoUpdate = autoUpdate;
					}
					captions = boxes.Captions;
				}
			});
			form = f;
			return captions;
		}

		[Fact]
		public void J36_UpdateCheckAtStart_CurrentGoesOn_NewerAsksAndYesOpensTheDownloadPageAndCloses()
		{
			string log = WebJobsTests.ShellStandIn();
			MainForm form;
			// The installed version (the test host's) is at least 2.0.0.0: no prompt, the form loads.
			Assert.Empty(Start("http://127.0.0.1:" + port + "/VersionSvc.asmx", out form));
			Ui.Run(() =>
			{
				Assert.True(form.Visible);
				Assert.NotNull(App.fMainForm.DocList);
				Ui.Close(form);
			});

			int newerPort = WebJobsTests.FreePort();
			Process newer = StartServer(newerPort, "999.0.0.0");
			try
			{
				Assert.Equal(new[] { "Update Available" }, Start("http://127.0.0.1:" + newerPort + "/VersionSvc.asmx", out form, DialogResult.Yes));
				Ui.Run(() =>
				{
					Assert.True(form.IsDisposed);
				});
				Assert.Equal(new[] { DownloadUrl }, WebJobsTests.ShellUrls(log, 1));
			}
			finally
			{
				newer.Kill();
				newer.WaitForExit();
			}
		}

		[Fact]
		public void J37_CrashReport_YesSendsProductVersionExceptionAndLog_NoSendsNothing()
		{
			WebJobsTests.SetAppSetting("ErrorReportUrl", "http://127.0.0.1:" + port + "/webmailer.aspx");
			MethodInfo handler = typeof(App).GetMethod("AppUnhandledException", BindingFlags.Static | BindingFlags.NonPublic);
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					main.Log("Logged before the crash");
					using (var boxes = new WebJobsTests.MessageBoxAnswers(DialogResult.Yes, DialogResult.OK))
					{
						handler.Invoke(null, new object[] { main, new UnhandledExceptionEventArgs(new InvalidOperationException("Worker failed"), true) });
						Assert.Equal(new[] { "PowerBlog Error", "PowerBlog Error Report" }, boxes.Captions);
					}
					string[] reports = Directory.GetFiles(Reports(port));
					Assert.Single(reports);
					string report = File.ReadAllText(reports[0]);
					Assert.Contains("PowerBlog 2.0.0.0", report);	// the program's product name and version
					Assert.Contains("System.InvalidOperationException: Worker failed", report);
					Assert.Contains("Logged before the crash", report);

					using (var boxes = new WebJobsTests.MessageBoxAnswers(DialogResult.No))
					{
						handler.Invoke(null, new object[] { main, new UnhandledExceptionEventArgs(new InvalidOperationException("Worker failed again"), true) });
						Assert.Single(boxes.Captions);
					}
					Assert.Single(Directory.GetFiles(Reports(port)));
				}
				finally
				{
					Ui.Close(main);
				}
			});
		}
	}
}
