using System;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Collections
{
	/// <summary>
	/// The templates of a plop, kept as &lt;template&gt; children of its &lt;templates&gt; element.
	/// </summary>
	public class PlopTemplateList : PlopItemList<Template>
	{
		/// <summary>
		/// The list backed by a plop's &lt;templates&gt; element.
		/// </summary>
		public PlopTemplateList(XmlElement container) : base(container, "template")
		{
		}

		/// <summary>
		/// A template object for a &lt;template&gt; element.
		/// </summary>
		protected override Template Wrap(XmlElement node)
		{
			return new Template(node);
		}

		/// <summary>
		/// Removes a template (matched by its element, else by its id).
		/// </summary>
		public void Remove(Template item)
		{
			RemoveItem(item);
		}
	}
}
