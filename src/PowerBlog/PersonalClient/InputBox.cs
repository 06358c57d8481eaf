using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Asks for one line of text: Caption is the title, Message the prompt, Value the text.
	/// </summary>
	public class InputBox : Form
	{
		private Label lblMessage = new Label();
		private TextBox txtValue = new TextBox();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		public InputBox()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(360, 110);

			lblMessage.SetBounds(10, 10, 340, 20);
			txtValue.SetBounds(10, 35, 340, 22);

			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(190, 72, 75, 26);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(275, 72, 75, 26);

			this.Controls.AddRange(new Control[] { lblMessage, txtValue, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		/// <summary>
		/// The window title.
		/// </summary>
		public string Caption
		{
			set { this.Text = (value == null) ? "" : value; }
		}

		/// <summary>
		/// The prompt shown above the text field.
		/// </summary>
		public string Message
		{
			set { lblMessage.Text = (value == null) ? "" : value; }
		}

		/// <summary>
		/// The text in the field.
		/// </summary>
		public string Value
		{
			get { return txtValue.Text; }
			set { txtValue.Text = (value == null) ? "" : value; }
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			txtValue.Focus();
			txtValue.SelectAll();
		}
	}
}
