using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Lets the user tick the plop types to add to a blog: the plop types the library offers and
	/// each imported .plop file in the program's "Scripted Plops" folder.
	/// </summary>
	public class AddPlopDialog : Form
	{
		/// <summary>
		/// A list entry: the descriptor and the text shown for it.
		/// </summary>
		private class Entry
		{
			public PlopTypeDescriptor Descriptor;
			public string Caption;

			public Entry(PlopTypeDescriptor descriptor, string caption)
			{
				this.Descriptor = descriptor;
				this.Caption = caption;
			}

			public override string ToString()
			{
				return Caption;
			}
		}

		private Label lblPrompt = new Label();
		private CheckedListBox lstTypes = new CheckedListBox();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		public AddPlopDialog()
		{
			this.Text = "Add Plop";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(360, 260);

			lblPrompt.SetBounds(10, 10, 340, 20);
			lblPrompt.Text = "Choose the plops to add:";
			lstTypes.SetBounds(10, 35, 340, 180);
			lstTypes.CheckOnClick = true;
			lstTypes.BackColor = SystemColors.Window;

			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(190, 225, 75, 26);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(275, 225, 75, 26);

			this.Controls.AddRange(new Control[] { lblPrompt, lstTypes, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;

			foreach (PlopTypeDescriptor descriptor in PlopTypeDescriptor.BuiltIn)
			{
				lstTypes.Items.Add(new Entry(descriptor, descriptor.UsageName));
			}

			// The same folder File > Import > Plop copies .plop files into (MainForm.ShowImportPlopDialog).
			string scriptedPlopDir = App.AppDir + @"\Scripted Plops";
			if (Directory.Exists(scriptedPlopDir))
			{
				string[] files = Directory.GetFiles(scriptedPlopDir, "*.plop");
				Array.Sort(files);
				foreach (string file in files)
				{
					PlopTypeDescriptor descriptor = new PlopTypeDescriptor("CustomScriptedPlop:" + file, null);
					lstTypes.Items.Add(new Entry(descriptor, Path.GetFileNameWithoutExtension(file) + " (scripted)"));
				}
			}
		}

		/// <summary>
		/// The descriptors of the ticked plop types.
		/// </summary>
		public PlopTypeDescriptor[] Values
		{
			get
			{
				ArrayList values = new ArrayList();
				foreach (Entry entry in lstTypes.CheckedItems)
				{
					values.Add(entry.Descriptor);
				}
				return (PlopTypeDescriptor[])values.ToArray(typeof(PlopTypeDescriptor));
			}
		}
	}
}
