using System;
using System.IO;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The dialogs the main form's jobs open (J18), driven as a user would: a timer finds the modal
	/// dialog, fills it in and presses OK, or closes it with the window's X.
	/// </summary>
	public class DialogTests
	{
		/// <summary>
		/// Runs act on the first visible form of type T once the modal loop shows it; closes any
		/// modal dialog after 10 seconds so a test can't hang.
		/// </summary>
		static void WhenShown<T>(Action<T> act) where T : Form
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
						if (f.Modal) f.Close();
					}
				}
			};
			timer.Start();
		}

		static void PressOK(Form dialog)
		{
			((Button)dialog.AcceptButton).PerformClick();
		}

		/// <summary>Left at "http://", the URL dialog adds nothing (Cancel and a real URL are WebJobsTests.J34).</summary>
		[Fact]
		public void AddWebSite_UrlLeftAtHttp_AddsNothing()
		{
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					int before = main.WebSites.Count;
					WhenShown<UrlDialog>(PressOK);
					Assert.False(main.ShowAddWebSiteDialog());
					Assert.Equal(before, main.WebSites.Count);
				}
				finally
				{
					Ui.Close(main);
				}
			});
		}

		[Fact]
		public void BlogDescription_OkStoresTheEdits_ClosingTheWindowKeepsTheBlog()
		{
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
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
				finally
				{
					Ui.Close(main);
				}
			});
		}

		[Fact]
		public void ClearBlogs_CancelKeepsThemLoaded_OkSavesTheTickedBlogs()
		{
			string path = Path.Combine(Path.GetTempPath(), "dialogtests-" + Guid.NewGuid().ToString("N") + ".blog");
			bool autoSave = UserConfig.AutoSaveBlogs;
			UserConfig.AutoSaveBlogs = false;
			try
			{
				Ui.Run(() =>
				{
					MainForm main = Ui.StartMainForm();
					try
					{
						Blog blog = new Blog();
						Assert.True(blog.SaveAs(path));
						int loaded = main.LoadedBlogs.Count;
						main.LoadedBlogs.Add(blog);
						blog.Name = "Renamed";
						Assert.True(blog.Dirty);

						WhenShown<SaveItemsDialog>(d => d.Close());
						Assert.False(main.QueryClearBlogs());
						Assert.True(blog.Dirty);
						Assert.Equal(loaded + 1, main.LoadedBlogs.Count);

						WhenShown<SaveItemsDialog>(PressOK);
						Assert.True(main.QueryClearBlogs());
						Assert.False(blog.Dirty);
						Assert.Equal("Renamed", new Blog(path).Name);
					}
					finally
					{
						// An unsaved blog left loaded would make closing ask again.
						main.LoadedBlogs.Clear();
						Ui.Close(main);
					}
				});
			}
			finally
			{
				UserConfig.AutoSaveBlogs = autoSave;
				File.Delete(path);
			}
		}

		[Fact]
		public void Login_RememberKeepsTheCredentialsOnThePlop_OtherwiseOnlyForThisRequest()
		{
			Ui.Run(() =>
			{
				MainForm main = Ui.StartMainForm();
				try
				{
					Plop plop = new Blog().CreatePlop("RssSubscription");

					CredentialsRequestedEventArgs once = new CredentialsRequestedEventArgs(plop, "", "", "Login to the server");
					WhenShown<Login>(d => { d.Username = "ann"; d.Password = "secret"; PressOK(d); });
					Assert.False(main.ShowCredentialsDialog(once));
					Assert.Equal("ann", once.LoginId);
					Assert.Equal("secret", once.Password);
					Assert.Equal("", plop.LoginId);

					CredentialsRequestedEventArgs kept = new CredentialsRequestedEventArgs(plop, "", "", "");
					WhenShown<Login>(d =>
					{
						d.Username = "bob";
						d.Password = "pw";
						foreach (Control c in d.Controls)
						{
							if (c is CheckBox) ((CheckBox)c).Checked = true;
						}
						PressOK(d);
					});
					Assert.False(main.ShowCredentialsDialog(kept));
					Assert.Equal("bob", plop.LoginId);
					Assert.Equal("pw", plop.Password.DecodedValue);

					CredentialsRequestedEventArgs cancelled = new CredentialsRequestedEventArgs(plop, "", "", "");
					WhenShown<Login>(d => d.Close());
					Assert.True(main.ShowCredentialsDialog(cancelled));
				}
				finally
				{
					Ui.Close(main);
				}
			});
		}
	}
}
