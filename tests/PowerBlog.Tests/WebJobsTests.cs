using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Crownwood.Magic.Menus;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;
using WebBrowser = Galvirel.Applications.PowerBlog.Controls.WebBrowser;

namespace PowerBlog.Tests
{
	/// <summary>Web jobs (J33-J35): browser tabs, the Web Sites tab and the external browser.</summary>
	public class WebJobsTests
	{
		/// <summary>Serves pages (path -> HTML) on 127.0.0.1; a page may be changed while it is served.</summary>
		internal sealed class Pages : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			readonly Dictionary<string, string> pages = new Dictionary<string, string>();
			public readonly string Root;

			public Pages()
			{
				Root = "http://127.0.0.1:" + FreePort() + "/";
				listener.Prefixes.Add(Root);
				listener.Start();
				Thread t = new Thread(Serve);
				t.IsBackground = true;
				t.Start();
			}

			public string this[string name]
			{
				set { lock (pages) pages["/" + name] = "<html><head><title>" + value + "</title></head><body><p>" + value + " text</p></body></html>"; }
			}

			void Serve()
			{
				while (true)
				{
					HttpListenerContext c;
					try { c = listener.GetContext(); } catch { return; }
					string html;
					lock (pages) pages.TryGetValue(c.Request.Url.AbsolutePath, out html);
					byte[] data = Encoding.UTF8.GetBytes(html ?? "not found");
					c.Response.StatusCode = html == null ? 404 : 200;
					c.Response.ContentType = "text/html; charset=utf-8";
					c.Response.OutputStream.Write(data, 0, data.Length);
					c.Response.Close();
				}
			}

			public void Dispose()
			{
				listener.Close();
			}
		}

		internal static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		internal static string RepoDir()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs", "explorer.exe")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
			return dir;
		}

		/// <summary>Puts the shell stand-in on PATH with a fresh log; returns the log's path.</summary>
		internal static string ShellStandIn()
		{
			string stubs = Path.Combine(RepoDir(), "stubs");
			string path = Environment.GetEnvironmentVariable("PATH");
			if (!path.Split(':').Contains(stubs))
				Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
			string log = Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid().ToString("N") + ".log");
			Environment.SetEnvironmentVariable("SHELL_STUB_LOG", log);
			return log;
		}

		/// <summary>The URLs the shell stand-in was handed, once it has written count of them (5 s at most).</summary>
		internal static string[] ShellUrls(string log, int count)
		{
			string[] lines = new string[0];
			for (int i = 0; i < 100 && lines.Length < count; i++)
			{
				Thread.Sleep(50);
				if (File.Exists(log)) lines = File.ReadAllLines(log);
			}
			return lines;
		}

		/// <summary>
		/// Sets a setting of the configuration file's appSettings for this process. A web service
		/// client is made first: till one is, Mono's every read gives a new empty collection.
		/// </summary>
		internal static void SetAppSetting(string key, string value)
		{
			new Galvirel.Applications.PowerBlog.PersonalClient.net.powerblog.services.version.VersionSvc().Dispose();
			NameValueCollection settings = System.Configuration.ConfigurationSettings.AppSettings;
			typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false, null);
			settings[key] = value;
			Assert.Equal(value, System.Configuration.ConfigurationSettings.AppSettings[key]);
		}

		/// <summary>
		/// Answers message boxes (Mono's MessageBoxForm) shown on this thread while it lives, with the
		/// given results in turn (No once they run out), and keeps their captions.
		/// </summary>
		internal sealed class MessageBoxAnswers : IDisposable
		{
			public readonly List<string> Captions = new List<string>();
			readonly HashSet<Form> answered = new HashSet<Form>();
			readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

			public MessageBoxAnswers(params DialogResult[] answers)
			{
				timer.Interval = 50;
				timer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
					{
						if (f.GetType().Name == "MessageBoxForm" && f.Visible && answered.Add(f))
						{
							Captions.Add(f.Text);
							f.DialogResult = Captions.Count <= answers.Length ? answers[Captions.Count - 1] : DialogResult.No;
						}
					}
				};
				timer.Start();
			}

			public void Dispose()
			{
				timer.Dispose();
			}
		}

		static void Until(Func<bool> done)
		{
			for (int i = 0; i < 200 && !done(); i++) Ui.Pump(25);
		}

		static MenuCommand Menu(MainForm form, params string[] path)
		{
			MenuCommand mc = null;
			foreach (string name in path)
			{
				var list = mc == null ? Ui.Get<MenuControl>(form, "MainMenu").MenuCommands : mc.MenuCommands;
				mc = Enumerable.Range(0, list.Count).Select(i => list[i]).First(c => c.Text.Replace("&", "") == name);
			}
			return mc;
		}

		static void Toolbar(MainForm form, string tag)
		{
			ToolBar bar = Ui.Get<ToolBar>(form, "MainToolbar");
			ToolBarButton button = bar.Buttons.Cast<ToolBarButton>().First(b => (string)b.Tag == tag);
			Ui.Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(button));
		}

		static WebBrowser CurrentBrowser(MainForm form)
		{
			return form.DocList.SelectedTab.Control as WebBrowser;
		}

		/// <summary>A blog with a site address and one article with its own address, open in a tab with the article selected.</summary>
		static Blog OpenBlogWithArticle(MainForm form, string blogUrl, string articleUrl)
		{
			Blog blog = new Blog();
			blog.Name = "Web blog";
			blog.Url = blogUrl;
			Article a = blog.CreateArticle();
			a.Title = "Linked article";
			a.Url = articleUrl;
			form.OpenBlog(blog);
			Ui.Pump(200);
			Assert.Same(a, form.SelectedArticle);
			return blog;
		}

		[Fact]
		public void J33_NewWebBrowser_GoBackAddressListTitleStatusAndRefresh()
		{
			using (Pages web = new Pages())
			{
				web["a.html"] = "Page A";
				web["b.html"] = "Page B";
				web["c.html"] = "Page C";
				Ui.Run(() =>
				{
					MainForm main = Ui.StartMainForm();
					try
					{
						Menu(main, "View", "New Web Browser").PerformClick();
						WebBrowser wb = CurrentBrowser(main);
						ComboBox address = Ui.Get<ComboBox>(wb, "txtNavigation");
						Button go = Ui.Get<Button>(wb, "cmdGo");

						address.Text = web.Root + "a.html";
						go.PerformClick();
						Until(() => wb.Title == "Page A");
						Assert.Equal("Page A", main.DocList.SelectedTab.Title);
						Assert.Equal("Done", main.TempStatusText);

						address.Text = web.Root + "b.html";
						go.PerformClick();
						Until(() => wb.Title == "Page B");
						Assert.Equal("Page B", main.DocList.SelectedTab.Title);

						Ui.Get<Button>(wb, "cmdBack").PerformClick();
						Until(() => wb.Title == "Page A");
						Assert.Equal(web.Root + "a.html", wb.CurrentUrl);
						Assert.Equal(web.Root + "a.html", address.Text);
						Assert.Contains(web.Root + "a.html", address.Items.Cast<string>());
						Assert.Contains(web.Root + "b.html", address.Items.Cast<string>());

						// A new address typed after Back is loaded, not the page Back left.
						address.Text = web.Root + "c.html";
						go.PerformClick();
						Until(() => wb.Title == "Page C");
						Assert.Equal(web.Root + "c.html", wb.CurrentUrl);

						web["c.html"] = "Page C changed";
						Toolbar(main, "Refresh");
						Until(() => wb.Title == "Page C changed");
						Assert.Equal("Page C changed", main.DocList.SelectedTab.Title);
					}
					finally
					{
						Ui.Close(main);
					}
				});
			}
		}

		[Fact]
		public void J33_BrowseAndViewInBrowser_OpenTheBlogsAndTheArticlesPages()
		{
			using (Pages web = new Pages())
			{
				web["blog.html"] = "Blog home";
				web["post.html"] = "The post";
				Ui.Run(() =>
				{
					MainForm main = Ui.StartMainForm();
					try
					{
						OpenBlogWithArticle(main, web.Root + "blog.html", web.Root + "post.html");
						var blogTab = main.DocList.SelectedTab;
						int tabs = main.DocList.TabPages.Count;

						Toolbar(main, "Browse");
						Until(() => CurrentBrowser(main) != null && CurrentBrowser(main).Title == "The post");

						main.DocList.SelectedTab = blogTab;
						Menu(main, "Blog", "View In Browser").PerformClick();
						Until(() => CurrentBrowser(main) != null && CurrentBrowser(main).Title == "Blog home");

						main.DocList.SelectedTab = blogTab;
						Menu(main, "Article", "View In Browser").PerformClick();
						Until(() => CurrentBrowser(main) != null && CurrentBrowser(main).Title == "The post");
						Assert.Equal("The post", main.DocList.SelectedTab.Title);
						Assert.Equal(tabs + 2, main.DocList.TabPages.Count);	// the article's tab is reused
					}
					finally
					{
						Ui.Close(main);
					}
				});
			}
		}

		[Fact]
		public void J34_WebSites_AddViewRemove_ListComesBackAfterRestart()
		{
			using (Pages web = new Pages())
			{
				web["one.html"] = "Site one";
				web["two.html"] = "Site two";
				string one = web.Root + "one.html", two = web.Root + "two.html";
				Ui.Run(() =>
				{
					MainForm main = Ui.StartMainForm();
					try
					{
						TreeView tree = Ui.Get<TreeView>(main, "WebTree");
						int before = tree.Nodes.Count;
						DialogTests_WhenShown<UrlDialog>(d => { d.Url = one; d.Close(); });
						Assert.False(main.ShowAddWebSiteDialog());
						Assert.Equal(before, tree.Nodes.Count);

						DialogTests_WhenShown<UrlDialog>(d => { d.Url = one; ((Button)d.AcceptButton).PerformClick(); });
						Assert.True(main.ShowAddWebSiteDialog());
						main.AddWebSite(two, two, false);
						Assert.Equal(before + 2, tree.Nodes.Count);
						Ui.Close(main);

						main = Ui.StartMainForm();
						tree = Ui.Get<TreeView>(main, "WebTree");
						Assert.Equal(before + 2, tree.Nodes.Count);

						tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == one);
						Ui.Call(main, "WebTree_DoubleClick", tree, EventArgs.Empty);
						Until(() => CurrentBrowser(main).Title == "Site one");

						tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == two);
						Ui.Get<MenuItem>(main, "WebsContextMenu_View").PerformClick();
						Until(() => CurrentBrowser(main).Title == "Site two");

						Ui.Get<MenuItem>(main, "WebsContextMenu_Remove").PerformClick();
						tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == one);
						Ui.Get<MenuItem>(main, "WebsContextMenu_Remove").PerformClick();
						Assert.Equal(before, tree.Nodes.Count);
						main.AddWebSite(two, two, false);	// a site added after a restart and a removal is listed
						Assert.Equal(before + 1, tree.Nodes.Count);
						tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == two);
						Ui.Get<MenuItem>(main, "WebsContextMenu_Remove").PerformClick();
						Ui.Close(main);

						main = Ui.StartMainForm();
						Assert.Equal(before, Ui.Get<TreeView>(main, "WebTree").Nodes.Count);
					}
					finally
					{
						Ui.Close(main);
					}
				});
			}
		}

		[Fact]
		public void J35_ExternalBrowserCommandsHandTheirUrlsToTheShell_ToolsPagesOpenInTabs()
		{
			string log = ShellStandIn();
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					OpenBlogWithArticle(main, "http://127.0.0.1:9/blog/", "http://127.0.0.1:9/blog/post.html");
					Menu(main, "Blog", "View In External Browser").PerformClick();
					Menu(main, "Article", "View In External Browser").PerformClick();
					Menu(main, "View", "New External Web Browser").PerformClick();
					string[] urls = ShellUrls(log, 3);
					Assert.Equal(3, urls.Length);
					Assert.Contains("http://127.0.0.1:9/blog/", urls);
					Assert.Contains("http://127.0.0.1:9/blog/post.html", urls);
					Assert.Contains(urls, u => u.StartsWith("http://www.product-site.example/?inApp=true&version="));

					Menu(main, "Tools", "Download More Plops").PerformClick();
					Until(() => CurrentBrowser(main) != null && CurrentBrowser(main).CurrentUrl != "");
					Assert.StartsWith("http://www.blogtool.example/plops/", CurrentBrowser(main).CurrentUrl);
					Menu(main, "Tools", "Select A Blog Host").PerformClick();
					Until(() => CurrentBrowser(main).CurrentUrl.Contains("/hosts/"));
					Assert.StartsWith("http://www.blogtool.example/hosts/", CurrentBrowser(main).CurrentUrl);
				}
				finally
				{
					Ui.Close(main);
				}
			});
		}

		/// <summary>Runs act on the first visible form of type T once its modal loop shows it (as DialogTests does).</summary>
		static void DialogTests_WhenShown<T>(Action<T> act) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			DateTime giveUp = DateTime.Now.AddSeconds(10);
			timer.Tick += delegate
			{
				T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dialog != null || DateTime.Now > giveUp)
				{
					timer.Stop();
					timer.Dispose();
					if (dialog != null) act(dialog);
				}
			};
			timer.Start();
		}
	}
}
