using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Galvirel.Applications.PowerBlog.PersonalClient.net.powerblog.services.version;
using Xunit;
using static PowerBlog.Tests.Ui;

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
			port = FreePort();
			server = StartServer(port, "2.0.0.0");
		}

		/// <summary>Starts the stand-in saying version is current; its reports go to Reports(port).</summary>
		private static Process StartServer(int port, string version)
		{
			return StandIn("services_server.py", "--port " + port + " --current-version " + version + " --download-url " + DownloadUrl + " --reports \"" + Reports(port) + "\"");
		}

		private static string Reports(int port)
		{
			return Path.Combine(Path.GetTempPath(), "pb-reports-" + port);
		}

		public void Dispose()
		{
			Stop(server);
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

		/// <summary>
		/// Sets a setting of the configuration file's appSettings for this process. A web service
		/// client is made first: till one is, Mono's every read gives a new empty collection.
		/// </summary>
		private static void SetAppSetting(string key, string value)
		{
			new VersionSvc().Dispose();
			NameValueCollection settings = System.Configuration.ConfigurationSettings.AppSettings;
			typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false, null);
			settings[key] = value;
			Assert.Equal(value, System.Configuration.ConfigurationSettings.AppSettings[key]);
		}

		/// <summary>Shows a new main form with the update check on, as App.Main does, answering its message boxes; returns their captions.</summary>
		private static List<string> Start(string serviceUrl, out MainForm form, params DialogResult[] answers)
		{
			SetAppSetting("VersionServiceUrl", serviceUrl);
			MainForm f = null;
			List<string> captions = new List<string>();
			Ui.Run(() =>
			{
				bool autoUpdate = UserConfig.AutoUpdate;
				UserConfig.AutoUpdate = true;
				App.StartupArgs = new string[0];
				Answer(answers.Select(a => Box(a, captions)).ToArray());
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
			});
			form = f;
			return captions;
		}

		[Fact]
		public void J36_UpdateCheckAtStart_CurrentGoesOn_NewerAsksAndYesOpensTheDownloadPageAndCloses()
		{
			string log = ShellStandIn();
			MainForm form;
			// The installed version (the test host's) is at least 2.0.0.0: no prompt, the form loads.
			Assert.Empty(Start("http://127.0.0.1:" + port + "/VersionSvc.asmx", out form));
			Ui.Run(() =>
			{
				Assert.True(form.Visible);
				Assert.NotNull(App.fMainForm.DocList);
				Ui.Close(form);
			});

			// Offline (nothing listens there), the check is skipped and the form loads.
			Assert.Empty(Start("http://127.0.0.1:" + FreePort() + "/VersionSvc.asmx", out form));
			Ui.Run(() =>
			{
				Assert.True(form.Visible);
				Ui.Close(form);
			});

			int newerPort = FreePort();
			Process newer = StartServer(newerPort, "999.0.0.0");
			try
			{
				Assert.Equal(new[] { "Update Available" }, Start("http://127.0.0.1:" + newerPort + "/VersionSvc.asmx", out form, DialogResult.Yes));
				Ui.Run(() =>
				{
					Assert.True(form.IsDisposed);
				});
				Assert.Equal(new[] { DownloadUrl }, ShellUrls(log, 1));
			}
			finally
			{
				Stop(newer);
			}
		}

		[Fact]
		public void J37_CrashReport_YesSendsProductVersionExceptionAndLog_NoSendsNothing()
		{
			SetAppSetting("ErrorReportUrl", "http://127.0.0.1:" + port + "/webmailer.aspx");
			MethodInfo handler = typeof(App).GetMethod("AppUnhandledException", BindingFlags.Static | BindingFlags.NonPublic);
			WithMainForm(main =>
			{
				main.Log("Logged before the crash");
				List<string> captions = new List<string>();
				Answer(Box(DialogResult.Yes, captions), Box(DialogResult.OK, captions));
				handler.Invoke(null, new object[] { main, new UnhandledExceptionEventArgs(new InvalidOperationException("Worker failed"), true) });
				Assert.Equal(new[] { "PowerBlog Error", "PowerBlog Error Report" }, captions);
				string[] reports = Directory.GetFiles(Reports(port));
				Assert.Single(reports);
				string report = File.ReadAllText(reports[0]);
				Assert.Contains("PowerBlog 2.0.0.0", report);	// the program's product name and version
				Assert.Contains("System.InvalidOperationException: Worker failed", report);
				Assert.Contains("Logged before the crash", report);

				captions.Clear();
				Answer(Box(DialogResult.No, captions));
				handler.Invoke(null, new object[] { main, new UnhandledExceptionEventArgs(new InvalidOperationException("Worker failed again"), true) });
				Assert.Single(captions);
				Assert.Single(Directory.GetFiles(Reports(port)));
			});
		}
	}
}
