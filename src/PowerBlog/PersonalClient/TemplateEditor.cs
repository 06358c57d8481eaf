using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Lists a plop's templates and edits their text. New, Save and Delete change the plop's templates
	/// (and so its blog's document) and raise Saved.
	/// </summary>
	public class TemplateEditor : Form
	{
		private Plop plop = null;
		private ArrayList items = new ArrayList();

		private ListBox lstTemplates = new ListBox();
		private TextBox txtText = new TextBox();
		private Panel pnlButtons = new Panel();
		private Button btnNew = new Button();
		private Button btnSave = new Button();
		private Button btnDelete = new Button();
		private Button btnClose = new Button();

		/// <summary>
		/// Raised after a template was saved, added or deleted.
		/// </summary>
		public event EventHandler Saved;

		/// <summary>
		/// Creates the window; set OwnerPlop to list its templates.
		/// </summary>
		public TemplateEditor()
		{
			this.Text = "Template Editor";
			this.ClientSize = new Size(700, 480);

			lstTemplates.Name = "lstTemplates";
			lstTemplates.Dock = DockStyle.Left;
			lstTemplates.Width = 180;
			lstTemplates.IntegralHeight = false;
			lstTemplates.SelectedIndexChanged += new EventHandler(lstTemplates_SelectedIndexChanged);

			txtText.Name = "txtText";
			txtText.Multiline = true;
			txtText.AcceptsReturn = true;
			txtText.AcceptsTab = true;
			txtText.ScrollBars = ScrollBars.Both;
			txtText.WordWrap = false;
			txtText.Font = new Font(FontFamily.GenericMonospace, 9f);
			txtText.Dock = DockStyle.Fill;

			pnlButtons.Dock = DockStyle.Bottom;
			pnlButtons.Height = 36;
			btnNew.Name = "btnNew";
			btnNew.Text = "&New";
			btnNew.SetBounds(6, 5, 80, 26);
			btnNew.Click += new EventHandler(btnNew_Click);
			btnSave.Name = "btnSave";
			btnSave.Text = "&Save";
			btnSave.SetBounds(92, 5, 80, 26);
			btnSave.Click += new EventHandler(btnSave_Click);
			btnDelete.Name = "btnDelete";
			btnDelete.Text = "&Delete";
			btnDelete.SetBounds(178, 5, 80, 26);
			btnDelete.Click += new EventHandler(btnDelete_Click);
			btnClose.Name = "btnClose";
			btnClose.Text = "&Close";
			btnClose.SetBounds(264, 5, 80, 26);
			btnClose.Click += new EventHandler(btnClose_Click);
			pnlButtons.Controls.AddRange(new Control[] { btnNew, btnSave, btnDelete, btnClose });

			// The fill control goes first so that the list and the buttons dock around it.
			this.Controls.Add(txtText);
			this.Controls.Add(lstTemplates);
			this.Controls.Add(pnlButtons);
			UpdateButtons();
		}

		/// <summary>
		/// The plop whose templates are edited. Setting it lists them.
		/// </summary>
		public Plop OwnerPlop
		{
			get { return plop; }
			set
			{
				plop = value;
				this.Text = "Template Editor" + (plop != null ? " - " + plop.Name : "");
				FillList(null);
			}
		}

		/// <summary>
		/// Selects a template of the plop.
		/// </summary>
		public Template CurrentTemplate
		{
			set
			{
				if (value != null)
				{
					FillList(value.Id);
				}
			}
		}

		/// <summary>
		/// Asks for the id of a new template and adds it, empty, to the plop.
		/// </summary>
		public void StartNewTemplate()
		{
			if (plop == null)
			{
				return;
			}
			InputBox box = new InputBox();
			box.Caption = "New Template";
			box.Message = "Template id:";
			if (box.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}
			string newId = box.Value.Trim();
			if (newId == "")
			{
				return;
			}
			if (IndexOf(newId) >= 0)
			{
				MessageBox.Show(this, "The plop already has a template named \"" + newId + "\".", "New Template", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				FillList(newId);
				return;
			}
			plop.Templates.Add(new Template(newId, ""));
			FillList(newId);
			OnSaved();
		}

		/// <summary>
		/// Lists the plop's templates and selects the one with the given id (or the first).
		/// </summary>
		private void FillList(string selectId)
		{
			items.Clear();
			lstTemplates.Items.Clear();
			if (plop != null)
			{
				for (int i = 0; i < plop.Templates.Count; i++)
				{
					Template t = plop.Templates[i];
					items.Add(t);
					lstTemplates.Items.Add(t.Id);
				}
			}
			int index = (selectId != null) ? IndexOf(selectId) : -1;
			if (index < 0 && items.Count > 0)
			{
				index = 0;
			}
			lstTemplates.SelectedIndex = index;
			ShowSelected();
		}

		private int IndexOf(string templateId)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (((Template)items[i]).Id == templateId)
				{
					return i;
				}
			}
			return -1;
		}

		private Template Selected
		{
			get
			{
				int i = lstTemplates.SelectedIndex;
				return (i >= 0 && i < items.Count) ? (Template)items[i] : null;
			}
		}

		private void ShowSelected()
		{
			Template t = Selected;
			txtText.Text = (t != null) ? t.Text.Replace("\r\n", "\n").Replace("\n", "\r\n") : "";
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			Template t = Selected;
			btnNew.Enabled = (plop != null);
			btnSave.Enabled = (t != null);
			txtText.Enabled = (t != null);
			// A locked template cannot be deleted.
			btnDelete.Enabled = (t != null && !t.Locked);
		}

		private void OnSaved()
		{
			if (Saved != null)
			{
				Saved(this, EventArgs.Empty);
			}
		}

		private void lstTemplates_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowSelected();
		}

		private void btnNew_Click(object sender, EventArgs e)
		{
			StartNewTemplate();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			Template t = Selected;
			if (t != null)
			{
				// The text is written through to the blog's document.
				t.Text = txtText.Text;
				OnSaved();
			}
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			Template t = Selected;
			if (t == null || t.Locked)
			{
				return;
			}
			if (MessageBox.Show(this, "Delete the template \"" + t.Id + "\"?", "Delete Template", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			plop.Templates.Remove(t);
			FillList(null);
			OnSaved();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
