/*
 * Drives the blog jobs end to end through the real main form. Each test builds .blog files with
 * SavedBlog and runs the form through WithMainForm or WithBlog. Before each menu or toolbar click,
 * it queues the expected modal dialog answers with Answer, then checks the tree, the browser and
 * the files read back from disk. The queue is asserted empty after each click, which shows every
 * expected dialog appeared and was answered in order. Several tests set the static
 * UserConfig.AutoSaveBlogs first, because whether adding, removing and exiting write files depends
 * on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static PowerBlog.Tests.Ui;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.BlogObjects.Rss;
using Galvirel.Applications.PowerBlog.Controls;
using Galvirel.Applications.PowerBlog.PersonalClient;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The blog jobs (J7-J15) through the main form's menus, toolbar and tree, with the modal
	/// dialogs (Mono's message boxes and file dialogs included) answered as a user would.
	/// </summary>
	public class BlogJobsTests : BlogFilesTests
	{
		/// <summary>
		/// Finds the top-level tree node whose Tag text is the blog id plus "__BLOG". Single throws
		/// when the blog has no node or has two, so a missing or doubled node fails the calling
		/// test.
		/// </summary>
		static TreeNode BlogNode(MainForm form, Blog blog)
		{
			return Tree(form).Nodes.Cast<TreeNode>().Single(n => n.Tag.ToString() == blog.Id + "__BLOG");
		}

		/// <summary>
		/// Sorts the visible titles so assertions do not depend on the grid's row order.
		/// </summary>
		static string[] Titles(BlogBrowser browser)
		{
			return browser.GetVisibleArticles().Select(a => a.Title).OrderBy(t => t).ToArray();
		}

		[Fact]
		public void J7_NewBlog_JoinsTreeIsAutosavedOffersPlopsAndOpensATab()
		{
			string path = Path.Combine(dir, "fresh.blog");
			// With autosave on, the new blog is written to path without any Save click; the test
			// relies on this when it rereads the file below.
			UserConfig.AutoSaveBlogs = true;
			WithMainForm(main =>
			{
				// Emptying the list first makes the new blog index 0 and lets the final count be
				// exactly one.
				main.LoadedBlogs.Clear();
				bool plopsOffered = false;
				// The answers follow the order the job opens dialogs: the description, then the
				// save file dialog given path, then the plop offer, which is closed without adding
				// a plop.
				var q = Answer(
					On<DescriptionDialog>(d => { d.Value_Name = "Fresh blog"; PressOK(d); }),
					FileName(path),
					On<AddPlopDialog>(d => { plopsOffered = true; d.Close(); }));
				Click(main, "File", "New Blog");
				Assert.Empty(q);
				Assert.True(plopsOffered);

				Blog blog = main.LoadedBlogs[0];
				Assert.Equal("Fresh blog", blog.Name);
				Assert.Equal("Fresh blog", new Blog(path).Name);
				TreeNode node = BlogNode(main, blog);
				Assert.StartsWith("Fresh blog", node.Text);
				// A new blog's node has exactly these three children, in this order; other tests
				// index Nodes[0] and Nodes[1] on this basis.
				Assert.Equal(new[] { "Articles", "Deleted Articles", "Plops" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
				Assert.Same(blog, main.SelectedBlogBrowser.Blog);

				// Blog > New Blog and File > Add New Blog ask for the description too.
				foreach (string[] path2 in new[] { new[] { "Blog", "New Blog" }, new[] { "File", "Add New Blog..." } })
				{
					// Closing the description dialog with the window's X cancels the job, so
					// neither route adds a blog and the count stays at one.
					q = Answer(On<DescriptionDialog>(d => d.Close()));
					Click(main, path2);
					Assert.Empty(q);
				}
				Assert.Equal(1, main.LoadedBlogs.Count);
			});
		}

		[Fact]
		public void J8_OpenBlog_FromMenuToolbarAndAddBlog_ShowsTreeAndArticleList()
		{
			// Three distinct files, so the titles shown after each route prove which blog that
			// route opened.
			string a = SavedBlog("OpenA", "A1", "A2"), b = SavedBlog("OpenB", "B1"), c = SavedBlog("OpenC", "C1");
			WithMainForm(main =>
			{
				var q = Answer(FileName(a));
				Click(main, "File", "Open Blog...");
				Assert.Empty(q);
				Blog blog = main.SelectedBlogBrowser.Blog;
				Assert.Equal("OpenA", blog.Name);
				// Opening a blog makes its browser the selected one, so Titles reads the newly
				// opened blog.
				Assert.Equal(new[] { "A1", "A2" }, Titles(main.SelectedBlogBrowser));
				Assert.StartsWith("OpenA", BlogNode(main, blog).Text);

				q = Answer(FileName(b));
				Toolbar(main, "OpenBlog");
				Assert.Empty(q);
				Assert.Equal(new[] { "B1" }, Titles(main.SelectedBlogBrowser));

				bool asked = false;
				// Add Blog first asks whether to create or open; ticking the radio whose text
				// contains "existing" leads to the open file dialog, which is answered with c.
				q = Answer(
					On<NewOrOpenBlogDialog>(d =>
					{
						asked = true;
						d.Controls.OfType<RadioButton>().Single(r => r.Text.Contains("existing")).Checked = true;
						PressOK(d);
					}),
					FileName(c));
				Click(main, "File", "Add Blog...");
				Assert.Empty(q);
				Assert.True(asked);
				Assert.Equal(new[] { "C1" }, Titles(main.SelectedBlogBrowser));
			});
		}

		[Fact]
		public void J9_SaveSaveAsSaveAllAndAutosaveOnExit_ReopenWithPlopsTemplatesScripts()
		{
			// With autosave off, only the explicit Save commands write files, until autosave is
			// turned on just before closing.
			UserConfig.AutoSaveBlogs = false;
			string a = SavedBlog("SaveA", "A1"), b = SavedBlog("SaveB", "B1"), copy = Path.Combine(dir, "copy.blog");
			WithMainForm(main =>
			{
				// B is opened before A, so A is the selected blog that Save Blog and Save Blog As
				// act on.
				Blog blogB = main.OpenBlog(b);
				Blog blogA = main.OpenBlog(a);
				Ui.Pump(300);
				// A plop with a template and a script shows that Save writes plop contents as well
				// as articles.
				Plop plop = blogA.CreatePlop("BloggerApi");
				plop.Templates["main"].Text = "<html>$body</html>";
				plop.Scripts.Add(new PlopScript("tidy", "x = 1"));
				blogA.Articles[0].Title = "A1 edited";
				Click(main, "File", "Save Blog");
				Blog again = new Blog(a);
				Assert.Equal("A1 edited", again.Articles[0].Title);
				Assert.Equal("<html>$body</html>", again.Plops[plop.Id].Templates["main"].Text);
				Assert.Equal("x = 1", again.Plops[plop.Id].Scripts["tidy"].Text);

				var q = Answer(FileName(copy));
				Click(main, "File", "Save Blog As...");
				Assert.Empty(q);
				// Save As rebinds the blog to the copy, which is why Save All's rename of A is
				// read back from copy and not from a.
				Assert.Equal(copy, blogA.SourceFile);

				blogA.Name = "SaveA renamed";
				blogB.Name = "SaveB renamed";
				Click(main, "File", "Save All");
				Assert.Equal("SaveA renamed", new Blog(copy).Name);
				Assert.Equal("SaveB renamed", new Blog(b).Name);

				// Autosave is turned on only now, so it is the exit path that must write B's
				// unsaved title.
				UserConfig.AutoSaveBlogs = true;
				blogB.Articles[0].Title = "kept on exit";
				Ui.Close(main);
				Assert.Equal("kept on exit", new Blog(b).Articles[0].Title);
				// Writes a config with no default blogs after the exit, so the blogs open at exit
				// are not carried into later main forms.
				new UserConfig { DefaultBlogs = new string[0] }.Save();
			});
		}

		[Fact]
		public void J10_DescriptionEnabledReloadCloseArticlesCloseDoubleClickAndRemove()
		{
			// Autosave off leaves the blog changed after the edits below, which is what makes
			// Remove ask to save.
			UserConfig.AutoSaveBlogs = false;
			string a = SavedBlog("Manage", "M1"), b = SavedBlog("Other", "O1");
			WithBlog(a, (main, blog) =>
			{
				BlogBrowser browser = main.SelectedBlogBrowser;

				var q = Answer(On<DescriptionDialog>(d => { d.Value_Name = "Managed"; PressOK(d); }));
				Click(main, "Blog", "Description...");
				Assert.Empty(q);
				Assert.Equal("Managed", blog.Name);
				// The node text is the name followed by " [", so the tree shows more than the name
				// alone.
				Assert.StartsWith("Managed [", BlogNode(main, blog).Text);

				// Each click on Enabled flips PublishEnabled and the menu check follows it; the
				// second click restores the starting state.
				bool enabled = blog.PublishEnabled;
				Click(main, "Blog", "Enabled");
				Assert.Equal(!enabled, blog.PublishEnabled);
				Assert.Equal(blog.PublishEnabled, Menu(main, "Blog", "Enabled").Checked);
				Click(main, "Blog", "Enabled");

				// An article created directly on the blog object appears in the list after Reload,
				// next to M1.
				blog.CreateArticle().Title = "Added behind the list";
				Click(main, "Blog", "Reload");
				Assert.Equal(new[] { "Added behind the list", "M1" }, Titles(browser));

				main.OpenArticle(blog.Articles[0]);
				Assert.Equal(1, App.EditorWindows.Count);
				Click(main, "Blog", "Close Open Articles");
				Assert.Equal(0, App.EditorWindows.Count);

				// File > Close closes only the tab and the blog stays in the tree; the
				// double-click handler, called through reflection, reopens it from its node.
				Click(main, "File", "Close");
				Assert.Null(main.SelectedBlogBrowser);
				Tree(main).SelectedNode = BlogNode(main, blog);
				Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
				Assert.Same(blog, main.SelectedBlogBrowser.Blog);
				main.OpenBlog(b);
				Click(main, "File", "Close All");
				Assert.Null(main.SelectedBlogBrowser);

				// Remove asks to save the changed blog first.
				main.OpenBlog(blog);
				List<string> captions = new List<string>();
				// The first box is the remove confirmation, answered OK; the second is the save
				// question, answered Yes. Both captions are recorded in order.
				q = Answer(Box(DialogResult.OK, captions), Box(DialogResult.Yes, captions));
				Click(main, "Blog", "Remove");
				Assert.Empty(q);
				Assert.Equal(new[] { "Remove blog?", "Save blog?" }, captions);
				Assert.DoesNotContain(blog, main.LoadedBlogs.Cast<Blog>());
				Assert.Null(main.SelectedBlogBrowser);
				// Answering Yes saved the file, which now holds M1 plus the article added before
				// Reload: two in all.
				Assert.Equal(2, new Blog(a).Articles.Count);
			});
		}

		[Fact]
		public void J11_ArticleList_ColumnsPreviewAutoPreviewHoverReadStateAndPreviousNext()
		{
			string path = SavedBlog("Listed", "First", "Second", "Third");
			// Both user view settings are saved here and restored in finally, so this test's
			// changes do not leak into other tests.
			bool autoPreview = App.UserViewSettings.AutoPreview, hover = App.UserViewSettings.ArticleListHoverRows;
			App.UserViewSettings.AutoPreview = true;
			App.UserViewSettings.ArticleListHoverRows = true;
			try
			{
				WithBlog(path, (main, blog) =>
				{
					BlogBrowser browser = main.SelectedBlogBrowser;
					AxPBGrid6.AxPBGrid grid = Ui.Get<AxPBGrid6.AxPBGrid>(browser, "ArticleList");
					// Reads a cell's text by row and column key. Rows start at 1, as
					// GetArticleFromRow(1) being the first article shows.
					Func<int, string, string> cell = (row, key) => (string)grid.get_Cell(row, grid.get_ColumnIndex(key)).Text;

					Assert.Equal(3, grid.Rows);
					Article first = browser.GetArticleFromRow(1);
					Assert.Equal(first.Title, cell(1, "COL_TITLE"));
					// With AutoPreview on, the body column shows the article's body text, which
					// for SavedBlog articles is the title plus " body".
					Assert.Equal(first.Title + " body", cell(1, "COL_BODY"));
					Assert.NotEqual("", cell(1, "COL_CREATEDATE"));

					// a browser's own AutoPreview wins over the user setting
					browser.AutoPreview = false;
					Assert.False(browser.AutoPreview);
					Assert.Equal("", cell(1, "COL_BODY"));
					browser.AutoPreview = true;

					// the selected article is rendered in the preview pane, and the Article menu follows it
					Assert.Same(first, browser.SelectedArticle);
					Assert.True(Menu(main, "Article").Enabled);
					AxSHDocVw.AxWebBrowser preview = Ui.Get<AxSHDocVw.AxWebBrowser>(browser, "ArticlePreview");
					// The preview pane's HTML document body contains the selected article's body.
					Assert.Contains(first.Body, ((mshtml.HTMLDocument)preview.Document).body.innerHTML);

					// hovering a row highlights it and shows its author, title and date
					ListView list = Ui.Get<ListView>(grid, "list");
					// Sends the mouse move by invoking the protected Control.OnMouseMove through
					// reflection, at a point inside item index 1, which is grid row 2.
					System.Drawing.Rectangle r = list.Items[1].Bounds;
					typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
						.Invoke(list, new object[] { new MouseEventArgs(MouseButtons.None, 0, r.X + 40, r.Y + 2, 0) });
					Article second = browser.GetArticleFromRow(2);
					// ToArgb compares the colors by value alone, because Color equality also
					// compares the color names.
					Assert.Equal(System.Drawing.Color.Beige.ToArgb(), list.Items[1].SubItems[4].BackColor.ToArgb());
					// The hover text is ": " + title + " - " + create date, for the hovered second
					// article and not the selected first one.
					Assert.Equal(": " + second.Title + " - " + second.CreateDate, main.TempStatusText);

					// read after five seconds
					Assert.False(first.ReadState);
					// Pumps messages for more than five seconds so the selected article is marked
					// read.
					Ui.Pump(5500);
					Assert.True(first.ReadState);

					Click(main, "Article", "Next Article");
					Assert.Same(second, browser.SelectedArticle);
					Assert.Contains(second.Body, ((mshtml.HTMLDocument)preview.Document).body.innerHTML);
					// Next Article moved the selection to row 2, so Down goes to row 3 and Up
					// comes back to row 2, leaving Previous Article to return to the first
					// article.
					Toolbar(main, "Down");
					Assert.Equal(3, grid.SelectedRow);
					Toolbar(main, "Up");
					Click(main, "Article", "Previous Article");
					Assert.Same(first, browser.SelectedArticle);
				});
			}
			finally
			{
				App.UserViewSettings.AutoPreview = autoPreview;
				App.UserViewSettings.ArticleListHoverRows = hover;
			}
		}

		[Fact]
		public void J12_DeleteMovesToDeletedArticles_DeleteAgainRemoves_PublishedAsksAboutTheWeb()
		{
			string path = SavedBlog("Trash", "Keep", "Bin", "Live");
			// Before the blog is opened, Live gets a publishDate setting under a plop reference.
			// The test relies on this to make Delete ask about the web.
			Blog file = new Blog(path);
			Article live0 = file.Articles.ToArray().Single(x => x.Title == "Live");
			live0.PlopReferences.GetOrCreate("someplop").Settings["publishDate"] = live0.CreateDate;
			Assert.True(file.Save());
			WithBlog(path, (main, blog) =>
			{
				BlogBrowser browser = main.SelectedBlogBrowser;
				Article bin = blog.Articles.ToArray().Single(x => x.Title == "Bin");
				browser.SelectedArticle = bin;
				// The first Delete asks once, marks the article deleted and hides it from the
				// Articles list.
				var q = Answer(Box(DialogResult.OK));
				Click(main, "Article", "Delete Article");
				Assert.Empty(q);
				Assert.True(bin.Deleted);
				Assert.Equal(new[] { "Keep", "Live" }, Titles(browser));

				TreeNode node = BlogNode(main, blog);
				// Nodes[1] is Deleted Articles; selecting it switches the list to deleted articles
				// only.
				Tree(main).SelectedNode = node.Nodes[1];
				Ui.Pump(300);
				Assert.Equal(new[] { "Bin" }, Titles(browser));
				browser.SelectedArticle = bin;
				// Deleting from Deleted Articles removes the article from the blog, so the indexer
				// returns null for its id.
				q = Answer(Box(DialogResult.OK));
				Toolbar(main, "Delete");
				Assert.Empty(q);
				Assert.Null(blog.Articles[bin.Id]);
				Assert.Empty(Titles(browser));

				Tree(main).SelectedNode = node.Nodes[0];
				Ui.Pump(300);
				Article live = blog.Articles.ToArray().Single(x => x.Title == "Live");
				browser.SelectedArticle = live;
				List<string> captions = new List<string>();
				// OK to the delete, then Cancel on the web question, aborts the whole delete and
				// Live stays undeleted.
				q = Answer(Box(DialogResult.OK, captions), Box(DialogResult.Cancel, captions));
				Click(main, "Article", "Delete Article");
				Assert.Empty(q);
				Assert.Equal(new[] { "Delete", "Remove from web?" }, captions);
				Assert.False(live.Deleted);

				// No to removing it from the web deletes it here only
				q = Answer(Box(DialogResult.OK), f =>
				{
					Button no = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "No");
					if (no != null) no.PerformClick();
					return no != null;
				});
				Click(main, "Article", "Delete Article");
				Assert.Empty(q);
				Assert.True(live.Deleted);
			});
		}

		[Fact]
		public void J13_FindSearchesBodyTitleCategoryAndDates_ClosingClearsIt()
		{
			string path = SavedBlog("Found", "Alpha", "Beta", "Gamma beach");
			// The file is edited before opening. Alpha matches "beach" only through its body, with
			// different case; Beta has a category and a known create day; Gamma matches through
			// its title.
			Blog file = new Blog(path);
			Article[] arts = file.Articles.ToArray();
			arts[0].Body = "<p>a sunny Beach</p>";
			arts[1].Category = "weather";
			arts[1].CreateDate = Galvirel.MiscUtil.DateToRFC822String(new DateTime(2020, 3, 4, 10, 0, 0), true);
			Assert.True(file.Save());
			WithBlog(path, (main, blog) =>
			{
				BlogBrowser browser = main.SelectedBlogBrowser;
				Click(main, "Edit", "Find...");
				Assert.True(Ui.Get<Panel>(browser, "FindPanel").Visible);
				TextBox text = Ui.Get<TextBox>(browser, "txtSimpleFind");
				Button search = Ui.Get<Button>(browser, "cmdSimpleSearch");
				// Types the search text, clicks Search, pumps messages and returns the sorted
				// titles now shown.
				Func<string, string[]> find = s => { text.Text = s; search.PerformClick(); Ui.Pump(300); return Titles(browser); };

				Assert.Equal(new[] { "Alpha", "Gamma beach" }, find("beach"));
				Assert.Equal(new[] { "Beta" }, find("weather"));
				// A long-form date finds Beta by its create day.
				Assert.Equal(new[] { "Beta" }, find("March 4, 2020"));
				Assert.Empty(find("nowhere"));

				// Closing the find panel restores the full list.
				Ui.Get<Button>(browser, "cmdFindClose").PerformClick();
				Ui.Pump(300);
				Assert.Equal(new[] { "Alpha", "Beta", "Gamma beach" }, Titles(browser));
			});
		}

		[Fact]
		public void J14_SaveArticleCopyAsBaAndHtml()
		{
			string path = SavedBlog("Copies", "Copy me");
			string ba = Path.Combine(dir, "copy.ba"), html = Path.Combine(dir, "copy.html");
			WithBlog(path, (main, blog) =>
			{
				Article art = blog.Articles[0];
				var q = Answer(FileName(ba, 1));
				Click(main, "File", "Save Article (copy) As...");
				Assert.Empty(q);
				// The .ba copy is the article's XML: an article root element carrying the id
				// attribute, with a title child element.
				XmlDocument x = new XmlDocument();
				x.Load(ba);
				Assert.Equal("article", x.DocumentElement.Name);
				Assert.Equal(art.Id, x.DocumentElement.GetAttribute("id"));
				Assert.Equal("Copy me", x.DocumentElement["title"].InnerText);

				q = Answer(FileName(html, 2));
				Click(main, "File", "Save Article (copy) As...");
				Assert.Empty(q);
				// The HTML copy uses the title as the page title and includes the article body.
				string page = File.ReadAllText(html);
				Assert.Contains("<title>Copy me</title>", page);
				Assert.Contains("<p>Copy me body</p>", page);
			});
		}

		[Fact]
		public void J15_ImportArticlesFromBlogBaAndHtml_ExportRssReadsBack()
		{
			// With autosave on, each import is written to target at once, which the reread count
			// of 5 checks.
			UserConfig.AutoSaveBlogs = true;
			string target = SavedBlog("Target", "Own"), source = SavedBlog("Source", "From blog 1", "From blog 2");
			string ba = Path.Combine(dir, "one.ba"), html = Path.Combine(dir, "page.html"), rss = Path.Combine(dir, "feed.rss");
			Article single = new Blog().CreateArticle();
			single.Title = "From ba";
			File.WriteAllText(ba, single.ArticleNode.OuterXml);
			File.WriteAllText(html, "<html><head><title>From html</title></head><body><p>html body</p></body></html>");
			WithBlog(target, (main, blog) =>
			{
				foreach (var file in new[] { Tuple.Create(source, 1), Tuple.Create(ba, 2), Tuple.Create(html, 3) })
				{
					// Each import shows a box, then the open file dialog with the file and type
					// index, then a closing box.
					var q = Answer(Box(DialogResult.OK), FileName(file.Item1, file.Item2), Box(DialogResult.OK));
					Click(main, "File", "Import", "Blog Articles");
					Assert.Empty(q);
				}
				// Own plus two articles from the blog, one from .ba and one from .html gives five.
				Assert.Equal(new[] { "From ba", "From blog 1", "From blog 2", "From html", "Own" }, blog.Articles.ToArray().Select(x => x.Title).OrderBy(t => t));
				Assert.Contains("<p>html body</p>", blog.Articles.ToArray().Single(x => x.Title == "From html").Body);
				Assert.Equal(5, new Blog(target).Articles.Count);
				Assert.Equal(5, main.SelectedBlogBrowser.GetVisibleArticles().Length);

				// The RSS export takes a file name and then shows a box; its channel title is the
				// blog name and it carries all five articles.
				var q2 = Answer(FileName(rss), Box(DialogResult.OK));
				Click(main, "File", "Export", "RSS 2.0 Document");
				Assert.Empty(q2);
				RssDocument doc = new RssDocument(File.ReadAllText(rss));
				Assert.Equal("Target", doc.Channel.Title);
				Assert.Equal(new[] { "From ba", "From blog 1", "From blog 2", "From html", "Own" }, doc.Channel.Items.Select(i => i.Title).OrderBy(t => t));
			});
		}
	}
}
