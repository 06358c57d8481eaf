/*
 * Drives the main form through its web commands and checks each result through the browser tab's
 * title, current URL and address list. Pages runs a small local server that answers a request with
 * an HTML page whose title is the text stored under the requested path. A test can therefore
 * change a page while it is served and see Refresh pick up the new title. Navigation finishes
 * asynchronously, so each test waits with Until before asserting. The Web Sites test closes and
 * restarts the main form to check that the site list is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;
using static PowerBlog.Tests.Ui;
using WebBrowser = Galvirel.Applications.PowerBlog.Controls.WebBrowser;

namespace PowerBlog.Tests
{
	/// <summary>Web jobs (J33-J35): browser tabs, the Web Sites tab and the external browser.</summary>
	public class WebJobsTests
	{
		/// <summary>Pages (name -> title) served on 127.0.0.1; a page may be changed while it is served.</summary>
		sealed class Pages : IDisposable
		{
			/// <summary>
			/// Keys are request paths with their leading slash; every access is locked because the
			/// test thread sets titles while the server's callback reads them.
			/// </summary>
			readonly Dictionary<string, string> titles = new Dictionary<string, string>();
			readonly Ui.WebServer server;
			public string Root { get { return server.Root; } }

			public Pages()
			{
				server = new Ui.WebServer(path =>
				{
					string title;
					lock (titles) titles.TryGetValue(path, out title);
					// A path with no stored title yields null instead of a page; "/a.html" titled
					// "Page A" yields a document titled "Page A" whose body reads "Page A text".
					return title == null ? null : "<html><head><title>" + title + "</title></head><body><p>" + title + " text</p></body></html>";
				});
			}

			public string this[string name]
			{
				// Write-only; adding the slash makes web["a.html"] match the request path
				// "/a.html", and setting an existing name replaces that page for later requests.
				set { lock (titles) titles["/" + name] = value; }
			}

			public void Dispose()
			{
				server.Dispose();
			}
		}

		static WebBrowser CurrentBrowser(MainForm form)
		{
			// Yields null when the selected tab holds something other than a browser, such as a
			// blog, which is why later waits test for null before reading Title.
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
			// Pumping lets the form finish opening the blog; the assertion then guards that the
			// new article is selected, which the Article menu commands rely on.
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
				WithMainForm(main =>
				{
					Menu(main, "View", "New Web Browser").PerformClick();
					WebBrowser wb = CurrentBrowser(main);
					ComboBox address = Ui.Get<ComboBox>(wb, "txtNavigation");
					Button go = Ui.Get<Button>(wb, "cmdGo");

					address.Text = web.Root + "a.html";
					go.PerformClick();
					// Title, tab title and status are asserted only after the load has completed.
					Until(() => wb.Title == "Page A");
					Assert.Equal("Page A", main.DocList.SelectedTab.Title);
					Assert.Equal("Done", main.TempStatusText);

					address.Text = web.Root + "b.html";
					go.PerformClick();
					Until(() => wb.Title == "Page B");
					Assert.Equal("Page B", main.DocList.SelectedTab.Title);

					// Back must restore both the loaded page and the address text, while both
					// addresses stay in the drop-down history.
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

					// The title changes before Refresh, so only a real reload can show the new
					// one.
					web["c.html"] = "Page C changed";
					Toolbar(main, "Refresh");
					Until(() => wb.Title == "Page C changed");
					Assert.Equal("Page C changed", main.DocList.SelectedTab.Title);

					// with no tab left, Refresh and Synchronize do nothing
					Click(main, "File", "Close All");
					// The two toolbar commands that follow carry no assertion; the test passes as
					// long as they run without throwing on an empty tab list.
					Assert.Equal(0, main.DocList.TabPages.Count);
					Toolbar(main, "Refresh");
					Toolbar(main, "Synchronize");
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
				WithMainForm(main =>
				{
					OpenBlogWithArticle(main, web.Root + "blog.html", web.Root + "post.html");
					var blogTab = main.DocList.SelectedTab;
					int tabs = main.DocList.TabPages.Count;

					Toolbar(main, "Browse");
					// With the article selected, Browse opens the article's address, not the
					// blog's.
					Until(() => CurrentBrowser(main) != null && CurrentBrowser(main).Title == "The post");

					// Each browser command made its own tab current, so the blog tab is reselected
					// before the next menu command.
					main.DocList.SelectedTab = blogTab;
					Menu(main, "Blog", "View In Browser").PerformClick();
					Until(() => CurrentBrowser(main) != null && CurrentBrowser(main).Title == "Blog home");

					main.DocList.SelectedTab = blogTab;
					Menu(main, "Article", "View In Browser").PerformClick();
					Until(() => CurrentBrowser(main) != null && CurrentBrowser(main).Title == "The post");
					Assert.Equal("The post", main.DocList.SelectedTab.Title);
					// Three commands ran but only two tabs were added.
					Assert.Equal(tabs + 2, main.DocList.TabPages.Count);	// the article's tab is reused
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
				WithMainForm(main =>
				{
					TreeView tree = Ui.Get<TreeView>(main, "WebTree");
					int before = tree.Nodes.Count;
					// Closing the dialog without accepting makes it return false and leaves the
					// tree unchanged, even though a URL was typed.
					Answer(On<UrlDialog>(d => { d.Url = one; d.Close(); }));
					Assert.False(main.ShowAddWebSiteDialog());
					Assert.Equal(before, tree.Nodes.Count);

					// Accepting adds the first site; AddWebSite then adds the second directly, one
					// node each.
					Answer(EnterUrl(one));
					Assert.True(main.ShowAddWebSiteDialog());
					main.AddWebSite(two, two, false);
					Assert.Equal(before + 2, tree.Nodes.Count);
					Ui.Close(main);

					// The new form must rebuild the same two nodes from the saved list.
					main = Ui.StartMainForm();
					tree = Ui.Get<TreeView>(main, "WebTree");
					Assert.Equal(before + 2, tree.Nodes.Count);

					// Node text is the site's URL, so nodes are found by address.
					tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == one);
					// The double-click handler is invoked by name with the node already selected.
					Ui.Call(main, "WebTree_DoubleClick", tree, EventArgs.Empty);
					Until(() => CurrentBrowser(main).Title == "Site one");

					tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == two);
					Ui.Get<MenuItem>(main, "WebsContextMenu_View").PerformClick();
					Until(() => CurrentBrowser(main).Title == "Site two");

					// With a site selected, the toolbar's Browse opens it.
					tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == one);
					// Browse is enabled only because a site is selected in the tree.
					Assert.True(Ui.Get<ToolBar>(main, "MainToolbar").Buttons.Cast<ToolBarButton>().Single(b => (string)b.Tag == "Browse").Enabled);
					Toolbar(main, "Browse");
					Until(() => CurrentBrowser(main).Title == "Site one");
					Assert.Equal("Site one", CurrentBrowser(main).Title);

					// A right-click selects the site clicked, which Remove then acts on.
					Assert.Equal(two, Ui.RightClick(main, "WebTree", "WebTree_MouseUp", "WebsContextMenu", n => n.Text == two).Text);
					Ui.Get<MenuItem>(main, "WebsContextMenu_Remove").PerformClick();
					tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == one);
					Ui.Get<MenuItem>(main, "WebsContextMenu_Remove").PerformClick();
					// Both removals bring the count back to where it started.
					Assert.Equal(before, tree.Nodes.Count);
					main.AddWebSite(two, two, false);	// a site added after a restart and a removal is listed
					Assert.Equal(before + 1, tree.Nodes.Count);
					tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == two);
					Ui.Get<MenuItem>(main, "WebsContextMenu_Remove").PerformClick();
					Ui.Close(main);

					main = Ui.StartMainForm();
					// The removals must also persist across a restart.
					Assert.Equal(before, Ui.Get<TreeView>(main, "WebTree").Nodes.Count);
				});
			}
		}

		[Fact]
		public void J35_ExternalBrowserCommandsHandTheirUrlsToTheShell_ToolsPagesOpenInTabs()
		{
			// The log path is later read back by ShellUrls to collect the URLs the shell received.
			string log = ShellStandIn();
			WithMainForm(main =>
			{
				OpenBlogWithArticle(main, "http://127.0.0.1:9/blog/", "http://127.0.0.1:9/blog/post.html");
				Menu(main, "Blog", "View In External Browser").PerformClick();
				Menu(main, "Article", "View In External Browser").PerformClick();
				Menu(main, "View", "New External Web Browser").PerformClick();
				string[] urls = ShellUrls(log, 3);
				// The checks use Contains, so the order in which the three URLs were logged
				// doesn't matter.
				Assert.Equal(3, urls.Length);
				Assert.Contains("http://127.0.0.1:9/blog/", urls);
				Assert.Contains("http://127.0.0.1:9/blog/post.html", urls);
				Assert.Contains(urls, u => u.StartsWith("http://www.product-site.example/?inApp=true&version="));

				Menu(main, "Tools", "Download More Plops").PerformClick();
				// The Tools pages open inside the application; waiting for a non-empty URL shows
				// the new tab has begun navigating.
				Until(() => CurrentBrowser(main) != null && CurrentBrowser(main).CurrentUrl != "");
				Assert.StartsWith("http://www.blogtool.example/plops/", CurrentBrowser(main).CurrentUrl);
				Menu(main, "Tools", "Select A Blog Host").PerformClick();
				Until(() => CurrentBrowser(main).CurrentUrl.Contains("/hosts/"));
				Assert.StartsWith("http://www.blogtool.example/hosts/", CurrentBrowser(main).CurrentUrl);
			});
		}
	}
}
