using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Asks for one URL. The form's Text is the prompt; it is shown in the title bar and above the
	/// field. The field starts as "http://", which callers treat as no input.
	/// </summary>
	public class UrlDialog : Form
	{
		private Label lblPrompt = new Label();
		private TextBox txtUrl = new TextBox();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		public UrlDialog()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(420, 110);

			lblPrompt.SetBounds(10, 10, 400, 20);
			txtUrl.SetBounds(10, 35, 400, 22);
			txtUrl.Text = "http://";

			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(250, 72, 75, 26);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(335, 72, 75, 26);

			this.Controls.AddRange(new Control[] { lblPrompt, txtUrl, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
			this.Text = "Enter URL";
		}

		/// <summary>
		/// The URL typed by the user ("http://" until changed).
		/// </summary>
		public string Url
		{
			get { return txtUrl.Text; }
			set { txtUrl.Text = (value == null) ? "" : value; }
		}

		/// <summary>
		/// Shows the prompt (the form's Text) above the field too.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			lblPrompt.Text = this.Text;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			txtUrl.Focus();
			txtUrl.SelectionStart = txtUrl.Text.Length;
		}
	}
}
