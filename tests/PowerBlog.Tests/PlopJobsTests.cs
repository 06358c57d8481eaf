using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Crownwood.Magic.Menus;
using Xunit;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Blogger;
using Galvirel.Applications.PowerBlog.Controls;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Timer = System.Windows.Forms.Timer;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The plop and template jobs (J19-J28) through the main form's menus, toolbar and tree, against
	/// stubs/blogger_server.py on a free port, with the modal dialogs answered as a user would.
	/// </summary>
	public class PlopJobsTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "plopjobs-" + Guid.NewGuid().ToString("N"));
		private readonly bool autoSave = UserConfig.AutoSaveBlogs;
		private readonly Process server;
		private readonly string url;

		public PlopJobsTests()
		{
			Directory.CreateDirectory(dir);
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			url = "http://127.0.0.1:" + port + "/RPC2";
			string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/blogger_server.py"));
			ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + script + "\" --port " + port + " --user me --password pw --data \"" + Path.Combine(dir, "host.json") + "\"");
			psi.UseShellExecute = false;
			server = Process.Start(psi);
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", port).Close(); break; }
				catch (SocketException) { Thread.Sleep(100); }
			}
		}

		public void Dispose()
		{
			UserConfig.AutoSaveBlogs = autoSave;
			server.Kill();
			server.WaitForExit();
			try { Directory.Delete(dir, true); } catch {}
		}

		#region Helpers

		/// <summary>
		/// Answers the windows the next command shows, in order; returns the steps still waiting.
		/// After 20 seconds the open modal windows are closed so a test can't hang.
		/// </summary>
		static List<Timer> timers = new List<Timer>();
		static Queue<Func<Form, bool>> Answer(params Func<Form, bool>[] steps)
		{
			Queue<Func<Form, bool>> queue = new Queue<Func<Form, bool>>(steps);
			List<Form> done = new List<Form>();
			DateTime giveUp = DateTime.Now.AddSeconds(20);
			Timer timer = new Timer();
			timers.Add(timer);
			timer.Interval = 50;
			timer.Tick += delegate
			{
				if (queue.Count == 0 || DateTime.Now > giveUp)
				{
					timer.Stop();
					timer.Dispose();
					if (queue.Count > 0)
					{
						foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
						{
							if (f.Modal) f.Close();
						}
					}
					return;
				}
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (f.Visible && !done.Contains(f) && queue.Peek()(f))
					{
						done.Add(f);
						queue.Dequeue();
						return;
					}
				}
			};
			timer.Start();
			return queue;
		}

		static Func<Form, bool> On<T>(Action<T> act) where T : Form
		{
			return f =>
			{
				T d = f as T;
				if (d == null) return false;
				act(d);
				return true;
			};
		}

		static Func<Form, bool> Box(DialogResult answer)
		{
			return f =>
			{
				if (f.GetType().Name != "MessageBoxForm") return false;
				f.DialogResult = answer;
				return true;
			};
		}

		/// <summary>Answers an open file dialog with a file.</summary>
		static Func<Form, bool> FileName(string path)
		{
			return f =>
			{
				if (f.GetType().Name != "DialogForm") return false;
				FileDialog d = (FileDialog)Field(f, "owner");
				((ComboBox)Field(d, "fileNameComboBox")).Text = path;
				typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d, new object[] { d, EventArgs.Empty });
				return true;
			};
		}

		/// <summary>Answers a plop's configuration window: fills the Blogger form (null leaves a box) and saves, or cancels.</summary>
		static Func<Form, bool> Config(params string[] values)
		{
			return f =>
			{
				BloggerConfigForm form = f.Controls.OfType<BloggerConfigForm>().FirstOrDefault();
				if (form == null) return false;
				if (values.Length == 0)
				{
					f.Close();
					return true;
				}
				TextBox[] boxes = form.Controls.OfType<TextBox>().ToArray();
				for (int i = 0; i < values.Length; i++)
				{
					if (values[i] != null) boxes[i].Text = values[i];
				}
				form.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
				return true;
			};
		}

		static object Field(object target, string name)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (fi != null) return fi.GetValue(target);
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		static void PressOK(Form dialog)
		{
			((Button)dialog.AcceptButton).PerformClick();
		}

		static void Click(MainForm form, params string[] path)
		{
			MenuCommand mc = null;
			foreach (string name in path)
			{
				var list = mc == null ? Ui.Get<MenuControl>(form, "MainMenu").MenuCommands : mc.MenuCommands;
				mc = Enumerable.Range(0, list.Count).Select(i => list[i]).First(c => c.Text.Replace("&", "") == name.Replace("&", ""));
			}
			mc.PerformClick();
			Ui.Pump(300);
		}

		static void Toolbar(MainForm form, string tag)
		{
			ToolBar bar = Ui.Get<ToolBar>(form, "MainToolbar");
			ToolBarButton button = bar.Buttons.Cast<ToolBarButton>().First(b => b.Tag != null && b.Tag.ToString() == tag);
			Ui.Call(form, "MainToolbar_ButtonClick", bar, new ToolBarButtonClickEventArgs(button));
			Ui.Pump(300);
		}

		static BlogTreeView Tree(MainForm form)
		{
			return Ui.Get<BlogTreeView>(form, "BlogTree");
		}

		/// <summary>Selects the tree node with this tag (e.g. plopId + "__PLOP") and returns it.</summary>
		static TreeNode Select(MainForm form, string tag)
		{
			BlogTreeView tree = Tree(form);
			tree.UpdateTree();
			TreeNode node = Find(tree.Nodes, tag);
			Assert.NotNull(node);
			Ui.Call(form, "BlogTree_Enter", tree, EventArgs.Empty);
			tree.SelectedNode = node;
			Ui.Pump(200);
			return node;
		}

		static TreeNode Find(TreeNodeCollection nodes, string tag)
		{
			foreach (TreeNode n in nodes)
			{
				if (n.Tag != null && n.Tag.ToString() == tag) return n;
				TreeNode f = Find(n.Nodes, tag);
				if (f != null) return f;
			}
			return null;
		}

		/// <summary>Calls the server as a second client.</summary>
		object Host(string method, params object[] args)
		{
			return new XmlRpcClient(url).Call(method, args);
		}

		/// <summary>The server's post contents.</summary>
		string[] ServerPosts()
		{
			object[] posts = (object[])Host("blogger.getRecentPosts", "k", "1", "me", "pw", 1000);
			return posts.Cast<IDictionary<string, object>>().Select(p => (string)p["content"]).OrderBy(c => c).ToArray();
		}

		/// <summary>A saved blog with one Blogger plop at the server (login saved when asked) and one article per title.</summary>
		string SavedBlog(string name, bool login, params string[] titles)
		{
			Blog blog = new Blog();
			blog.Name = name;
			Plop plop = blog.CreatePlop("BloggerApi");
			plop.Name = "Host";
			plop.Url = url;
			if (login)
			{
				plop.LoginId = "me";
				plop.Password.DecodedValue = "pw";
			}
			foreach (string title in titles)
			{
				Article a = blog.CreateArticle();
				a.Title = title;
				a.Body = "<p>" + title + "</p>";
			}
			string path = Path.Combine(dir, name + ".blog");
			Assert.True(blog.SaveAs(path));
			return path;
		}

		static void Finish(MainForm main)
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f is TemplateEditor || f is ScriptEditor).ToArray()) f.Close();
			foreach (Timer t in timers) t.Dispose();
			timers.Clear();
			main.LoadedBlogs.Clear();
			Ui.Close(main);
		}

		#endregion

		[Fact]
		public void J19_NewPlop_FromBlogAndPlopMenusAndToolbar_ConfiguredPlopJoinsTree()
		{
			string path = SavedBlog("Fresh", false);
			Blog file = new Blog(path);
			file.RemovePlop(file.Plops[0]);
			Assert.True(file.Save());
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					var q = Answer(
						On<AddPlopDialog>(d =>
						{
							CheckedListBox list = Ui.Get<CheckedListBox>(d, "lstTypes");
							list.SetItemChecked(list.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == "BloggerApi"), true);
							PressOK(d);
						}),
						On<DescriptionDialog>(d => { d.Value_Name = "My host"; PressOK(d); }),
						Config(url, "1", "me", "pw"));
					Click(main, "Blog", "New Plop (Publishing Mechanism)...");
					Assert.Empty(q);

					Plop plop = blog.Plops.Cast<Plop>().Single();
					Assert.Equal("My host", plop.Name);
					Assert.Equal(url, plop.Url);
					Assert.Equal("me", plop.LoginId);
					Assert.Equal("pw", plop.Password.DecodedValue);
					TreeNode node = Select(main, plop.Id + "__PLOP");
					Assert.Equal("My host", node.Text);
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
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J20_PlopConfigurationDescriptionRenamePrimaryDisableRemove_PlopsTabAndDoubleClick()
		{
			string path = SavedBlog("Manage", true);
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					Plop first = blog.Plops[0];
					Plop second = blog.CreatePlop("BloggerApi");
					Select(main, first.Id + "__PLOP");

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
					Assert.Equal("Renamed", Select(main, first.Id + "__PLOP").Text);

					Click(main, "Plop", "Disable");
					Assert.False(first.PublishEnabled);
					Click(main, "Plop", "Enable");
					Assert.True(first.PublishEnabled);

					// Double-click on a plop node (which the tree first expands or collapses) opens its configuration window.
					foreach (bool expanded in new[] { false, true })
					{
						TreeNode node = Select(main, first.Id + "__PLOP");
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

					Select(main, second.Id + "__PLOP");
					Click(main, "Plop", "Primary");
					Assert.Same(second, blog.DefaultPlop);

					q = Answer(Box(DialogResult.OK));
					Click(main, "Plop", "Remove Plop");
					Assert.Empty(q);
					Assert.Equal(1, blog.Plops.Count);
					Tree(main).UpdateTree();
					Assert.Null(Find(Tree(main).Nodes, second.Id + "__PLOP"));
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J21_PublishBlog_EachMode_LoginDialogSaveKeepsIt_LogAndAutosave()
		{
			UserConfig.AutoSaveBlogs = true;
			string path = SavedBlog("Pub", false, "One", "Two");
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					Plop plop = blog.Plops[0];
					var q = Answer(On<Login>(d =>
					{
						d.Username = "me";
						d.Password = "pw";
						Ui.Get<CheckBox>(d, "chkSave").Checked = true;
						PressOK(d);
					}));
					Click(main, "Blog", "Publish New && Updated (default)");
					Assert.Empty(q);
					Assert.Equal(new[] { "<title>One</title><p>One</p>", "<title>Two</title><p>Two</p>" }, ServerPosts());
					Assert.Equal("me", plop.LoginId);
					Assert.Contains("publish completed successfully", main.txtLog.Text);
					Assert.Equal(1, new Blog(path).Articles[blog.Articles[0].Id].PlopReferences.Count);

					Article one = blog.Articles.ToArray().Single(a => a.Title == "One");
					one.Title = "One edited";
					Article three = main.SelectedBlogBrowser.CreateArticle();
					three.Title = "Three";
					Click(main, "Blog", "Publish", "New articles only");
					Assert.Equal(3, ServerPosts().Length);
					Assert.DoesNotContain(ServerPosts(), p => p.Contains("One edited"));

					Select(main, plop.Id + "__PLOP");
					Click(main, "Plop", "Publish", "All articles (update all)");
					Assert.Contains(ServerPosts(), p => p.StartsWith("<title>One edited</title>"));

					three.Title = "Three edited";
					Toolbar(main, "Publish");
					Assert.Contains(ServerPosts(), p => p.StartsWith("<title>Three edited</title>"));

					plop.Templates["main"].Text = "<html>$BlogItems$</html>";
					Click(main, "Blog", "Publish", "Remotely (no article updates)");
					Assert.Equal("<html>$BlogItems$</html>", Host("blogger.getTemplate", "k", "1", "me", "pw", "main"));
					Assert.Equal(3, ServerPosts().Length);
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J22_PublishArticle_FromArticleMenuAndFromEditor()
		{
			string path = SavedBlog("Single", true, "Menu", "Editor");
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					main.SelectedBlogBrowser.SelectedArticle = blog.Articles.ToArray().Single(a => a.Title == "Menu");
					Click(main, "Article", "Publish Article");
					Assert.Equal(new[] { "<title>Menu</title><p>Menu</p>" }, ServerPosts());

					Article art = blog.Articles.ToArray().Single(a => a.Title == "Editor");
					main.OpenArticle(art);
					Ui.Pump(300);
					ArticleEditor editor = Application.OpenForms.OfType<ArticleEditor>().Single(e => e.Article == art);
					Ui.Get<TextBox>(editor, "txtBody").Text = "<p>From the editor</p>";
					Ui.Get<Button>(editor, "btnPublish").PerformClick();
					Ui.Pump(300);
					Assert.Contains("<title>Editor</title><p>From the editor</p>", ServerPosts());
					Assert.False(art.Modified);
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J23_ImportRecentAllAndTemplates_FromBlogAndPlopMenus()
		{
			for (int i = 1; i <= 3; i++) Host("blogger.newPost", "k", "1", "me", "pw", "<title>Remote " + i + "</title><p>r" + i + "</p>", true);
			Host("blogger.setTemplate", "k", "1", "me", "pw", "<html>remote</html>", "main");
			string path = SavedBlog("Imports", true);
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					Plop plop = blog.Plops[0];
					plop.Settings["maxRecentPosts"] = "2";
					Click(main, "Blog", "Import Recent Articles");
					Assert.Equal(new[] { "Remote 2", "Remote 3" }, blog.Articles.ToArray().Select(a => a.Title).OrderBy(t => t));
					Assert.Contains("Import completed", main.txtLog.Text);

					Click(main, "Blog", "Import All Articles");
					Assert.Equal(3, blog.Articles.Count);
					Click(main, "Blog", "Import Template(s)");
					Assert.Equal("<html>remote</html>", plop.Templates["main"].Text);

					Host("blogger.newPost", "k", "1", "me", "pw", "<title>Remote 4</title>", true);
					Host("blogger.newPost", "k", "1", "me", "pw", "<title>Remote 5</title>", true);
					Host("blogger.setTemplate", "k", "1", "me", "pw", "<html>again</html>", "main");
					Select(main, plop.Id + "__PLOP");
					Click(main, "Plop", "Import Recent Articles");
					Assert.Equal(5, blog.Articles.Count);
					Host("blogger.newPost", "k", "1", "me", "pw", "<title>Remote 6</title>", true);
					Click(main, "Plop", "Import All Articles");
					Assert.Equal(6, blog.Articles.Count);
					Click(main, "Plop", "Import Template(s)");
					Assert.Equal("<html>again</html>", plop.Templates["main"].Text);
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J24_DeletePublishedArticle_RemoveFromWebDeletesThePost()
		{
			string path = SavedBlog("Gone", true, "Doomed", "Stays");
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					main.PublishBlog(blog, Plop.PublishMode.NewAndUpdated);
					Assert.Equal(2, ServerPosts().Length);

					Article doomed = blog.Articles.ToArray().Single(a => a.Title == "Doomed");
					main.SelectedBlogBrowser.SelectedArticle = doomed;
					var q = Answer(Box(DialogResult.OK), Box(DialogResult.OK));
					Click(main, "Article", "Delete Article");
					Assert.Empty(q);
					Assert.Equal(new[] { "<title>Stays</title><p>Stays</p>" }, ServerPosts());
					Assert.True(doomed.Deleted);
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J25_SynchronizeFromToolbar_AndPlopsMarkedToSyncAtStart()
		{
			Host("blogger.newPost", "k", "1", "me", "pw", "<title>Posted elsewhere</title><p>x</p>", true);
			string path = SavedBlog("Sync", true, "Local");
			string atStart = SavedBlog("AtStart", true);
			Blog file = new Blog(atStart);
			file.Plops[0].SynchronizeOnLoad = true;
			Assert.True(file.Save());
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					Toolbar(main, "Synchronize");
					Assert.Equal(new[] { "Local", "Posted elsewhere" }, main.SelectedBlogBrowser.GetVisibleArticles().Select(a => a.Title).OrderBy(t => t));
				}
				finally
				{
					Finish(main);
				}

				new UserConfig { DefaultBlogs = new[] { atStart } }.Save();
				main = Ui.StartMainForm();
				try
				{
					Blog blog = main.LoadedBlogs.Cast<Blog>().Single(b => b.Name == "AtStart");
					for (int i = 0; i < 100 && blog.Articles.Count == 0; i++) Ui.Pump(100);
					Assert.Equal("Posted elsewhere", blog.Articles[0].Title);
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J26_ImportPlopFile_OfferedInNewPlopDialog_BecomesAPlopOfTheBlog()
		{
			string name = "imported-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string plopFile = Path.Combine(dir, name + ".plop");
			File.WriteAllText(plopFile, "<plop type=\"BloggerApi\"><settings><setting name=\"plopName\">Scripted host</setting></settings>"
				+ "<templates><template id=\"page\" locked=\"false\">&lt;p/&gt;</template></templates><scripts /></plop>");
			string copy = Path.Combine(App.AppDir, "Scripted Plops", name + ".plop");
			string path = SavedBlog("Target", false);
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					var q = Answer(FileName(plopFile), Box(DialogResult.OK));
					Click(main, "File", "Import", "Plop...");
					Assert.Empty(q);
					Assert.True(File.Exists(copy));

					q = Answer(On<AddPlopDialog>(d =>
					{
						CheckedListBox list = Ui.Get<CheckedListBox>(d, "lstTypes");
						list.SetItemChecked(list.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == name + " (scripted)"), true);
						PressOK(d);
					}));
					Click(main, "Blog", "New Plop (Publishing Mechanism)...");
					Assert.Empty(q);
					Plop plop = blog.Plops.Cast<Plop>().Single(p => p.Name == "Scripted host");
					Assert.IsType<BloggerApi>(plop);
					Assert.Equal("<p/>", plop.Templates["page"].Text);
					Assert.NotNull(Select(main, plop.Id + "__PLOP"));
				}
				finally
				{
					File.Delete(copy);
					Finish(main);
				}
			});
		}

		[Fact]
		public void J27_TemplateEditor_NewEditDeleteThroughMenusAndTree_KeptAndSentRemotely()
		{
			Host("blogger.setTemplate", "k", "1", "me", "pw", "<html>host</html>", "main");
			string path = SavedBlog("Templates", true);
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					Plop plop = blog.Plops[0];
					Select(main, plop.Id + "__PLOP");
					Click(main, "Plop", "Import Template(s)");

					// Double-click on the Templates node (which the tree first expands) opens the editor.
					Select(main, plop.Id + "__TEMPLATES").Toggle();
					Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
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
					TreeNode sidebar = Select(main, "sidebar__TEMPLATE");

					// Double-click on the main template's node selects it in the editor.
					Select(main, "main__TEMPLATE");
					Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
					Assert.Equal("<html>host</html>", Ui.Get<TextBox>(editor, "txtText").Text);
					Ui.Get<TextBox>(editor, "txtText").Text = "<html>edited</html>";
					Ui.Get<Button>(editor, "btnSave").PerformClick();

					Select(main, plop.Id + "__PLOP");
					Click(main, "Plop", "Publish", "Remotely (no article updates)");
					Assert.Equal("<html>edited</html>", Host("blogger.getTemplate", "k", "1", "me", "pw", "main"));

					Select(main, "sidebar__TEMPLATE");
					Click(main, "Plop", "Templates", "Delete Template...");
					Assert.Null(plop.Templates["sidebar"]);
					Tree(main).UpdateTree();
					Assert.Null(Find(Tree(main).Nodes, "sidebar__TEMPLATE"));

					Click(main, "File", "Save Blog");
					Plop again = new Blog(path).Plops[plop.Id];
					Assert.Equal("<html>edited</html>", again.Templates["main"].Text);
					Assert.Null(again.Templates["sidebar"]);
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J28_ScriptEditor_NewEditDeleteThroughMenusAndTree_Kept()
		{
			string path = SavedBlog("Scripts", true);
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Blog blog = main.OpenBlog(path);
					Ui.Pump(300);
					Plop plop = blog.Plops[0];
					Select(main, plop.Id + "__PLOP");

					var q = Answer(On<InputBox>(d => { d.Value = "tidy"; PressOK(d); }));
					Click(main, "Plop", "Scripts", "New Script...");
					Assert.Empty(q);
					ScriptEditor editor = Application.OpenForms.OfType<ScriptEditor>().Single();
					Ui.Get<TextBox>(editor, "txtText").Text = "x = 1";
					Ui.Get<Button>(editor, "btnSave").PerformClick();
					Assert.Equal("x = 1", plop.Scripts["tidy"].Text);
					Assert.NotNull(Select(main, "tidy__SCRIPT"));
					q = Answer(On<InputBox>(d => { d.Value = "other"; PressOK(d); }));
					Click(main, "Plop", "Scripts", "New Script...");
					Assert.Empty(q);
					editor.Close();
					Ui.Pump(100);

					// Double-click on the Scripts node opens the editor again.
					Select(main, plop.Id + "__SCRIPTS");
					Ui.Call(main, "BlogTree_DoubleClick", Tree(main), EventArgs.Empty);
					editor = Application.OpenForms.OfType<ScriptEditor>().Single();
					Select(main, "tidy__SCRIPT");
					Click(main, "Plop", "Scripts", "Edit Script...");
					Assert.Equal("x = 1", Ui.Get<TextBox>(editor, "txtText").Text);

					Select(main, "other__SCRIPT");
					Click(main, "Plop", "Scripts", "Delete Script...");
					Assert.Null(plop.Scripts["other"]);
					Tree(main).UpdateTree();
					Assert.Null(Find(Tree(main).Nodes, "other__SCRIPT"));

					Click(main, "File", "Save Blog");
					Plop again = new Blog(path).Plops[plop.Id];
					Assert.Equal("x = 1", again.Scripts["tidy"].Text);
					Assert.Null(again.Scripts["other"]);
				}
				finally
				{
					Finish(main);
				}
			});
		}
	}
}
