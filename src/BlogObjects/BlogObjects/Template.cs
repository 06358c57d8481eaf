using System;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// An id, a text and a lock flag kept by a plop (the base of Template and Script). Once added to
	/// its plop's list it lives in the blog document as an element with id and locked attributes and
	/// the text inside, and its setters write through to that element.
	/// </summary>
	public abstract class PlopItem
	{
		private XmlElement node;
		private string id;
		private string text;
		private bool locked;

		/// <summary>
		/// A new item, not yet in any list.
		/// </summary>
		protected PlopItem(string id, string text)
		{
			this.id = id == null ? "" : id;
			this.text = text == null ? "" : text;
		}

		/// <summary>
		/// An item backed by an existing element.
		/// </summary>
		internal PlopItem(XmlElement node)
		{
			this.node = node;
		}

		/// <summary>
		/// The element backing this item; null while it is in no list.
		/// </summary>
		internal XmlElement Node
		{
			get { return node; }
		}

		/// <summary>
		/// Moves the item's values into a new element and backs the item with it.
		/// </summary>
		internal void Attach(XmlElement element)
		{
			string i = Id;
			string t = Text;
			bool l = Locked;
			element.SetAttribute("id", i);
			element.SetAttribute("locked", l ? "true" : "false");
			element.InnerText = t;
			node = element;
		}

		/// <summary>
		/// The item id.
		/// </summary>
		public string Id
		{
			get { return node != null ? node.GetAttribute("id") : id; }
		}

		/// <summary>
		/// The item text.
		/// </summary>
		public string Text
		{
			get { return node != null ? node.InnerText : text; }
			set
			{
				string v = value == null ? "" : value;
				if (node != null)
				{
					node.InnerText = v;
				}
				else
				{
					text = v;
				}
			}
		}

		/// <summary>
		/// A locked item cannot be deleted.
		/// </summary>
		public bool Locked
		{
			get { return node != null ? node.GetAttribute("locked") == "true" : locked; }
			set
			{
				if (node != null)
				{
					node.SetAttribute("locked", value ? "true" : "false");
				}
				else
				{
					locked = value;
				}
			}
		}
	}

	/// <summary>
	/// A plop template: an id and its text. Once added to a PlopTemplateList it lives in the
	/// blog document as &lt;template id=".." locked="true|false"&gt;text&lt;/template&gt;.
	/// </summary>
	public class Template : PlopItem
	{
		/// <summary>
		/// A new template, not yet in any list.
		/// </summary>
		public Template(string id, string text) : base(id, text)
		{
		}

		/// <summary>
		/// A template backed by an existing element.
		/// </summary>
		internal Template(XmlElement node) : base(node)
		{
		}
	}

	/// <summary>
	/// A script: an id and its text. Once added to a PlopScriptList it lives in the blog document
	/// as &lt;script id=".." locked="true|false"&gt;text&lt;/script&gt;.
	/// </summary>
	public class Script : PlopItem
	{
		/// <summary>
		/// A new script, not yet in any list.
		/// </summary>
		public Script(string id, string text) : base(id, text)
		{
		}

		/// <summary>
		/// A script backed by an existing element.
		/// </summary>
		internal Script(XmlElement node) : base(node)
		{
		}
	}

	/// <summary>
	/// A script belonging to a plop (the item type of PlopScriptList).
	/// </summary>
	public class PlopScript : Script
	{
		/// <summary>
		/// A new script, not yet in any list.
		/// </summary>
		public PlopScript(string id, string text) : base(id, text)
		{
		}

		/// <summary>
		/// A script backed by an existing element.
		/// </summary>
		internal PlopScript(XmlElement node) : base(node)
		{
		}
	}
}
