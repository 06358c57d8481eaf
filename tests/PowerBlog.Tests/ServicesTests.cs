using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Galvirel.Applications.PowerBlog.PersonalClient.net.powerblog.services.version;
using Xunit;

namespace PowerBlog.Tests
{
	/// <summary>
	/// J36: the program's version service client against stubs/services_server.py.
	/// J37 (crash report) is not tested here: App.AppUnhandledException is private and asks
	/// with a modal MessageBox before it sends anything.
	/// </summary>
	public class ServicesTests : IDisposable
	{
		private const string DownloadUrl = "http://127.0.0.1:8000/download.html";
		private readonly Process server;
		private readonly int port;

		public ServicesTests()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();

			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs", "services_server.py")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));

			ProcessStartInfo psi = new ProcessStartInfo("python3",
				"\"" + Path.Combine(dir, "stubs", "services_server.py") + "\" --port " + port +
				" --current-version 2.0.0.0 --download-url " + DownloadUrl +
				" --reports \"" + Path.Combine(Path.GetTempPath(), "pb-reports-" + port) + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			server = Process.Start(psi);
			server.StandardOutput.ReadLine();	// "services stand-in on ..." once it listens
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
	}
}
