/*
 * Drives the main window on the UI thread through Ui.Run and checks what start-up builds: splash
 * progress, menus, view tabs, toolbar, status bar, log and remembered view settings. Most tests
 * close the form and start a new one, so what is written on close must come back on the next
 * start. Blogs come from SavedBlog, which writes a fresh file in the temp folder for each call.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galvirel.Applications;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;
using static PowerBlog.Tests.Ui;

namespace PowerBlog.Tests
{
	/// <summary>Start-up and shell jobs (J1-J6).</summary>
	public class MainFormTests
	{
		/// <summary>
		/// The GUID in the file name gives each call its own file, so repeated or parallel runs
		/// never share a blog; the blog holds one article titled "First article", which the
		/// command-line test reads back.
		/// </summary>
		static string SavedBlog(string name)
		{
			return Save(NewBlog(name, "First article"), Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N") + ".blog"));
		}

		[Fact]
		public void StartShowsSplashProgressAndTheWholeWindow()
		{
			// The form is built by hand rather than through Ui.StartMainForm, so the splash and
			// the progress recorder can subscribe to LoadStatusUpdate before the form loads.
			Ui.Run(() =>
			{
				bool autoUpdate = UserConfig.AutoUpdate;
				// Auto update is held off while the form starts and put back after the pump,
				// leaving the user setting as it was.
				UserConfig.AutoUpdate = false;
				// With no start-up arguments, no blog or article file is opened from the command
				// line.
				App.StartupArgs = new string[0];
				MainForm form = new MainForm();
				App.fMainForm = form;
				SplashScreen splash = new SplashScreen();
				short last = 0;
				form.LoadStatusUpdate += splash.UpdateLoadStatus;
				// This handler keeps only the latest progress value, and the assertion below
				// expects 90 to be the last value reported.
				form.LoadStatusUpdate += (s, e) => last = e.Progress;
				splash.Show();
				form.Show();
				// Pumping lets Load run and its status events reach both handlers before anything
				// is checked.
				Ui.Pump(200);
				UserConfig.AutoUpdate = autoUpdate;

				Assert.Equal(90, last);
				Assert.NotNull(Menu(form, "Plop", "Scripts", "New Script..."));
				Assert.Equal(4, Ui.Get<Crownwood.Magic.Controls.TabControl>(form, "ViewTabs").TabPages.Count);
				Assert.True(Ui.Get<ToolBar>(form, "MainToolbar").Buttons.Count > 0);
				Assert.True(Ui.Get<StatusBar>(form, "sbStatusBar").Panels.Count >= 4);

				App.PlayEventSound(App.SoundEvent.Startup);
				Assert.True(File.Exists(Path.Combine(App.AppDir, "Resources", "Sounds", "thunder.wav")));
				splash.Close();
				Ui.Close(form);
			});
		}

		[Fact]
		public void RememberedBlogsComeBackAndAreWrittenOnExit()
		{
			string file = SavedBlog("Remembered");
			Ui.Run(() =>
			{
				new UserConfig { DefaultBlogs = new[] { file } }.Save();
				MainForm form = Ui.StartMainForm();
				// The file listed in DefaultBlogs must be loaded at start; closing writes the list
				// again, and a fresh UserConfig reads it back.
				Assert.Contains(form.LoadedBlogs.Cast<Blog>(), b => b.SourceFile == file);
				Ui.Close(form);
				// Only the file name is compared, so the stored path need not match the temp path
				// character for character.
				Assert.Contains(new UserConfig().DefaultBlogs, f => f.EndsWith(Path.GetFileName(file)));
			});
		}

		[Fact]
		public void CommandLineBlogAndArticleFilesOpen()
		{
			string file = SavedBlog("FromCommandLine");
			// The .ba file holds the XML of the blog's first article, so a .blog and a .ba file
			// both go on the command line.
			string ba = Path.ChangeExtension(file, ".ba");
			File.WriteAllText(ba, new Blog(file).Articles[0].ArticleNode.OuterXml);
			Ui.Run(() =>
			{
				// The default list is emptied so the only blog loaded is the one named on the
				// command line.
				new UserConfig { DefaultBlogs = new string[0] }.Save();
				MainForm form = Ui.StartMainForm(file, ba);
				Assert.Contains(form.LoadedBlogs.Cast<Blog>(), b => b.Name == "FromCommandLine");
				// The article from the .ba file opens in the editor window added last.
				Assert.Equal("First article", App.EditorWindows[App.EditorWindows.Count - 1].Article.Title);
				App.EditorWindows[App.EditorWindows.Count - 1].Close();
				Ui.Close(form);
			});
		}

		[Fact]
		public void LogLevelFiltersAndLogFileAndClear()
		{
			Ui.Run(() =>
			{
				// Log To File is on before start, so the log file takes lines from the first one.
				App.UserViewSettings.LogToFile = true;
				MainForm form = Ui.StartMainForm();
				RichTextBox log = form.txtLog;

				// At level NONE a logged line reaches neither the box nor the file; DEBUG then
				// lets the next line through to both.
				Menu(form, "View", "Log", "Log Level", "NONE").PerformClick();
				form.Log("hidden line");
				Assert.DoesNotContain("hidden line", log.Text);
				Assert.True(Menu(form, "View", "Log", "Log Level", "NONE").Checked);

				Menu(form, "View", "Log", "Log Level", "DEBUG").PerformClick();
				form.Log("shown line");
				Assert.Contains("shown line", log.Text);

				Ui.Get<MenuItem>(form, "LogMenuClear").PerformClick();
				Assert.Equal("", log.Text);
				Ui.Close(form);
				// FileShare.ReadWrite lets the log be read even while the writer still holds it
				// open.
				using (var reader = new StreamReader(new FileStream(Path.Combine(App.AppDir, "PowerBlog.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{
					string text = reader.ReadToEnd();
					Assert.Contains("shown line", text);
					Assert.DoesNotContain("hidden line", text);
				}

				// Ticked during a session, Log To File opens the file then.
				App.UserViewSettings.LogToFile = false;
				form = Ui.StartMainForm();
				Menu(form, "View", "Log", "Log To File").PerformClick();
				form.Log("line after ticking");
				Ui.Close(form);
				Assert.Contains("line after ticking", File.ReadAllText(Path.Combine(App.AppDir, "PowerBlog.log")));
			});
		}

		[Fact]
		public void ViewToggleIsKeptAfterRestart()
		{
			// Each toggle is flipped from its current state, so the test holds whatever the saved
			// settings were before it ran.
			WithMainForm(form =>
			{
				bool shown = Ui.Get<StatusBar>(form, "sbStatusBar").Visible;
				bool captions = Menu(form, "View", "Toolbar", "Show Captions").Checked;
				Menu(form, "View", "Status Bar").PerformClick();
				Assert.Equal(!shown, Ui.Get<StatusBar>(form, "sbStatusBar").Visible);
				Menu(form, "View", "Toolbar", "Show Captions").PerformClick();
				Menu(form, "View", "Toolbar", "Icon Size", "Large").PerformClick();
				// The bounds are set in Normal state and must come back, with that state, after
				// the restart.
				form.WindowState = FormWindowState.Normal;
				form.Bounds = new System.Drawing.Rectangle(30, 40, 700, 500);
				Ui.Close(form);

				form = Ui.StartMainForm();
				Assert.Equal(!shown, Ui.Get<StatusBar>(form, "sbStatusBar").Visible);
				Assert.Equal(!shown, Menu(form, "View", "Status Bar").Checked);
				ToolBar bar = Ui.Get<ToolBar>(form, "MainToolbar");
				Assert.Equal(!captions, bar.Buttons.Cast<ToolBarButton>().Any(b => b.Text != ""));
				// Large icons give 32-pixel toolbar images.
				Assert.Equal(32, bar.ImageList.ImageSize.Height);
				Assert.Equal(FormWindowState.Normal, form.WindowState);
				Assert.Equal(new System.Drawing.Rectangle(30, 40, 700, 500), form.Bounds);
				// The second session flips the toggles back and also hides the toolbar, which the
				// third session shows again.
				Menu(form, "View", "Status Bar").PerformClick();
				Menu(form, "View", "Toolbar", "Show Captions").PerformClick();
				Menu(form, "View", "Toolbar", "Icon Size", "Small").PerformClick();
				Menu(form, "View", "Toolbar", "Show Toolbar").PerformClick();
				Ui.Close(form);

				form = Ui.StartMainForm();
				Menu(form, "View", "Toolbar", "Show Toolbar").PerformClick();
				// After the toolbar is shown again, the main area must start exactly at the
				// toolbar panel's bottom, with no gap or overlap.
				Assert.Equal(Ui.Get<Panel>(form, "ToolbarPanel").Bottom, Ui.Get<Control>(form, "MainArea").Top);
			});
		}

		[Fact]
		public void HelpAboutShowsTheSplashAsAboutBox()
		{
			WithMainForm(form =>
			{
				Menu(form, "Help", "About").PerformClick();
				Ui.Pump(100);
				// Single fails if no splash is open or if more than one is.
				Form about = Application.OpenForms.Cast<Form>().OfType<SplashScreen>().Single();
				about.Close();
			});
		}
	}
}
