using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Crownwood.Magic.Collections;
using Crownwood.Magic.Menus;
using Xunit;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.PersonalClient;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The article editor jobs (J16, J17) through the main form's menus, toolbar and article list.
	/// Posting from the editor is PlopJobsTests.J22.
	/// </summary>
	public class EditorTests : IDisposable
	{
		private string path = Path.Combine(Path.GetTempPath(), "editortests-" + Guid.NewGuid().ToString("N") + ".blog");

		public void Dispose()
		{
			File.Delete(path);
		}

		static void Click(MainForm form, params string[] names)
		{
			MenuCommandCollection list = Ui.Get<MenuControl>(form, "MainMenu").MenuCommands;
			MenuCommand mc = null;
			foreach (string name in names)
			{
				mc = list.Cast<MenuCommand>().First(c => c.Text.Replace("&", "") == name);
				list = mc.MenuCommands;
			}
			mc.PerformClick();
			Ui.Pump(200);
		}

		static ArticleEditor[] Editors()
		{
			return Application.OpenForms.OfType<ArticleEditor>().ToArray();
		}

		/// <summary>Starts the main form with a saved blog open in a tab; its articles have these titles.</summary>
		MainForm Start(params string[] titles)
		{
			Blog blog = new Blog();
			foreach (string title in titles) blog.CreateArticle().Title = title;
			Assert.True(blog.SaveAs(path));
			MainForm main = Ui.StartMainForm();
			main.OpenBlog(path);
			Ui.Pump(200);
			return main;
		}

		static void Finish(MainForm main)
		{
			foreach (ArticleEditor e in Editors()) e.Close();
			main.LoadedBlogs.Clear();
			Ui.Close(main);
		}

		[Fact]
		public void J16_NewArticle_SavingKeepsIt_ClosingUnsavedRemovesIt_OneEditorPerArticle()
		{
			Ui.Run(() =>
			{
				MainForm main = Start();
				try
				{
					Blog blog = main.SelectedBlogBrowser.Blog;
					Click(main, "File", "New Blog Article");
					ArticleEditor editor = Editors().Single();
					Article kept = editor.Article;
					Assert.Contains(kept, main.SelectedBlogBrowser.GetVisibleArticles());
					Ui.Get<TextBox>(editor, "txtTitle").Text = "Kept";
					Ui.Get<Button>(editor, "btnSave").PerformClick();
					editor.Close();
					Assert.Equal("Kept", new Blog(path).Articles[kept.Id].Title);
					Assert.Same(kept, blog.Articles[kept.Id]);

					ToolBar bar = Ui.Get<ToolBar>(main, "MainToolbar");
					ToolBarButton button = bar.Buttons.Cast<ToolBarButton>().First(b => "NewArticle".Equals(b.Tag));
					Ui.Call(main, "MainToolbar_ButtonClick", bar, new ToolBarButtonClickEventArgs(button));
					Article dropped = Editors().Single().Article;
					Editors().Single().Close();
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
				}
				finally
				{
					Finish(main);
				}
			});
		}

		[Fact]
		public void J17_EditArticle_DoubleClickEnterAndMenuOpenTheSelectedArticle()
		{
			Ui.Run(() =>
			{
				MainForm main = Start("One", "Two");
				try
				{
					var browser = main.SelectedBlogBrowser;
					object grid = Ui.Get<object>(browser, "ArticleList");
					Article one = browser.Blog.Articles.ToArray().Single(a => a.Title == "One");
					Article two = browser.Blog.Articles.ToArray().Single(a => a.Title == "Two");

					browser.SelectedArticle = one;
					Ui.Call(browser, "ArticleList_DblClick", grid, new AxPBGrid6.__PBGrid_DblClickEvent());
					Assert.Same(one, Editors().Single().Article);
					Editors().Single().Close();

					Ui.Call(browser, "ArticleList_KeyDown", grid, new AxPBGrid6.__PBGrid_KeyDownEvent(13, 0));
					Assert.Same(one, Editors().Single().Article);

					browser.SelectedArticle = two;
					Click(main, "Article", "Edit Article");
					Assert.Equal(new[] { "One", "Two" }, Editors().Select(e => e.Article.Title).OrderBy(t => t));
				}
				finally
				{
					Finish(main);
				}
			});
		}
	}
}
