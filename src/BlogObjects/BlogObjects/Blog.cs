using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// A weblog kept as one XML document: root &lt;blog id=".."&gt; with &lt;settings&gt;,
	/// &lt;articles&gt; and &lt;plops&gt;. The plop and publishing members are in
	/// Publishing/Blog.Publishing.cs, ToRss in Rss/Blog.Rss.cs.
	/// </summary>
	public partial class Blog
	{
		#region Nested types

		/// <summary>
		/// What ImportArticles does with an article whose id the blog already has.
		/// </summary>
		public enum ImportDuplicateIdOption
		{
			/// <summary>Keep the id even when it is already used.</summary>
			AllowImportDuplicate,
			/// <summary>Give the article a new id when its id is already used.</summary>
			AssertUniqueId
		}

		/// <summary>
		/// Handler of events about one article of the blog.
		/// </summary>
		public delegate void ArticleEventHandler(object sender, ArticleEventArgs e);

		/// <summary>
		/// Event data naming an article (the same as Article.ArticleEventArgs).
		/// </summary>
		public class ArticleEventArgs : Article.ArticleEventArgs
		{
			/// <summary>
			/// Creates the event data.
			/// </summary>
			public ArticleEventArgs(Article article) : base(article)
			{
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// A blog setting changed (sender: the blog; Name e.g. "Name").
		/// </summary>
		public event StringModifiedEventHandler SettingChanged;

		/// <summary>
		/// A field of an article changed (sender: the article; Name e.g. "title", "id").
		/// </summary>
		public event StringModifiedEventHandler ArticleSettingChanged;

		/// <summary>
		/// An article was removed from the blog.
		/// </summary>
		public event ArticleEventHandler ArticleRemoved;

		/// <summary>
		/// An article's Deleted flag changed.
		/// </summary>
		public event ArticleEventHandler ArticleDeletedStateChanged;

		/// <summary>
		/// An element of an article changed (sender: the article).
		/// </summary>
		public event ElementModifiedEventHandler ArticleChanged;

		/// <summary>
		/// The blog was saved; Description is the file.
		/// </summary>
		public event DescribedEventHandler Saved;

		#endregion

		#region Fields and construction

		private XmlDocument document;
		private XmlElement articlesElement;
		private SettingsList blogSettings;
		private ArticleCollection articles = new ArticleCollection();
		private string sourceFile = "";
		private bool dirty = false;

		/// <summary>
		/// A new, empty blog.
		/// </summary>
		public Blog()
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			doc.AppendChild(doc.CreateElement("blog"));
			Init(doc);
		}

		/// <summary>
		/// The blog of a .blog file, or of an http(s) URL holding one.
		/// </summary>
		public Blog(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				string text = Util.StringFromURL(path);
				int start = text.IndexOf("<blog");
				if (start < 0)
				{
					throw new FormatException("No blog found at " + path);
				}
				doc.LoadXml(text.Substring(start));
			}
			else
			{
				doc.Load(path);
			}
			Init(doc);
			sourceFile = path;
		}

		/// <summary>
		/// The blog of a document whose root is &lt;blog&gt;.
		/// </summary>
		public Blog(XmlDocument doc)
		{
			Init(doc);
		}

		private void Init(XmlDocument doc)
		{
			XmlElement root = doc.DocumentElement;
			if (root == null || root.Name != "blog")
			{
				throw new FormatException("The document is not a blog (its root is not <blog>).");
			}
			document = doc;
			if (root.GetAttribute("id") == "")
			{
				root.SetAttribute("id", NewUniqueId());
			}
			blogSettings = new SettingsList(Child(root, "settings"));
			articlesElement = Child(root, "articles");
			Child(root, "plops");
			foreach (XmlNode n in articlesElement.ChildNodes)
			{
				if (n is XmlElement && n.Name == "article")
				{
					articles.Add(new Article(this, (XmlElement)n));
				}
			}
			InitPlops();
			document.NodeChanged += new XmlNodeChangedEventHandler(Document_Changed);
			document.NodeInserted += new XmlNodeChangedEventHandler(Document_Changed);
			document.NodeRemoved += new XmlNodeChangedEventHandler(Document_Changed);
			dirty = false;
		}

		private static XmlElement Child(XmlElement parent, string name)
		{
			XmlElement e = parent[name];
			if (e == null)
			{
				e = parent.OwnerDocument.CreateElement(name);
				parent.AppendChild(e);
			}
			return e;
		}

		private void Document_Changed(object sender, XmlNodeChangedEventArgs e)
		{
			dirty = true;
		}

		/// <summary>
		/// A new id, unique and safe in a file name.
		/// </summary>
		internal static string NewUniqueId()
		{
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// The blog document.
		/// </summary>
		internal XmlDocument Document
		{
			get { return document; }
		}

		#endregion

		#region Properties

		/// <summary>
		/// The blog id, stored in the document (safe in a file name).
		/// </summary>
		public string Id
		{
			get { return document.DocumentElement.GetAttribute("id"); }
		}

		/// <summary>
		/// The file (or URL) the blog was loaded from or saved to; "" when never saved.
		/// </summary>
		public string SourceFile
		{
			get { return sourceFile; }
			set { sourceFile = value == null ? "" : value; }
		}

		/// <summary>
		/// True when the document changed since it was loaded or saved.
		/// </summary>
		public bool Dirty
		{
			get { return dirty; }
		}

		/// <summary>
		/// The articles.
		/// </summary>
		public ArticleCollection Articles
		{
			get { return articles; }
		}

		private void SetSetting(string key, string eventName, string value)
		{
			if (value == null)
			{
				value = "";
			}
			string old = blogSettings[key];
			if (old == value)
			{
				return;
			}
			blogSettings[key] = value;
			if (SettingChanged != null)
			{
				SettingChanged(this, new StringModifiedEventArgs(eventName, old, value));
			}
		}

		/// <summary>
		/// The blog's name; a change raises SettingChanged with Name "Name".
		/// </summary>
		public string Name
		{
			get { return blogSettings["name"]; }
			set { SetSetting("name", "Name", value); }
		}

		/// <summary>
		/// The description.
		/// </summary>
		public string Description
		{
			get { return blogSettings["description"]; }
			set { SetSetting("description", "Description", value); }
		}

		/// <summary>
		/// The blog's web address.
		/// </summary>
		public string Url
		{
			get { return blogSettings["url"]; }
			set { SetSetting("url", "Url", value); }
		}

		/// <summary>
		/// The author's name.
		/// </summary>
		public string Author
		{
			get { return blogSettings["author"]; }
			set { SetSetting("author", "Author", value); }
		}

		/// <summary>
		/// The author's e-mail address.
		/// </summary>
		public string AuthorEmail
		{
			get { return blogSettings["authorEmail"]; }
			set { SetSetting("authorEmail", "AuthorEmail", value); }
		}

		/// <summary>
		/// The author's nickname.
		/// </summary>
		public string AuthorNickname
		{
			get { return blogSettings["authorNickname"]; }
			set { SetSetting("authorNickname", "AuthorNickname", value); }
		}

		/// <summary>
		/// The author's web address.
		/// </summary>
		public string AuthorUrl
		{
			get { return blogSettings["authorUrl"]; }
			set { SetSetting("authorUrl", "AuthorUrl", value); }
		}

		#endregion

		#region Saving

		/// <summary>
		/// Saves to SourceFile; when there is none, asks for a .blog file first. False when the user
		/// cancels or the file cannot be written.
		/// </summary>
		public bool Save()
		{
			if (sourceFile == "")
			{
				using (SaveFileDialog dlg = new SaveFileDialog())
				{
					dlg.Filter = "Blog files (*.blog)|*.blog|All files (*.*)|*.*";
					dlg.DefaultExt = "blog";
					dlg.AddExtension = true;
					dlg.FileName = Name;
					if (dlg.ShowDialog() != DialogResult.OK)
					{
						return false;
					}
					return SaveAs(dlg.FileName);
				}
			}
			return SaveAs(sourceFile);
		}

		/// <summary>
		/// Writes the blog to a file, which becomes its SourceFile. False when the file cannot be
		/// written.
		/// </summary>
		public bool SaveAs(string path)
		{
			try
			{
				document.Save(path);
			}
			catch (Exception)
			{
				return false;
			}
			sourceFile = path;
			dirty = false;
			if (Saved != null)
			{
				Saved(this, new DescribedEventArgs(path));
			}
			return true;
		}

		#endregion

		#region Articles

		/// <summary>
		/// Adds a new article with a new id.
		/// </summary>
		public Article CreateArticle()
		{
			return CreateArticle("");
		}

		/// <summary>
		/// Adds a new article with the given id ("" = a new unique id).
		/// </summary>
		public Article CreateArticle(string id)
		{
			XmlElement e = document.CreateElement("article");
			e.SetAttribute("id", id == null || id == "" ? NewUniqueId() : id);
			XmlElement created = document.CreateElement("createDate");
			created.InnerText = Galvirel.MiscUtil.DateToRFC822String(DateTime.Now, true);
			e.AppendChild(created);
			articlesElement.AppendChild(e);
			Article a = new Article(this, e);
			articles.Add(a);
			return a;
		}

		/// <summary>
		/// True when the article is one of this blog's articles.
		/// </summary>
		public bool ArticleExists(Article article)
		{
			return article != null && article.OwnerBlog == this && articles.Contains(article);
		}

		/// <summary>
		/// Removes an article from the blog and raises ArticleRemoved. False when it is not in the
		/// blog.
		/// </summary>
		public bool RemoveArticle(Article article)
		{
			if (!ArticleExists(article))
			{
				return false;
			}
			articles.Remove(article);
			if (article.Node.ParentNode != null)
			{
				article.Node.ParentNode.RemoveChild(article.Node);
			}
			if (ArticleRemoved != null)
			{
				ArticleRemoved(this, new ArticleEventArgs(article));
			}
			return true;
		}

		/// <summary>
		/// Copies &lt;article&gt; elements into this blog: the node itself when it is an article,
		/// else every article below it. With AssertUniqueId an article whose id is already used
		/// here gets a new id. The first argument is not used.
		/// </summary>
		public void ImportArticles(bool unused, ImportDuplicateIdOption option, XmlNode articleNode)
		{
			if (articleNode == null)
			{
				return;
			}
			if (articleNode.Name == "article")
			{
				ImportArticle(option, articleNode);
				return;
			}
			foreach (XmlNode n in articleNode.SelectNodes(".//article"))
			{
				ImportArticle(option, n);
			}
		}

		/// <summary>
		/// Copies every article of another blog into this one (see the XmlNode overload).
		/// </summary>
		public void ImportArticles(bool unused, ImportDuplicateIdOption option, Blog source)
		{
			foreach (Article a in source.Articles.ToArray())
			{
				ImportArticle(option, a.Node);
			}
		}

		private void ImportArticle(ImportDuplicateIdOption option, XmlNode source)
		{
			XmlElement e = (XmlElement)document.ImportNode(source, true);
			string id = e.GetAttribute("id");
			if (id == "" || (option == ImportDuplicateIdOption.AssertUniqueId && articles[id] != null))
			{
				e.SetAttribute("id", NewUniqueId());
			}
			articlesElement.AppendChild(e);
			articles.Add(new Article(this, e));
		}

		#endregion

		#region Article event relays

		internal void RaiseArticleSettingChanged(Article article, string name, string oldValue, string newValue)
		{
			if (ArticleSettingChanged != null)
			{
				ArticleSettingChanged(article, new StringModifiedEventArgs(name, oldValue, newValue));
			}
		}

		internal void RaiseArticleChanged(Article article, string elementName)
		{
			if (ArticleChanged != null)
			{
				ArticleChanged(article, new ElementModifiedEventArgs(elementName));
			}
		}

		internal void RaiseArticleDeletedStateChanged(Article article)
		{
			if (ArticleDeletedStateChanged != null)
			{
				ArticleDeletedStateChanged(this, new ArticleEventArgs(article));
			}
		}

		#endregion
	}
}
