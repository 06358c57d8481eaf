using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// The start-up splash (load status and progress; App closes it once the main form has
	/// loaded) and, with ShowingAbout set, the Help > About box (closed by its button or a click
	/// anywhere).
	/// </summary>
	public class SplashScreen : Form
	{
		private Label lblName = new Label();
		private Label lblSubtitle = new Label();
		private Label lblSlogan = new Label();
		private Label lblVersion = new Label();
		private Label lblStatus = new Label();
		private ProgressBar pbProgress = new ProgressBar();
		private Button btnClose = new Button();

		public SplashScreen()
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ShowInTaskbar = false;
			this.BackColor = Color.White;
			this.ClientSize = new Size(420, 230);
			this.Text = App.FullName;

			lblName.SetBounds(15, 20, 390, 32);
			lblName.Font = new Font(this.Font.FontFamily, 16, FontStyle.Bold);
			lblName.Text = App.FullName;
			lblSubtitle.SetBounds(15, 56, 390, 20);
			lblSubtitle.Text = App.Subtitle;
			lblSlogan.SetBounds(15, 78, 390, 20);
			lblSlogan.Font = new Font(this.Font, FontStyle.Italic);
			lblSlogan.Text = App.Slogan;
			lblVersion.SetBounds(15, 108, 390, 20);
			lblVersion.Text = "Version " + typeof(App).Assembly.GetName().Version.ToString();
			lblStatus.SetBounds(15, 150, 390, 20);
			lblStatus.Text = "Loading...";
			pbProgress.SetBounds(15, 175, 390, 18);
			pbProgress.Minimum = 0;
			pbProgress.Maximum = 100;

			btnClose.Text = "OK";
			btnClose.SetBounds(330, 190, 75, 26);
			btnClose.Visible = false;
			btnClose.Click += new EventHandler(AboutClose_Click);

			this.Controls.AddRange(new Control[] { lblName, lblSubtitle, lblSlogan, lblVersion, lblStatus, pbProgress,
				btnClose });
			this.Paint += new PaintEventHandler(SplashScreen_Paint);
		}

		/// <summary>
		/// False: the start-up splash with load status and progress. True: the about box with an
		/// OK button; a click anywhere closes it.
		/// </summary>
		public bool ShowingAbout
		{
			set
			{
				lblStatus.Visible = !value;
				pbProgress.Visible = !value;
				btnClose.Visible = value;
				this.TopMost = !value;
				if (value)
				{
					this.AcceptButton = btnClose;
					this.CancelButton = btnClose;
					this.Click += new EventHandler(AboutClose_Click);
					foreach (Control c in this.Controls)
					{
						if (c is Label)
						{
							c.Click += new EventHandler(AboutClose_Click);
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows a load step and its progress (Progress -1 leaves the bar as it is) and repaints
		/// at once, since loading runs on the UI thread.
		/// </summary>
		public void UpdateLoadStatus(object sender, Galvirel.Applications.StatusUpdateEventArgs e)
		{
			lblStatus.Text = e.Status;
			if (e.Progress >= 0)
			{
				pbProgress.Value = Math.Min((int)e.Progress, pbProgress.Maximum);
			}
			this.Refresh();
		}

		/// <summary>
		/// Repaints the form and each of its controls at once. Mono's Update() paints only the form
		/// itself, and the splash is shown before the message loop runs.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			foreach (Control c in this.Controls)
			{
				c.Update();
			}
		}

		private void AboutClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void SplashScreen_Paint(object sender, PaintEventArgs e)
		{
			// A border, as the form has none of its own.
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
		}
	}
}
