using System;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// A plop template: an id and its text. Once added to a PlopTemplateList it lives in the
	/// blog document as &lt;template id=".." locked="true|false"&gt;text&lt;/template&gt; and its
	/// setters write through to that element.
	/// </summary>
	public class Template
	{
		private static readonly ConditionalWeakTable<XmlElement, Template> wrappers = new ConditionalWeakTable<XmlElement, Template>();

		private XmlElement node;
		private string id;
		private string text;
		private bool locked;

		/// <summary>
		/// A new template, not yet in any list.
		/// </summary>
		public Template(string id, string text)
		{
			this.id = id == null ? "" : id;
			this.text = text == null ? "" : text;
		}

		private Template(XmlElement node)
		{
			this.node = node;
		}

		/// <summary>
		/// The one Template object for a &lt;template&gt; element.
		/// </summary>
		internal static Template For(XmlElement node)
		{
			return wrappers.GetValue(node, n => new Template(n));
		}

		/// <summary>
		/// The element backing this template; null while it is in no list.
		/// </summary>
		internal XmlElement Node
		{
			get { return node; }
		}

		/// <summary>
		/// Moves the template's values into a new element and backs the template with it.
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
			wrappers.Add(element, this);
		}

		/// <summary>
		/// The template id.
		/// </summary>
		public string Id
		{
			get { return node != null ? node.GetAttribute("id") : id; }
		}

		/// <summary>
		/// The template text.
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
		/// A locked template cannot be deleted.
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
	/// A script: an id and its text. Once added to a PlopScriptList it lives in the blog document
	/// as &lt;script id=".." locked="true|false"&gt;text&lt;/script&gt; and its setters write through.
	/// </summary>
	public class Script
	{
		private XmlElement node;
		private string id;
		private string text;
		private bool locked;

		/// <summary>
		/// A new script, not yet in any list.
		/// </summary>
		public Script(string id, string text)
		{
			this.id = id == null ? "" : id;
			this.text = text == null ? "" : text;
		}

		/// <summary>
		/// A script backed by an existing element.
		/// </summary>
		internal Script(XmlElement node)
		{
			this.node = node;
		}

		/// <summary>
		/// The element backing this script; null while it is in no list.
		/// </summary>
		internal XmlElement Node
		{
			get { return node; }
		}

		/// <summary>
		/// Moves the script's values into a new element and backs the script with it.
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
		/// The script id.
		/// </summary>
		public string Id
		{
			get { return node != null ? node.GetAttribute("id") : id; }
		}

		/// <summary>
		/// The script text.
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
		/// A locked script cannot be deleted.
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
	/// A script belonging to a plop (the item type of PlopScriptList).
	/// </summary>
	public class PlopScript : Script
	{
		private static readonly ConditionalWeakTable<XmlElement, PlopScript> wrappers = new ConditionalWeakTable<XmlElement, PlopScript>();

		/// <summary>
		/// A new script, not yet in any list.
		/// </summary>
		public PlopScript(string id, string text) : base(id, text)
		{
		}

		private PlopScript(XmlElement node) : base(node)
		{
		}

		/// <summary>
		/// The one PlopScript object for a &lt;script&gt; element.
		/// </summary>
		internal static PlopScript For(XmlElement node)
		{
			return wrappers.GetValue(node, n => new PlopScript(n));
		}

		/// <summary>
		/// Backs the script with a new element and remembers it as that element's wrapper.
		/// </summary>
		internal void AttachTo(XmlElement element)
		{
			Attach(element);
			wrappers.Add(element, this);
		}
	}
}
