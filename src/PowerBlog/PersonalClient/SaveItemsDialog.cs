using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Lists unsaved items, all ticked; OK saves the ticked ones (SelectedIndices), Cancel saves
	/// nothing and stops the caller.
	/// </summary>
	public class SaveItemsDialog : Form
	{
		private Label lblPrompt = new Label();
		private CheckedListBox lstItems = new CheckedListBox();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		public SaveItemsDialog()
		{
			this.Text = "Save Changes";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(360, 240);

			lblPrompt.SetBounds(10, 10, 340, 20);
			lblPrompt.Text = "Save changes to the following items?";
			lstItems.SetBounds(10, 35, 340, 160);
			lstItems.CheckOnClick = true;
			lstItems.BackColor = SystemColors.Window;

			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(190, 205, 75, 26);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(275, 205, 75, 26);

			this.Controls.AddRange(new Control[] { lblPrompt, lstItems, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		/// <summary>
		/// The items to offer; each starts ticked.
		/// </summary>
		public string[] Value
		{
			set
			{
				lstItems.Items.Clear();
				if (value == null)
				{
					return;
				}
				foreach (string item in value)
				{
					lstItems.Items.Add(item, true);
				}
			}
		}

		/// <summary>
		/// The positions (in Value) of the ticked items.
		/// </summary>
		public CheckedListBox.CheckedIndexCollection SelectedIndices
		{
			get { return lstItems.CheckedIndices; }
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
