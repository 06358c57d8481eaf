using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Asks for a user name and password. Save is the "Remember" box: the caller keeps the
	/// credentials only when it is ticked.
	/// </summary>
	public class Login : Form
	{
		private Label lblMessage = new Label();
		private Label lblUsername = new Label();
		private TextBox txtUsername = new TextBox();
		private Label lblPassword = new Label();
		private TextBox txtPassword = new TextBox();
		private CheckBox chkSave = new CheckBox();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		public Login()
		{
			this.Text = "Login";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(340, 185);

			lblMessage.SetBounds(10, 10, 320, 40);
			lblMessage.Text = "Enter your user name and password.";
			lblUsername.SetBounds(10, 60, 80, 20);
			lblUsername.Text = "User name:";
			txtUsername.SetBounds(95, 58, 235, 22);
			lblPassword.SetBounds(10, 90, 80, 20);
			lblPassword.Text = "Password:";
			txtPassword.SetBounds(95, 88, 235, 22);
			txtPassword.PasswordChar = '*';
			chkSave.SetBounds(95, 116, 235, 22);
			chkSave.Text = "Remember";

			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(170, 150, 75, 26);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(255, 150, 75, 26);

			this.Controls.AddRange(new Control[] { lblMessage, lblUsername, txtUsername, lblPassword, txtPassword,
				chkSave, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		/// <summary>
		/// The user name.
		/// </summary>
		public string Username
		{
			get { return txtUsername.Text; }
			set { txtUsername.Text = (value == null) ? "" : value; }
		}

		/// <summary>
		/// The password (masked on screen).
		/// </summary>
		public string Password
		{
			get { return txtPassword.Text; }
			set { txtPassword.Text = (value == null) ? "" : value; }
		}

		/// <summary>
		/// Text shown above the fields, e.g. why the login is asked for.
		/// </summary>
		public string Message
		{
			set { lblMessage.Text = (value == null) ? "" : value; }
		}

		/// <summary>
		/// True when "Remember" is ticked.
		/// </summary>
		public bool Save
		{
			get { return chkSave.Checked; }
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (txtUsername.Text == "")
			{
				txtUsername.Focus();
			}
			else
			{
				txtPassword.Focus();
			}
		}
	}
}
