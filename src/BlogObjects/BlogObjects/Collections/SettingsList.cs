using System;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Collections
{
	/// <summary>
	/// Named string settings stored as &lt;setting name="n"&gt;value&lt;/setting&gt; children of a
	/// container element. A missing setting reads as "".
	/// </summary>
	public class SettingsList
	{
		private XmlElement container;
		private XmlElement parent;
		private string containerName;

		/// <summary>
		/// Settings kept in the given container element.
		/// </summary>
		public SettingsList(XmlElement container)
		{
			this.container = container;
		}

		/// <summary>
		/// Settings kept in the child element containerName of parent; the child is created on the
		/// first write, so reading never changes the document.
		/// </summary>
		internal SettingsList(XmlElement parent, string containerName)
		{
			this.parent = parent;
			this.containerName = containerName;
		}

		private XmlElement Container(bool create)
		{
			if (container == null && parent != null)
			{
				foreach (XmlNode n in parent.ChildNodes)
				{
					if (n is XmlElement && n.Name == containerName)
					{
						container = (XmlElement)n;
						break;
					}
				}
				if (container == null && create)
				{
					container = parent.OwnerDocument.CreateElement(containerName);
					parent.AppendChild(container);
				}
			}
			return container;
		}

		private XmlElement Find(string name, bool create)
		{
			XmlElement c = Container(create);
			if (c == null)
			{
				return null;
			}
			foreach (XmlNode n in c.ChildNodes)
			{
				if (n is XmlElement && n.Name == "setting" && ((XmlElement)n).GetAttribute("name") == name)
				{
					return (XmlElement)n;
				}
			}
			if (!create)
			{
				return null;
			}
			XmlElement e = c.OwnerDocument.CreateElement("setting");
			e.SetAttribute("name", name);
			c.AppendChild(e);
			return e;
		}

		/// <summary>
		/// The value of a setting; "" when it is not set.
		/// </summary>
		public string this[string name]
		{
			get
			{
				XmlElement e = Find(name, false);
				return e == null ? "" : e.InnerText;
			}
			set
			{
				string v = value == null ? "" : value;
				XmlElement e = Find(name, false);
				if (e != null && e.InnerText == v)
				{
					return;
				}
				Find(name, true).InnerText = v;
			}
		}
	}
}
