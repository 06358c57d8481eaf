using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Collections
{
	/// <summary>
	/// A plop's items (templates or scripts), kept as child elements of one container element.
	/// Each element has one item object, so edits made through any of them agree.
	/// </summary>
	public abstract class PlopItemList<T> where T : PlopItem
	{
		private static readonly ConditionalWeakTable<XmlElement, T> wrappers = new ConditionalWeakTable<XmlElement, T>();

		private XmlElement container;
		private string tag;

		/// <summary>
		/// The list backed by a container element whose item elements are named tag.
		/// </summary>
		protected PlopItemList(XmlElement container, string tag)
		{
			this.container = container;
			this.tag = tag;
		}

		/// <summary>
		/// A new item object for an item element.
		/// </summary>
		protected abstract T Wrap(XmlElement node);

		private T For(XmlElement node)
		{
			return wrappers.GetValue(node, Wrap);
		}

		private List<XmlElement> Elements()
		{
			List<XmlElement> list = new List<XmlElement>();
			foreach (XmlNode n in container.ChildNodes)
			{
				if (n is XmlElement && n.Name == tag)
				{
					list.Add((XmlElement)n);
				}
			}
			return list;
		}

		/// <summary>
		/// Number of items.
		/// </summary>
		public int Count
		{
			get { return Elements().Count; }
		}

		/// <summary>
		/// The item at a position.
		/// </summary>
		public T this[int index]
		{
			get { return For(Elements()[index]); }
		}

		/// <summary>
		/// The item with an id; null when there is none.
		/// </summary>
		public T this[string id]
		{
			get
			{
				foreach (XmlElement e in Elements())
				{
					if (e.GetAttribute("id") == id)
					{
						return For(e);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Adds an item (stored in the document from now on).
		/// </summary>
		public void Add(T item)
		{
			XmlElement e = container.OwnerDocument.CreateElement(tag);
			item.Attach(e);
			wrappers.Add(e, item);
			container.AppendChild(e);
		}

		/// <summary>
		/// Removes an item (matched by its element, else by its id).
		/// </summary>
		protected void RemoveItem(PlopItem item)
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
