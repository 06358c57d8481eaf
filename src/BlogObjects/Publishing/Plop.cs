using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing
{
	// A plop ("publishing mechanism") is one destination or source of a blog: a weblog host it
	// posts to, a feed or newsgroup it reads from. Each plop is a <plop type="ShortTypeName" id="..">
	// element under the blog's <plops>; its settings, templates and scripts are children of it.
	//
	// Hooks a subclass implements (all optional; a hook that is not overridden means the feature
	// is absent):
	//   protected virtual string[] SupportedFeatures       keys SupportList answers true for:
	//                                                     "ImportRecentPosts", "ImportAllPosts",
	//                                                     "ImportTemplates", "CustomTemplates",
	//                                                     "CustomScripts", "Synchronize".
	//   protected virtual void InitNew()                   called once when Blog.CreatePlop makes a
	//                                                     new plop: default settings and templates.
	//   protected virtual void SynchronizeCore()           body of Async_Synchronize / Blog.Synchronize
	//                                                     (worker thread for Async_Synchronize). The
	//                                                     default imports the MaxRecentPosts newest
	//                                                     posts when ImportRecentPosts is supported.
	//   protected void OnSynchronizeProgress(status, pct)  reports synchronize progress.
	//   protected void Log(message, level, severity)       raises LogEvent.
	//   protected void OnUi(work)                          runs work on the run's UI thread (see Threads).
	//   protected virtual IPlopConfigForm CreateConfigForm()  a new config UserControl, or null.
	//   public virtual bool PublishEnabled                 subscriptions return false.
	//   public virtual Icon Icon16                         the tree icon.
	// Remote hooks of plops that post to a host (default: NotSupportedException). They run after
	// a successful login, with the run's credentials in CurrentLoginId / CurrentPassword:
	//   protected virtual bool RemoteLogin()                               false = login refused
	//   protected virtual string RemoteNewPost(Article a, bool publish)    returns the post id
	//   protected virtual void RemoteEditPost(string postId, Article a, bool publish)
	//   protected virtual void RemoteDeletePost(string postId, bool publish)
	//   protected virtual RemotePost[] RemoteGetRecentPosts(int max)      newest first
	//   protected virtual string[] RemoteTemplateIds                       templates the host has
	//   protected virtual string RemoteGetTemplate(string templateId)
	//   protected virtual void RemoteSetTemplate(string templateId, string text)
	// The generic work lives here: which articles a publish mode sends, credentials, events,
	// results, plop references of posted articles and imports.
	// Threads: Async_PublishBlog, Async_Synchronize, Blog.Async_Publish and Article.Async_Post run
	// on a worker thread. When they are started on a Windows Forms thread (which pumps messages
	// while it waits, as the main form does), their events and their changes to the blog are
	// made on that thread; otherwise on the worker. Imports and Blog.Synchronize block the caller.
	// A .plop file is a <plop type="ShortTypeName"> element with <settings>, <templates> and
	// <scripts>; Blog.ImportPlop makes it a plop of a blog.

	/// <summary>
	/// A publishing mechanism of a blog (a weblog host, a feed, a newsgroup).
	/// </summary>
	public abstract class Plop
	{
		#region Nested types

		/// <summary>Which articles a blog publish sends.</summary>
		public enum PublishMode
		{
			/// <summary>Unpublished articles become new posts, modified published ones are edited.</summary>
			NewAndUpdated,
			/// <summary>Every article that is not deleted is sent (new or edited).</summary>
			Full,
			/// <summary>Only unpublished articles are sent.</summary>
			NewOnly,
			/// <summary>No article is sent; only the plop's templates are written to the host.</summary>
			Remote,
			/// <summary>Same as NewAndUpdated.</summary>
			Update
		}

		/// <summary>Handler of events about a plop.</summary>
		public delegate void PlopEventHandler(object sender, PlopEventArgs e);
		/// <summary>Handler of PublishBlogStarted.</summary>
		public delegate void PublishEventHandler(object sender, PublishEventArgs e);
		/// <summary>Handler of LogEvent.</summary>
		public delegate void PlopLogEventHandler(object sender, PlopLogEventArgs e);
		/// <summary>Handler of PublishBlogStopped.</summary>
		public delegate void PublishResultsEventHandler(object sender, PublishResultsEventArgs e);

		/// <summary>Event data naming a plop.</summary>
		public class PlopEventArgs : EventArgs
		{
			private Plop m_Plop;
			/// <summary>Makes the event data.</summary>
			public PlopEventArgs(Plop plop) { m_Plop = plop; }
			/// <summary>The plop concerned.</summary>
			public Plop Plop { get { return m_Plop; } }
		}

		/// <summary>Event data of a publish that starts.</summary>
		public class PublishEventArgs : PlopEventArgs
		{
			/// <summary>Makes the event data.</summary>
			public PublishEventArgs(Plop plop) : base(plop) { }
		}

		/// <summary>A log message of a plop.</summary>
		public class PlopLogEventArgs : PlopEventArgs
		{
			private string m_Message;
			private Util.LogLevel m_Level;
			private Util.LogEventSeverity m_Severity;

			/// <summary>Makes the event data.</summary>
			public PlopLogEventArgs(Plop plop, string message, Util.LogLevel level, Util.LogEventSeverity severity) : base(plop)
			{
				m_Message = message == null ? "" : message;
				m_Level = level;
				m_Severity = severity;
			}
			/// <summary>The message.</summary>
			public string Message { get { return m_Message; } }
			/// <summary>Level of detail of the message.</summary>
			public Util.LogLevel LogLevel { get { return m_Level; } }
			/// <summary>Severity of the message.</summary>
			public Util.LogEventSeverity LogEventSeverity { get { return m_Severity; } }
		}

		/// <summary>Outcome of a publish.</summary>
		public class Result
		{
			/// <summary>Everything was sent and published.</summary>
			public bool PublishSuccess;
			/// <summary>At least one article was posted.</summary>
			public bool PostSuccess;
			/// <summary>What went wrong ("" when nothing did).</summary>
			public string Details = "";
			/// <summary>Number of articles posted or edited.</summary>
			internal int Posted;
		}

		/// <summary>Event data of a publish that ended.</summary>
		public class PublishResultsEventArgs : PlopEventArgs
		{
			private Result m_Result;
			/// <summary>Makes the event data.</summary>
			public PublishResultsEventArgs(Plop plop, Result result) : base(plop) { m_Result = result; }
			/// <summary>The outcome.</summary>
			public Result Result { get { return m_Result; } }
		}

		/// <summary>Answers whether the plop supports a feature.</summary>
		public class FeatureSupportList
		{
			private Plop m_Plop;
			internal FeatureSupportList(Plop plop) { m_Plop = plop; }
			/// <summary>True when the plop supports the feature named (e.g. "ImportRecentPosts").</summary>
			public bool this[string feature]
			{
				get
				{
					string[] features = m_Plop.SupportedFeatures;
					if (features == null || feature == null) return false;
					for (int i = 0; i < features.Length; i++)
					{
						if (string.Equals(features[i], feature, StringComparison.OrdinalIgnoreCase)) return true;
					}
					return false;
				}
			}
		}

		/// <summary>The plop's password, kept base64-encoded in the setting "password".</summary>
		public class PasswordSetting
		{
			private Plop m_Plop;
			internal PasswordSetting(Plop plop) { m_Plop = plop; }
			/// <summary>The password in clear ("" when none is saved).</summary>
			public string DecodedValue
			{
				get
				{
					string enc = m_Plop.Settings["password"];
					if (enc == "") return "";
					try
					{
						return Encoding.UTF8.GetString(Convert.FromBase64String(enc));
					}
					catch (FormatException)
					{
						return "";
					}
				}
				set
				{
					m_Plop.Settings["password"] = string.IsNullOrEmpty(value) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
				}
			}
		}

		#endregion

		#region Events

		/// <summary>A setting changed through a property (Name raises "plopName").</summary>
		public event StringModifiedEventHandler SettingChanged;
		/// <summary>An import starts; Description says what is imported.</summary>
		public event DescribedEventHandler ImportStarted;
		/// <summary>Import progress.</summary>
		public event StatusUpdateEventHandler ImportProgress;
		/// <summary>An import ended; Description says what came of it.</summary>
		public event DescribedEventHandler ImportStopped;
		/// <summary>A publish through this plop starts.</summary>
		public event PublishEventHandler PublishBlogStarted;
		/// <summary>Publish progress; ContextObjects hold the plop, and the article when one is concerned.</summary>
		public event StatusUpdateEventHandler PublishBlogProgress;
		/// <summary>A log message.</summary>
		public event PlopLogEventHandler LogEvent;
		/// <summary>A publish through this plop ended.</summary>
		public event PublishResultsEventHandler PublishBlogStopped;
		/// <summary>The plop needs a login; the handler fills the event data in (or sets Cancel).</summary>
		public event CredentialsRequestedEventHandler CredentialsRequested;
		/// <summary>A synchronize starts.</summary>
		public event PlopEventHandler SynchronizeStarted;
		/// <summary>Synchronize progress; ContextObjects hold the plop.</summary>
		public event StatusUpdateEventHandler SynchronizeProgress;
		/// <summary>A synchronize ended.</summary>
		public event PlopEventHandler SynchronizeStopped;
		/// <summary>The config UI asks for the script editor; Description is the script id or "".</summary>
		public event DescribedEventHandler ShowScriptEditor;
		/// <summary>The config UI asks for the template editor; Description is the template id or "".</summary>
		public event DescribedEventHandler ShowTemplateEditor;
		/// <summary>An article was posted through this plop (its publish state changed).</summary>
		internal event EventHandler<Article.ArticleEventArgs> ArticlePublishedStateChanged;

		#endregion

		#region Fields and set-up

		private Blog m_Owner;
		private XmlElement m_Node;
		private SettingsList m_Settings;
		private PlopTemplateList m_Templates;
		private PlopScriptList m_Scripts;
		private FeatureSupportList m_SupportList;
		private PasswordSetting m_Password;
		private Article[] m_UserSelected;
		private volatile bool m_Busy;
		private bool? m_UsesConfigUI;
		private static Icon s_BlankIcon;

		/// <summary>
		/// Binds the plop to its blog and its &lt;plop&gt; element (children settings, templates and
		/// scripts are made when missing).
		/// </summary>
		internal void Init(Blog owner, XmlElement node)
		{
			m_Owner = owner;
			m_Node = node;
			m_Settings = new SettingsList(node, "settings");
			m_Templates = new PlopTemplateList(Child("templates"));
			m_Scripts = new PlopScriptList(Child("scripts"));
			m_SupportList = new FeatureSupportList(this);
			m_Password = new PasswordSetting(this);
		}

		/// <summary>Called by Blog.CreatePlop for a new plop after Init.</summary>
		internal void InitNewPlop()
		{
			InitNew();
		}

		private XmlElement Child(string name)
		{
			XmlElement el = m_Node[name];
			if (el == null)
			{
				el = m_Node.OwnerDocument.CreateElement(name);
				m_Node.AppendChild(el);
			}
			return el;
		}

		/// <summary>The plop's &lt;plop&gt; element.</summary>
		internal XmlElement Node
		{
			get { return m_Node; }
		}

		/// <summary>
		/// True when the plop type can post articles (it overrides RemoteNewPost).
		/// </summary>
		internal bool CanPost
		{
			get
			{
				System.Reflection.MethodInfo m = GetType().GetMethod("RemoteNewPost",
					System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				return m != null && m.DeclaringType != typeof(Plop);
			}
		}

		#endregion

		#region Identity and description

		/// <summary>The plop's id, unique in its blog.</summary>
		public string Id
		{
			get { return m_Node.GetAttribute("id"); }
		}

		/// <summary>The plop's type name (the short class name CreatePlop takes).</summary>
		public string Type
		{
			get { return GetType().Name; }
		}

		/// <summary>The blog the plop belongs to.</summary>
		public Blog OwnerBlog
		{
			get { return m_Owner; }
		}

		/// <summary>The plop's settings ("" for a missing one).</summary>
		public SettingsList Settings
		{
			get { return m_Settings; }
		}

		/// <summary>Writes a setting and raises SettingChanged when it changed.</summary>
		private void SetSetting(string name, string value)
		{
			if (value == null) value = "";
			string old = m_Settings[name];
			if (old == value) return;
			m_Settings[name] = value;
			SettingChanged?.Invoke(this, new StringModifiedEventArgs(name, old, value));
		}

		/// <summary>Display name (setting "plopName").</summary>
		public string Name
		{
			get { return m_Settings["plopName"]; }
			set { SetSetting("plopName", value); }
		}

		/// <summary>Description.</summary>
		public string Description
		{
			get { return m_Settings["description"]; }
			set { SetSetting("description", value); }
		}

		/// <summary>Address of the plop (endpoint, feed or newsgroup).</summary>
		public string Url
		{
			get { return m_Settings["url"]; }
			set { SetSetting("url", value); }
		}

		/// <summary>Author's name.</summary>
		public string Author
		{
			get { return m_Settings["author"]; }
			set { SetSetting("author", value); }
		}

		/// <summary>Author's e-mail.</summary>
		public string AuthorEmail
		{
			get { return m_Settings["authorEmail"]; }
			set { SetSetting("authorEmail", value); }
		}

		/// <summary>Author's nickname.</summary>
		public string AuthorNickname
		{
			get { return m_Settings["authorNickname"]; }
			set { SetSetting("authorNickname", value); }
		}

		/// <summary>Author's web address.</summary>
		public string AuthorUrl
		{
			get { return m_Settings["authorUrl"]; }
			set { SetSetting("authorUrl", value); }
		}

		/// <summary>Saved user name of the host (setting "login").</summary>
		public string LoginId
		{
			get { return m_Settings["login"]; }
			set { SetSetting("login", value); }
		}

		/// <summary>Saved password of the host.</summary>
		public PasswordSetting Password
		{
			get { return m_Password; }
		}

		/// <summary>16x16 icon of the plop type (blank by default).</summary>
		public virtual Icon Icon16
		{
			get
			{
				if (s_BlankIcon == null)
				{
					s_BlankIcon = MakeBlankIcon();
				}
				return s_BlankIcon;
			}
		}

		/// <summary>A transparent 16x16, 32-bit icon built as an .ico stream.</summary>
		private static Icon MakeBlankIcon()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			int pixels = 16 * 16 * 4, mask = 16 * 4, image = 40 + pixels + mask;
			w.Write((short)0); w.Write((short)1); w.Write((short)1);
			w.Write((byte)16); w.Write((byte)16); w.Write((byte)0); w.Write((byte)0);
			w.Write((short)1); w.Write((short)32); w.Write(image); w.Write(22);
			w.Write(40); w.Write(16); w.Write(32); w.Write((short)1); w.Write((short)32);
			w.Write(0); w.Write(pixels + mask); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
			w.Write(new byte[pixels]);
			byte[] andMask = new byte[mask];
			for (int i = 0; i < mask; i++) andMask[i] = 0xFF;
			w.Write(andMask);
			w.Flush();
			ms.Position = 0;
			return new Icon(ms);
		}

		#endregion

		#region Content and state

		/// <summary>The plop's templates.</summary>
		public PlopTemplateList Templates
		{
			get { return m_Templates; }
		}

		/// <summary>The plop's scripts.</summary>
		public PlopScriptList Scripts
		{
			get { return m_Scripts; }
		}

		/// <summary>Which features the plop supports.</summary>
		public FeatureSupportList SupportList
		{
			get { return m_SupportList; }
		}

		/// <summary>Feature keys SupportList answers true for.</summary>
		protected virtual string[] SupportedFeatures
		{
			get { return new string[0]; }
		}

		/// <summary>Whether the plop takes part in publishing (setting "publishEnabled").</summary>
		public virtual bool PublishEnabled
		{
			get { return m_Settings["publishEnabled"] != false.ToString(); }
			set { SetSetting("publishEnabled", value.ToString()); }
		}

		/// <summary>True while a publish through this plop runs.</summary>
		public bool BusyPublishingBlog
		{
			get { return m_Busy; }
		}

		/// <summary>The articles the next Async_PublishBlog may send (null = all of the blog's).</summary>
		public Article[] UserSelectedArticles
		{
			set { m_UserSelected = value; }
		}

		/// <summary>Whether the program synchronizes the plop when it starts (setting "syncOnLoad").</summary>
		public bool SynchronizeOnLoad
		{
			get { return m_Settings["syncOnLoad"] == true.ToString(); }
			set { SetSetting("syncOnLoad", value.ToString()); }
		}

		/// <summary>When the plop last synchronized (DateTime.MinValue when never).</summary>
		public DateTime LastSynchronized
		{
			get
			{
				DateTime d;
				if (DateTime.TryParse(m_Settings["lastSynchronized"], System.Globalization.CultureInfo.InvariantCulture,
					System.Globalization.DateTimeStyles.RoundtripKind, out d))
				{
					return d;
				}
				return DateTime.MinValue;
			}
			protected set { m_Settings["lastSynchronized"] = value.ToString("o"); }
		}

		/// <summary>How many posts "import recent posts" brings (setting "maxRecentPosts", default 20).</summary>
		public int MaxRecentPosts
		{
			get
			{
				int n;
				return int.TryParse(m_Settings["maxRecentPosts"], out n) && n > 0 ? n : 20;
			}
		}

		#endregion

		#region Config UI

		/// <summary>A new config UserControl for the plop, or null when the type has none.</summary>
		protected virtual IPlopConfigForm CreateConfigForm()
		{
			return null;
		}

		/// <summary>True when the plop has a config UI.</summary>
		public bool UsesConfigUI
		{
			get
			{
				if (m_UsesConfigUI == null)
				{
					IPlopConfigForm f = CreateConfigForm();
					m_UsesConfigUI = f != null;
					if (f is IDisposable)
					{
						((IDisposable)f).Dispose();
					}
				}
				return m_UsesConfigUI.Value;
			}
		}

		/// <summary>A new config UserControl (each read makes a new one), or null.</summary>
		public IPlopConfigForm ConfigForm
		{
			get { return CreateConfigForm(); }
		}

		/// <summary>
		/// Shows the config UI in its own window. The form's own Save closes it with OK; Cancel
		/// closes it without saving. Throws NotSupportedException when the plop has no config UI.
		/// </summary>
		public DialogResult ShowConfigUI(bool modal, IWin32Window owner)
		{
			IPlopConfigForm cf = CreateConfigForm();
			if (cf == null)
			{
				throw new NotSupportedException();
			}
			Control ctrl = (Control)cf;
			Form f = new Form();
			f.Text = "Configure plop \"" + Name + "\"";
			f.StartPosition = FormStartPosition.CenterParent;
			f.MinimizeBox = false;
			f.MaximizeBox = false;
			f.ShowInTaskbar = false;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			Panel bottom = new Panel();
			bottom.Dock = DockStyle.Bottom;
			bottom.Height = 36;
			cancel.SetBounds(bottom.Width - 83, 6, 75, 25);
			cancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			bottom.Controls.Add(cancel);
			ctrl.Dock = DockStyle.Fill;
			f.ClientSize = new Size(Math.Max(ctrl.Width, 300), ctrl.Height + bottom.Height);
			f.Controls.Add(ctrl);
			f.Controls.Add(bottom);
			f.CancelButton = cancel;
			cf.ConfigSaved += delegate(object s, EventArgs e)
			{
				f.DialogResult = DialogResult.OK;
				if (!modal) f.Close();
			};
			cf.ShowScriptEditor += (s, e) => ShowScriptEditor?.Invoke(this, e);
			cf.ShowTemplateEditor += (s, e) => ShowTemplateEditor?.Invoke(this, e);
			if (!modal)
			{
				f.Show(owner);
				return DialogResult.None;
			}
			DialogResult r = f.ShowDialog(owner);
			f.Dispose();
			return r;
		}

		#endregion

		#region Events raising

		private SynchronizationContext m_Ui;

		/// <summary>
		/// The UI thread's context when called on a Windows Forms thread, else null. Runs started
		/// there raise their events (and change the blog) on that thread, which pumps messages
		/// while it waits.
		/// </summary>
		internal static SynchronizationContext CaptureUi()
		{
			return SynchronizationContext.Current as WindowsFormsSynchronizationContext;
		}

		/// <summary>Runs work on the ui context (directly when it is null) and waits for it.</summary>
		internal static void Send(SynchronizationContext ui, ThreadStart work)
		{
			if (ui == null)
			{
				work();
			}
			else
			{
				ui.Send(delegate(object state) { work(); }, null);
			}
		}

		/// <summary>Runs work on the UI thread of the current run.</summary>
		protected void OnUi(ThreadStart work)
		{
			Send(m_Ui, work);
		}

		/// <summary>Raises LogEvent.</summary>
		protected void Log(string message, Util.LogLevel level, Util.LogEventSeverity severity)
		{
			OnUi(() => LogEvent?.Invoke(this, new PlopLogEventArgs(this, message, level, severity)));
		}

		/// <summary>Raises SynchronizeProgress with the plop in ContextObjects.</summary>
		protected void OnSynchronizeProgress(string status, short progress)
		{
			OnUi(() => SynchronizeProgress?.Invoke(this, new StatusUpdateEventArgs(status, progress, this)));
		}

		private void PublishProgress(string status, short progress, Article article)
		{
			StatusUpdateEventArgs e = article == null
				? new StatusUpdateEventArgs(status, progress, this)
				: new StatusUpdateEventArgs(status, progress, this, article);
			OnUi(() => PublishBlogProgress?.Invoke(this, e));
		}

		private void RaiseImportProgress(string status, short progress)
		{
			ImportProgress?.Invoke(this, new StatusUpdateEventArgs(status, progress, this));
		}

		#endregion

		#region Credentials

		private string m_RunLogin = "";
		private string m_RunPassword = "";

		/// <summary>User name of the current run (after Login).</summary>
		protected string CurrentLoginId
		{
			get { return m_RunLogin; }
		}

		/// <summary>Password of the current run (after Login).</summary>
		protected string CurrentPassword
		{
			get { return m_RunPassword; }
		}

		/// <summary>
		/// Gets working credentials for a run: the saved ones, or those a CredentialsRequested
		/// handler gives when none are saved or the host refuses them (asked up to 3 times).
		/// Returns false with the reason when there are none, the user cancels or the host keeps
		/// refusing. Credentials a handler gives are used for this run only.
		/// </summary>
		internal bool Login(out string error)
		{
			string login = LoginId;
			string password = Password.DecodedValue;
			string message = "";
			if (login == "" || password == "")
			{
				message = "Please enter the user name and password for plop \"" + Name + "\".";
			}
			for (int attempt = 0; attempt < 3; attempt++)
			{
				if (message != "")
				{
					if (CredentialsRequested == null)
					{
						error = attempt == 0 && (login == "" || password == "")
							? "No user name or password saved for plop \"" + Name + "\"."
							: message;
						return false;
					}
					CredentialsRequestedEventArgs e = new CredentialsRequestedEventArgs(this, login, password, message);
					OnUi(delegate() { CredentialsRequested(this, e); });
					if (e.Cancel)
					{
						error = "Cancelled: no login given for plop \"" + Name + "\".";
						return false;
					}
					login = e.LoginId;
					password = e.Password;
				}
				m_RunLogin = login;
				m_RunPassword = password;
				if (RemoteLogin())
				{
					error = "";
					return true;
				}
				message = "The server refused the login for user \"" + login + "\". Please check the user name and password.";
				Log(message, Util.LogLevel.Normal, Util.LogEventSeverity.Warning);
			}
			error = message;
			return false;
		}

		#endregion

		#region Remote hooks

		/// <summary>Checks CurrentLoginId / CurrentPassword with the host; false = refused.</summary>
		protected virtual bool RemoteLogin()
		{
			return true;
		}

		/// <summary>Posts a new article; returns its post id.</summary>
		protected virtual string RemoteNewPost(Article a, bool publish)
		{
			throw new NotSupportedException();
		}

		/// <summary>Replaces a post with the article.</summary>
		protected virtual void RemoteEditPost(string postId, Article a, bool publish)
		{
			throw new NotSupportedException();
		}

		/// <summary>Deletes a post.</summary>
		protected virtual void RemoteDeletePost(string postId, bool publish)
		{
			throw new NotSupportedException();
		}

		/// <summary>The newest posts of the host, at most max, newest first.</summary>
		protected virtual RemotePost[] RemoteGetRecentPosts(int max)
		{
			throw new NotSupportedException();
		}

		/// <summary>Ids of the templates the host keeps (default: the plop's template ids).</summary>
		protected virtual string[] RemoteTemplateIds
		{
			get
			{
				string[] ids = new string[m_Templates.Count];
				for (int i = 0; i < ids.Length; i++) ids[i] = m_Templates[i].Id;
				return ids;
			}
		}

		/// <summary>Reads a template from the host.</summary>
		protected virtual string RemoteGetTemplate(string templateId)
		{
			throw new NotSupportedException();
		}

		/// <summary>Writes a template to the host.</summary>
		protected virtual void RemoteSetTemplate(string templateId, string text)
		{
			throw new NotSupportedException();
		}

		/// <summary>Sets defaults of a new plop (called once by Blog.CreatePlop).</summary>
		protected virtual void InitNew()
		{
		}

		#endregion

		#region Publishing

		/// <summary>Publishes the blog through this plop on a thread.</summary>
		public AsyncCaller Async_PublishBlog(PublishMode mode)
		{
			Article[] selection = m_UserSelected;
			m_UserSelected = null;
			m_Busy = true;
			SynchronizationContext ui = CaptureUi();
			return new AsyncCaller(delegate()
			{
				RunPublish(mode, selection, null, true, ui);
			});
		}

		/// <summary>
		/// The article's plop reference postId for this plop ("" when not posted here).
		/// </summary>
		private string PostIdOf(Article a)
		{
			PlopReference r = a.PlopReferences.Find(Id);
			return r == null ? "" : r.Settings["postId"];
		}

		/// <summary>True when a published article changed since it was posted here.</summary>
		private bool ChangedSincePost(Article a)
		{
			if (a.Modified) return true;
			PlopReference r = a.PlopReferences.Find(Id);
			try
			{
				return MiscUtil.ParseDateTime(a.ModifyDate) > MiscUtil.ParseDateTime(r.Settings["publishDate"]);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The articles a mode sends, each with the post id to edit ("" = new post).
		/// Deleted articles are never sent.
		/// </summary>
		private List<KeyValuePair<Article, string>> ArticlesToSend(PublishMode mode, Article[] candidates)
		{
			List<KeyValuePair<Article, string>> list = new List<KeyValuePair<Article, string>>();
			if (mode == PublishMode.Remote) return list;
			for (int i = 0; i < candidates.Length; i++)
			{
				Article a = candidates[i];
				if (a == null || a.Deleted) continue;
				string postId = PostIdOf(a);
				if (postId == "" || mode == PublishMode.Full || (mode != PublishMode.NewOnly && ChangedSincePost(a)))
				{
					list.Add(new KeyValuePair<Article, string>(a, postId));
				}
			}
			return list;
		}

		/// <summary>
		/// One publish run, raising PublishBlogStarted/Progress/Stopped. With single set, only that
		/// article is sent (new or edit, whatever its state); otherwise the mode picks from
		/// selection (null = all of the blog's articles). ui: see CaptureUi.
		/// </summary>
		internal Result RunPublish(PublishMode mode, Article[] selection, Article single, bool publish, SynchronizationContext ui)
		{
			m_Busy = true;
			m_Ui = ui;
			Result r = new Result();
			try
			{
				OnUi(() => PublishBlogStarted?.Invoke(this, new PublishEventArgs(this)));
				PublishProgress("Publishing blog", 0, null);
				int failed = 0;
				StringBuilder details = new StringBuilder();
				void Fail(string msg)
				{
					failed++;
					Log(msg, Util.LogLevel.Normal, Util.LogEventSeverity.Error);
					details.Append(msg).Append("\r\n");
				}
				try
				{
					List<KeyValuePair<Article, string>> work;
					if (single != null)
					{
						work = new List<KeyValuePair<Article, string>>();
						work.Add(new KeyValuePair<Article, string>(single, PostIdOf(single)));
					}
					else
					{
						work = ArticlesToSend(mode, selection != null ? selection : m_Owner.Articles.ToArray());
					}
					List<Template> templates = new List<Template>();
					if (mode == PublishMode.Remote && single == null)
					{
						for (int i = 0; i < m_Templates.Count; i++)
						{
							if (m_Templates[i].Text != "") templates.Add(m_Templates[i]);
						}
					}
					int total = work.Count + templates.Count;
					if (total == 0)
					{
						Log("Nothing to publish.", Util.LogLevel.Normal, Util.LogEventSeverity.Info);
					}
					else
					{
						string loginError;
						if (!Login(out loginError))
						{
							throw new PlopException(loginError);
						}
						int step = 0;
						for (int i = 0; i < work.Count; i++, step++)
						{
							Article a = work[i].Key;
							string postId = work[i].Value;
							PublishProgress((postId == "" ? "Posting " : "Updating ") + "article \"" + a.Title + "\" (" + (step + 1) + " of " + total + ")",
								(short)(100 * step / total), null);
							try
							{
								if (postId == "")
								{
									postId = RemoteNewPost(a, publish);
								}
								else
								{
									RemoteEditPost(postId, a, publish);
								}
								MarkPosted(a, postId);
								r.Posted++;
								PublishProgress("Posted article \"" + a.Title + "\"", (short)(100 * (step + 1) / total), a);
							}
							catch (Exception ex)
							{
								Fail("Article \"" + a.Title + "\" (" + a.Id + ") was not posted: " + ex.Message);
							}
						}
						for (int i = 0; i < templates.Count; i++, step++)
						{
							PublishProgress("Writing template \"" + templates[i].Id + "\"", (short)(100 * step / total), null);
							try
							{
								RemoteSetTemplate(templates[i].Id, templates[i].Text);
							}
							catch (Exception ex)
							{
								Fail("Template \"" + templates[i].Id + "\" was not written: " + ex.Message);
							}
						}
						PublishProgress("Publish complete", 100, null);
					}
					r.PublishSuccess = failed == 0 && (publish || total == 0);
				}
				catch (Exception ex)
				{
					r.PublishSuccess = false;
					details.Append(ex.Message);
					Log(ex.Message, Util.LogLevel.Normal, Util.LogEventSeverity.Error);
				}
				r.PostSuccess = r.Posted > 0;
				r.Details = details.ToString().Trim();
				OnUi(() => PublishBlogStopped?.Invoke(this, new PublishResultsEventArgs(this, r)));
			}
			finally
			{
				m_Ui = null;
				m_Busy = false;
			}
			return r;
		}

		/// <summary>Records a post and raises ArticlePublishedStateChanged (RecordPost, PublishDate now).</summary>
		private void MarkPosted(Article a, string postId)
		{
			OnUi(delegate()
			{
				RecordPost(a, postId, null);
				ArticlePublishedStateChanged?.Invoke(this, new Article.ArticleEventArgs(a));
			});
		}

		/// <summary>
		/// Records the article as post postId here: the plop reference gets postId and publishDate
		/// now, the article's PublishDate becomes publishDate (null = now) and Modified false.
		/// </summary>
		private void RecordPost(Article a, string postId, string publishDate)
		{
			string now = MiscUtil.DateToRFC822String(DateTime.Now, true);
			PlopReference r = a.PlopReferences.GetOrCreate(Id);
			r.Settings["postId"] = postId;
			r.Settings["publishDate"] = now;
			a.PublishDate = publishDate ?? now;
			a.Modified = false;
		}

		/// <summary>
		/// Deletes the article's post from the host and forgets it in the plop reference.
		/// Returns false (with the reason) when it could not.
		/// </summary>
		internal bool RemovePost(Article a, bool publish, out string error)
		{
			PlopReference r = a.PlopReferences.Find(Id);
			if (r == null || r.Settings["postId"] == "")
			{
				error = "";
				return true;
			}
			try
			{
				if (!Login(out error))
				{
					Log(error, Util.LogLevel.Normal, Util.LogEventSeverity.Error);
					return false;
				}
				RemoteDeletePost(r.Settings["postId"], publish);
				a.PlopReferences.Remove(r);
				Log("Post of article \"" + a.Title + "\" removed.", Util.LogLevel.Normal, Util.LogEventSeverity.Info);
				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				Log("Post of article \"" + a.Title + "\" was not removed: " + ex.Message, Util.LogLevel.Normal, Util.LogEventSeverity.Error);
				return false;
			}
		}

		#endregion

		#region Importing

		/// <summary>Imports the host's newest posts (at most max) the blog does not hold yet.</summary>
		public void ImportRecentPosts(int max)
		{
			RunImport("Importing the " + max + " most recent posts.", () => ImportPosts(max, RaiseImportProgress) + " new post(s) imported.");
		}

		/// <summary>Imports every post of the host the blog does not hold yet.</summary>
		public void ImportAllPosts()
		{
			RunImport("Importing all posts.", () => ImportPosts(int.MaxValue, RaiseImportProgress) + " new post(s) imported.");
		}

		/// <summary>
		/// One import, raising ImportStarted (with what) and ImportStopped (with the outcome work
		/// returns after a successful Login, or why it failed).
		/// </summary>
		private void RunImport(string what, Func<string> work)
		{
			ImportStarted?.Invoke(this, new DescribedEventArgs(what));
			string outcome;
			try
			{
				string error;
				outcome = Login(out error) ? work() : "Import failed: " + error;
			}
			catch (Exception ex)
			{
				outcome = "Import failed: " + ex.Message;
				Log(outcome, Util.LogLevel.Normal, Util.LogEventSeverity.Error);
			}
			ImportStopped?.Invoke(this, new DescribedEventArgs(outcome));
		}

		/// <summary>
		/// Reads the host's newest posts and adds the ones no article of the blog holds (matched by
		/// this plop's postId); posts the blog already holds are left alone, so local edits are
		/// kept. Needs a successful Login first. Returns the number of articles added.
		/// </summary>
		internal int ImportPosts(int max, Action<string, short> progress)
		{
			progress("Reading posts from " + Url, 10);
			RemotePost[] posts = RemoteGetRecentPosts(max);
			Dictionary<string, bool> held = new Dictionary<string, bool>();
			Article[] all = m_Owner.Articles.ToArray();
			for (int i = 0; i < all.Length; i++)
			{
				string id = PostIdOf(all[i]);
				if (id != "") held[id] = true;
			}
			int added = 0;
			for (int i = posts.Length - 1; i >= 0; i--)
			{
				RemotePost p = posts[i];
				if (p.PostId == "" || held.ContainsKey(p.PostId)) continue;
				OnUi(delegate()
				{
					Article a = m_Owner.CreateArticle();
					a.Title = p.Title;
					a.Body = p.Body;
					a.Author = p.Author;
					a.CreateDate = MiscUtil.DateToRFC822String(p.Date, true);
					RecordPost(a, p.PostId, a.CreateDate);
				});
				held[p.PostId] = true;
				added++;
				progress("Imported post \"" + p.Title + "\"", (short)(10 + 90 * (posts.Length - i) / posts.Length));
			}
			progress("Imported " + added + " new post(s)", 100);
			return added;
		}

		/// <summary>Reads the host's templates into the plop's templates.</summary>
		public void ImportRemoteTemplates()
		{
			RunImport("Importing templates.", delegate()
			{
				string[] ids = RemoteTemplateIds;
				for (int i = 0; i < ids.Length; i++)
				{
					RaiseImportProgress("Reading template \"" + ids[i] + "\"", (short)(100 * i / ids.Length));
					string text = RemoteGetTemplate(ids[i]) ?? "";
					Template t = m_Templates[ids[i]];
					if (t == null)
					{
						m_Templates.Add(new Template(ids[i], text));
					}
					else
					{
						t.Text = text;
					}
				}
				RaiseImportProgress("Templates imported", 100);
				return ids.Length + " template(s) imported.";
			});
		}

		#endregion

		#region Synchronizing

		/// <summary>Synchronizes the plop on a thread.</summary>
		public AsyncCaller Async_Synchronize()
		{
			SynchronizationContext ui = CaptureUi();
			return new AsyncCaller(delegate() { RunSynchronize(ui); });
		}

		/// <summary>
		/// One synchronize run (on the calling thread): SynchronizeStarted, SynchronizeCore,
		/// SynchronizeStopped. Errors are logged. ui: see CaptureUi.
		/// </summary>
		internal void RunSynchronize(SynchronizationContext ui)
		{
			m_Ui = ui;
			try
			{
				OnUi(() => SynchronizeStarted?.Invoke(this, new PlopEventArgs(this)));
				try
				{
					SynchronizeCore();
					OnUi(delegate() { LastSynchronized = DateTime.Now; });
				}
				catch (Exception ex)
				{
					Log("Synchronize failed: " + ex.Message, Util.LogLevel.Normal, Util.LogEventSeverity.Error);
				}
				OnUi(() => SynchronizeStopped?.Invoke(this, new PlopEventArgs(this)));
			}
			finally
			{
				m_Ui = null;
			}
		}

		/// <summary>
		/// Synchronize body: imports the MaxRecentPosts newest posts the blog does not hold, when
		/// the plop supports ImportRecentPosts.
		/// </summary>
		protected virtual void SynchronizeCore()
		{
			if (!SupportList["ImportRecentPosts"]) return;
			string error;
			if (!Login(out error))
			{
				throw new PlopException(error);
			}
			int added = ImportPosts(MaxRecentPosts, OnSynchronizeProgress);
			Log(added + " new post(s) imported.", Util.LogLevel.Normal, Util.LogEventSeverity.Info);
		}

		#endregion

		#region Creation by type name

		/// <summary>
		/// A new, unbound plop of the non-abstract Plop subclass of this assembly with that short
		/// name, or null.
		/// </summary>
		internal static Plop CreateByTypeName(string typeName)
		{
			Type[] types = typeof(Plop).Assembly.GetTypes();
			for (int i = 0; i < types.Length; i++)
			{
				if (types[i].Name == typeName && types[i].IsSubclassOf(typeof(Plop)) && !types[i].IsAbstract
					&& types[i].GetConstructor(System.Type.EmptyTypes) != null)
				{
					return (Plop)Activator.CreateInstance(types[i]);
				}
			}
			return null;
		}

		#endregion
	}

	/// <summary>A post as a host returns it.</summary>
	public class RemotePost
	{
		/// <summary>The host's id of the post.</summary>
		public string PostId = "";
		/// <summary>Title.</summary>
		public string Title = "";
		/// <summary>Body (HTML).</summary>
		public string Body = "";
		/// <summary>Author.</summary>
		public string Author = "";
		/// <summary>When it was posted.</summary>
		public DateTime Date = DateTime.Now;
	}

	/// <summary>A publishing failure with a message for the user.</summary>
	public class PlopException : Exception
	{
		/// <summary>Makes the exception.</summary>
		public PlopException(string message) : base(message) { }
	}
}
