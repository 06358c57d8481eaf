/*
 * Exercises the blog object model directly, with no form involved. It covers the save and reload
 * round trip of a .blog file, ArticleFilter matching and ImportArticles' handling of duplicate
 * ids. Files go to unique temp paths and are deleted in finally.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

using Galvirel;
using Galvirel.Applications.PowerBlog.BlogObjects;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The blog library rules the blog jobs rest on: the .blog file round trip, article filters and
	/// article import.
	/// </summary>
	public class BlogLibraryTests
	{
		/// <summary>
		/// The Guid in "N" format is 32 hex digits without dashes, so no two calls share a file
		/// name.
		/// </summary>
		private static string TempFile(string ext)
		{
			return Path.Combine(Path.GetTempPath(), "pbtest_" + Guid.NewGuid().ToString("N") + ext);
		}

		[Fact]
		public void SavedBlogReopensWithSameIdArticlesAndFields()
		{
			Blog blog = new Blog();
			blog.Name = "My blog";
			blog.Url = "http://example.test/";
			Article a = blog.CreateArticle();
			a.Title = "First";
			a.Body = "Hello <b>world</b>";
			a.Category = "news";
			a.Significance = 3;
			// Settings holds strings, so the bool is stored as its text and read back with CBln.
			a.Settings["new"] = true.ToString();
			Article b = blog.CreateArticle();
			b.Title = "Second";
			b.BodyEncoding = Article.BodyTextEncoding.PlainText;
			b.Deleted = true;
			Assert.True(blog.Dirty);

			string file = TempFile(".blog");
			try
			{
				string saved = null;
				// SaveAs raises Saved with the file path as its Description, sets SourceFile to
				// that path and clears Dirty.
				blog.Saved += delegate(object s, Galvirel.Applications.DescribedEventArgs e) { saved = e.Description; };
				Assert.True(blog.SaveAs(file));
				Assert.Equal(file, saved);
				Assert.Equal(file, blog.SourceFile);
				Assert.False(blog.Dirty);

				Blog again = new Blog(file);
				Assert.Equal(blog.Id, again.Id);
				Assert.Equal("My blog", again.Name);
				Assert.Equal("http://example.test/", again.Url);
				Assert.Equal(2, again.Articles.Count);
				Article a2 = again.Articles[a.Id];
				Assert.Equal("First", a2.Title);
				Assert.Equal("Hello <b>world</b>", a2.Body);
				// BodyText strips the markup: "Hello <b>world</b>" becomes "Hello world".
				Assert.Equal("Hello world", a2.BodyText);
				Assert.Equal("news", a2.Category);
				Assert.Equal(3, a2.Significance);
				// The Modified flag, CreateDate and a non-empty ModifyDate survive the round trip,
				// while PublishDate stays empty because the article was never published.
				Assert.True(a2.Modified);
				Assert.Equal(a.CreateDate, a2.CreateDate);
				Assert.NotEqual("", a2.ModifyDate);
				Assert.Equal("", a2.PublishDate);
				Assert.True(MiscUtil.CBln(a2.Settings["new"]));
				Article b2 = again.Articles[b.Id];
				Assert.True(b2.Deleted);
				Assert.Equal(Article.BodyTextEncoding.PlainText, b2.BodyEncoding);
				Assert.False(again.Dirty);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void FilterMatchesWordsDeletedStateDatesAndSubFilters()
		{
			Blog blog = new Blog();
			Article a = blog.CreateArticle();
			a.Title = "Summer holiday";
			a.Body = "We went to the Sea and swam";
			a.CreateDate = MiscUtil.DateToRFC822String(new DateTime(2024, 5, 1, 15, 30, 0), true);

			// repeated keys: every word is required, case-insensitive
			ArticleFilter words = new ArticleFilter();
			// Adding the same key twice requires both words, and matching ignores case: "sea" and
			// "SWAM" are both found in the body.
			words.RequireContains.Add("Body", "sea");
			words.RequireContains.Add("Body", "SWAM");
			Assert.True(words.Match(a));
			words.RequireContains.Add("Body", "mountain");
			Assert.False(words.Match(a));

			// deleted state
			ArticleFilter deletedOnly = new ArticleFilter();
			deletedOnly.ShowDeleted = true;
			deletedOnly.ShowUndeleted = false;
			// A default filter shows only undeleted articles, and deletedOnly shows only deleted
			// ones.
			Assert.True(new ArticleFilter().Match(a));
			Assert.False(deletedOnly.Match(a));
			a.Deleted = true;
			Assert.False(new ArticleFilter().Match(a));
			Assert.True(deletedOnly.Match(a));
			a.Deleted = false;

			// date match means the same day, whatever the time
			ArticleFilter date = new ArticleFilter();
			// A create date at 09:00 matches the article's 15:30 on the same day, while the next
			// day at the same time does not.
			date.RequireMatch.Add("CreateDate", MiscUtil.DateToRFC822String(new DateTime(2024, 5, 1, 9, 0, 0), true));
			Assert.True(date.Match(a));
			ArticleFilter otherDay = new ArticleFilter();
			otherDay.RequireMatch.Add("CreateDate", MiscUtil.DateToRFC822String(new DateTime(2024, 5, 2, 15, 30, 0), true));
			Assert.False(otherDay.Match(a));

			// Any: one matching sub-filter is enough; an empty list matches everything
			ArticleFilter title = new ArticleFilter();
			title.RequireContains.Add("Title", "winter");
			ArticleFilter find = new ArticleFilter();
			find.SubFilters.Add(title);
			find.SubFilters.Add(words);
			// Title needs "winter" and words now also needs "mountain", so neither matches under
			// Any. Adding date gives one match, All fails on title, and an empty list matches.
			find.SubFiltersMatchQuality = ArticleFilter.MatchQuality.Any;
			Assert.False(find.Match(a));
			find.SubFilters.Add(date);
			Assert.True(find.Match(a));
			find.SubFiltersMatchQuality = ArticleFilter.MatchQuality.All;
			Assert.False(find.Match(a));
			find.SubFilters.Clear();
			Assert.True(find.Match(a));
		}

		[Fact]
		public void ImportGivesDuplicateIdsANewIdOnlyWhenAsked()
		{
			Blog source = new Blog();
			Article original = source.CreateArticle();
			original.Title = "Copied";

			Blog target = new Blog();
			// The first import keeps the original id because the target has no such id, and the
			// copy's OwnerBlog becomes the target.
			target.ImportArticles(true, Blog.ImportDuplicateIdOption.AssertUniqueId, source);
			Assert.Equal(original.Id, target.Articles[0].Id);
			Assert.Equal("Copied", target.Articles[0].Title);
			Assert.Same(target, target.Articles[0].OwnerBlog);

			// the same article again (as from a .ba file): a new id with AssertUniqueId
			XmlDocument ba = new XmlDocument();
			ba.LoadXml(original.ArticleNode.OuterXml);
			// Importing the same XML node again under AssertUniqueId finds the id taken and gives
			// the article a new one.
			target.ImportArticles(true, Blog.ImportDuplicateIdOption.AssertUniqueId, ba.SelectSingleNode("/article"));
			Assert.Equal(2, target.Articles.Count);
			Assert.NotEqual(original.Id, target.Articles[1].Id);
			Assert.Equal("Copied", target.Articles[1].Title);

			// AllowImportDuplicate keeps the id
			target.ImportArticles(true, Blog.ImportDuplicateIdOption.AllowImportDuplicate, ba.SelectSingleNode("/article"));
			Assert.Equal(3, target.Articles.Count);
			Assert.Equal(original.Id, target.Articles[2].Id);

			// removing raises ArticleRemoved
			Article removed = null;
			target.ArticleRemoved += delegate(object s, Blog.ArticleEventArgs e) { removed = e.Article; };
			Article first = target.Articles[0];
			// RemoveArticle returns true, raises ArticleRemoved with that article and leaves
			// ArticleExists false.
			Assert.True(target.RemoveArticle(first));
			Assert.Same(first, removed);
			Assert.Equal(2, target.Articles.Count);
			Assert.False(target.ArticleExists(first));
		}
	}
}
