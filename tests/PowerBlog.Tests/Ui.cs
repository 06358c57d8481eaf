using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Crownwood.Magic.Menus;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Blogger;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;
using Galvirel.Applications.PowerBlog.Controls;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;
using Timer = System.Windows.Forms.Timer;

// Windows Forms objects belong to the thread that made them, so the tests share one UI thread
// and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerBlog.Tests
{
	/// <summary>Runs test code on the one UI thread and helps tests reach the form's parts.</summary>
	public static class Ui
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

		static Ui()
		{
			// The program's user folder (powerblog.config, cached feeds) lies under the XDG config folder:
			// the tests get their own, so they leave the user's remembered blogs alone.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "powerblog-tests-" + Guid.NewGuid().ToString("N")));
			Thread t = new Thread(() =>
			{
				while (true)
				{
					Action a;
					if (queue.TryTake(out a, 10)) a();
					Application.DoEvents();
				}
			});
			t.IsBackground = true;
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
		}

		/// <summary>Runs the action on the UI thread and rethrows what it throws.</summary>
		public static void Run(Action action)
		{
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			queue.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
			if (!done.Wait(TimeSpan.FromMinutes(2))) throw new TimeoutException("UI thread hung");
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Processes window messages for a while (inside Run).</summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(5); }
		}

		static MainForm current;

		/// <summary>Starts the main form as App.Main does, without the update check, with these arguments; a form a test left open goes first.</summary>
		public static MainForm StartMainForm(params string[] args)
		{
			if (current != null) current.Dispose();
			bool autoUpdate = UserConfig.AutoUpdate;
			UserConfig.AutoUpdate = false;
			Globals.LicenseKey = App.AppKey;
			Globals.AppUserPath = App.UserDir;
			App.StartupArgs = args;
			MainForm form = new MainForm();
			App.fMainForm = current = form;
			try
			{
				form.Show();
				Pump(200);
			}
			finally
			{
				UserConfig.AutoUpdate = autoUpdate;
			}
			return form;
		}

		/// <summary>Closes the form as the user would, answering no prompts.</summary>
		public static void Close(MainForm form)
		{
			form.Close();
			Pump(100);
			form.Dispose();
		}

		public static T Get<T>(object target, string name)
		{
			Type t = target.GetType();
			while (t != null)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null) return (T)f.GetValue(target);
				PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (p != null) return (T)p.GetValue(target, null);
				t = t.BaseType;
			}
			throw new MissingMemberException(target.GetType().Name, name);
		}

		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}

		/// <summary>On the UI thread: starts the main form, runs test with it, then finishes the form the test left (Finish).</summary>
		public static void WithMainForm(Action<MainForm> test)
		{
			Run(() =>
			{
				try { test(StartMainForm()); }
				finally { Finish(current); }
			});
		}

		/// <summary>As WithMainForm, with the blog file at path open in a tab.</summary>
		public static void WithBlog(string path, Action<MainForm, Blog> test)
		{
			WithMainForm(main =>
			{
				Blog blog = main.OpenBlog(path);
				Pump(500);
				test(main, blog);
			});
		}

		/// <summary>Closes the editors and answer timers a test left, then the form (unless closed) without saving or remembering its blogs.</summary>
		public static void Finish(MainForm main)
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f is ArticleEditor || f is TemplateEditor || f is ScriptEditor).ToArray()) f.Close();
			foreach (Timer t in timers) t.Dispose();
			timers.Clear();
			if (main == null || main.IsDisposed) return;
			main.LoadedBlogs.Clear();
			Close(main);
		}

		/// <summary>Pumps messages till done() holds (10 seconds at most).</summary>
		public static void Until(Func<bool> done)
		{
			for (int i = 0; i < 400 && !done(); i++) Pump(25);
		}

		#region Menus, toolbar and tree

		/// <summary>The main menu's command at this path of texts (without the &amp;s).</summary>
		public static MenuCommand Menu(MainForm form, params string[] path)
		{
			MenuCommand mc = null;
			foreach (string name in path)
			{
				var list = mc == null ? Get<MenuControl>(form, "MainMenu").MenuCommands : mc.MenuCommands;
				mc = Enumerable.Range(0, list.Count).Select(i => list[i]).First(c => c.Text.Replace("&", "") == name.Replace("&", ""));
			}
			return mc;
		}

		/// <summary>Clicks the main menu's command at this path.</summary>
		public static void Click(MainForm form, params string[] path)
		{
			Menu(form, path).PerformClick();
			Pump(300);
		}

		/// <summary>Clicks the main toolbar's button with this tag.</summary>
		public static void Toolbar(MainForm form, string tag)
		{
			ToolBar bar = Get<ToolBar>(form, "MainToolbar");
			ToolBarButton button = bar.Buttons.Cast<ToolBarButton>().First(b => b.Tag != null && b.Tag.ToString() == tag);
			Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(button));
			Pump(300);
		}

		public static BlogTreeView Tree(MainForm form)
		{
			return Get<BlogTreeView>(form, "BlogTree");
		}

		/// <summary>The first node below nodes (at any depth) with this tag, or null.</summary>
		public static TreeNode Find(TreeNodeCollection nodes, string tag)
		{
			foreach (TreeNode n in nodes)
			{
				if (n.Tag != null && n.Tag.ToString() == tag) return n;
				TreeNode f = Find(n.Nodes, tag);
				if (f != null) return f;
			}
			return null;
		}

		/// <summary>Right-clicks the tree's first node that fits (its context menu is stopped as it opens) and returns the node then selected.</summary>
		public static TreeNode RightClick(MainForm main, string tree, string handler, string menu, Func<TreeNode, bool> fits)
		{
			TreeView t = Get<TreeView>(main, tree);
			System.Drawing.Rectangle r = t.Nodes.Cast<TreeNode>().First(fits).Bounds;
			EventHandler stop = delegate { throw new OperationCanceledException(); };
			Get<ContextMenu>(main, menu).Popup += stop;
			Assert.Throws<TargetInvocationException>(() => Call(main, handler, t, new MouseEventArgs(MouseButtons.Right, 1, r.X + 2, r.Y + 2, 0)));
			Get<ContextMenu>(main, menu).Popup -= stop;
			return t.SelectedNode;
		}

		#endregion

		#region Answering modal windows

		static readonly List<Timer> timers = new List<Timer>();

		/// <summary>
		/// Answers the windows the next command shows, in order: each step takes the first shown
		/// window it fits. Returns the steps still waiting (empty when all were used); after 20
		/// seconds the open modal windows are closed so a test can't hang.
		/// </summary>
		public static Queue<Func<Form, bool>> Answer(params Func<Form, bool>[] steps)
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

		/// <summary>Runs act on a window of type T.</summary>
		public static Func<Form, bool> On<T>(Action<T> act) where T : Form
		{
			return f =>
			{
				T d = f as T;
				if (d == null) return false;
				act(d);
				return true;
			};
		}

		/// <summary>Answers a message box; its caption is added to captions.</summary>
		public static Func<Form, bool> Box(DialogResult answer, List<string> captions = null)
		{
			return f =>
			{
				if (f.GetType().Name != "MessageBoxForm") return false;
				if (captions != null) captions.Add(f.Text);
				f.DialogResult = answer;
				return true;
			};
		}

		/// <summary>Answers an open or save file dialog with a file and a filter (1-based).</summary>
		public static Func<Form, bool> FileName(string path, int filterIndex = 1)
		{
			return f =>
			{
				if (f.GetType().Name != "DialogForm") return false;
				FileDialog d = Get<FileDialog>(f, "owner");
				Get<ComboBox>(d, "fileTypeComboBox").SelectedIndex = filterIndex - 1;
				Get<ComboBox>(d, "fileNameComboBox").Text = path;
				typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d, new object[] { d, EventArgs.Empty });
				return true;
			};
		}

		/// <summary>Types url into the URL dialog and presses OK.</summary>
		public static Func<Form, bool> EnterUrl(string url)
		{
			return On<UrlDialog>(d => { d.Url = url; PressOK(d); });
		}

		/// <summary>Answers a plop's configuration window: fills its form's text boxes in order (null leaves one) and saves; with no values it closes the window.</summary>
		public static Func<Form, bool> Config(params string[] values)
		{
			return f =>
			{
				Control form = f.Controls.Cast<Control>().FirstOrDefault(c => c is IPlopConfigForm);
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

		public static void PressOK(Form dialog)
		{
			((Button)dialog.AcceptButton).PerformClick();
		}

		#endregion

		#region Blogs

		/// <summary>Adds an article with this title and the body "&lt;p&gt;title body&lt;/p&gt;".</summary>
		public static Article AddArticle(Blog blog, string title)
		{
			Article a = blog.CreateArticle();
			a.Title = title;
			a.Body = "<p>" + title + " body</p>";
			return a;
		}

		/// <summary>A new blog with this name and one article per title (AddArticle).</summary>
		public static Blog NewBlog(string name, params string[] titles)
		{
			Blog blog = new Blog();
			blog.Name = name;
			foreach (string title in titles) AddArticle(blog, title);
			return blog;
		}

		/// <summary>Saves the blog as path and returns path.</summary>
		public static string Save(Blog blog, string path)
		{
			Assert.True(blog.SaveAs(path));
			return path;
		}

		#endregion

		#region Stand-ins and servers

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static string RepoDir()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs", "explorer.exe")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
			return dir;
		}

		/// <summary>Starts stubs/script under python3 with these arguments; returns once it listens (its first output line).</summary>
		public static Process StandIn(string script, string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + Path.Combine(RepoDir(), "stubs", script) + "\" " + args);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			Process p = Process.Start(psi);
			p.StandardOutput.ReadLine();
			return p;
		}

		public static void Stop(Process standIn)
		{
			standIn.Kill();
			standIn.WaitForExit();
		}

		/// <summary>Puts the shell stand-in on PATH with a fresh log; returns the log's path.</summary>
		public static string ShellStandIn()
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
		public static string[] ShellUrls(string log, int count)
		{
			string[] lines = new string[0];
			for (int i = 0; i < 100 && lines.Length < count; i++)
			{
				Thread.Sleep(50);
				if (File.Exists(log)) lines = File.ReadAllLines(log);
			}
			return lines;
		}

		/// <summary>Serves on 127.0.0.1 (at Root) what page(path) returns for each request (404 for null) till disposed.</summary>
		public sealed class WebServer : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string Root = "http://127.0.0.1:" + FreePort() + "/";

			public WebServer(Func<string, string> page)
			{
				listener.Prefixes.Add(Root);
				listener.Start();
				Thread t = new Thread(() =>
				{
					while (true)
					{
						HttpListenerContext c;
						try { c = listener.GetContext(); } catch { return; }
						string text = page(c.Request.Url.AbsolutePath);
						byte[] data = Encoding.UTF8.GetBytes(text ?? "not found");
						c.Response.StatusCode = text == null ? 404 : 200;
						c.Response.ContentType = "text/html; charset=utf-8";
						c.Response.OutputStream.Write(data, 0, data.Length);
						c.Response.Close();
					}
				});
				t.IsBackground = true;
				t.Start();
			}

			public void Dispose()
			{
				listener.Close();
			}
		}

		/// <summary>stubs/blogger_server.py on a free port for the login me/pw (blog "1"), with its own data file.</summary>
		public sealed class BloggerHost : IDisposable
		{
			readonly Process server;
			readonly string dataFile = Path.Combine(Path.GetTempPath(), "blogger-" + Guid.NewGuid().ToString("N") + ".json");
			public readonly string Url;

			public BloggerHost()
			{
				int port = FreePort();
				Url = "http://127.0.0.1:" + port + "/";
				server = StandIn("blogger_server.py", "--port " + port + " --user me --password pw --data \"" + dataFile + "\"");
			}

			/// <summary>Adds a Blogger plop at the host to the blog, with the login saved when asked.</summary>
			public Plop AddPlop(Blog blog, bool saveLogin)
			{
				Plop plop = blog.CreatePlop("BloggerApi");
				plop.Url = Url;
				if (saveLogin)
				{
					plop.LoginId = "me";
					plop.Password.DecodedValue = "pw";
				}
				return plop;
			}

			/// <summary>Calls the host as a second client, with the app key, blog id and login first.</summary>
			object Call(string method, params object[] args)
			{
				return new XmlRpcClient(Url).Call(method, new object[] { "k", "1", "me", "pw" }.Concat(args).ToArray());
			}

			/// <summary>The host's posts: post id to content.</summary>
			public Dictionary<string, string> Posts()
			{
				object[] posts = (object[])Call("blogger.getRecentPosts", 1000);
				return posts.Cast<IDictionary<string, object>>().ToDictionary(p => (string)p["postid"], p => (string)p["content"]);
			}

			public void NewPost(string content)
			{
				Call("blogger.newPost", content, true);
			}

			/// <summary>The host's "main" template.</summary>
			public string Template
			{
				get { return (string)Call("blogger.getTemplate", "main"); }
				set { Call("blogger.setTemplate", value, "main"); }
			}

			public void Dispose()
			{
				Stop(server);
				File.Delete(dataFile);
			}
		}

		#endregion
	}

	/// <summary>A test class with its own folder (dir) for blog files, deleted afterwards; AutoSaveBlogs is restored.</summary>
	public abstract class BlogFilesTests : IDisposable
	{
		protected readonly string dir = Path.Combine(Path.GetTempPath(), "pbtests-" + Guid.NewGuid().ToString("N"));
		readonly bool autoSave = UserConfig.AutoSaveBlogs;

		protected BlogFilesTests()
		{
			Directory.CreateDirectory(dir);
		}

		public virtual void Dispose()
		{
			UserConfig.AutoSaveBlogs = autoSave;
			try { Directory.Delete(dir, true); } catch {}
		}

		/// <summary>A new blog (Ui.NewBlog) saved as dir/name.blog; returns its path.</summary>
		protected string SavedBlog(string name, params string[] titles)
		{
			return Ui.Save(Ui.NewBlog(name, titles), Path.Combine(dir, name + ".blog"));
		}
	}
}
