using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Collections
{
	/// <summary>
	/// The scripts of a plop, kept as &lt;script&gt; children of its &lt;scripts&gt; element.
	/// </summary>
	public class PlopScriptList
	{
		private XmlElement container;

		/// <summary>
		/// The list backed by a plop's &lt;scripts&gt; element.
		/// </summary>
		public PlopScriptList(XmlElement container)
		{
			this.container = container;
		}

		private List<XmlElement> Elements()
		{
			List<XmlElement> list = new List<XmlElement>();
			foreach (XmlNode n in container.ChildNodes)
			{
				if (n is XmlElement && n.Name == "script")
				{
					list.Add((XmlElement)n);
				}
			}
			return list;
		}

		/// <summary>
		/// Number of scripts.
		/// </summary>
		public int Count
		{
			get { return Elements().Count; }
		}

		/// <summary>
		/// The script at a position.
		/// </summary>
		public PlopScript this[int index]
		{
			get { return PlopScript.For(Elements()[index]); }
		}

		/// <summary>
		/// The script with an id; null when there is none.
		/// </summary>
		public PlopScript this[string id]
		{
			get
			{
				foreach (XmlElement e in Elements())
				{
					if (e.GetAttribute("id") == id)
					{
						return PlopScript.For(e);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Adds a script (stored in the document from now on).
		/// </summary>
		public void Add(PlopScript item)
		{
			XmlElement e = container.OwnerDocument.CreateElement("script");
			item.AttachTo(e);
			container.AppendChild(e);
		}

		/// <summary>
		/// Removes a script (matched by its element, else by its id).
		/// </summary>
		public void Remove(Script item)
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
