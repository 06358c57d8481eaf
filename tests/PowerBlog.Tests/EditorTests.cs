/*
 * Drives the article editor through the main form and counts the open ArticleEditor forms via
 * Application.OpenForms. A new article joins the blog as soon as its editor opens; it stays if
 * saved and is removed if its editor closes unsaved. OpenArticle reuses an editor that is already
 * open for the same article.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.PersonalClient;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The article editor jobs (J16, J17) through the main form's menus, toolbar and article list.
	/// Posting from the editor is PlopJobsTests.J22.
	/// </summary>
	public class EditorTests : BlogFilesTests
	{
		static ArticleEditor[] Editors()
		{
			return Application.OpenForms.OfType<ArticleEditor>().ToArray();
		}

		[Fact]
		public void J16_NewArticle_SavingKeepsIt_ClosingUnsavedRemovesIt_OneEditorPerArticle()
		{
			string path = SavedBlog("Edited");
			Ui.WithMainForm(main =>
			{
				// with no blog, adding one is offered first
				var q = Ui.Answer(Ui.On<NewOrOpenBlogDialog>(d => d.Close()));
				Assert.False(main.StartNewArticle());
				Assert.Empty(q);
			});
			Ui.WithBlog(path, (main, blog) =>
			{
				Ui.Click(main, "File", "New Blog Article");
				ArticleEditor editor = Editors().Single();
				Article kept = editor.Article;
				Assert.Contains(kept, main.SelectedBlogBrowser.GetVisibleArticles());
				Ui.Get<TextBox>(editor, "txtTitle").Text = "Kept";
				Ui.Get<Button>(editor, "btnSave").PerformClick();
				editor.Close();
				// btnSave has written the title to the file, so closing the editor afterwards
				// keeps the article.
				Assert.Equal("Kept", new Blog(path).Articles[kept.Id].Title);
				Assert.Same(kept, blog.Articles[kept.Id]);

				Ui.Toolbar(main, "NewArticle");
				Article dropped = Editors().Single().Article;
				Editors().Single().Close();
				// Closing the unsaved new article's editor removes it from the blog and from the
				// list.
				Assert.Null(blog.Articles[dropped.Id]);
				Assert.DoesNotContain(dropped, main.SelectedBlogBrowser.GetVisibleArticles());

				// Opened again: the same editor while it is open, a new one once it has closed.
				main.OpenArticle(kept);
				editor = Editors().Single();
				main.OpenArticle(kept);
				Assert.Same(editor, Editors().Single());
				editor.Close();
				main.OpenArticle(kept);
				Assert.NotSame(editor, Editors().Single());
			});
		}

		[Fact]
		public void J17_EditArticle_DoubleClickEnterAndMenuOpenTheSelectedArticle()
		{
			Ui.WithBlog(SavedBlog("Edited", "One", "Two"), (main, blog) =>
			{
				var browser = main.SelectedBlogBrowser;
				object grid = Ui.Get<object>(browser, "ArticleList");
				Article one = browser.Blog.Articles.ToArray().Single(a => a.Title == "One");
				Article two = browser.Blog.Articles.ToArray().Single(a => a.Title == "Two");

				browser.SelectedArticle = one;
				// Calls the grid's handlers through reflection with the grid as sender; key code
				// 13 is Enter.
				Ui.Call(browser, "ArticleList_DblClick", grid, new AxPBGrid6.__PBGrid_DblClickEvent());
				Assert.Same(one, Editors().Single().Article);
				Editors().Single().Close();

				Ui.Call(browser, "ArticleList_KeyDown", grid, new AxPBGrid6.__PBGrid_KeyDownEvent(13, 0));
				Assert.Same(one, Editors().Single().Article);

				browser.SelectedArticle = two;
				Ui.Click(main, "Article", "Edit Article");
				// Edit Article opens a second editor for Two beside the one still open for One.
				Assert.Equal(new[] { "One", "Two" }, Editors().Select(e => e.Article.Title).OrderBy(t => t));
			});
		}
	}
}
