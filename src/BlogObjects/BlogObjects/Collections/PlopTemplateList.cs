using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Collections
{
	/// <summary>
	/// The templates of a plop, kept as &lt;template&gt; children of its &lt;templates&gt; element.
	/// </summary>
	public class PlopTemplateList
	{
		private XmlElement container;

		/// <summary>
		/// The list backed by a plop's &lt;templates&gt; element.
		/// </summary>
		public PlopTemplateList(XmlElement container)
		{
			this.container = container;
		}

		private List<XmlElement> Elements()
		{
			List<XmlElement> list = new List<XmlElement>();
			foreach (XmlNode n in container.ChildNodes)
			{
				if (n is XmlElement && n.Name == "template")
				{
					list.Add((XmlElement)n);
				}
			}
			return list;
		}

		/// <summary>
		/// Number of templates.
		/// </summary>
		public int Count
		{
			get { return Elements().Count; }
		}

		/// <summary>
		/// The template at a position.
		/// </summary>
		public Template this[int index]
		{
			get { return Template.For(Elements()[index]); }
		}

		/// <summary>
		/// The template with an id; null when there is none.
		/// </summary>
		public Template this[string id]
		{
			get
			{
				foreach (XmlElement e in Elements())
				{
					if (e.GetAttribute("id") == id)
					{
						return Template.For(e);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Adds a template (stored in the document from now on).
		/// </summary>
		public void Add(Template item)
		{
			XmlElement e = container.OwnerDocument.CreateElement("template");
			item.Attach(e);
			container.AppendChild(e);
		}

		/// <summary>
		/// Removes a template (matched by its element, else by its id).
		/// </summary>
		public void Remove(Template item)
		{
			foreach (XmlElement e in Elements())
			{
				if (e == item.Node || (item.Node == null && e.GetAttribute("id") == item.Id))
				{
					container.RemoveChild(e);
					return;
				}
			}
		}
	}
}
