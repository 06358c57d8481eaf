using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.Controls;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;
using static PowerBlog.Tests.Ui;

namespace PowerBlog.Tests
{
	/// <summary>
	/// RSS and newsgroup subscriptions (J29-J32): a feed served over HTTP on 127.0.0.1 and a small
	/// NNTP exchange played by the test on 127.0.0.1.
	/// </summary>
	public class SubscriptionTests
	{
		/// <summary>
		/// The feed pieces are joined per test; items differ by guid, and ItemThree has no link or
		/// date.
		/// </summary>
		private const string FeedStart = "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Test Feed</title>"
			+ "<link>http://example.test/</link><description>Feed for tests</description>";
		private const string ItemOne = "<item><title>One</title><link>http://example.test/1</link><description>&lt;b&gt;first&lt;/b&gt;</description>"
			+ "<pubDate>Mon, 01 Sep 2025 10:00:00 GMT</pubDate><author>ann@example.test</author><guid>g1</guid></item>";
		private const string ItemTwo = "<item><title>Two</title><link>http://example.test/2</link><description>second</description>"
			+ "<pubDate>Tue, 02 Sep 2025 10:00:00 GMT</pubDate><guid>g2</guid></item>";
		private const string ItemThree = "<item><title>Three</title><description>third</description><guid>g3</guid></item>";
		/// <summary>
		/// NewsOne's body has a line starting with two dots, as NNTP sends it, so the reader must
		/// drop one dot.
		/// </summary>
		private const string NewsOne = "From: Ann <ann@example.test>\r\nSubject: Hello\r\nDate: Mon, 01 Sep 2025 10:00:00 -0000 (UTC)\r\n"
			+ "Message-ID: <1@test>\r\n\r\nLine one\r\n..dotted line";
		private const string NewsTwo = "From: Bob <bob@example.test>\r\nSubject: Re: Hello\r\nMessage-ID: <2@test>\r\n\r\nReply";

		/// <summary>Plays a news server holding the given articles (numbered from 1) for one connection.</summary>
		private static Thread PlayNntp(TcpListener server, params string[] articles)
		{
			// Accepts one connection and answers MODE READER, GROUP test.group with count, first
			// and last numbers, and ARTICLE n with the text followed by the lone dot that ends it;
			// anything else, other groups included, gets 500. It stops on QUIT or when the client
			// closes.
			Thread t = new Thread(delegate()
			{
				using (TcpClient c = server.AcceptTcpClient())
				{
					StreamReader r = new StreamReader(c.GetStream());
					StreamWriter w = new StreamWriter(c.GetStream());
					w.NewLine = "\r\n";
					w.AutoFlush = true;
					w.WriteLine("200 test server ready");
					string line;
					while ((line = r.ReadLine()) != null && line != "QUIT")
					{
						if (line == "MODE READER") w.WriteLine("200 reader");
						else if (line == "GROUP test.group") w.WriteLine("211 " + articles.Length + " 1 " + articles.Length + " test.group");
						else if (line.StartsWith("ARTICLE "))
						{
							// 8 is the length of "ARTICLE "; article numbers start at 1.
							int n = int.Parse(line.Substring(8));
							// The article text is written as given, so its lines must already be
							// dot-stuffed.
							w.WriteLine("220 " + n + " <" + n + "@test> article\r\n" + articles[n - 1] + "\r\n.");
						}
						else w.WriteLine("500 what?");
					}
					w.WriteLine("205 bye");
				}
			});
			// Background, so a thread still waiting to accept cannot keep the process running.
			t.IsBackground = true;
			t.Start();
			return t;
		}

		/// <summary>The blog of the document tab in front.</summary>
		private static Blog ShownBlog(MainForm main)
		{
			// The front tab of DocList holds a BlogBrowser, whose Blog is returned.
			return ((BlogBrowser)Ui.Get<Crownwood.Magic.Controls.TabControl>(main, "DocList").SelectedTab.Control).Blog;
		}

		/// <summary>Selects the subscription's node in a tree and runs a context menu handler on it.</summary>
		private static void OnNode(MainForm main, string tree, Blog blog, string handler)
		{
			TreeView t = Ui.Get<TreeView>(main, tree);
			// First throws if no top node carries the blog's id.
			t.SelectedNode = t.Nodes.Cast<TreeNode>().First(n => (string)n.Tag == blog.Id);
			Ui.Call(main, handler, t, EventArgs.Empty);
		}

		private static bool HasNode(MainForm main, string tree, Blog blog)
		{
			// Tag and text must both match, so a node left with an old name counts as missing.
			return Ui.Get<TreeView>(main, tree).Nodes.Cast<TreeNode>().Any(n => (string)n.Tag == blog.Id && n.Text == blog.Name);
		}

		[Fact]
		public void J29_AddFeedFromRssTab_ItemsInATab_KeptInRssFolder_ComesBackAfterRestart()
		{
			string feed = FeedStart + ItemOne + "</channel></rss>";
			// The lambda captures the feed variable, so reassigning it changes what later requests
			// get, for any path.
			WebServer http = new WebServer(path => feed);
			string url = http.Root;
			string file = null;
			try
			{
				WithMainForm(main =>
				{
					int before = main.RssBlogs.Count;
					// Answers for the URL prompt and the configuration window, used by the add
					// button's handler.
					Answer(EnterUrl(url + "feed.xml"), Config());
					Ui.Call(main, "ViewDescAddButton3_Click", null, EventArgs.Empty);
					Assert.Equal(before + 1, main.RssBlogs.Count);
					Blog blog = main.RssBlogs[before];
					Assert.Same(blog, ShownBlog(main));
					Assert.True(HasNode(main, "RssTree", blog));
					Assert.Equal("Test Feed", blog.Name);
					Assert.Equal(url + "feed.xml", blog.Plops[0].Url);
					Assert.Equal(1, blog.Articles.Count);
					Assert.Equal("<b>first</b>", blog.Articles[0].Body);
					Assert.Equal("http://example.test/1", blog.Articles[0].Url);
					// The pubDate is compared in UTC, so the local time zone does not matter.
					Assert.Equal(new DateTime(2025, 9, 1, 10, 0, 0), Galvirel.MiscUtil.ParseDateTime(blog.Articles[0].CreateDate).ToUniversalTime());
					// The subscription is saved as its id plus ".blog" in the Rss folder under
					// UserDir.
					file = Path.Combine(App.UserDir, "Rss", blog.Id + ".blog");
					Assert.True(File.Exists(file));

					// A page that is no feed is reported and adds nothing.
					feed = "<html><body>Not a feed</body></html>";
					List<string> shown = new List<string>();
					// The Box answer records the caption shown, which must be "Error".
					Answer(EnterUrl(url + "page.html"), Box(DialogResult.OK, shown));
					Ui.Call(main, "ViewDescAddButton3_Click", null, EventArgs.Empty);
					Assert.Equal("Error", shown[0]);
					Assert.Equal(before + 1, main.RssBlogs.Count);
					Ui.Close(main);

					main = Ui.StartMainForm();
					Blog back = main.RssBlogs.Cast<Blog>().Single(b => b.Id == blog.Id);
					Assert.Equal("One", back.Articles[0].Title);
					Assert.True(HasNode(main, "RssTree", back));
					main.RssBlogs.Remove(back);
				});
			}
			finally
			{
				http.Dispose();
				if (file != null) File.Delete(file);
			}
		}

		[Fact]
		public void J30_FeedViewSynchronizeByMenuAndTimer_Remove()
		{
			string feed = FeedStart + ItemOne + "</channel></rss>";
			// Starting set, the server answers at once; Reset later holds every request until Set.
			ManualResetEventSlim served = new ManualResetEventSlim(true);
			WebServer http = new WebServer(path => { served.Wait(); return feed; });
			string url = http.Root;
			try
			{
				WithMainForm(main =>
				{
					Blog blog = main.OpenRssBlog(url + "feed.xml", false, false);
					Blog other = main.OpenRssBlog(url + "other.xml", false, false);
					OnNode(main, "RssTree", blog, "RssContextMenu_View_Click");
					Assert.Same(blog, ShownBlog(main));

					// A right-click acts on the feed clicked, not on the one selected before.
					Assert.Equal(other.Id, Ui.RightClick(main, "RssTree", "RssTree_MouseUp", "RssContextMenu", n => (string)n.Tag == other.Id).Tag);
					Answer(Box(DialogResult.OK));
					Ui.Call(main, "RssContextMenu_Remove_Click", null, EventArgs.Empty);
					Assert.DoesNotContain(other, main.RssBlogs.Cast<Blog>());
					Assert.Contains(blog, main.RssBlogs.Cast<Blog>());

					// Two comes first and One is retitled: the sync updates One in place and adds
					// Two.
					feed = FeedStart + ItemTwo + ItemOne.Replace(">One<", ">One, edited<") + "</channel></rss>";
					OnNode(main, "RssTree", blog, "RssContextMenu_Sync_Click");
					Assert.Equal(new[] { "One, edited", "Two" }, blog.Articles.ToArray().Select(a => a.Title));

					// The timer syncs a feed only once its syncInterval (minutes) has passed.
					feed = FeedStart + ItemThree + ItemTwo + ItemOne + "</channel></rss>";
					// At the default interval of 60 minutes, a tick right after a sync brings
					// nothing: still two articles.
					Assert.Equal("60", blog.Plops[0].Settings["syncInterval"]);
					Ui.Call(main, "RssSyncTimer_Tick", null, EventArgs.Empty);
					Assert.Equal(2, blog.Articles.Count);
					// Last sync set 61 minutes back, in round-trip format, so the next tick is
					// past the interval.
					blog.Plops[0].Settings["lastSynchronized"] = DateTime.Now.AddMinutes(-61).ToString("o");
					// With an article selected in the open tab, the item it changes back to "One" is changed on the UI thread.
					main.SelectedBlogBrowser.SelectedArticle = blog.Articles[0];
					List<int> threads = new List<int>();
					blog.ArticleChanged += (s, e) => threads.Add(Thread.CurrentThread.ManagedThreadId);
					Ui.Call(main, "RssSyncTimer_Tick", null, EventArgs.Empty);
					Assert.Equal("One", blog.Articles[0].Title);
					// Every ArticleChanged call ran on the test's thread, the one the form runs
					// on.
					Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, threads.Distinct());
					Assert.Equal("Three", blog.Articles[2].Title);
					Assert.Equal(3, main.SelectedBlogBrowser.GetVisibleArticles().Length);

					// The sync at start (feeds sync on load) shows what it brings in the feed's open tab.
					Ui.Close(main);
					// The g4 item is new, and Reset holds the server so the sync at start waits
					// until the feed's tab is open.
					feed = FeedStart + ItemThree.Replace("g3", "g4") + ItemThree + ItemTwo + ItemOne + "</channel></rss>";
					served.Reset();
					main = Ui.StartMainForm();
					string id = blog.Id;
					blog = main.RssBlogs.Cast<Blog>().Single(b => b.Id == id);
					OnNode(main, "RssTree", blog, "RssContextMenu_View_Click");
					Ui.Pump(300);
					served.Set();
					// Until waits for the held sync to finish and the tab to show all four items.
					Until(() => main.SelectedBlogBrowser.GetVisibleArticles().Length == 4);
					Assert.Equal(4, main.SelectedBlogBrowser.GetVisibleArticles().Length);

					Answer(Box(DialogResult.OK));
					OnNode(main, "RssTree", blog, "RssContextMenu_Remove_Click");
					Assert.DoesNotContain(blog, main.RssBlogs.Cast<Blog>());
					Assert.False(HasNode(main, "RssTree", blog));
					Ui.Close(main);
					// A removed feed is not written to the saved subscription list.
					Assert.DoesNotContain(blog.SourceFile, new UserConfig().DefaultRssSubscriptions);
					File.Delete(blog.SourceFile);
				});
			}
			finally
			{
				http.Dispose();
			}
		}

		[Fact]
		public void J31_AddNewsgroupFromNewsgroupsTab_ArticlesInATab_KeptInNntpFolder_ComesBackAfterRestart()
		{
			// Port 0 lets the system choose a free port, read back from LocalEndpoint.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			string file = null;
			try
			{
				string url = "news://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/test.group";
				WithMainForm(main =>
				{
					int before = main.NntpBlogs.Count;
					Thread play = PlayNntp(server, NewsOne);
					Answer(EnterUrl(url), Config());
					Ui.Call(main, "ViewDescAddButton4_Click", null, EventArgs.Empty);
					// The join ends once the client sends QUIT or closes; ten seconds guards
					// against a hang.
					Assert.True(play.Join(10000));
					Blog blog = main.NntpBlogs[before];
					Assert.Same(blog, ShownBlog(main));
					Assert.True(HasNode(main, "NntpTree", blog));
					Assert.Equal("test.group", blog.Name);
					Article a = blog.Articles[0];
					Assert.Equal("Hello", a.Title);
					Assert.Equal("Ann <ann@example.test>", a.Author);
					// One leading dot is removed and the CRLF between lines is kept.
					Assert.Equal("Line one\r\n.dotted line", a.Body);
					Assert.Equal(Article.BodyTextEncoding.PlainText, a.BodyEncoding);
					Assert.Equal(new DateTime(2025, 9, 1, 10, 0, 0), Galvirel.MiscUtil.ParseDateTime(a.CreateDate).ToUniversalTime());
					file = Path.Combine(App.UserDir, "Nntp", blog.Id + ".blog");
					Assert.True(File.Exists(file));

					// A URL without a group gets the message showing the form of an NNTP URL.
					List<string> shown = new List<string>();
					// A URL with no group gets the "Invalid URL" box and adds nothing.
					Answer(EnterUrl("news://127.0.0.1/"), Box(DialogResult.OK, shown));
					Ui.Call(main, "ViewDescAddButton4_Click", null, EventArgs.Empty);
					Assert.Equal("Invalid URL", shown[0]);
					Assert.Equal(before + 1, main.NntpBlogs.Count);
					Ui.Close(main);

					main = Ui.StartMainForm();
					Blog back = main.NntpBlogs.Cast<Blog>().Single(b => b.Id == blog.Id);
					Assert.Equal("Hello", back.Articles[0].Title);
					Assert.Equal(url, back.Plops[0].Url);
					Assert.True(HasNode(main, "NntpTree", back));
					main.NntpBlogs.Remove(back);
				});
			}
			finally
			{
				server.Stop();
				if (file != null) File.Delete(file);
			}
		}

		[Fact]
		public void J32_NewsgroupViewSynchronizeRemove_HelpDiscussionOpensExternalOrBuiltInReader()
		{
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			try
			{
				string url = "news://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/test.group";
				WithMainForm(main =>
				{
					Thread play = PlayNntp(server, NewsOne);
					Blog blog = main.OpenNntpBlog(url, false, false);
					Assert.True(play.Join(10000));
					// No articles: GROUP other.group gets 500 from PlayNntp.
					play = PlayNntp(server);
					Blog other = main.OpenNntpBlog(url.Replace("test.group", "other.group"), false, false);
					Assert.True(play.Join(10000));
					OnNode(main, "NntpTree", blog, "NewsgroupContextMenu_View_Click");
					Assert.Same(blog, ShownBlog(main));

					// A right-click acts on the group clicked, not on the one selected before.
					Assert.Equal(other.Id, Ui.RightClick(main, "NntpTree", "NewsgroupsTree_MouseUp", "NewsgroupContextMenu", n => (string)n.Tag == other.Id).Tag);
					Answer(Box(DialogResult.OK));
					Ui.Call(main, "NewsgroupContextMenu_Remove_Click", null, EventArgs.Empty);
					Assert.DoesNotContain(other, main.NntpBlogs.Cast<Blog>());
					File.Delete(other.SourceFile);

					// Only the articles after the last one fetched are read.
					play = PlayNntp(server, NewsOne, NewsTwo);
					OnNode(main, "NntpTree", blog, "NewsgroupContextMenu_Sync_Click");
					Assert.True(play.Join(10000));
					Assert.Equal(new[] { "Hello", "Re: Hello" }, blog.Articles.ToArray().Select(a => a.Title));
					Assert.Equal("2", blog.Plops[0].Settings["lastArticle"]);

					Answer(Box(DialogResult.OK));
					OnNode(main, "NntpTree", blog, "NewsgroupContextMenu_Remove_Click");
					Assert.DoesNotContain(blog, main.NntpBlogs.Cast<Blog>());
					Assert.False(HasNode(main, "NntpTree", blog));
					File.Delete(blog.SourceFile);

					// Help > Discussion: OK hands the group's URL to the shell, Cancel opens it here.
					string log = ShellStandIn();
					Answer(Box(DialogResult.OK));
					main.MainMenuHelpDiscussion_Click(null, EventArgs.Empty);
					string discussion = ShellUrls(log, 1).Single();
					Assert.StartsWith("news://", discussion);
					// Cancel subscribes here, answering the configuration window, and shows the
					// group's tab.
					Answer(Box(DialogResult.Cancel), Config());
					main.MainMenuHelpDiscussion_Click(null, EventArgs.Empty);
					Blog group = ShownBlog(main);
					Assert.Equal(discussion, group.Plops[0].Url);
					Assert.True(HasNode(main, "NntpTree", group));
					// A group already subscribed is only shown again.
					int subscribed = main.NntpBlogs.Count;
					Answer(Box(DialogResult.Cancel));
					main.MainMenuHelpDiscussion_Click(null, EventArgs.Empty);
					Assert.Equal(subscribed, main.NntpBlogs.Count);
					Assert.Same(group, ShownBlog(main));
					main.NntpBlogs.Remove(group);
					File.Delete(group.SourceFile);
					// The pump lets pending window work finish before the form is closed.
					Ui.Pump(300);
				});
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
