using System;
using System.Collections;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// The open article editor windows (App.EditorWindows). An editor leaves the list when it closes.
	/// </summary>
	public class ArticleEditorCollection
	{
		private ArrayList list = new ArrayList();

		/// <summary>
		/// Creates an empty list.
		/// </summary>
		public ArticleEditorCollection()
		{
		}

		/// <summary>
		/// The number of open editors.
		/// </summary>
		public int Count
		{
			get { return list.Count; }
		}

		/// <summary>
		/// The editor at a position.
		/// </summary>
		public ArticleEditor this[int index]
		{
			get { return (ArticleEditor)list[index]; }
		}

		/// <summary>
		/// The editor with an Id, or null when none is open.
		/// </summary>
		public ArticleEditor this[string id]
		{
			get
			{
				foreach (ArticleEditor editor in list)
				{
					if (editor.Id == id)
					{
						return editor;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Adds an editor; it is removed again when it closes.
		/// </summary>
		public void Add(ArticleEditor editor)
		{
			if (editor == null || list.Contains(editor))
			{
				return;
			}
			list.Add(editor);
			editor.Closed += new EventHandler(Editor_Closed);
		}

		private void Editor_Closed(object sender, EventArgs e)
		{
			ArticleEditor editor = (ArticleEditor)sender;
			editor.Closed -= new EventHandler(Editor_Closed);
			list.Remove(editor);
		}
	}
}
