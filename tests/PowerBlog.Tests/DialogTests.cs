/*
 * Calls the main form's dialog methods directly, answers each dialog with Answer and On, and then
 * checks the return value and what the dialog left behind. Return values differ:
 * ShowCredentialsDialog returns false after OK and true after a close, while the other methods
 * return true only when their change was made.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.Controls;
using Galvirel.Applications.PowerBlog.PersonalClient;
using Xunit;
using static PowerBlog.Tests.Ui;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The dialogs the main form's jobs open (J18), driven as a user would: a timer finds the modal
	/// dialog, fills it in and presses OK, or closes it with the window's X.
	/// </summary>
	public class DialogTests : BlogFilesTests
	{
		/// <summary>Left at "http://", the URL dialog adds nothing (Cancel and a real URL are WebJobsTests.J34).</summary>
		[Fact]
		public void AddWebSite_UrlLeftAtHttp_AddsNothing()
		{
			WithMainForm(main =>
			{
				int before = main.WebSites.Count;
				Answer(On<UrlDialog>(PressOK));
				Assert.False(main.ShowAddWebSiteDialog());
				Assert.Equal(before, main.WebSites.Count);
			});
		}

		[Fact]
		public void BlogDescription_OkStoresTheEdits_ClosingTheWindowKeepsTheBlog()
		{
			WithMainForm(main =>
			{
				Blog blog = new Blog();
				blog.Name = "Old name";
				Answer(On<DescriptionDialog>(d => { d.Value_Name = "New name"; d.AuthorEmail = "ann@example.com"; PressOK(d); }));
				Assert.True(main.ShowBlogDescriptionDialog(blog));
				Assert.Equal("New name", blog.Name);
				Assert.Equal("ann@example.com", blog.AuthorEmail);

				// Closing with the window's X discards the edited name and returns false.
				Answer(On<DescriptionDialog>(d => { d.Value_Name = "Discarded"; d.Close(); }));
				Assert.False(main.ShowBlogDescriptionDialog(blog));
				Assert.Equal("New name", blog.Name);
			});
		}

		[Fact]
		public void ClearBlogs_CancelKeepsThemLoaded_OkSavesTheTickedBlogs()
		{
			string path = Path.Combine(dir, "cleared.blog");
			// With autosave off, only the SaveItemsDialog's OK writes the renamed blog to path.
			UserConfig.AutoSaveBlogs = false;
			WithMainForm(main =>
			{
				Blog blog = new Blog();
				Assert.True(blog.SaveAs(path));
				int loaded = main.LoadedBlogs.Count;
				main.LoadedBlogs.Add(blog);
				blog.Name = "Renamed";
				Assert.True(blog.Dirty);

				// Closing the SaveItemsDialog cancels the clear: the blog stays loaded and still
				// dirty.
				Answer(On<SaveItemsDialog>(d => d.Close()));
				Assert.False(main.QueryClearBlogs());
				Assert.True(blog.Dirty);
				Assert.Equal(loaded + 1, main.LoadedBlogs.Count);

				// OK saves the changed blog, which is ticked without any action here, and clears
				// it.
				Answer(On<SaveItemsDialog>(PressOK));
				Assert.True(main.QueryClearBlogs());
				Assert.False(blog.Dirty);
				Assert.Equal("Renamed", new Blog(path).Name);

				// every loaded blog's tab closes with them
				main.OpenBlog(path);
				main.OpenBlog(Save(NewBlog("Other"), Path.Combine(dir, "other.blog")));
				Pump(500);
				// Counts the tab pages whose control is a BlogBrowser.
				Func<int> blogTabs = () => Enumerable.Range(0, main.DocList.TabPages.Count).Count(i => main.DocList.TabPages[i].Control is BlogBrowser);
				Assert.Equal(2, blogTabs());
				Assert.True(main.QueryClearBlogs());
				Assert.Equal(0, blogTabs());
			});
		}

		[Fact]
		public void Login_RememberKeepsTheCredentialsOnThePlop_OtherwiseOnlyForThisRequest()
		{
			WithMainForm(main =>
			{
				Plop plop = new Blog().CreatePlop("RssSubscription");

				// Here no remember box is ticked, so the credentials go only onto the event args
				// and the plop's LoginId stays empty.
				CredentialsRequestedEventArgs once = new CredentialsRequestedEventArgs(plop, "", "", "Login to the server");
				Answer(On<Login>(d => { d.Username = "ann"; d.Password = "secret"; PressOK(d); }));
				Assert.False(main.ShowCredentialsDialog(once));
				Assert.Equal("ann", once.LoginId);
				Assert.Equal("secret", once.Password);
				Assert.Equal("", plop.LoginId);

				CredentialsRequestedEventArgs kept = new CredentialsRequestedEventArgs(plop, "", "", "");
				Answer(On<Login>(d =>
				{
					d.Username = "bob";
					d.Password = "pw";
					// Ticks every check box on the dialog, the remember option among them.
					foreach (Control c in d.Controls)
					{
						if (c is CheckBox) ((CheckBox)c).Checked = true;
					}
					PressOK(d);
				}));
				Assert.False(main.ShowCredentialsDialog(kept));
				Assert.Equal("bob", plop.LoginId);
				// The password is kept encoded on the plop; DecodedValue returns it as plain text.
				Assert.Equal("pw", plop.Password.DecodedValue);

				CredentialsRequestedEventArgs cancelled = new CredentialsRequestedEventArgs(plop, "", "", "");
				Answer(On<Login>(d => d.Close()));
				Assert.True(main.ShowCredentialsDialog(cancelled));
			});
		}
	}
}
