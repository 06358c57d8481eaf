using System;
using System.Xml;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing
{
	/// <summary>
	/// What a plop knows of an article it posted: a &lt;plopref plop="plopId"&gt; element under the
	/// article's &lt;plops&gt;, with settings postId and publishDate.
	/// </summary>
	public class PlopReference
	{
		private XmlElement m_Node;
		private SettingsList m_Settings;

		internal PlopReference(XmlElement node)
		{
			m_Node = node;
			m_Settings = new SettingsList(node, "settings");
		}

		internal XmlElement Node
		{
			get { return m_Node; }
		}

		/// <summary>Id of the plop.</summary>
		public string PlopId
		{
			get { return m_Node.GetAttribute("plop"); }
		}

		/// <summary>Settings: "postId" (the host's id), "publishDate" (RFC 822, "" = not published).</summary>
		public SettingsList Settings
		{
			get { return m_Settings; }
		}
	}

	/// <summary>The plop references of an article.</summary>
	public class PlopReferenceList
	{
		private Article m_Article;

		internal PlopReferenceList(Article article)
		{
			m_Article = article;
		}

		/// <summary>The article's &lt;plops&gt; element (made when create is set), or null.</summary>
		private XmlElement Container(bool create)
		{
			XmlElement node = m_Article.Node;
			XmlElement c = null;
			foreach (XmlNode n in node.ChildNodes)
			{
				if (n.NodeType == XmlNodeType.Element && n.Name == "plops")
				{
					c = (XmlElement)n;
					break;
				}
			}
			if (c == null && create)
			{
				c = node.OwnerDocument.CreateElement("plops");
				node.AppendChild(c);
			}
			return c;
		}

		private XmlNodeList Items()
		{
			XmlElement c = Container(false);
			return c == null ? null : c.SelectNodes("plopref");
		}

		/// <summary>Number of references.</summary>
		public int Count
		{
			get
			{
				XmlNodeList items = Items();
				return items == null ? 0 : items.Count;
			}
		}

		/// <summary>The reference at an index.</summary>
		public PlopReference this[int index]
		{
			get
			{
				XmlNodeList items = Items();
				if (items == null || index < 0 || index >= items.Count)
				{
					throw new ArgumentOutOfRangeException("index");
				}
				return new PlopReference((XmlElement)items[index]);
			}
		}

		/// <summary>The reference of a plop, or null.</summary>
		public PlopReference Find(string plopId)
		{
			XmlNodeList items = Items();
			if (items == null) return null;
			foreach (XmlElement el in items)
			{
				if (el.GetAttribute("plop") == plopId) return new PlopReference(el);
			}
			return null;
		}

		/// <summary>The reference of a plop, made when missing.</summary>
		internal PlopReference GetOrCreate(string plopId)
		{
			PlopReference r = Find(plopId);
			if (r != null) return r;
			XmlElement c = Container(true);
			XmlElement el = c.OwnerDocument.CreateElement("plopref");
			el.SetAttribute("plop", plopId);
			c.AppendChild(el);
			return new PlopReference(el);
		}

		/// <summary>Forgets a reference.</summary>
		internal void Remove(PlopReference r)
		{
			if (r != null && r.Node.ParentNode != null)
			{
				r.Node.ParentNode.RemoveChild(r.Node);
			}
		}
	}
}
