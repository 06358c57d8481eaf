using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Rss
{
	/// <summary>
	/// An RSS 2.0 document: read from feed text, or built from a blog for export.
	/// </summary>
	public class RssDocument
	{
		/// <summary>Article setting that remembers the feed item's guid (or link when it has none).</summary>
		internal const string ItemIdSetting = "rssGuid";

		private XmlDocument m_Document;
		private RssChannel m_Channel;

		/// <summary>
		/// Parses RSS text. Throws a FormatException when the text is not an RSS document.
		/// </summary>
		public RssDocument(string xml)
		{
			if (xml == null || xml.Trim() == "")
			{
				throw new FormatException("The address gave no RSS feed (nothing could be fetched from it).");
			}
			// Anything before the XML (stray headers, a byte order mark) is cut off.
			int start = xml.IndexOf('<');
			if (start > 0)
			{
				xml = xml.Substring(start);
			}
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(xml);
			}
			catch (XmlException ex)
			{
				throw new FormatException("The address gave no RSS feed (the response is not XML: " + ex.Message + ").", ex);
			}
			XmlElement channel = doc.DocumentElement != null && doc.DocumentElement.LocalName == "rss"
				? doc.DocumentElement["channel"] : null;
			if (channel == null)
			{
				throw new FormatException("The address gave no RSS feed (the document is not RSS 2.0: no <rss><channel>).");
			}
			m_Document = doc;
			m_Channel = new RssChannel(channel);
		}

		/// <summary>
		/// Builds the RSS 2.0 document of a blog's non-deleted articles.
		/// </summary>
		public RssDocument(Blog blog)
		{
			m_Document = new XmlDocument();
			m_Document.AppendChild(m_Document.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement rss = m_Document.CreateElement("rss");
			rss.SetAttribute("version", "2.0");
			m_Document.AppendChild(rss);
			XmlElement channel = m_Document.CreateElement("channel");
			rss.AppendChild(channel);
			m_Channel = new RssChannel(channel);
			m_Channel.Title = blog.Name;
			m_Channel.Link = blog.Url;
			m_Channel.Description = blog.Description;
			for (int i = 0; i < blog.Articles.Count; i++)
			{
				Article a = blog.Articles[i];
				if (a.Deleted)
				{
					continue;
				}
				XmlElement item = m_Document.CreateElement("item");
				channel.AppendChild(item);
				AddText(item, "title", a.Title);
				AddText(item, "link", a.Url);
				AddText(item, "description", a.BodyEncoding == Article.BodyTextEncoding.PlainText ? Util.TextToHtml(a.Body) : a.Body);
				AddText(item, "pubDate", a.PublishDate != "" ? a.PublishDate : a.CreateDate);
				AddText(item, "author", a.Author);
				string guid = a.Settings[ItemIdSetting];
				XmlElement guidNode = AddText(item, "guid", guid != "" ? guid : a.Id);
				if (guidNode != null && !guidNode.InnerText.StartsWith("http"))
				{
					guidNode.SetAttribute("isPermaLink", "false");
				}
			}
		}

		private static XmlElement AddText(XmlElement parent, string name, string text)
		{
			if (text == null || text == "")
			{
				return null;
			}
			XmlElement e = parent.OwnerDocument.CreateElement(name);
			e.InnerText = text;
			parent.AppendChild(e);
			return e;
		}

		/// <summary>The feed's channel.</summary>
		public RssChannel Channel
		{
			get { return m_Channel; }
		}

		/// <summary>The RSS 2.0 document.</summary>
		public XmlDocument XmlDocument
		{
			get { return m_Document; }
		}

		/// <summary>
		/// A new blog named after the channel, holding an RssSubscription plop (Plops[0]) on the channel's Source
		/// and the items as articles.
		/// </summary>
		public Blog ToBlog()
		{
			Blog blog = new Blog();
			blog.Name = m_Channel.Title != "" ? m_Channel.Title : m_Channel.Source;
			blog.Description = m_Channel.Description;
			blog.Url = m_Channel.Link;
			Publishing.Plop plop = blog.CreatePlop("RssSubscription");
			plop.Url = m_Channel.Source;
			MergeInto(blog);
			return blog;
		}

		/// <summary>
		/// Adds the items the blog does not hold yet (matched by guid, or link) and updates the changed ones.
		/// Returns the number of articles added or updated.
		/// </summary>
		internal int MergeInto(Blog blog)
		{
			Dictionary<string, Article> known = new Dictionary<string, Article>();
			for (int i = 0; i < blog.Articles.Count; i++)
			{
				Article a = blog.Articles[i];
				string id = a.Settings[ItemIdSetting];
				if (id != "" && !known.ContainsKey(id))
				{
					known.Add(id, a);
				}
			}
			int changed = 0;
			RssItem[] items = m_Channel.Items;
			// Feeds list the newest item first; the oldest is added first.
			for (int i = items.Length - 1; i >= 0; i--)
			{
				RssItem item = items[i];
				string id = item.Guid != "" ? item.Guid : item.Link;
				if (id == "")
				{
					id = item.Title;
				}
				Article a;
				if (known.TryGetValue(id, out a))
				{
					if (a.Title == item.Title && a.Body == item.Description && a.Url == item.Link)
					{
						continue;
					}
				}
				else
				{
					a = blog.CreateArticle();
					a.Settings[ItemIdSetting] = id;
					known.Add(id, a);
				}
				a.Title = item.Title;
				a.BodyEncoding = Article.BodyTextEncoding.Html;
				a.Body = item.Description;
				a.Url = item.Link;
				a.Author = item.Author;
				string date = NormalizeDate(item.PubDate);
				if (date != "")
				{
					a.CreateDate = date;
					a.PublishDate = date;
				}
				a.Modified = false;
				a.ReadState = false;
				changed++;
			}
			return changed;
		}

		/// <summary>
		/// An RFC 822 date as the article dates use it; "" when the text is not a date.
		/// </summary>
		internal static string NormalizeDate(string text)
		{
			if (text == null || text.Trim() == "")
			{
				return "";
			}
			// A trailing comment such as "(UTC)" (news articles) is dropped.
			text = text.Trim();
			int comment = text.IndexOf('(');
			if (comment > 0)
			{
				text = text.Substring(0, comment).Trim();
			}
			try
			{
				return MiscUtil.DateToRFC822String(MiscUtil.ParseDateTime(text), true);
			}
			catch (Exception)
			{
				return "";
			}
		}
	}

	/// <summary>
	/// The channel of an RSS document; its text properties write through to the document.
	/// </summary>
	public class RssChannel
	{
		private XmlElement m_Node;
		private string m_Source = "";

		internal RssChannel(XmlElement node)
		{
			m_Node = node;
		}

		/// <summary>Channel title.</summary>
		public string Title
		{
			get { return RssItem.GetText(m_Node, "title"); }
			set { RssItem.SetText(m_Node, "title", value); }
		}

		/// <summary>Channel link (the site's address).</summary>
		public string Link
		{
			get { return RssItem.GetText(m_Node, "link"); }
			set { RssItem.SetText(m_Node, "link", value); }
		}

		/// <summary>Channel description.</summary>
		public string Description
		{
			get { return RssItem.GetText(m_Node, "description"); }
			set { RssItem.SetText(m_Node, "description", value); }
		}

		/// <summary>The address the feed is fetched from; "" when unknown.</summary>
		public string Source
		{
			get { return m_Source; }
			set { m_Source = value == null ? "" : value; }
		}

		/// <summary>The channel's items, in document order.</summary>
		public RssItem[] Items
		{
			get
			{
				List<RssItem> list = new List<RssItem>();
				foreach (XmlNode n in m_Node.ChildNodes)
				{
					if (n is XmlElement && n.LocalName == "item" && n.NamespaceURI == "")
					{
						list.Add(new RssItem((XmlElement)n));
					}
				}
				return list.ToArray();
			}
		}
	}

	/// <summary>
	/// One item of an RSS channel.
	/// </summary>
	public class RssItem
	{
		private XmlElement m_Node;

		internal RssItem(XmlElement node)
		{
			m_Node = node;
		}

		/// <summary>Item title.</summary>
		public string Title { get { return GetText(m_Node, "title"); } }
		/// <summary>Item link.</summary>
		public string Link { get { return GetText(m_Node, "link"); } }
		/// <summary>Item description (HTML).</summary>
		public string Description { get { return GetText(m_Node, "description"); } }
		/// <summary>Item publication date as written in the feed.</summary>
		public string PubDate { get { return GetText(m_Node, "pubDate"); } }
		/// <summary>Item guid.</summary>
		public string Guid { get { return GetText(m_Node, "guid"); } }

		/// <summary>Item author (author, or dc:creator).</summary>
		public string Author
		{
			get
			{
				string author = GetText(m_Node, "author");
				return author != "" ? author : GetText(m_Node, "creator", "http://purl.org/dc/elements/1.1/");
			}
		}

		internal static string GetText(XmlElement parent, string localName, string namespaceUri = "")
		{
			foreach (XmlNode n in parent.ChildNodes)
			{
				if (n is XmlElement && n.LocalName == localName && n.NamespaceURI == namespaceUri)
				{
					return n.InnerText.Trim();
				}
			}
			return "";
		}

		internal static void SetText(XmlElement parent, string name, string value)
		{
			XmlElement e = parent[name];
			if (e == null)
			{
				e = parent.OwnerDocument.CreateElement(name);
				parent.AppendChild(e);
			}
			e.InnerText = value == null ? "" : value;
		}
	}
}
