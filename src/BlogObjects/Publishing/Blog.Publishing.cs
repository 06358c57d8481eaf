using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// The publishing side of a blog: its plops, publishing through them, synchronizing.
	/// </summary>
	public partial class Blog
	{
		#region Events

		/// <summary>A blog publish starts.</summary>
		public event EventHandler PublishStarted;
		/// <summary>Blog publish progress (one step per plop).</summary>
		public event StatusUpdateEventHandler PublishProgress;
		/// <summary>A blog publish ended; the result sums up every plop's.</summary>
		public event Plop.PublishResultsEventHandler PublishStopped;
		/// <summary>An article was posted through a plop.</summary>
		public event EventHandler<Article.ArticleEventArgs> PlopArticlePublishedStateChanged;
		/// <summary>A plop's publish starts.</summary>
		public event Plop.PublishEventHandler PlopPublishStarted;
		/// <summary>A plop's publish progress; the Plop is in ContextObjects.</summary>
		public event StatusUpdateEventHandler PlopPublishBlogProgress;
		/// <summary>A plop's progress on an article; the Plop and the Article are in ContextObjects.</summary>
		public event StatusUpdateEventHandler PlopPublishArticleProgress;
		/// <summary>A plop's log message.</summary>
		public event Plop.PlopLogEventHandler PlopLogEvent;
		/// <summary>A plop's publish ended.</summary>
		public event Plop.PublishResultsEventHandler PlopPublishStopped;
		/// <summary>A plop asks for a login during a blog publish.</summary>
		public event CredentialsRequestedEventHandler PlopCredentialsRequested;
		/// <summary>A plop's synchronize starts (Blog.Synchronize).</summary>
		public event Plop.PlopEventHandler PlopSynchronizeStarted;
		/// <summary>A plop's synchronize progress; the Plop is in ContextObjects.</summary>
		public event StatusUpdateEventHandler PlopSynchronizeProgress;
		/// <summary>A plop's synchronize ended.</summary>
		public event Plop.PlopEventHandler PlopSynchronizeStopped;

		#endregion

		#region Plop list

		/// <summary>The plops of a blog.</summary>
		public class PlopCollection : IEnumerable
		{
			private Blog m_Blog;
			private List<Plop> m_List = new List<Plop>();

			internal PlopCollection(Blog blog)
			{
				m_Blog = blog;
			}

			/// <summary>Plops were added or removed.</summary>
			public event EventHandler PlopListChanged;

			/// <summary>Number of plops.</summary>
			public int Count
			{
				get { return m_List.Count; }
			}

			/// <summary>The plop at an index.</summary>
			public Plop this[int index]
			{
				get { return m_List[index]; }
			}

			/// <summary>The plop with an id, or null.</summary>
			public Plop this[string id]
			{
				get
				{
					for (int i = 0; i < m_List.Count; i++)
					{
						if (m_List[i].Id == id) return m_List[i];
					}
					return null;
				}
			}

			/// <summary>Removes a plop (and its element) from the blog.</summary>
			public void Remove(Plop plop)
			{
				if (!m_List.Remove(plop)) return;
				if (plop.Node.ParentNode != null)
				{
					plop.Node.ParentNode.RemoveChild(plop.Node);
				}
				if (m_Blog.BlogSettings["defaultPlop"] == plop.Id)
				{
					m_Blog.BlogSettings["defaultPlop"] = m_List.Count > 0 ? m_List[0].Id : "";
				}
				OnChanged();
			}

			internal void Add(Plop plop, bool raise)
			{
				m_List.Add(plop);
				if (raise) OnChanged();
			}

			private void OnChanged()
			{
				if (PlopListChanged != null) PlopListChanged(this, EventArgs.Empty);
			}

			/// <summary>Walks the plops.</summary>
			public IEnumerator GetEnumerator()
			{
				return m_List.ToArray().GetEnumerator();
			}
		}

		private PlopCollection m_Plops;
		private SettingsList m_BlogSettings;
		private Article[] m_UserSelectedArticles;
		private volatile bool m_BusyPublishing;

		/// <summary>
		/// Builds the plop list from the &lt;plop&gt; elements under &lt;plops&gt; (called by the
		/// constructors). Elements of unknown types are kept in the document but not listed.
		/// </summary>
		private void InitPlops()
		{
			m_Plops = new PlopCollection(this);
			XmlElement container = Document.DocumentElement["plops"];
			if (container == null) return;
			foreach (XmlNode n in container.ChildNodes)
			{
				XmlElement el = n as XmlElement;
				if (el == null || el.Name != "plop") continue;
				Plop p = Plop.CreateByTypeName(el.GetAttribute("type"));
				if (p == null) continue;
				p.Init(this, el);
				m_Plops.Add(p, false);
			}
		}

		/// <summary>The blog's settings (defaultPlop, publishEnabled).</summary>
		private SettingsList BlogSettings
		{
			get
			{
				if (m_BlogSettings == null)
				{
					m_BlogSettings = new SettingsList(Document.DocumentElement, "settings");
				}
				return m_BlogSettings;
			}
		}

		private XmlElement RootChild(string name)
		{
			XmlElement el = Document.DocumentElement[name];
			if (el == null)
			{
				el = Document.CreateElement(name);
				Document.DocumentElement.AppendChild(el);
			}
			return el;
		}

		/// <summary>The blog's plops.</summary>
		public PlopCollection Plops
		{
			get { return m_Plops; }
		}

		/// <summary>A new unique plop id.</summary>
		private string NewPlopId()
		{
			string id;
			do
			{
				id = "plop" + Guid.NewGuid().ToString("N").Substring(0, 10);
			} while (m_Plops[id] != null);
			return id;
		}

		/// <summary>
		/// Makes a plop of a type (short class name, e.g. "BloggerApi") and adds it; the first plop
		/// becomes the default one. Throws ArgumentException for an unknown type.
		/// </summary>
		public Plop CreatePlop(string plopTypeName)
		{
			Plop p = Plop.CreateByTypeName(plopTypeName);
			if (p == null)
			{
				throw new ArgumentException("Unknown plop type: " + plopTypeName);
			}
			XmlElement el = Document.CreateElement("plop");
			el.SetAttribute("type", plopTypeName);
			el.SetAttribute("id", NewPlopId());
			RootChild("plops").AppendChild(el);
			p.Init(this, el);
			p.Name = plopTypeName;
			p.InitNewPlop();
			AddPlop(p);
			return p;
		}

		private void AddPlop(Plop p)
		{
			m_Plops.Add(p, true);
			if (m_Plops.Count == 1 || DefaultPlop == null)
			{
				DefaultPlop = p;
			}
		}

		/// <summary>Removes a plop from the blog.</summary>
		public void RemovePlop(Plop plop)
		{
			m_Plops.Remove(plop);
		}

		/// <summary>
		/// Makes a plop of the blog from a &lt;plop type=".."&gt; element (e.g. the root of a .plop
		/// file): its settings, templates and scripts are copied, it gets a new id. Returns it.
		/// </summary>
		public Plop ImportPlop(XmlNode plopNode)
		{
			XmlElement source = plopNode as XmlElement;
			if (source == null || source.Name != "plop")
			{
				throw new ArgumentException("Not a <plop> element.");
			}
			string type = source.GetAttribute("type");
			Plop p = Plop.CreateByTypeName(type);
			if (p == null)
			{
				throw new ArgumentException("Unknown plop type: " + type);
			}
			XmlElement el = (XmlElement)Document.ImportNode(source, true);
			el.SetAttribute("id", NewPlopId());
			RootChild("plops").AppendChild(el);
			p.Init(this, el);
			if (p.Name == "")
			{
				p.Name = type;
			}
			AddPlop(p);
			return p;
		}

		/// <summary>The plop blog-level commands use (setting "defaultPlop"); null when none.</summary>
		public Plop DefaultPlop
		{
			get
			{
				if (m_Plops.Count == 0) return null;
				Plop p = m_Plops[BlogSettings["defaultPlop"]];
				return p != null ? p : m_Plops[0];
			}
			set
			{
				BlogSettings["defaultPlop"] = value == null ? "" : value.Id;
			}
		}

		/// <summary>
		/// Whether the blog can be published (setting "publishEnabled"): false when it is switched
		/// off, or when it has plops and none of them can post (a feed or newsgroup blog).
		/// </summary>
		public bool PublishEnabled
		{
			get
			{
				if (BlogSettings["publishEnabled"] == false.ToString()) return false;
				if (m_Plops.Count == 0) return true;
				for (int i = 0; i < m_Plops.Count; i++)
				{
					if (m_Plops[i].CanPost) return true;
				}
				return false;
			}
			set { BlogSettings["publishEnabled"] = value.ToString(); }
		}

		#endregion

		#region Publishing

		/// <summary>True while Async_Publish runs.</summary>
		public bool BusyPublishing
		{
			get { return m_BusyPublishing; }
		}

		/// <summary>The articles the next Async_Publish may send (null = all).</summary>
		public Article[] UserSelectedArticles
		{
			set { m_UserSelectedArticles = value; }
		}

		/// <summary>
		/// Publishes the blog through every enabled plop that posts, in turn, on a thread. The
		/// plops' events come as the Plop* events, with the blog as sender.
		/// </summary>
		public AsyncCaller Async_Publish(Plop.PublishMode mode)
		{
			Article[] selection = m_UserSelectedArticles;
			m_UserSelectedArticles = null;
			m_BusyPublishing = true;
			SynchronizationContext ui = Plop.CaptureUi();
			return new AsyncCaller(delegate()
			{
				try
				{
					RunPublish(mode, selection, ui);
				}
				finally
				{
					m_BusyPublishing = false;
				}
			});
		}

		private void RunPublish(Plop.PublishMode mode, Article[] selection, SynchronizationContext ui)
		{
			Plop.Send(ui, delegate()
			{
				if (PublishStarted != null) PublishStarted(this, EventArgs.Empty);
			});
			List<Plop> plops = new List<Plop>();
			for (int i = 0; i < m_Plops.Count; i++)
			{
				if (m_Plops[i].PublishEnabled && m_Plops[i].CanPost) plops.Add(m_Plops[i]);
			}
			Plop.Result total = new Plop.Result();
			total.PublishSuccess = plops.Count > 0;
			StringBuilder details = new StringBuilder();
			if (plops.Count == 0)
			{
				details.Append("The blog has no enabled plop to publish through.");
			}
			for (int i = 0; i < plops.Count; i++)
			{
				Plop p = plops[i];
				short pct = (short)(100 * i / plops.Count);
				Plop.Send(ui, delegate()
				{
					if (PublishProgress != null) PublishProgress(this, new StatusUpdateEventArgs("Publishing through plop \"" + p.Name + "\"", pct, p));
				});
				Plop.Result r = PublishThrough(p, mode, selection, ui);
				total.PublishSuccess &= r.PublishSuccess;
				total.Posted += r.Posted;
				if (r.Details != "")
				{
					details.Append(p.Name).Append(": ").Append(r.Details).Append("\r\n");
				}
			}
			total.PostSuccess = total.Posted > 0;
			total.Details = details.ToString().Trim();
			Plop.Send(ui, delegate()
			{
				if (PublishProgress != null) PublishProgress(this, new StatusUpdateEventArgs("Blog published", 100));
				if (PublishStopped != null) PublishStopped(this, new Plop.PublishResultsEventArgs(DefaultPlop, total));
			});
		}

		/// <summary>
		/// Runs one plop's publish with its events passed on as this blog's Plop* events.
		/// </summary>
		private Plop.Result PublishThrough(Plop p, Plop.PublishMode mode, Article[] selection, SynchronizationContext ui)
		{
			Plop.PublishEventHandler started = delegate(object s, Plop.PublishEventArgs e)
			{
				if (PlopPublishStarted != null) PlopPublishStarted(this, e);
			};
			StatusUpdateEventHandler progress = delegate(object s, StatusUpdateEventArgs e)
			{
				bool hasArticle = false;
				for (int i = 0; i < e.ContextObjects.Length; i++)
				{
					if (e.ContextObjects[i] is Article) hasArticle = true;
				}
				StatusUpdateEventHandler h = hasArticle ? PlopPublishArticleProgress : PlopPublishBlogProgress;
				if (h != null) h(this, e);
			};
			Plop.PublishResultsEventHandler stopped = delegate(object s, Plop.PublishResultsEventArgs e)
			{
				if (PlopPublishStopped != null) PlopPublishStopped(this, e);
			};
			EventHandler<Article.ArticleEventArgs> posted = delegate(object s, Article.ArticleEventArgs e)
			{
				if (PlopArticlePublishedStateChanged != null) PlopArticlePublishedStateChanged(this, e);
			};
			p.PublishBlogStarted += started;
			p.PublishBlogProgress += progress;
			p.PublishBlogStopped += stopped;
			p.ArticlePublishedStateChanged += posted;
			try
			{
				Plop.Result result = null;
				WithPlopLog(p, delegate() { result = p.RunPublish(mode, selection, null, true, ui); });
				return result;
			}
			finally
			{
				p.PublishBlogStarted -= started;
				p.PublishBlogProgress -= progress;
				p.PublishBlogStopped -= stopped;
				p.ArticlePublishedStateChanged -= posted;
			}
		}

		/// <summary>
		/// Runs work with the plop's LogEvent and CredentialsRequested passed on as this blog's
		/// PlopLogEvent and PlopCredentialsRequested.
		/// </summary>
		private void WithPlopLog(Plop p, ThreadStart work)
		{
			Plop.PlopLogEventHandler log = delegate(object s, Plop.PlopLogEventArgs e)
			{
				if (PlopLogEvent != null) PlopLogEvent(this, e);
			};
			CredentialsRequestedEventHandler credentials = delegate(object s, CredentialsRequestedEventArgs e)
			{
				if (PlopCredentialsRequested != null) PlopCredentialsRequested(this, e);
			};
			p.LogEvent += log;
			if (PlopCredentialsRequested != null) p.CredentialsRequested += credentials;
			try
			{
				work();
			}
			finally
			{
				p.LogEvent -= log;
				p.CredentialsRequested -= credentials;
			}
		}

		/// <summary>
		/// Removes an article's posts from every plop that posted it (blocking). republish: the
		/// hosts rebuild their pages; delete: the article is also flagged Deleted. Failures are
		/// reported through PlopLogEvent.
		/// </summary>
		public void RemoveRemotePost(Article article, bool republish, bool delete)
		{
			for (int i = article.PlopReferences.Count - 1; i >= 0; i--)
			{
				PlopReference r = article.PlopReferences[i];
				Plop p = m_Plops[r.PlopId];
				if (p == null || !p.CanPost) continue;
				WithPlopLog(p, delegate()
				{
					string error;
					p.RemovePost(article, republish, out error);
				});
			}
			if (delete && !article.Deleted)
			{
				article.Deleted = true;
			}
		}

		#endregion

		#region Synchronizing

		/// <summary>
		/// Synchronizes the blog with each plop that supports it, in turn (blocking), raising the
		/// PlopSynchronize* events (and PlopLogEvent, PlopCredentialsRequested).
		/// </summary>
		public void Synchronize()
		{
			Plop[] plops = new Plop[m_Plops.Count];
			for (int i = 0; i < plops.Length; i++) plops[i] = m_Plops[i];
			for (int i = 0; i < plops.Length; i++)
			{
				Plop p = plops[i];
				if (!p.SupportList["Synchronize"]) continue;
				Plop.PlopEventHandler started = delegate(object s, Plop.PlopEventArgs e)
				{
					if (PlopSynchronizeStarted != null) PlopSynchronizeStarted(this, e);
				};
				StatusUpdateEventHandler progress = delegate(object s, StatusUpdateEventArgs e)
				{
					if (PlopSynchronizeProgress != null) PlopSynchronizeProgress(this, e);
				};
				Plop.PlopEventHandler stopped = delegate(object s, Plop.PlopEventArgs e)
				{
					if (PlopSynchronizeStopped != null) PlopSynchronizeStopped(this, e);
				};
				p.SynchronizeStarted += started;
				p.SynchronizeProgress += progress;
				p.SynchronizeStopped += stopped;
				try
				{
					WithPlopLog(p, delegate() { p.RunSynchronize(null); });
				}
				finally
				{
					p.SynchronizeStarted -= started;
					p.SynchronizeProgress -= progress;
					p.SynchronizeStopped -= stopped;
				}
			}
		}

		#endregion
	}
}
