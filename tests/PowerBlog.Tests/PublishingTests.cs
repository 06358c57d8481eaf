/*
 * Exercises publishing on Blog and Plop objects with no window: each test builds a blog in memory,
 * gives it a plop at a BloggerHost and publishes synchronously through Publish. The host's posts
 * and the articles' plop references then show what each mode sent, kept or skipped, how missing or
 * refused logins are handled, and what import and remote delete do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Xunit;
using static PowerBlog.Tests.Ui;

namespace PowerBlog.Tests
{
	/// <summary>
	/// Publishing rules of the plops, against stubs/blogger_server.py on a free port.
	/// </summary>
	public class PublishingTests : IDisposable
	{
		/// <summary>
		/// Each test instance owns its own host, stopped in Dispose.
		/// </summary>
		private readonly Ui.BloggerHost host = new Ui.BloggerHost();

		public PublishingTests()
		{
			// The licence key is given a value before any blog is made.
			Globals.LicenseKey = "test-key";
		}

		public void Dispose()
		{
			host.Dispose();
		}

		/// <summary>
		/// Async_Publish runs on its own thread; Join blocks until it ends, and PublishStopped
		/// hands over the result. The result stays null if the event is not raised, and the handler
		/// is removed so later publishes on the same blog do not touch it.
		/// </summary>
		private static Plop.Result Publish(Blog blog, Plop.PublishMode mode)
		{
			Plop.Result result = null;
			Plop.PublishResultsEventHandler h = delegate(object s, Plop.PublishResultsEventArgs e) { result = e.Result; };
			blog.PublishStopped += h;
			blog.Async_Publish(mode).Thread.Join();
			blog.PublishStopped -= h;
			return result;
		}

		[Fact]
		public void NewAndUpdatedPostsNewEditsModifiedLeavesTheRest()
		{
			Blog blog = new Blog();
			host.AddPlop(blog, true);
			Article kept = AddArticle(blog, "Kept");
			Article edited = AddArticle(blog, "Edited");
			// The first run posts both articles.
			Assert.True(Publish(blog, Plop.PublishMode.NewAndUpdated).PublishSuccess);
			Assert.Equal(2, host.Posts().Count);

			edited.Title = "Edited again";
			Article fresh = AddArticle(blog, "Fresh");
			Article gone = AddArticle(blog, "Gone");
			// Gone is deleted before it was ever published, so it gets no reference and no post;
			// three posts remain: Kept, Edited and Fresh.
			gone.Deleted = true;
			Plop.Result r = Publish(blog, Plop.PublishMode.NewAndUpdated);

			Assert.True(r.PublishSuccess, r.Details);
			Dictionary<string, string> posts = host.Posts();
			Assert.Equal(3, posts.Count);
			// The postId kept in the article's plop reference is the key of its post on the host.
			Assert.Equal("<title>Edited again</title><p>Edited body</p>", posts[edited.PlopReferences[0].Settings["postId"]]);
			Assert.Contains("Fresh", posts[fresh.PlopReferences[0].Settings["postId"]]);
			Assert.Equal(0, gone.PlopReferences.Count);
			Assert.False(edited.Modified);
			Assert.NotEqual("", edited.PublishDate);
		}

		[Fact]
		public void NewOnlySkipsModifiedAndFullResendsAll()
		{
			Blog blog = new Blog();
			host.AddPlop(blog, true);
			Article a = AddArticle(blog, "First");
			Publish(blog, Plop.PublishMode.NewOnly);
			a.Title = "First changed";
			AddArticle(blog, "Second");

			// The second NewOnly run posts Second but leaves First with its old title.
			Publish(blog, Plop.PublishMode.NewOnly);
			Assert.Equal(2, host.Posts().Count);
			Assert.Contains("<title>First</title>", host.Posts()[a.PlopReferences[0].Settings["postId"]]);

			// A full publish updates First in place, so the count stays at two.
			Plop.Result full = Publish(blog, Plop.PublishMode.Full);
			Assert.True(full.PublishSuccess, full.Details);
			Assert.Equal(2, host.Posts().Count);
			Assert.Contains("First changed", host.Posts()[a.PlopReferences[0].Settings["postId"]]);
		}

		[Fact]
		public void MissingLoginIsRequestedAndUsedForTheRunOnly()
		{
			Blog blog = new Blog();
			Plop plop = host.AddPlop(blog, false);
			AddArticle(blog, "Needs login");
			string message = null;
			// The handler supplies a login for this run; afterwards the plop's login and password
			// are still empty.
			blog.PlopCredentialsRequested += delegate(object s, CredentialsRequestedEventArgs e)
			{
				message = e.Message;
				Assert.Same(plop, e.Plop);
				e.LoginId = "me";
				e.Password = "pw";
			};

			Assert.True(Publish(blog, Plop.PublishMode.NewAndUpdated).PublishSuccess);
			Assert.False(string.IsNullOrEmpty(message));
			Assert.Single(host.Posts());
			Assert.Equal("", plop.LoginId);
			Assert.Equal("", plop.Password.DecodedValue);
		}

		[Fact]
		public void WrongPasswordIsReportedAndCancelStops()
		{
			Blog blog = new Blog();
			Plop plop = host.AddPlop(blog, true);
			plop.Password.DecodedValue = "wrong";
			AddArticle(blog, "Refused");

			// The stored wrong password is refused and the details say so.
			Plop.Result r = Publish(blog, Plop.PublishMode.NewAndUpdated);
			Assert.False(r.PublishSuccess);
			Assert.Contains("refused", r.Details);

			int asked = 0;
			// Cancelling the request stops the run after one ask: nothing is posted.
			blog.PlopCredentialsRequested += delegate(object s, CredentialsRequestedEventArgs e)
			{
				asked++;
				Assert.Contains("refused", e.Message);
				e.Cancel = true;
			};
			Assert.False(Publish(blog, Plop.PublishMode.NewAndUpdated).PostSuccess);
			Assert.Equal(1, asked);
			Assert.Empty(host.Posts());
		}

		[Fact]
		public void ImportBringsOnlyPostsNotHeld()
		{
			Blog source = new Blog();
			host.AddPlop(source, true);
			AddArticle(source, "One");
			AddArticle(source, "Two");
			Publish(source, Plop.PublishMode.NewAndUpdated);

			Blog blog = new Blog();
			Plop plop = host.AddPlop(blog, true);
			// A second blog at the same host imports the two posts the first one published.
			plop.ImportRecentPosts(10);
			Assert.Equal(2, blog.Articles.Count);
			Article one = blog.Articles.ToArray().Single(a => a.Title == "One");
			Assert.Equal("<p>One body</p>", one.Body);
			Assert.False(one.Modified);

			AddArticle(source, "Three");
			Publish(source, Plop.PublishMode.NewAndUpdated);
			// Synchronize and Import All together add only Three, so the count is three with no
			// duplicates.
			blog.Synchronize();
			plop.ImportAllPosts();
			Assert.Equal(3, blog.Articles.Count);
			// The imported articles are unmodified, so this publish is expected to post nothing,
			// and PostSuccess is false.
			Assert.False(Publish(blog, Plop.PublishMode.NewAndUpdated).PostSuccess);
		}

		[Fact]
		public void RemoveRemotePostDeletesItOnTheServer()
		{
			Blog blog = new Blog();
			host.AddPlop(blog, true);
			Article a = AddArticle(blog, "Doomed");
			AddArticle(blog, "Stays");
			Publish(blog, Plop.PublishMode.NewAndUpdated);

			// Both flags true: the post is deleted on the host, the reference dropped and the
			// article marked Deleted.
			blog.RemoveRemotePost(a, true, true);

			Assert.Single(host.Posts());
			Assert.Equal(0, a.PlopReferences.Count);
			Assert.True(a.Deleted);
		}
	}
}
