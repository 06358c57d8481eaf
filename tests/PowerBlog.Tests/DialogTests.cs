using System;
using System.IO;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The main form's dialog jobs, driven as a user would: a timer finds the modal dialog the
	/// main form opened, fills it in and presses OK, or closes it with the window's X.
	/// </summary>
	public class DialogTests
	{
		/// <summary>
		/// Runs act on the first visible form of type T once the modal loop shows it; closes any
		/// open dialog after 10 seconds so a test can't hang.
		/// </summary>
		private static void WhenShown<T>(Action<T> act) where T : Form
		{
			DateTime giveUp = DateTime.Now.AddSeconds(10);
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					T dialog = f as T;
					if (dialog != null && dialog.Visible)
					{
						timer.Stop();
						timer.Dispose();
						act(dialog);
						return;
					}
				}
				if (DateTime.Now > giveUp)
				{
					timer.Stop();
					timer.Dispose();
					foreach (Form f in Application.OpenForms)
					{
						if (f.Modal)
						{
							f.Close();
						}
					}
				}
			};
			timer.Start();
		}

		private static void PressOK(Form dialog)
		{
			((Button)dialog.AcceptButton).PerformClick();
		}

		[Fact]
		public void AddWebSite_UrlLeftAtHttp_AddsNothing_RealUrlIsAdded()
		{
			using (MainForm main = new MainForm())
			{
				int before = main.WebSites.Count;
				WhenShown<UrlDialog>(PressOK);
				Assert.False(main.ShowAddWebSiteDialog());
				Assert.Equal(before, main.WebSites.Count);

				WhenShown<UrlDialog>(d => { d.Url = "http://127.0.0.1:9/site/"; PressOK(d); });
				main.ShowAddWebSiteDialog();
				Assert.Equal(before + 1, main.WebSites.Count);
				Assert.Equal("http://127.0.0.1:9/site/", main.WebSites[before]);
			}
		}

		[Fact]
		public void BlogDescription_OkStoresTheEdits_ClosingTheWindowKeepsTheBlog()
		{
			using (MainForm main = new MainForm())
			{
				Blog blog = new Blog();
				blog.Name = "Old name";
				WhenShown<DescriptionDialog>(d => { d.Value_Name = "New name"; d.AuthorEmail = "ann@example.com"; PressOK(d); });
				Assert.True(main.ShowBlogDescriptionDialog(blog));
				Assert.Equal("New name", blog.Name);
				Assert.Equal("ann@example.com", blog.AuthorEmail);

				WhenShown<DescriptionDialog>(d => { d.Value_Name = "Discarded"; d.Close(); });
				Assert.False(main.ShowBlogDescriptionDialog(blog));
				Assert.Equal("New name", blog.Name);
			}
		}

		[Fact]
		public void ClearBlogs_SavesTheTickedBlogs_CancelKeepsThemLoaded()
		{
			string path = Path.Combine(Path.GetTempPath(), "dialogtests-" + Guid.NewGuid().ToString("N") + ".blog");
			bool autoSave = UserConfig.AutoSaveBlogs;
			UserConfig.AutoSaveBlogs = false;
			try
			{
				using (MainForm main = new MainForm())
				{
					Blog blog = new Blog();
					blog.SaveAs(path);
					main.LoadedBlogs.Add(blog);
					blog.Name = "Renamed";
					Assert.True(blog.Dirty);

					WhenShown<SaveItemsDialog>(d => d.Close());
					Assert.False(main.QueryClearBlogs());
					Assert.True(blog.Dirty);
					Assert.Equal(1, main.LoadedBlogs.Count);

					WhenShown<SaveItemsDialog>(PressOK);
					Assert.True(main.QueryClearBlogs());
					Assert.False(blog.Dirty);
					Assert.Equal("Renamed", new Blog(path).Name);
				}
			}
			finally
			{
				UserConfig.AutoSaveBlogs = autoSave;
				File.Delete(path);
			}
		}
	}
}
