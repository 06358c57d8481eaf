using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// One article of a blog, kept in the blog document as an &lt;article id=".."&gt; element whose
	/// fields are child elements. The publishing side is in Publishing/Article.Publishing.cs.
	/// </summary>
	public partial class Article
	{
		/// <summary>
		/// How the body text is written.
		/// </summary>
		public enum BodyTextEncoding
		{
			Html,
			PlainText
		}

		/// <summary>
		/// Event data naming an article.
		/// </summary>
		public class ArticleEventArgs : EventArgs
		{
			private Article article;

			/// <summary>
			/// Creates the event data.
			/// </summary>
			public ArticleEventArgs(Article article)
			{
				this.article = article;
			}

			/// <summary>
			/// The article.
			/// </summary>
			public Article Article
			{
				get { return article; }
			}
		}

		private Blog owner;
		private XmlElement node;
		private SettingsList settings;

		/// <summary>
		/// A blank article that belongs to no real blog: its OwnerBlog is a private empty blog
		/// whose ArticleExists answers false for it.
		/// </summary>
		public Article()
		{
			owner = new Blog();
			node = owner.Document.CreateElement("article");
			node.SetAttribute("id", Blog.NewUniqueId());
		}

		/// <summary>
		/// The article of a blog backed by its &lt;article&gt; element.
		/// </summary>
		internal Article(Blog owner, XmlElement node)
		{
			this.owner = owner;
			this.node = node;
		}

		/// <summary>
		/// The &lt;article&gt; element.
		/// </summary>
		internal XmlElement Node
		{
			get { return node; }
		}

		/// <summary>
		/// The &lt;article&gt; element (saved alone as a .ba file).
		/// </summary>
		public XmlNode ArticleNode
		{
			get { return node; }
		}

		/// <summary>
		/// The blog the article belongs to.
		/// </summary>
		public Blog OwnerBlog
		{
			get { return owner; }
		}

		/// <summary>
		/// The article id, unique in its blog.
		/// </summary>
		public string Id
		{
			get { return node.GetAttribute("id"); }
			internal set
			{
				string old = Id;
				node.SetAttribute("id", value);
				owner.RaiseArticleSettingChanged(this, "id", old, value);
			}
		}

		#region Field storage

		private XmlElement Field(string name, bool create)
		{
			XmlElement e = node[name];
			if (e == null && create)
			{
				e = node.OwnerDocument.CreateElement(name);
				node.AppendChild(e);
			}
			return e;
		}

		private string Get(string name)
		{
			XmlElement e = Field(name, false);
			return e == null ? "" : e.InnerText;
		}

		private void Put(string name, string value)
		{
			Field(name, true).InnerText = value == null ? "" : value;
		}

		/// <summary>
		/// Writes a field and reports it; a content edit also stamps ModifyDate and sets Modified.
		/// Writing the value a field already has does nothing (a missing field reads as "").
		/// </summary>
		private void Set(string name, string value, bool contentEdit)
		{
			if (value == null)
			{
				value = "";
			}
			string old = Get(name);
			if (old == value)
			{
				return;
			}
			Put(name, value);
			owner.RaiseArticleSettingChanged(this, name, old, value);
			owner.RaiseArticleChanged(this, name);
			if (contentEdit)
			{
				Put("modified", "true");
				Set("modifyDate", Galvirel.MiscUtil.DateToRFC822String(DateTime.Now, true), false);
			}
		}

		private bool GetFlag(string name)
		{
			return Get(name) == "true";
		}

		#endregion

		#region Content

		/// <summary>
		/// The title.
		/// </summary>
		public string Title
		{
			get { return Get("title"); }
			set { Set("title", value, true); }
		}

		/// <summary>
		/// The body, HTML or plain text as BodyEncoding says.
		/// </summary>
		public string Body
		{
			get { return Get("body"); }
			set { Set("body", value, true); }
		}

		/// <summary>
		/// How the body is written (attribute encoding of &lt;body&gt;; Html when absent).
		/// </summary>
		public BodyTextEncoding BodyEncoding
		{
			get
			{
				XmlElement b = Field("body", false);
				return b != null && b.GetAttribute("encoding") == "PlainText" ? BodyTextEncoding.PlainText : BodyTextEncoding.Html;
			}
			set
			{
				if (value == BodyEncoding)
				{
					return;
				}
				Field("body", true).SetAttribute("encoding", value.ToString());
				owner.RaiseArticleChanged(this, "body");
				Put("modified", "true");
				Set("modifyDate", Galvirel.MiscUtil.DateToRFC822String(DateTime.Now, true), false);
			}
		}

		/// <summary>
		/// The body as plain text (tags removed from an HTML body).
		/// </summary>
		public string BodyText
		{
			get
			{
				string body = Body;
				if (BodyEncoding == BodyTextEncoding.PlainText)
				{
					return body;
				}
				string text = Regex.Replace(body, @"<(script|style)[^>]*>.*?</\1\s*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				text = Regex.Replace(text, @"<[^>]*>", " ");
				text = HttpUtility.HtmlDecode(text);
				return Regex.Replace(text, @"\s+", " ").Trim();
			}
		}

		/// <summary>
		/// The author's name.
		/// </summary>
		public string Author
		{
			get { return Get("author"); }
			set { Set("author", value, true); }
		}

		/// <summary>
		/// The author's nickname.
		/// </summary>
		public string AuthorNickname
		{
			get { return Get("authorNickname"); }
			set { Set("authorNickname", value, true); }
		}

		/// <summary>
		/// The author's e-mail address.
		/// </summary>
		public string AuthorEmail
		{
			get { return Get("authorEmail"); }
			set { Set("authorEmail", value, true); }
		}

		/// <summary>
		/// The author's web address.
		/// </summary>
		public string AuthorUrl
		{
			get { return Get("authorUrl"); }
			set { Set("authorUrl", value, true); }
		}

		/// <summary>
		/// The category.
		/// </summary>
		public string Category
		{
			get { return Get("category"); }
			set { Set("category", value, true); }
		}

		/// <summary>
		/// The significance (0 when unset).
		/// </summary>
		public int Significance
		{
			get
			{
				int n;
				return int.TryParse(Get("significance"), out n) ? n : 0;
			}
			set { Set("significance", value.ToString(), true); }
		}

		/// <summary>
		/// The article's web address.
		/// </summary>
		public string Url
		{
			get { return Get("url"); }
			set { Set("url", value, true); }
		}

		#endregion

		#region Dates and state

		/// <summary>
		/// When the article was created (RFC 822; "" when unset).
		/// </summary>
		public string CreateDate
		{
			get { return Get("createDate"); }
			set { Set("createDate", value, false); }
		}

		/// <summary>
		/// When the content was last edited (RFC 822; "" when never).
		/// </summary>
		public string ModifyDate
		{
			get { return Get("modifyDate"); }
			set { Set("modifyDate", value, false); }
		}

		/// <summary>
		/// When the article was last published (RFC 822; "" when unpublished).
		/// </summary>
		public string PublishDate
		{
			get { return Get("publishDate"); }
			internal set { Set("publishDate", value, false); }
		}

		/// <summary>
		/// True when the content changed after the article was last published.
		/// </summary>
		public bool Modified
		{
			get { return GetFlag("modified"); }
			internal set { Put("modified", value ? "true" : "false"); }
		}

		/// <summary>
		/// Deleted articles are flagged, not removed; a change raises Blog.ArticleDeletedStateChanged.
		/// </summary>
		public bool Deleted
		{
			get { return GetFlag("deleted"); }
			set
			{
				if (value == Deleted)
				{
					return;
				}
				Put("deleted", value ? "true" : "false");
				owner.RaiseArticleDeletedStateChanged(this);
			}
		}

		/// <summary>
		/// Whether the user has read the article.
		/// </summary>
		public bool ReadState
		{
			get { return GetFlag("read"); }
			set
			{
				if (value != ReadState)
				{
					Put("read", value ? "true" : "false");
				}
			}
		}

		/// <summary>
		/// Named settings of the article ("" when missing), kept under &lt;settings&gt;.
		/// </summary>
		public SettingsList Settings
		{
			get
			{
				if (settings == null)
				{
					settings = new SettingsList(node, "settings");
				}
				return settings;
			}
		}

		#endregion
	}
}
