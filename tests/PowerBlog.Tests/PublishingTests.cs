using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Blogger;
using Xunit;

namespace PowerBlog.Tests
{
	/// <summary>
	/// Publishing rules of the plops, against stubs/blogger_server.py on a free port.
	/// </summary>
	public class PublishingTests : IDisposable
	{
		private readonly Process server;
		private readonly string dataFile;
		private readonly string url;

		public PublishingTests()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			dataFile = Path.Combine(Path.GetTempPath(), "blogger_test_" + port + ".json");
			url = "http://127.0.0.1:" + port + "/";
			string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/blogger_server.py"));
			ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + script + "\" --port " + port + " --user me --password pw --data \"" + dataFile + "\"");
			psi.UseShellExecute = false;
			server = Process.Start(psi);
			for (int i = 0; i < 100; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", port).Close();
					break;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			Globals.LicenseKey = "test-key";
		}

		public void Dispose()
		{
			server.Kill();
			server.WaitForExit();
			File.Delete(dataFile);
		}

		private Plop NewPlop(Blog blog, bool saveLogin)
		{
			Plop plop = blog.CreatePlop("BloggerApi");
			plop.Url = url;
			if (saveLogin)
			{
				plop.LoginId = "me";
				plop.Password.DecodedValue = "pw";
			}
			return plop;
		}

		private static Article Add(Blog blog, string title)
		{
			Article a = blog.CreateArticle();
			a.Title = title;
			a.Body = "<p>" + title + "</p>";
			return a;
		}

		private static Plop.Result Publish(Blog blog, Plop.PublishMode mode)
		{
			Plop.Result result = null;
			Plop.PublishResultsEventHandler h = delegate(object s, Plop.PublishResultsEventArgs e) { result = e.Result; };
			blog.PublishStopped += h;
			blog.Async_Publish(mode).Thread.Join();
			blog.PublishStopped -= h;
			return result;
		}

		/// <summary>The server's post contents, by post id.</summary>
		private Dictionary<string, string> ServerPosts()
		{
			object[] posts = (object[])new XmlRpcClient(url).Call("blogger.getRecentPosts", "k", "1", "me", "pw", 1000);
			return posts.Cast<IDictionary<string, object>>().ToDictionary(p => (string)p["postid"], p => (string)p["content"]);
		}

		[Fact]
		public void NewAndUpdatedPostsNewEditsModifiedLeavesTheRest()
		{
			Blog blog = new Blog();
			NewPlop(blog, true);
			Article kept = Add(blog, "Kept");
			Article edited = Add(blog, "Edited");
			Assert.True(Publish(blog, Plop.PublishMode.NewAndUpdated).PublishSuccess);
			Assert.Equal(2, ServerPosts().Count);

			edited.Title = "Edited again";
			Article fresh = Add(blog, "Fresh");
			Article gone = Add(blog, "Gone");
			gone.Deleted = true;
			Plop.Result r = Publish(blog, Plop.PublishMode.NewAndUpdated);

			Assert.True(r.PublishSuccess, r.Details);
			Dictionary<string, string> posts = ServerPosts();
			Assert.Equal(3, posts.Count);
			Assert.Equal("<title>Edited again</title><p>Edited</p>", posts[edited.PlopReferences[0].Settings["postId"]]);
			Assert.Contains("Fresh", posts[fresh.PlopReferences[0].Settings["postId"]]);
			Assert.Equal(0, gone.PlopReferences.Count);
			Assert.False(edited.Modified);
			Assert.NotEqual("", edited.PublishDate);
		}

		[Fact]
		public void NewOnlySkipsModifiedAndFullResendsAll()
		{
			Blog blog = new Blog();
			NewPlop(blog, true);
			Article a = Add(blog, "First");
			Publish(blog, Plop.PublishMode.NewOnly);
			a.Title = "First changed";
			Add(blog, "Second");

			Publish(blog, Plop.PublishMode.NewOnly);
			Assert.Equal(2, ServerPosts().Count);
			Assert.Contains("<title>First</title>", ServerPosts()[a.PlopReferences[0].Settings["postId"]]);

			Plop.Result full = Publish(blog, Plop.PublishMode.Full);
			Assert.True(full.PublishSuccess, full.Details);
			Assert.Equal(2, ServerPosts().Count);
			Assert.Contains("First changed", ServerPosts()[a.PlopReferences[0].Settings["postId"]]);
		}

		[Fact]
		public void MissingLoginIsRequestedAndUsedForTheRunOnly()
		{
			Blog blog = new Blog();
			Plop plop = NewPlop(blog, false);
			Add(blog, "Needs login");
			string message = null;
			blog.PlopCredentialsRequested += delegate(object s, CredentialsRequestedEventArgs e)
			{
				message = e.Message;
				Assert.Same(plop, e.Plop);
				e.LoginId = "me";
				e.Password = "pw";
			};

			Assert.True(Publish(blog, Plop.PublishMode.NewAndUpdated).PublishSuccess);
			Assert.False(string.IsNullOrEmpty(message));
			Assert.Single(ServerPosts());
			Assert.Equal("", plop.LoginId);
			Assert.Equal("", plop.Password.DecodedValue);
		}

		[Fact]
		public void WrongPasswordIsReportedAndCancelStops()
		{
			Blog blog = new Blog();
			Plop plop = NewPlop(blog, true);
			plop.Password.DecodedValue = "wrong";
			Add(blog, "Refused");

			Plop.Result r = Publish(blog, Plop.PublishMode.NewAndUpdated);
			Assert.False(r.PublishSuccess);
			Assert.Contains("refused", r.Details);

			int asked = 0;
			blog.PlopCredentialsRequested += delegate(object s, CredentialsRequestedEventArgs e)
			{
				asked++;
				Assert.Contains("refused", e.Message);
				e.Cancel = true;
			};
			Assert.False(Publish(blog, Plop.PublishMode.NewAndUpdated).PostSuccess);
			Assert.Equal(1, asked);
			Assert.Empty(ServerPosts());
		}

		[Fact]
		public void ImportBringsOnlyPostsNotHeld()
		{
			Blog source = new Blog();
			NewPlop(source, true);
			Add(source, "One");
			Add(source, "Two");
			Publish(source, Plop.PublishMode.NewAndUpdated);

			Blog blog = new Blog();
			Plop plop = NewPlop(blog, true);
			plop.ImportRecentPosts(10);
			Assert.Equal(2, blog.Articles.Count);
			Article one = blog.Articles.ToArray().Single(a => a.Title == "One");
			Assert.Equal("<p>One</p>", one.Body);
			Assert.False(one.Modified);

			Add(source, "Three");
			Publish(source, Plop.PublishMode.NewAndUpdated);
			blog.Synchronize();
			plop.ImportAllPosts();
			Assert.Equal(3, blog.Articles.Count);
			Assert.False(Publish(blog, Plop.PublishMode.NewAndUpdated).PostSuccess);
		}

		[Fact]
		public void RemoveRemotePostDeletesItOnTheServer()
		{
			Blog blog = new Blog();
			NewPlop(blog, true);
			Article a = Add(blog, "Doomed");
			Add(blog, "Stays");
			Publish(blog, Plop.PublishMode.NewAndUpdated);

			blog.RemoveRemotePost(a, true, true);

			Assert.Single(ServerPosts());
			Assert.Equal(0, a.PlopReferences.Count);
			Assert.True(a.Deleted);
		}
	}
}
