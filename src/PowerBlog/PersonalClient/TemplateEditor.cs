using System;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Lists a plop's templates and edits their text. New, Save and Delete change the plop's templates
	/// (and so its blog's document) and raise Saved.
	/// </summary>
	public class TemplateEditor : PlopAssetEditor<Template>
	{
		/// <summary>
		/// Creates the window; set OwnerPlop to list its templates.
		/// </summary>
		public TemplateEditor() : base("Template")
		{
		}

		/// <summary>
		/// Selects a template of the plop.
		/// </summary>
		public Template CurrentTemplate
		{
			set { SelectItem(value); }
		}

		/// <summary>
		/// Asks for the id of a new template and adds it, empty, to the plop.
		/// </summary>
		public void StartNewTemplate()
		{
			StartNew();
		}

		protected override PlopItemList<Template> ItemsOf(Plop plop)
		{
			return plop.Templates;
		}

		protected override Template CreateItem(string id)
		{
			return new Template(id, "");
		}

		protected override void RemoveItem(Plop plop, Template item)
		{
			plop.Templates.Remove(item);
		}
	}
}
