using System;
using System.Drawing;
using System.Windows.Forms;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// A window that edits one article: its title, body, author fields, category, significance and URL.
	/// </summary>
	public class ArticleEditor : Form
	{
		private Article art = null;
		private BlogCollection blogs = null;
		private string id = "";

		private Panel pnlButtons = new Panel();
		private Button btnSave = new Button();
		private Button btnPost = new Button();
		private Button btnPublish = new Button();
		private Button btnClose = new Button();

		private Panel pnlFields = new Panel();
		private TextBox txtTitle = new TextBox();
		private TextBox txtAuthor = new TextBox();
		private TextBox txtNickname = new TextBox();
		private TextBox txtEmail = new TextBox();
		private TextBox txtAuthorUrl = new TextBox();
		private TextBox txtCategory = new TextBox();
		private NumericUpDown numSignificance = new NumericUpDown();
		private TextBox txtUrl = new TextBox();
		private ComboBox cboEncoding = new ComboBox();
		private TextBox txtBody = new TextBox();

		/// <summary>
		/// Opens an editor on an article.
		/// </summary>
		public ArticleEditor(Article art) : this(art, null)
		{
		}

		/// <summary>
		/// Opens an editor on an article; blogs are the loaded blogs the article's blog is one of.
		/// </summary>
		public ArticleEditor(Article art, BlogCollection blogs)
		{
			this.art = art;
			this.blogs = blogs;
			if (art != null)
			{
				this.id = (art.OwnerBlog != null ? art.OwnerBlog.Id + "/" : "") + art.Id;
			}
			BuildWindow();
			UpdateFromArticle();
		}

		/// <summary>
		/// Unique per article: the owner blog's Id, "/", the article's Id.
		/// </summary>
		public string Id
		{
			get { return id; }
		}

		/// <summary>
		/// The article being edited.
		/// </summary>
		public Article Article
		{
			get { return art; }
		}

		private void BuildWindow()
		{
			this.Text = "Article";
			this.ClientSize = new Size(700, 540);
			this.StartPosition = FormStartPosition.WindowsDefaultLocation;

			txtTitle.Name = "txtTitle";
			txtBody.Name = "txtBody";
			btnSave.Name = "btnSave";

			// Button bar
			pnlButtons.Dock = DockStyle.Top;
			pnlButtons.Height = 34;
			btnSave.Text = "&Save";
			btnSave.SetBounds(6, 4, 90, 26);
			btnSave.Click += new EventHandler(btnSave_Click);
			btnPost.Text = "&Post";
			btnPost.SetBounds(102, 4, 90, 26);
			btnPost.Click += new EventHandler(btnPost_Click);
			btnPublish.Text = "Post && P&ublish";
			btnPublish.SetBounds(198, 4, 110, 26);
			btnPublish.Click += new EventHandler(btnPublish_Click);
			btnClose.Text = "&Close";
			btnClose.SetBounds(314, 4, 90, 26);
			btnClose.Click += new EventHandler(btnClose_Click);
			pnlButtons.Controls.AddRange(new Control[] { btnSave, btnPost, btnPublish, btnClose });

			// Fields
			pnlFields.Dock = DockStyle.Top;
			pnlFields.Height = 140;
			int w = this.ClientSize.Width;
			AddField("Title:", txtTitle, 6, 8, 90, w - 98);
			txtTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			AddField("Author:", txtAuthor, 34, 8, 90, 240);
			AddField("Nickname:", txtNickname, 34, 350, 440, w - 448);
			txtNickname.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			AddField("Email:", txtEmail, 62, 8, 90, 240);
			AddField("Author URL:", txtAuthorUrl, 62, 350, 440, w - 448);
			txtAuthorUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			AddField("Category:", txtCategory, 90, 8, 90, 240);
			numSignificance.Minimum = -1000;
			numSignificance.Maximum = 1000;
			AddField("Significance:", numSignificance, 90, 350, 440, 80);
			AddField("Article URL:", txtUrl, 118, 8, 90, 240);
			cboEncoding.DropDownStyle = ComboBoxStyle.DropDownList;
			cboEncoding.Items.Add(Article.BodyTextEncoding.Html);
			cboEncoding.Items.Add(Article.BodyTextEncoding.PlainText);
			AddField("Body format:", cboEncoding, 118, 350, 440, 120);
			pnlFields.Height = 146;

			// Body
			txtBody.Multiline = true;
			txtBody.AcceptsReturn = true;
			txtBody.AcceptsTab = true;
			txtBody.ScrollBars = ScrollBars.Both;
			txtBody.WordWrap = true;
			txtBody.Dock = DockStyle.Fill;

			// The fill control goes first so that the top bars dock above it.
			this.Controls.Add(txtBody);
			this.Controls.Add(pnlFields);
			this.Controls.Add(pnlButtons);
		}

		private void AddField(string caption, Control field, int top, int labelLeft, int fieldLeft, int fieldWidth)
		{
			Label lbl = new Label();
			lbl.Text = caption;
			lbl.SetBounds(labelLeft, top + 3, fieldLeft - labelLeft - 4, 20);
			field.SetBounds(fieldLeft, top, fieldWidth, 22);
			pnlFields.Controls.Add(lbl);
			pnlFields.Controls.Add(field);
		}

		/// <summary>
		/// Fills the fields from the article.
		/// </summary>
		private void UpdateFromArticle()
		{
			if (art == null)
			{
				return;
			}
			txtTitle.Text = art.Title;
			txtAuthor.Text = art.Author;
			txtNickname.Text = art.AuthorNickname;
			txtEmail.Text = art.AuthorEmail;
			txtAuthorUrl.Text = art.AuthorUrl;
			txtCategory.Text = art.Category;
			numSignificance.Value = Math.Max(numSignificance.Minimum, Math.Min(numSignificance.Maximum, art.Significance));
			txtUrl.Text = art.Url;
			cboEncoding.SelectedItem = art.BodyEncoding;
			// A TextBox wants CR LF line ends.
			txtBody.Text = art.Body.Replace("\r\n", "\n").Replace("\n", "\r\n");
			UpdateCaption();
		}

		private void UpdateCaption()
		{
			string title = art.Title.Trim();
			this.Text = "Article: " + (title != "" ? title : "(untitled)");
		}

		/// <summary>
		/// Writes the fields to the article without saving its blog. Only changed fields are written, so
		/// an unchanged article does not become modified.
		/// </summary>
		public void UpdateToArticle()
		{
			if (art == null)
			{
				return;
			}
			if (art.Title != txtTitle.Text) art.Title = txtTitle.Text;
			if (art.Author != txtAuthor.Text) art.Author = txtAuthor.Text;
			if (art.AuthorNickname != txtNickname.Text) art.AuthorNickname = txtNickname.Text;
			if (art.AuthorEmail != txtEmail.Text) art.AuthorEmail = txtEmail.Text;
			if (art.AuthorUrl != txtAuthorUrl.Text) art.AuthorUrl = txtAuthorUrl.Text;
			if (art.Category != txtCategory.Text) art.Category = txtCategory.Text;
			if (art.Significance != (int)numSignificance.Value) art.Significance = (int)numSignificance.Value;
			if (art.Url != txtUrl.Text) art.Url = txtUrl.Text;
			if (cboEncoding.SelectedItem != null && art.BodyEncoding != (Article.BodyTextEncoding)cboEncoding.SelectedItem)
			{
				art.BodyEncoding = (Article.BodyTextEncoding)cboEncoding.SelectedItem;
			}
			if (art.Body.Replace("\r\n", "\n") != txtBody.Text.Replace("\r\n", "\n")) art.Body = txtBody.Text;
			UpdateCaption();
		}

		/// <summary>
		/// Writes the fields to the article, keeps the article (clears its "new" setting) and saves its
		/// blog. Returns what the blog's Save returns.
		/// </summary>
		public bool Save()
		{
			if (art == null)
			{
				return false;
			}
			UpdateToArticle();
			KeepArticle();
			if (art.OwnerBlog == null)
			{
				return false;
			}
			return art.OwnerBlog.Save();
		}

		/// <summary>
		/// Clears the "new" setting, so closing the editor no longer removes the article.
		/// </summary>
		private void KeepArticle()
		{
			if (art.Settings["new"] != "")
			{
				art.Settings["new"] = false.ToString();
			}
		}

		private void Post(bool publish)
		{
			if (App.fMainForm != null && art != null)
			{
				// A posted article is kept even when the blog is not saved before the editor closes.
				KeepArticle();
				App.fMainForm.PostAndCloseEditor(this, art, publish);
			}
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			Save();
		}

		private void btnPost_Click(object sender, EventArgs e)
		{
			Post(false);
		}

		private void btnPublish_Click(object sender, EventArgs e)
		{
			Post(true);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
