using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

using Galvirel;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.PersonalClient;

namespace PowerBlog.Tests
{
	/// <summary>
	/// The article editor (J16, J17) and the template editor (J27). Needs an X display.
	/// </summary>
	public class EditorTests : IDisposable
	{
		private string dir = Path.Combine(Path.GetTempPath(), "editortests-" + Guid.NewGuid().ToString("N"));

		public EditorTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			try { Directory.Delete(dir, true); } catch {}
		}

		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void SavingANewArticleKeepsItInTheBlogFile()
		{
			Ui.Run(() =>
			{
				string path = Path.Combine(dir, "a.blog");
				Blog blog = new Blog();
				Assert.True(blog.SaveAs(path));
				Article art = blog.CreateArticle();
				art.Settings["new"] = true.ToString();

				ArticleEditor editor = new ArticleEditor(art);
				Find<TextBox>(editor, "txtTitle").Text = "Hello";
				Find<TextBox>(editor, "txtBody").Text = "<p>Body</p>";
				Assert.True(editor.Save());
				editor.Dispose();

				Blog reopened = new Blog(path);
				Article kept = reopened.Articles[art.Id];
				Assert.NotNull(kept);
				Assert.Equal("Hello", kept.Title);
				Assert.Equal("<p>Body</p>", kept.Body);
				Assert.False(MiscUtil.CBln(kept.Settings["new"]));
			});
		}

		[Fact]
		public void ClosedEditorLeavesTheCollection()
		{
			Ui.Run(() =>
			{
				Blog blog = new Blog();
				Article art = blog.CreateArticle();
				ArticleEditorCollection editors = new ArticleEditorCollection();
				ArticleEditor editor = new ArticleEditor(art);
				editors.Add(editor);
				editor.Show();
				Assert.Same(editor, editors[editor.Id]);

				editor.Close();
				Assert.Null(editors[editor.Id]);
				Assert.Equal(0, editors.Count);
			});
		}

		[Fact]
		public void SavedTemplateTextSurvivesBlogSaveAndReopen()
		{
			Ui.Run(() =>
			{
				string path = Path.Combine(dir, "t.blog");
				Blog blog = new Blog();
				Plop plop = blog.CreatePlop("BloggerApi");
				plop.Templates.Add(new Template("main", "old text"));
				Assert.True(blog.SaveAs(path));

				TemplateEditor editor = new TemplateEditor();
				bool saved = false;
				editor.Saved += delegate { saved = true; };
				editor.OwnerPlop = plop;
				editor.CurrentTemplate = plop.Templates["main"];
				editor.Show();
				Find<TextBox>(editor, "txtText").Text = "new text";
				Find<Button>(editor, "btnSave").PerformClick();
				editor.Close();

				Assert.True(saved);
				Assert.Equal("new text", plop.Templates["main"].Text);
				Assert.True(blog.Save());
				Blog reopened = new Blog(path);
				Assert.Equal("new text", reopened.Plops[plop.Id].Templates["main"].Text);
			});
		}
	}
}
