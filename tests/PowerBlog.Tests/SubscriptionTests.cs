using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Rss;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;

namespace PowerBlog.Tests
{
	/// <summary>
	/// RSS and newsgroup subscriptions: a feed served over HTTP on 127.0.0.1 and a small NNTP
	/// exchange played by the test on 127.0.0.1.
	/// </summary>
	public class SubscriptionTests
	{
		private const string FeedStart = "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Test Feed</title>"
			+ "<link>http://example.test/</link><description>Feed for tests</description>";
		private const string ItemOne = "<item><title>One</title><link>http://example.test/1</link><description>&lt;b&gt;first&lt;/b&gt;</description>"
			+ "<pubDate>Mon, 01 Sep 2025 10:00:00 GMT</pubDate><author>ann@example.test</author><guid>g1</guid></item>";
		private const string ItemTwo = "<item><title>Two</title><link>http://example.test/2</link><description>second</description>"
			+ "<pubDate>Tue, 02 Sep 2025 10:00:00 GMT</pubDate><guid>g2</guid></item>";

		/// <summary>
		/// Serves whatever page() returns on every GET until the listener is stopped.
		/// </summary>
		private static HttpListener Serve(Func<string> page, out string url)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://127.0.0.1:" + port + "/";
			HttpListener http = new HttpListener();
			http.Prefixes.Add(url);
			http.Start();
			ThreadPool.QueueUserWorkItem(delegate
			{
				while (http.IsListening)
				{
					try
					{
						HttpListenerContext ctx = http.GetContext();
						byte[] data = Encoding.UTF8.GetBytes(page());
						ctx.Response.ContentType = "text/xml";
						ctx.Response.OutputStream.Write(data, 0, data.Length);
						ctx.Response.Close();
					}
					catch (Exception)
					{
					}
				}
			});
			return http;
		}

		[Fact]
		public void RssFeed_Added_SynchronizeAddsNewItem_NoFeedAddsNothing()
		{
			string feed = FeedStart + ItemOne + "</channel></rss>";
			string url;
			HttpListener http = Serve(() => feed, out url);
			try
			{
				using (MainForm main = new MainForm())
				{
					Blog blog = main.OpenRssBlog(url + "feed.xml", false, false);
					Assert.Equal("Test Feed", blog.Name);
					Assert.Equal("RssSubscription", blog.Plops[0].Type);
					Assert.Equal(url + "feed.xml", blog.Plops[0].Url);
					Assert.Equal(1, blog.Articles.Count);
					Assert.Equal("<b>first</b>", blog.Articles[0].Body);
					Assert.Equal("http://example.test/1", blog.Articles[0].Url);
					Assert.Equal(new DateTime(2025, 9, 1, 10, 0, 0), Galvirel.MiscUtil.ParseDateTime(blog.Articles[0].CreateDate).ToUniversalTime());

					feed = FeedStart + ItemTwo + ItemOne.Replace(">One<", ">One, edited<") + "</channel></rss>";
					main.SynchronizeBlog(blog);
					Assert.Equal(2, blog.Articles.Count);
					Assert.Equal("One, edited", blog.Articles[0].Title);
					Assert.Equal("Two", blog.Articles[1].Title);
					Assert.Equal(60, int.Parse(blog.Plops[0].Settings["syncInterval"]));

					int subscribed = main.RssBlogs.Count;
					feed = "<html><body>Not a feed</body></html>";
					Assert.ThrowsAny<Exception>(() => main.OpenRssBlog(url + "page.html", false, false));
					Assert.Equal(subscribed, main.RssBlogs.Count);
					File.Delete(blog.SourceFile);
				}
			}
			finally
			{
				http.Stop();
			}
		}

		[Fact]
		public void BlogToRss_ReadsBackAsRss()
		{
			Blog blog = new Blog();
			blog.Name = "Export";
			blog.Url = "http://example.test/blog/";
			Article kept = blog.CreateArticle();
			kept.Title = "Kept";
			kept.Body = "<p>kept body</p>";
			kept.Author = "Ann";
			Article gone = blog.CreateArticle();
			gone.Title = "Gone";
			gone.Deleted = true;

			RssDocument read = new RssDocument(blog.ToRss().XmlDocument.OuterXml);
			Assert.Equal("Export", read.Channel.Title);
			Assert.Equal("http://example.test/blog/", read.Channel.Link);
			Assert.Equal(1, read.Channel.Items.Length);
			Blog back = read.ToBlog();
			Assert.Equal("Kept", back.Articles[0].Title);
			Assert.Equal("<p>kept body</p>", back.Articles[0].Body);
			Assert.Equal("Ann", back.Articles[0].Author);
		}

		/// <summary>
		/// Plays a news server holding the given articles (numbered from 1) for one connection.
		/// </summary>
		private static Thread PlayNntp(TcpListener server, string[] articles)
		{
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
					while ((line = r.ReadLine()) != null)
					{
						if (line == "MODE READER")
						{
							w.WriteLine("200 reader");
						}
						else if (line == "GROUP test.group")
						{
							w.WriteLine("211 " + articles.Length + " 1 " + articles.Length + " test.group");
						}
						else if (line.StartsWith("ARTICLE "))
						{
							int n = int.Parse(line.Substring(8));
							w.WriteLine("220 " + n + " <" + n + "@test> article");
							w.WriteLine(articles[n - 1]);
							w.WriteLine(".");
						}
						else if (line == "QUIT")
						{
							w.WriteLine("205 bye");
							break;
						}
						else
						{
							w.WriteLine("500 what?");
						}
					}
				}
			});
			t.IsBackground = true;
			t.Start();
			return t;
		}

		[Fact]
		public void Newsgroup_Added_SynchronizeFetchesOnlyNewArticles()
		{
			string first = "From: Ann <ann@example.test>\r\nSubject: Hello\r\nDate: Mon, 01 Sep 2025 10:00:00 -0000 (UTC)\r\n"
				+ "Message-ID: <1@test>\r\n\r\nLine one\r\n..dotted line";
			string second = "From: Bob <bob@example.test>\r\nSubject: Re: Hello\r\nMessage-ID: <2@test>\r\n\r\nReply";
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			try
			{
				string url = "news://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/test.group";
				using (MainForm main = new MainForm())
				{
					Thread play = PlayNntp(server, new string[] { first });
					Blog blog = main.OpenNntpBlog(url, false, false);
					Assert.True(play.Join(10000));
					Assert.Equal("NntpSubscription", blog.Plops[0].Type);
					Assert.Equal(1, blog.Articles.Count);
					Article a = blog.Articles[0];
					Assert.Equal("Hello", a.Title);
					Assert.Equal("Ann <ann@example.test>", a.Author);
					Assert.Equal("Line one\r\n.dotted line", a.Body);
					Assert.Equal(Article.BodyTextEncoding.PlainText, a.BodyEncoding);
					Assert.Equal(new DateTime(2025, 9, 1, 10, 0, 0), Galvirel.MiscUtil.ParseDateTime(a.CreateDate).ToUniversalTime());

					play = PlayNntp(server, new string[] { first, second });
					main.SynchronizeBlog(blog);
					Assert.True(play.Join(10000));
					Assert.Equal(2, blog.Articles.Count);
					Assert.Equal("Re: Hello", blog.Articles[1].Title);
					Assert.Equal("2", blog.Plops[0].Settings["lastArticle"]);
					File.Delete(blog.SourceFile);
				}
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
