using System;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Lists a plop's scripts and edits their text. New, Save and Delete change the plop's scripts
	/// (and so its blog's document) and raise Saved.
	/// </summary>
	public class ScriptEditor : PlopAssetEditor<PlopScript>
	{
		/// <summary>
		/// Creates the window; set OwnerPlop to list its scripts.
		/// </summary>
		public ScriptEditor() : base("Script")
		{
		}

		/// <summary>
		/// Selects a script of the plop.
		/// </summary>
		public Script CurrentScript
		{
			set { SelectItem(value); }
		}

		/// <summary>
		/// Asks for the id of a new script and adds it, empty, to the plop.
		/// </summary>
		public void StartNewScript()
		{
			StartNew();
		}

		protected override PlopItemList<PlopScript> ItemsOf(Plop plop)
		{
			return plop.Scripts;
		}

		protected override PlopScript CreateItem(string id)
		{
			return new PlopScript(id, "");
		}

		protected override void RemoveItem(Plop plop, PlopScript item)
		{
			plop.Scripts.Remove(item);
		}
	}
}
