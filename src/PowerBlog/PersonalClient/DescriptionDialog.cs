using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Edits the name, description, web address and author fields of a blog or a plop. The
	/// caller sets Text and the fields, and reads them back after OK.
	/// </summary>
	public class DescriptionDialog : Form
	{
		private TextBox txtName = new TextBox();
		private TextBox txtDescription = new TextBox();
		private TextBox txtBrowseUrl = new TextBox();
		private TextBox txtAuthor = new TextBox();
		private TextBox txtAuthorEmail = new TextBox();
		private TextBox txtAuthorNickname = new TextBox();
		private TextBox txtAuthorUrl = new TextBox();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		public DescriptionDialog()
		{
			this.Text = "Description";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(440, 330);

			int y = 10;
			AddField("Name:", txtName, ref y, 22);
			txtDescription.Multiline = true;
			txtDescription.AcceptsReturn = true;
			txtDescription.ScrollBars = ScrollBars.Vertical;
			AddField("Description:", txtDescription, ref y, 70);
			AddField("Web address:", txtBrowseUrl, ref y, 22);
			AddField("Author:", txtAuthor, ref y, 22);
			AddField("Author e-mail:", txtAuthorEmail, ref y, 22);
			AddField("Author nickname:", txtAuthorNickname, ref y, 22);
			AddField("Author web site:", txtAuthorUrl, ref y, 22);

			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(270, y + 6, 75, 26);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(355, y + 6, 75, 26);
			this.Controls.Add(btnOK);
			this.Controls.Add(btnCancel);
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		/// <summary>
		/// Puts a label and its field on one row and moves y below them.
		/// </summary>
		private void AddField(string caption, TextBox box, ref int y, int height)
		{
			Label label = new Label();
			label.Text = caption;
			label.SetBounds(10, y + 3, 115, 20);
			box.SetBounds(130, y, 300, height);
			this.Controls.Add(label);
			this.Controls.Add(box);
			y += height + 10;
		}

		private static string NotNull(string value)
		{
			return (value == null) ? "" : value;
		}

		/// <summary>
		/// The name.
		/// </summary>
		public string Value_Name
		{
			get { return txtName.Text; }
			set { txtName.Text = NotNull(value); }
		}

		/// <summary>
		/// The description.
		/// </summary>
		public string Value_Description
		{
			get { return txtDescription.Text; }
			set { txtDescription.Text = NotNull(value); }
		}

		/// <summary>
		/// The web address where the blog can be read.
		/// </summary>
		public string BrowseUrl
		{
			get { return txtBrowseUrl.Text; }
			set { txtBrowseUrl.Text = NotNull(value); }
		}

		/// <summary>
		/// The author's name.
		/// </summary>
		public string Author
		{
			get { return txtAuthor.Text; }
			set { txtAuthor.Text = NotNull(value); }
		}

		/// <summary>
		/// The author's e-mail address.
		/// </summary>
		public string AuthorEmail
		{
			get { return txtAuthorEmail.Text; }
			set { txtAuthorEmail.Text = NotNull(value); }
		}

		/// <summary>
		/// The author's nickname.
		/// </summary>
		public string AuthorNickname
		{
			get { return txtAuthorNickname.Text; }
			set { txtAuthorNickname.Text = NotNull(value); }
		}

		/// <summary>
		/// The author's web site.
		/// </summary>
		public string AuthorUrl
		{
			get { return txtAuthorUrl.Text; }
			set { txtAuthorUrl.Text = NotNull(value); }
		}

		/// <summary>
		/// True unless the dialog was closed with OK.
		/// </summary>
		public bool Cancel
		{
			get { return this.DialogResult != DialogResult.OK; }
		}
	}
}
