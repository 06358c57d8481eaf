/*
 * Runs the plop, template and script jobs the way a user would: menu, toolbar and tree clicks on
 * the main form, with each modal dialog answered ahead of time by Answer. The queue Answer returns
 * empties as dialogs are answered, so Assert.Empty proves every expected dialog appeared and
 * Assert.Single proves one answer was never needed. Blog files, NewBlog, Save and WithBlog come
 * from BlogFilesTests; each test also owns a BloggerHost whose posts and template are read after
 * each action. Plop-menu actions follow Select, which refreshes and focuses the tree before
 * choosing the node they act on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static PowerBlog.Tests.Ui;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Blogger;
using Galvirel.Applications.PowerBlog.Controls;
using Galvirel.Applications.PowerBlog.PersonalClient;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The plop and template jobs (J19-J28) through the main form's menus, toolbar and tree, against
	/// stubs/blogger_server.py on a free port, with the modal dialogs answered as a user would.
	/// </summary>
	public class PlopJobsTests : BlogFilesTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own host with no posts
		/// left from another.
		/// </summary>
		private readonly Ui.BloggerHost host = new Ui.BloggerHost();

		public override void Dispose()
		{
			// The host is stopped before the base class does its own cleanup.
			host.Dispose();
			base.Dispose();
		}

		/// <summary>Selects the tree node with this tag (e.g. plopId + "__PLOP") and returns it.</summary>
		static TreeNode Select(MainForm form, string tag)
		{
			// UpdateTree runs first so nodes for plops, templates or scripts added since the last
			// refresh exist before the search.
			BlogTreeView tree = Tree(form);
			tree.UpdateTree();
			TreeNode node = Find(tree.Nodes, tag);
			Assert.NotNull(node);
			// The form's BlogTree_Enter handler runs as if the tree took focus, then the node is
			// selected and the pump lets selection handlers finish.
			Ui.Call(form, "BlogTree_Enter", tree, EventArgs.Empty);
			tree.SelectedNode = node;
			Ui.Pump(200);
			return node;
		}

		/// <summary>Ticks this plop type in the new plop dialog and presses OK.</summary>
		static Func<Form, bool> AddPlop(string type)
		{
			return On<AddPlopDialog>(d =>
			{
				CheckedListBox list = Ui.Get<CheckedListBox>(d, "lstTypes");
				// The index is found by display text; if the type is not listed, FindIndex gives
				// -1 and SetItemChecked throws, failing the test.
				list.SetItemChecked(list.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == type), true);
				PressOK(d);
			});
		}

		/// <summary>The host's post contents.</summary>
		string[] ServerPosts()
		{
			// Sorting makes comparisons independent of the order the host keeps its posts in.
			return host.Posts().Values.OrderBy(c => c).ToArray();
		}

		/// <summary>A saved blog with one Blogger plop at the host (login saved when asked) and one article per title.</summary>
		string SavedBlog(string name, bool login, params string[] titles)
		{
			// With no titles the blog has no articles; the login flag decides whether AddPlop
			// stores a login on the plop.
			Blog blog = NewBlog(name, titles);
			host.AddPlop(blog, login).Name = "Host";
			return Save(blog, Path.Combine(dir, name + ".blog"));
		}

		[Fact]
		public void J19_NewPlop_FromBlogAndPlopMenusAndToolbar_ConfiguredPlopJoinsTree()
		{
			string path = SavedBlog("Fresh", false);
			Blog file = new Blog(path);
			// The plop is removed from the saved file so the blog opens with none.
			file.RemovePlop(file.Plops[0]);
			Assert.True(file.Save());
			WithBlog(path, (main, blog) =>
			{
				// Cancelled while the Plops tab shows, the new plop leaves the blog, its list and its form, with no error box.
				BlogBrowser browser = main.SelectedBlogBrowser;
				browser.CurrentView = BlogBrowser.BlogBrowserView.Plop;
				// Config() with no values is the cancelled configuration; the Box answer is a
				// guard, and Assert.Single shows it went unused, so no message box appeared.
				var q = Answer(AddPlop("BloggerApi"), On<DescriptionDialog>(PressOK), Config(), Box(DialogResult.OK));
				Click(main, "Blog", "New Plop (Publishing Mechanism)...");
				Assert.Single(q);
				// Clearing drops the unused answer so it cannot answer a dialog later in the test.
				q.Clear();
				Assert.Equal(0, blog.Plops.Count);
				Assert.Empty(Ui.Get<ListBox>(browser, "PlopList").Items);
				Assert.Empty(Ui.Get<Panel>(browser, "PlopConfigPanel").Controls);

				// This round names the plop and fills URL, blog id, login and password, so all
				// three answers are used.
				q = Answer(
					AddPlop("BloggerApi"),
					On<DescriptionDialog>(d => { d.Value_Name = "My host"; PressOK(d); }),
					Config(host.Url, "1", "me", "pw"));
				Click(main, "Blog", "New Plop (Publishing Mechanism)...");
				Assert.Empty(q);

				Plop plop = blog.Plops.Cast<Plop>().Single();
				Assert.Equal("My host", plop.Name);
				Assert.Equal(host.Url, plop.Url);
				Assert.Equal("me", plop.LoginId);
				// The password is kept encoded; DecodedValue gives back the text typed in the
				// dialog.
				Assert.Equal("pw", plop.Password.DecodedValue);
				TreeNode node = Select(main, plop.Id + "__PLOP");
				Assert.Equal("My host", node.Text);
				// Sorted descending, the child tags come out TEMPLATES before SCRIPTS.
				Assert.Equal(new[] { plop.Id + "__TEMPLATES", plop.Id + "__SCRIPTS" }, node.Nodes.Cast<TreeNode>().Select(n => n.Tag.ToString()).OrderByDescending(t => t));
				Assert.Equal(2, Find(node.Nodes, plop.Id + "__TEMPLATES").Nodes.Count);

				// Plop > New Plop and the toolbar's Add Plop offer the same dialog.
				q = Answer(On<AddPlopDialog>(d => d.Close()));
				Click(main, "Plop", "New Plop...");
				Assert.Empty(q);
				q = Answer(On<AddPlopDialog>(d => d.Close()));
				Toolbar(main, "AddPlop");
				Assert.Empty(q);
				Assert.Equal(1, blog.Plops.Count);
			});
		}

		[Fact]
		public void J20_PlopConfigurationDescriptionRenamePrimaryDisableRemove_PlopsTabAndDoubleClick()
		{
			string path = SavedBlog("Manage", true);
			WithBlog(path, (main, blog) =>
			{
				Plop first = blog.Plops[0];
				// The second plop is made directly with CreatePlop, with no dialogs, to be made
				// primary and removed later.
				Plop second = blog.CreatePlop("BloggerApi");
				Select(main, first.Id + "__PLOP");

				// Only the blog id is given, and only it is checked.
				var q = Answer(Config(null, "7"));
				Click(main, "Plop", "Configuration...");
				Assert.Empty(q);
				Assert.Equal("7", first.Settings["blogId"]);

				q = Answer(On<DescriptionDialog>(d => { d.Value_Description = "The host"; PressOK(d); }));
				Click(main, "Plop", "Description...");
				Assert.Empty(q);
				Assert.Equal("The host", first.Description);

				q = Answer(On<InputBox>(d => { d.Value = "Renamed"; PressOK(d); }));
				Click(main, "Plop", "Rename...");
				Assert.Empty(q);
				Assert.Equal("Renamed", first.Name);
				// Select runs UpdateTree, so the node text already shows the new name.
				Assert.Equal("Renamed", Select(main, first.Id + "__PLOP").Text);

				Click(main, "Plop", "Disable");
				Assert.False(first.PublishEnabled);
				Click(main, "Plop", "Enable");
				Assert.True(first.PublishEnabled);

				// Double-click on a plop node (which the tree first expands or collapses) opens its configuration window.
				foreach (bool expanded in new[] { false, true })
				{
					TreeNode node = Select(main, first.Id + "__PLOP");
					// Toggle flips the node on each pass, so the double-click is tried once from
					// each expansion state.
					node.Toggle();
					q = Answer(Config());
					Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
					Assert.Empty(q);
				}

				// The blog tab's Plops tab shows the configuration form, with changes made in the
				// plop's window; its button opens that window.
				BlogBrowser browser = main.SelectedBlogBrowser;
				browser.CurrentView = BlogBrowser.BlogBrowserView.Plop;
				browser.SelectedPlop = first;
				// Reads the second text box of the configuration form placed in the Plops tab
				// panel, which holds the blog id.
				Func<string> shownBlogId = () => ((BloggerConfigForm)Ui.Get<Panel>(browser, "PlopConfigPanel").Controls[0]).Controls.OfType<TextBox>().ToArray()[1].Text;
				Assert.Equal("7", shownBlogId());
				q = Answer(Config(null, "8"));
				Ui.Get<Button>(browser, "cmdExternUI").PerformClick();
				Assert.Empty(q);
				Assert.Equal("8", first.Settings["blogId"]);
				Assert.Equal("8", shownBlogId());
				q = Answer(Config(null, "9"));
				Click(main, "Plop", "Configuration...");
				Assert.Empty(q);
				Assert.Equal("9", shownBlogId());
				// Switching to the Article view and back rebuilds the panel, so a setting changed
				// in code is shown.
				browser.CurrentView = BlogBrowser.BlogBrowserView.Article;
				first.Settings["blogId"] = "10";
				browser.CurrentView = BlogBrowser.BlogBrowserView.Plop;
				Assert.Equal("10", shownBlogId());

				Select(main, second.Id + "__PLOP");
				Click(main, "Plop", "Primary");
				Assert.Same(second, blog.DefaultPlop);

				// Removed from the tree, the plop shown in the Plops tab leaves it to the other one.
				browser.SelectedPlop = second;
				// The OK answer confirms the removal.
				q = Answer(Box(DialogResult.OK));
				Click(main, "Plop", "Remove Plop");
				Assert.Empty(q);
				Assert.Equal(1, blog.Plops.Count);
				Tree(main).UpdateTree();
				Assert.Null(Find(Tree(main).Nodes, second.Id + "__PLOP"));
				// The Plops tab falls back to the first plop, whose form still shows "10".
				Assert.Equal("10", shownBlogId());

				// Removed from the blog tab while its Plops tab shows, the last plop leaves the list and its form.
				Ui.Call(main, "DocList_SelectionChanged", null, EventArgs.Empty);
				q = Answer(Box(DialogResult.OK));
				Click(main, "Plop", "Remove Plop");
				Assert.Empty(q);
				Assert.Equal(0, blog.Plops.Count);
				Assert.Empty(Ui.Get<ListBox>(browser, "PlopList").Items);
				Assert.Empty(Ui.Get<Panel>(browser, "PlopConfigPanel").Controls);
			});
		}

		[Fact]
		public void J21_PublishBlog_EachMode_LoginDialogSaveKeepsIt_LogAndAutosave()
		{
			// With autosave on, publishing writes the blog file, which is read back from disk
			// below.
			UserConfig.AutoSaveBlogs = true;
			string path = SavedBlog("Pub", false, "One", "Two");
			WithBlog(path, (main, blog) =>
			{
				Plop plop = blog.Plops[0];
				// The blog was saved without a login, so publishing asks; ticking chkSave keeps
				// the login on the plop afterwards.
				var q = Answer(On<Login>(d =>
				{
					d.Username = "me";
					d.Password = "pw";
					Ui.Get<CheckBox>(d, "chkSave").Checked = true;
					PressOK(d);
				}));
				Click(main, "Blog", "Publish New && Updated (default)");
				Assert.Empty(q);
				Assert.Equal(new[] { "<title>One</title><p>One body</p>", "<title>Two</title><p>Two body</p>" }, ServerPosts());
				Assert.Equal("me", plop.LoginId);
				Assert.Contains("publish completed successfully", main.txtLog.Text);
				// The reloaded file already holds the article's plop reference, so the autosave
				// ran after publishing.
				Assert.Equal(1, new Blog(path).Articles[blog.Articles[0].Id].PlopReferences.Count);

				Article one = blog.Articles.ToArray().Single(a => a.Title == "One");
				one.Title = "One edited";
				Article three = main.SelectedBlogBrowser.CreateArticle();
				three.Title = "Three";
				// New articles only posts Three and leaves the edited One as it was: three posts,
				// none titled "One edited".
				Click(main, "Blog", "Publish", "New articles only");
				Assert.Equal(3, ServerPosts().Length);
				Assert.DoesNotContain(ServerPosts(), p => p.Contains("One edited"));

				Select(main, plop.Id + "__PLOP");
				// A full update resends every article, including the edited One.
				Click(main, "Plop", "Publish", "All articles (update all)");
				Assert.Contains(ServerPosts(), p => p.StartsWith("<title>One edited</title>"));

				three.Title = "Three edited";
				Toolbar(main, "Publish");
				Assert.Contains(ServerPosts(), p => p.StartsWith("<title>Three edited</title>"));

				plop.Templates["main"].Text = "<html>$BlogItems$</html>";
				// Remote publishing sends the template only; the post count stays at three.
				Click(main, "Blog", "Publish", "Remotely (no article updates)");
				Assert.Equal("<html>$BlogItems$</html>", host.Template);
				Assert.Equal(3, ServerPosts().Length);
			});
		}

		[Fact]
		public void J22_PublishArticle_FromArticleMenuAndFromEditor()
		{
			string path = SavedBlog("Single", true, "Menu", "Editor");
			WithBlog(path, (main, blog) =>
			{
				// Selecting the article makes it the target of Article > Publish Article.
				main.SelectedBlogBrowser.SelectedArticle = blog.Articles.ToArray().Single(a => a.Title == "Menu");
				Click(main, "Article", "Publish Article");
				Assert.Equal(new[] { "<title>Menu</title><p>Menu body</p>" }, ServerPosts());

				Article art = blog.Articles.ToArray().Single(a => a.Title == "Editor");
				main.OpenArticle(art);
				// The pump lets the editor open before it is looked up among the open forms.
				Ui.Pump(300);
				ArticleEditor editor = Application.OpenForms.OfType<ArticleEditor>().Single(e => e.Article == art);
				Ui.Get<TextBox>(editor, "txtBody").Text = "<p>From the editor</p>";
				Ui.Get<Button>(editor, "btnPublish").PerformClick();
				Ui.Pump(300);
				Assert.Contains("<title>Editor</title><p>From the editor</p>", ServerPosts());
				// Publishing from the editor clears the article's Modified flag.
				Assert.False(art.Modified);
			});
		}

		[Fact]
		public void J23_ImportRecentAllAndTemplates_FromBlogAndPlopMenus()
		{
			// The host holds three posts before the blog exists, so every article comes from an
			// import.
			for (int i = 1; i <= 3; i++) host.NewPost("<title>Remote " + i + "</title><p>r" + i + "</p>");
			host.Template = "<html>remote</html>";
			string path = SavedBlog("Imports", true);
			WithBlog(path, (main, blog) =>
			{
				Plop plop = blog.Plops[0];
				// With maxRecentPosts at 2, the recent import brings only the two highest-numbered
				// posts, Remote 2 and Remote 3.
				plop.Settings["maxRecentPosts"] = "2";
				Click(main, "Blog", "Import Recent Articles");
				Assert.Equal(new[] { "Remote 2", "Remote 3" }, blog.Articles.ToArray().Select(a => a.Title).OrderBy(t => t));
				Assert.Contains("Import completed", main.txtLog.Text);
				Assert.Equal(2, main.SelectedBlogBrowser.GetVisibleArticles().Length);

				// Import All adds only the missing Remote 1, giving three visible articles.
				Click(main, "Blog", "Import All Articles");
				Assert.Equal(3, main.SelectedBlogBrowser.GetVisibleArticles().Length);
				Click(main, "Blog", "Import Template(s)");
				Assert.Equal("<html>remote</html>", plop.Templates["main"].Text);

				host.NewPost("<title>Remote 4</title>");
				host.NewPost("<title>Remote 5</title>");
				host.Template = "<html>again</html>";
				Select(main, plop.Id + "__PLOP");
				// The same jobs through the Plop menu: the recent import brings Remote 4 and 5,
				// giving five articles, and Import All then adds Remote 6.
				Click(main, "Plop", "Import Recent Articles");
				Assert.Equal(5, blog.Articles.Count);
				host.NewPost("<title>Remote 6</title>");
				Click(main, "Plop", "Import All Articles");
				Assert.Equal(6, main.SelectedBlogBrowser.GetVisibleArticles().Length);
				Click(main, "Plop", "Import Template(s)");
				Assert.Equal("<html>again</html>", plop.Templates["main"].Text);
			});
		}

		[Fact]
		public void J24_DeletePublishedArticle_RemoveFromWebDeletesThePost()
		{
			string path = SavedBlog("Gone", true, "Doomed", "Stays");
			WithBlog(path, (main, blog) =>
			{
				// Published directly through PublishBlog so both posts exist on the host before
				// the delete.
				main.PublishBlog(blog, Plop.PublishMode.NewAndUpdated);
				Assert.Equal(2, ServerPosts().Length);

				// with the login no longer saved, the login dialog asks for it
				blog.Plops[0].LoginId = "";
				Article doomed = blog.Articles.ToArray().Single(a => a.Title == "Doomed");
				main.SelectedBlogBrowser.SelectedArticle = doomed;
				// Answers in order: confirm the delete, Yes to removing the post from the web,
				// then the login the cleared LoginId makes necessary.
				var q = Answer(Box(DialogResult.OK), Box(DialogResult.Yes), On<Login>(d => { d.Username = "me"; d.Password = "pw"; PressOK(d); }));
				Click(main, "Article", "Delete Article");
				Assert.Empty(q);
				Assert.Equal(new[] { "<title>Stays</title><p>Stays body</p>" }, ServerPosts());
				Assert.Contains("Post of article \"Doomed\" removed.", main.txtLog.Text);
				// The article stays in the blog, marked Deleted.
				Assert.True(doomed.Deleted);
			});
		}

		[Fact]
		public void J25_SynchronizeFromToolbar_AndPlopsMarkedToSyncAtStart()
		{
			// This post exists only on the host, so synchronizing must bring it in.
			host.NewPost("<title>Posted elsewhere</title><p>x</p>");
			string path = SavedBlog("Sync", true, "Local");
			string atStart = SavedBlog("AtStart", true);
			Blog file = new Blog(atStart);
			// The second blog's plop is set to synchronize on load and saved, to be opened at
			// start in the second session.
			file.Plops[0].SynchronizeOnLoad = true;
			Assert.True(file.Save());
			WithBlog(path, (main, blog) =>
			{
				Toolbar(main, "Synchronize");
				Assert.Equal(new[] { "Local", "Posted elsewhere" }, main.SelectedBlogBrowser.GetVisibleArticles().Select(a => a.Title).OrderBy(t => t));
				Assert.Contains("1 new post(s) imported.", main.txtLog.Text);
			});
			// Only the AtStart blog is listed, so it is the one loaded and synchronized at start.
			new UserConfig { DefaultBlogs = new[] { atStart } }.Save();
			WithMainForm(main =>
			{
				Blog blog = main.LoadedBlogs.Cast<Blog>().Single(b => b.Name == "AtStart");
				// Until waits for the article because the sync at start may finish after the form
				// is shown.
				Until(() => blog.Articles.Count > 0);
				Assert.Equal("Posted elsewhere", blog.Articles[0].Title);
			});
		}

		[Fact]
		public void J26_ImportPlopFile_OfferedInNewPlopDialog_BecomesAPlopOfTheBlog()
		{
			// A random name keeps the copy in the Scripted Plops folder apart from other runs;
			// finally deletes it.
			string name = "imported-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string plopFile = Path.Combine(dir, name + ".plop");
			// A BloggerApi plop with a name setting and one template "page" whose escaped text is
			// "<p/>".
			File.WriteAllText(plopFile, "<plop type=\"BloggerApi\"><settings><setting name=\"plopName\">Scripted host</setting></settings>"
				+ "<templates><template id=\"page\" locked=\"false\">&lt;p/&gt;</template></templates><scripts /></plop>");
			string copy = Path.Combine(App.AppDir, "Scripted Plops", name + ".plop");
			string path = SavedBlog("Target", false);
			try
			{
				WithBlog(path, (main, blog) =>
				{
					var q = Answer(FileName(plopFile), Box(DialogResult.OK));
					Click(main, "File", "Import", "Plop...");
					Assert.Empty(q);
					Assert.True(File.Exists(copy));

					// The imported file is offered in the type list as its name followed by "
					// (scripted)".
					q = Answer(AddPlop(name + " (scripted)"));
					Click(main, "Blog", "New Plop (Publishing Mechanism)...");
					Assert.Empty(q);
					Plop plop = blog.Plops.Cast<Plop>().Single(p => p.Name == "Scripted host");
					// The type attribute decides the class: the new plop is a BloggerApi.
					Assert.IsType<BloggerApi>(plop);
					Assert.Equal("<p/>", plop.Templates["page"].Text);
					Assert.NotNull(Select(main, plop.Id + "__PLOP"));
				});
			}
			finally
			{
				File.Delete(copy);
			}
		}

		[Fact]
		public void J27_TemplateEditor_NewEditDeleteThroughMenusAndTree_KeptAndSentRemotely()
		{
			host.Template = "<html>host</html>";
			string path = SavedBlog("Templates", true);
			WithBlog(path, (main, blog) =>
			{
				Plop plop = blog.Plops[0];
				Select(main, plop.Id + "__PLOP");
				// The host template is imported into the plop's main template, which the editor
				// shows below.
				Click(main, "Plop", "Import Template(s)");

				// Double-click on the Templates node (which the tree first expands) opens the editor.
				Select(main, plop.Id + "__TEMPLATES").Toggle();
				Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
				// Closed so that the next opening gives exactly one editor.
				Application.OpenForms.OfType<TemplateEditor>().Single().Close();
				Ui.Pump(100);

				Select(main, plop.Id + "__PLOP");
				Click(main, "Plop", "Templates", "Template Editor");
				TemplateEditor editor = Application.OpenForms.OfType<TemplateEditor>().Single();
				Assert.Equal("<html>host</html>", Ui.Get<TextBox>(editor, "txtText").Text);

				var q = Answer(On<InputBox>(d => { d.Value = "sidebar"; PressOK(d); }));
				Click(main, "Plop", "Templates", "New Template...");
				Assert.Empty(q);
				Assert.NotNull(plop.Templates["sidebar"]);
				Ui.Get<TextBox>(editor, "txtText").Text = "<div>side</div>";
				Ui.Get<Button>(editor, "btnSave").PerformClick();
				Assert.Equal("<div>side</div>", plop.Templates["sidebar"].Text);
				// The saved template has its own node in the tree.
				TreeNode sidebar = Select(main, "sidebar__TEMPLATE");

				// Double-click on the main template's node selects it in the editor.
				Select(main, "main__TEMPLATE");
				// Double-click on the main template node switches the open editor to that
				// template.
				Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
				Assert.Equal("<html>host</html>", Ui.Get<TextBox>(editor, "txtText").Text);
				Ui.Get<TextBox>(editor, "txtText").Text = "<html>edited</html>";
				Ui.Get<Button>(editor, "btnSave").PerformClick();

				Select(main, plop.Id + "__PLOP");
				// Remote publishing sends the edited main template to the host.
				Click(main, "Plop", "Publish", "Remotely (no article updates)");
				Assert.Equal("<html>edited</html>", host.Template);

				Select(main, "sidebar__TEMPLATE");
				Click(main, "Plop", "Templates", "Delete Template...");
				Assert.Null(plop.Templates["sidebar"]);
				Tree(main).UpdateTree();
				Assert.Null(Find(Tree(main).Nodes, "sidebar__TEMPLATE"));

				// Saved and reloaded from disk: the edited main template is kept and the deleted
				// sidebar is gone.
				Click(main, "File", "Save Blog");
				Plop again = new Blog(path).Plops[plop.Id];
				Assert.Equal("<html>edited</html>", again.Templates["main"].Text);
				Assert.Null(again.Templates["sidebar"]);
			});
		}

		[Fact]
		public void J28_ScriptEditor_NewEditDeleteThroughMenusAndTree_Kept()
		{
			string path = SavedBlog("Scripts", true);
			WithBlog(path, (main, blog) =>
			{
				Plop plop = blog.Plops[0];
				Select(main, plop.Id + "__PLOP");

				// New Script asks for a name, then opens the script editor on it.
				var q = Answer(On<InputBox>(d => { d.Value = "tidy"; PressOK(d); }));
				Click(main, "Plop", "Scripts", "New Script...");
				Assert.Empty(q);
				ScriptEditor editor = Application.OpenForms.OfType<ScriptEditor>().Single();
				Ui.Get<TextBox>(editor, "txtText").Text = "x = 1";
				Ui.Get<Button>(editor, "btnSave").PerformClick();
				Assert.Equal("x = 1", plop.Scripts["tidy"].Text);
				Assert.NotNull(Select(main, "tidy__SCRIPT"));
				// A second script, "js", is made to be deleted later.
				q = Answer(On<InputBox>(d => { d.Value = "js"; PressOK(d); }));
				Click(main, "Plop", "Scripts", "New Script...");
				Assert.Empty(q);
				// The editor is closed so the double-click below must open it again.
				editor.Close();
				Ui.Pump(100);

				// Double-click on the Scripts node opens the editor again.
				Select(main, plop.Id + "__SCRIPTS");
				Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
				editor = Application.OpenForms.OfType<ScriptEditor>().Single();
				Select(main, "tidy__SCRIPT");
				// Edit Script shows the selected script's text in the open editor.
				Click(main, "Plop", "Scripts", "Edit Script...");
				Assert.Equal("x = 1", Ui.Get<TextBox>(editor, "txtText").Text);

				Select(main, "js__SCRIPT");
				// The double-click selects the js script before Delete Script removes it.
				Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
				Click(main, "Plop", "Scripts", "Delete Script...");
				Assert.Null(plop.Scripts["js"]);
				Tree(main).UpdateTree();
				Assert.Null(Find(Tree(main).Nodes, "js__SCRIPT"));

				// Saved and reloaded: tidy is kept with its text and js is gone.
				Click(main, "File", "Save Blog");
				Plop again = new Blog(path).Plops[plop.Id];
				Assert.Equal("x = 1", again.Scripts["tidy"].Text);
				Assert.Null(again.Scripts["js"]);
			});
		}
	}
}
