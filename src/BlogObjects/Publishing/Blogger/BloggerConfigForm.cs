using System;
using System.Drawing;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Blogger
{
	/// <summary>
	/// Config form of a BloggerApi plop: endpoint URL, blog id, user name and password. Save
	/// writes them to the plop and raises ConfigSaved.
	/// </summary>
	public class BloggerConfigForm : UserControl, IPlopConfigForm
	{
		private BloggerApi m_Plop;
		private TextBox m_Url = new TextBox();
		private TextBox m_BlogId = new TextBox();
		private TextBox m_User = new TextBox();
		private TextBox m_Password = new TextBox();
		private Button m_Templates = new Button();
		private Button m_Scripts = new Button();
		private Button m_Save = new Button();

		/// <summary>Raised when the values are saved to the plop.</summary>
		public event EventHandler ConfigSaved;
		/// <summary>Asks for the script editor ("" = no script selected).</summary>
		public event DescribedEventHandler ShowScriptEditor;
		/// <summary>Asks for the template editor ("" = no template selected).</summary>
		public event DescribedEventHandler ShowTemplateEditor;

		/// <summary>Makes the form for a plop.</summary>
		public BloggerConfigForm(BloggerApi plop)
		{
			m_Plop = plop;
			Size = new Size(400, 180);
			AddRow(0, "Endpoint URL:", m_Url, plop.Url);
			AddRow(1, "Blog id:", m_BlogId, plop.Settings["blogId"]);
			AddRow(2, "User name:", m_User, plop.LoginId);
			AddRow(3, "Password:", m_Password, plop.Password.DecodedValue);
			m_Password.UseSystemPasswordChar = true;

			m_Templates.Text = "Templates...";
			m_Templates.SetBounds(8, 140, 90, 25);
			m_Templates.Click += new EventHandler(Templates_Click);
			m_Scripts.Text = "Scripts...";
			m_Scripts.SetBounds(104, 140, 90, 25);
			m_Scripts.Click += new EventHandler(Scripts_Click);
			m_Save.Text = "Save";
			m_Save.SetBounds(315, 140, 75, 25);
			m_Save.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_Save.Click += new EventHandler(Save_Click);
			Controls.AddRange(new Control[] { m_Templates, m_Scripts, m_Save });
		}

		private void AddRow(int row, string caption, TextBox box, string value)
		{
			Label label = new Label();
			label.Text = caption;
			label.SetBounds(8, 12 + row * 30, 100, 20);
			box.SetBounds(110, 10 + row * 30, 280, 20);
			box.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			box.Text = value;
			Controls.Add(label);
			Controls.Add(box);
		}

		/// <summary>The plop being configured.</summary>
		public Plop Plop
		{
			get { return m_Plop; }
		}

		private void Templates_Click(object sender, EventArgs e)
		{
			if (ShowTemplateEditor != null) ShowTemplateEditor(this, new DescribedEventArgs(""));
		}

		private void Scripts_Click(object sender, EventArgs e)
		{
			if (ShowScriptEditor != null) ShowScriptEditor(this, new DescribedEventArgs(""));
		}

		private void Save_Click(object sender, EventArgs e)
		{
			m_Plop.Url = m_Url.Text.Trim();
			m_Plop.Settings["blogId"] = m_BlogId.Text.Trim();
			m_Plop.LoginId = m_User.Text.Trim();
			m_Plop.Password.DecodedValue = m_Password.Text;
			if (ConfigSaved != null) ConfigSaved(this, EventArgs.Empty);
		}
	}
}
