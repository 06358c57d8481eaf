using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// The choice made in NewOrOpenBlogDialog.
	/// </summary>
	public enum OpenOrNewBlogDialogResult
	{
		New,
		Open
	}

	/// <summary>
	/// Asks whether to create a new blog or open an existing one.
	/// </summary>
	public class NewOrOpenBlogDialog : Form
	{
		private Label lblPrompt = new Label();
		private RadioButton optNew = new RadioButton();
		private RadioButton optOpen = new RadioButton();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		public NewOrOpenBlogDialog()
		{
			this.Text = "Add Blog";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(300, 140);

			lblPrompt.SetBounds(10, 10, 280, 20);
			lblPrompt.Text = "Do you want to create a new blog or open one?";
			optNew.SetBounds(20, 38, 260, 22);
			optNew.Text = "Create a new blog";
			optNew.Checked = true;
			optOpen.SetBounds(20, 64, 260, 22);
			optOpen.Text = "Open an existing blog";

			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(130, 104, 75, 26);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(215, 104, 75, 26);

			this.Controls.AddRange(new Control[] { lblPrompt, optNew, optOpen, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		/// <summary>
		/// True unless the dialog was closed with OK.
		/// </summary>
		public bool Cancel
		{
			get { return this.DialogResult != DialogResult.OK; }
		}

		/// <summary>
		/// New or Open, after the radio button the user chose.
		/// </summary>
		public OpenOrNewBlogDialogResult Value
		{
			get { return optNew.Checked ? OpenOrNewBlogDialogResult.New : OpenOrNewBlogDialogResult.Open; }
		}
	}
}
