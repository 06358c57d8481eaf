using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Lists a plop's items (templates or scripts) and edits their text. New, Save and Delete change
	/// the plop's items (and so its blog's document) and raise Saved.
	/// </summary>
	public abstract class PlopAssetEditor<T> : Form where T : PlopItem
	{
		private string kind;
		private Plop plop = null;
		private ArrayList items = new ArrayList();

		private ListBox lstItems = new ListBox();
		private TextBox txtText = new TextBox();
		private Panel pnlButtons = new Panel();
		private Button btnNew = new Button();
		private Button btnSave = new Button();
		private Button btnDelete = new Button();
		private Button btnClose = new Button();

		/// <summary>
		/// Raised after an item was saved, added or deleted.
		/// </summary>
		public event EventHandler Saved;

		/// <summary>
		/// Creates the window for one kind of item ("Template", "Script"); set OwnerPlop to list them.
		/// </summary>
		protected PlopAssetEditor(string kind)
		{
			this.kind = kind;
			this.Text = kind + " Editor";
			this.ClientSize = new Size(700, 480);

			lstItems.Name = "lst" + kind + "s";
			lstItems.Dock = DockStyle.Left;
			lstItems.Width = 180;
			lstItems.IntegralHeight = false;
			lstItems.SelectedIndexChanged += new EventHandler(lstItems_SelectedIndexChanged);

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
			AddButton(btnNew, "btnNew", "&New", 6, new EventHandler(btnNew_Click));
			AddButton(btnSave, "btnSave", "&Save", 92, new EventHandler(btnSave_Click));
			AddButton(btnDelete, "btnDelete", "&Delete", 178, new EventHandler(btnDelete_Click));
			AddButton(btnClose, "btnClose", "&Close", 264, new EventHandler(btnClose_Click));

			// The fill control goes first so that the list and the buttons dock around it.
			this.Controls.Add(txtText);
			this.Controls.Add(lstItems);
			this.Controls.Add(pnlButtons);
			UpdateButtons();
		}

		private void AddButton(Button button, string name, string text, int left, EventHandler click)
		{
			button.Name = name;
			button.Text = text;
			button.SetBounds(left, 5, 80, 26);
			button.Click += click;
			pnlButtons.Controls.Add(button);
		}

		/// <summary>
		/// The plop's list of the items this editor edits.
		/// </summary>
		protected abstract PlopItemList<T> ItemsOf(Plop plop);

		/// <summary>
		/// A new, empty item with an id.
		/// </summary>
		protected abstract T CreateItem(string id);

		/// <summary>
		/// Removes an item from the plop's list.
		/// </summary>
		protected abstract void RemoveItem(Plop plop, T item);

		/// <summary>
		/// The plop whose items are edited. Setting it lists them.
		/// </summary>
		public Plop OwnerPlop
		{
			get { return plop; }
			set
			{
				plop = value;
				this.Text = kind + " Editor" + (plop != null ? " - " + plop.Name : "");
				FillList(null);
			}
		}

		/// <summary>
		/// Selects an item of the plop.
		/// </summary>
		protected void SelectItem(PlopItem item)
		{
			if (item != null)
			{
				FillList(item.Id);
			}
		}

		/// <summary>
		/// Asks for the id of a new item and adds it, empty, to the plop.
		/// </summary>
		protected void StartNew()
		{
			if (plop == null)
			{
				return;
			}
			InputBox box = new InputBox();
			box.Caption = "New " + kind;
			box.Message = kind + " id:";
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
				MessageBox.Show(this, "The plop already has a " + kind.ToLower() + " named \"" + newId + "\".", "New " + kind, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				FillList(newId);
				return;
			}
			ItemsOf(plop).Add(CreateItem(newId));
			FillList(newId);
			OnSaved();
		}

		/// <summary>
		/// Lists the plop's items and selects the one with the given id (or the first).
		/// </summary>
		private void FillList(string selectId)
		{
			items.Clear();
			lstItems.Items.Clear();
			if (plop != null)
			{
				PlopItemList<T> list = ItemsOf(plop);
				for (int i = 0; i < list.Count; i++)
				{
					T t = list[i];
					items.Add(t);
					lstItems.Items.Add(t.Id);
				}
			}
			int index = (selectId != null) ? IndexOf(selectId) : -1;
			if (index < 0 && items.Count > 0)
			{
				index = 0;
			}
			lstItems.SelectedIndex = index;
			ShowSelected();
		}

		private int IndexOf(string itemId)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (((T)items[i]).Id == itemId)
				{
					return i;
				}
			}
			return -1;
		}

		private T Selected
		{
			get
			{
				int i = lstItems.SelectedIndex;
				return (i >= 0 && i < items.Count) ? (T)items[i] : null;
			}
		}

		private void ShowSelected()
		{
			T t = Selected;
			txtText.Text = (t != null) ? t.Text.Replace("\r\n", "\n").Replace("\n", "\r\n") : "";
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			T t = Selected;
			btnNew.Enabled = (plop != null);
			btnSave.Enabled = (t != null);
			txtText.Enabled = (t != null);
			// A locked item cannot be deleted.
			btnDelete.Enabled = (t != null && !t.Locked);
		}

		private void OnSaved()
		{
			if (Saved != null)
			{
				Saved(this, EventArgs.Empty);
			}
		}

		private void lstItems_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowSelected();
		}

		private void btnNew_Click(object sender, EventArgs e)
		{
			StartNew();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			T t = Selected;
			if (t != null)
			{
				// The text is written through to the blog's document.
				t.Text = txtText.Text;
				OnSaved();
			}
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			T t = Selected;
			if (t == null || t.Locked)
			{
				return;
			}
			if (MessageBox.Show(this, "Delete the " + kind.ToLower() + " \"" + t.Id + "\"?", "Delete " + kind, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			RemoveItem(plop, t);
			FillList(null);
			OnSaved();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
