/*
 * Manages the main form's document tabs in DocList: it opens blogs into BlogBrowser tabs,
 * registers RSS and NNTP subscriptions as blogs, opens web browser tabs, and works out which
 * article, plop, template, script or blog the user has selected. An RSS feed passes from
 * OpenRssBlog(string) to OpenRssBlog(RssDocument) to OpenRssBlog(Blog), and both kinds of
 * subscription end in OpenBlog with bNotEditable set to true. The shared state is DocList,
 * LoadedBlogs, RssBlogs, NntpBlogs, the RSS and NNTP trees, and CurrentStatus, which the
 * BlogBrowser loading events set and revert. Article editors are tracked in App.EditorWindows, and
 * their close handlers are kept in EditorWindowEventHandlers under the editor Id.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using TabPage = Crownwood.Magic.Controls.TabPage;
using WebBrowser = Galvirel.Applications.PowerBlog.Controls.WebBrowser;

using BlogObjects = Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.Controls;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.BlogObjects.Rss;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region new sub : New()
		/// <summary>
		/// When bDisplay is true, it first looks for a BlogBrowser tab that already shows this
		/// exact Blog instance, selects that tab and returns. Otherwise, unless bNotEditable is
		/// true, a blog whose Id is already in LoadedBlogs is replaced by that loaded instance. A
		/// new tab is then created if bDisplay is true. The return value is either the argument or
		/// the LoadedBlogs instance.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Blog OpenBlog(Galvirel.Applications.PowerBlog.BlogObjects.Blog blog, bool bDisplay, bool bNotEditable)
		{
			// Set when any LoadedBlogs entry has the same Id as the argument. Blogs here match by
			// Id, while the tab search matches by reference.
			bool found = false;
			if (bDisplay)
			{
				for (int i=0; i<DocList.TabPages.Count; i++ )
				{
					// The type check is exact, so a control derived from BlogBrowser is not
					// treated as a blog tab.
					if (DocList.TabPages[i].Control.GetType() == typeof(BlogBrowser))
					{
						if ((((BlogBrowser)DocList.TabPages[i].Control).Blog != null) && (((BlogBrowser)DocList.TabPages[i].Control).Blog == blog))
						{
				    		DocList.SelectedTab = DocList.TabPages[i];
							DocList.TabPages[i].Focus();
							DocList.TabPages[i].Control.Select();
							// For an editable blog that is already in a tab but whose Id is not
							// loaded, the blog is handed to BlogTree.AddBlog before returning.
							if (!bNotEditable)
							{
								for (int j=0; j<LoadedBlogs.Count; j++)
								{
									if (LoadedBlogs[j].Id == blog.Id)
									{
										found = true;
									}
								}
								if (!found)
								{
									BlogTree.AddBlog(blog);
								}
							}
							return blog;
						}
					}
				}
			}
			if (!bNotEditable)
			{
				for (int i=0; i<LoadedBlogs.Count; i++)
				{
					if (LoadedBlogs[i].Id == blog.Id)
					{
						found = true;
					}
				}
				if (found)
				{
					// The new tab shows the instance already held in LoadedBlogs, and that
					// instance is returned instead of the argument.
					blog = LoadedBlogs[blog.Id];
				}
			}
			if (bDisplay)
			{
				// The loading and loaded events drive CurrentStatus through
				// BlogBrowser_BlogLoading and BlogBrowser_BlogLoaded. The other events route
				// status text, context menus and name changes back to the form.
				BlogBrowser browser = new BlogBrowser(blog);
				browser.BlogLoaded += new EventHandler(BlogBrowser_BlogLoaded);
				browser.BlogLoading += new EventHandler(BlogBrowser_BlogLoading);
				browser.SelectedArticleChanged += new BlogBrowser.BlogBrowserArticleChangedEventHandler(BlogBrowser_SelectedArticleChanged);
				browser.StatusTextChange += new TempStatusTextEventHandler(BlogBrowser_StatusTextChange);
				browser.RequestArticleListContextMenu += new AxPBGrid6.__PBGrid_MouseUpEventHandler(BlogBrowser_RequestArticleListContextMenu);
				browser.BlogNameChanged += new BasicBlogEventHandler(BlogBrowser_BlogNameChanged);
				TabPage tpg = new TabPage(blog.Name, browser, ImageToIcon(new Bitmap(Images16.Images[IMG_BLOG])));
				
				DocList.TabPages.Add(tpg);
				// Runs after the add, so the tab strip becomes visible when this is the first tab.
				CheckDocListVisibility();
				DocList.SelectedTab = tpg;
				tpg.Select();
			}

			return blog;
		}

		/// <summary>
		/// Downloads the feed text, parses it and, if the channel has an empty Source, stores the
		/// url as the source before converting the feed to a blog.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Blog OpenRssBlog(string url, bool showConfig, bool display)
		{
			RssListTab.Selected = true;
			RssDocument rss = new RssDocument(Galvirel.Applications.PowerBlog.BlogObjects.Util.StringFromURL(url));
			if (rss.Channel.Source == "")
			{
				rss.Channel.Source = url;
			}
			return OpenRssBlog(rss, showConfig, display);
		}

		public Galvirel.Applications.PowerBlog.BlogObjects.Blog OpenRssBlog(RssDocument rss, bool showConfig, bool display)
		{
			// Marks the first plop of the converted blog to synchronize on load. This requires
			// ToBlog to produce at least one plop.
			BlogObjects.Blog blog = rss.ToBlog();
			blog.Plops[0].SynchronizeOnLoad = true;
			return OpenRssBlog(blog, showConfig, display);
		}

		/// <summary>
		/// If this Blog instance is already in RssBlogs, it only shows the config UI or the tab as
		/// asked and returns without saving. Otherwise it registers the blog, creates an
		/// RssSubscription plop if there is none, and adds a tree node keyed by the blog Id. It
		/// then shows the config and a read-only tab as asked, and saves feeds that have no local
		/// file.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Blog OpenRssBlog(Galvirel.Applications.PowerBlog.BlogObjects.Blog blog, bool showConfig, bool display)
		{
			bool rssPlopExists = false;
			Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop rssPlop = null;
			// The loop has no break, so when a blog has several RssSubscription plops, the last
			// one is used.
			for (int i=0; i<blog.Plops.Count; i++)
			{
				if (blog.Plops[i].Type == "RssSubscription")
				{
					rssPlopExists = true;
					rssPlop = blog.Plops[i];
				}
			}
			// Comparison is by reference, so a different instance with the same Id is registered
			// again. The tree check below then stops a second node from being added.
			for (int i=0; i<RssBlogs.Count; i++)
			{
				if (RssBlogs[i] == blog)
				{
					if (showConfig)
					{
						ShowPlopConfigUI(rssPlop);
					}
					if (display)
					{
						this.OpenBlog(blog);
					}
					return blog;
				}
			}
			RssBlogs.Add(blog);
			if (!rssPlopExists)
			{
				rssPlop = blog.CreatePlop("RssSubscription");
			}
			bool treeViewExists = false;
			// Each node's Tag holds the blog Id as a string, which is what this search compares.
			for (int i=0; i<RssTree.Nodes.Count; i++)
			{
				if ((RssTree.Nodes[i].Tag != null) && (RssTree.Nodes[i].Tag.ToString() == blog.Id))
				{
					treeViewExists = true;
					break;
				}
			}
			if (!treeViewExists)
			{
				TreeNode node = new TreeNode(blog.Name, 47, 47);
				node.Tag = blog.Id;
				RssTree.Nodes.Add(node);
			}
			if (showConfig)
			{
				ShowPlopConfigUI(rssPlop);
			}
			if (display)
			{
				// bNotEditable is true, so a subscribed feed is never swapped for a LoadedBlogs
				// instance or added to BlogTree.
				this.OpenBlog(blog, true, true);
			}
			// Save the fetched feed to the Rss folder of the user directory

			if (blog.SourceFile == "" || blog.SourceFile.StartsWith("http:") || blog.SourceFile.StartsWith("https:"))
			{
				// Reached only when SourceFile is empty or is an http/https URL. A blog with Id
				// "abc" is saved as UserDir\Rss\abc.blog. CreatePath makes the folder first so
				// that SaveAs has a directory to write to.
				string sFileName = App.UserDir + @"\Rss\" + blog.Id + @".blog";
				MiscUtil.CreatePath(MiscUtil.GetFileDir(sFileName));
				blog.SaveAs(sFileName);
			}

			return blog;
		}

		public Galvirel.Applications.PowerBlog.BlogObjects.Blog OpenNntpBlog(string url, bool showConfig, bool display)
		{
			NewsgroupsTab.Selected = true;
			Galvirel.Applications.PowerBlog.BlogObjects.Blog blog = new Galvirel.Applications.PowerBlog.BlogObjects.Blog();
			// The news scheme has no host part of its own, so URLs are read as nntp.
			blog.Name = new Uri(System.Text.RegularExpressions.Regex.Replace(url, "^news:", "nntp:")).AbsolutePath.Replace("/", "");
			// Test for there being another Blog with same Newsgroup
			int blogIndex = -1;
			// Each plop URL is normalised the same way, so two URLs for the same group match even
			// if their hosts differ. The inner break plus the outer check stop at the first
			// matching blog.
			for (int i=0; i<NntpBlogs.Count; i++)
			{
				for (int j=0; j<NntpBlogs[i].Plops.Count; j++)
				{
					if (NntpBlogs[i].Plops[j].Type == "NntpSubscription")
					{
						string sNewsgroup = new Uri(System.Text.RegularExpressions.Regex.Replace(NntpBlogs[i].Plops[j].Url, "^news:", "nntp:")).AbsolutePath.Replace("/", "");
						if (sNewsgroup == blog.Name)
						{
							blogIndex = i;
							break;
						}
					}
				}
				if (blogIndex > -1)
				{
					break;
				}
			}
			// If we found the Blog with the same Newsgroup
			if (blogIndex > -1)
			{
				// An existing subscription to the same group is shown in a read-only tab and
				// returned, and the Blog built above is dropped.
				return OpenBlog(NntpBlogs[blogIndex], true, true);
			}

			Plop plop = blog.CreatePlop("NntpSubscription");
			plop.Url = url;
			plop.SynchronizeOnLoad = true;
			// Registration and display through the Blog overload happen before SynchronizeBlog.
			// The blog is then saved as UserDir\Nntp\{Id}.blog when its SourceFile is empty or is
			// an nntp: URL.
			blog = OpenNntpBlog(blog, showConfig, display);
			SynchronizeBlog(blog);
			if (blog.SourceFile == "" || blog.SourceFile.StartsWith("nntp:"))
			{
				string sFileName = App.UserDir + @"\Nntp\" + blog.Id + @".blog";
				MiscUtil.CreatePath(MiscUtil.GetFileDir(sFileName));
				blog.SaveAs(sFileName);
			}
			return blog;
		}


		/// <summary>
		/// Follows the same steps as OpenRssBlog(Blog), but for NntpSubscription plops, NntpBlogs
		/// and NntpTree. Unlike the RSS version, it saves nothing and returns whatever OpenBlog
		/// returns when display is true.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Blog OpenNntpBlog(BlogObjects.Blog blog, bool showConfig, bool display)
		{
			bool nntpPlopExists = false;
			BlogObjects.Publishing.Plop nntpPlop = null;
			for (int i=0; i<blog.Plops.Count; i++)
			{
				if (blog.Plops[i].Type == "NntpSubscription")
				{
					nntpPlopExists = true;
					nntpPlop = blog.Plops[i];
				}
			}
			for (int i=0; i<NntpBlogs.Count; i++)
			{
				if (NntpBlogs[i] == blog)
				{
					if (showConfig)
					{
						ShowPlopConfigUI(nntpPlop);
					}
					if (display)
					{
						blog = OpenBlog(blog, true, true);
					}
					return blog;
				}
			}
			NntpBlogs.Add(blog);
			if (!nntpPlopExists)
			{
				nntpPlop = blog.CreatePlop("NntpSubscription");
			}
			bool treeViewExists = false;
			for (int i=0; i<NntpTree.Nodes.Count; i++)
			{
				if ((NntpTree.Nodes[i].Tag != null) && (NntpTree.Nodes[i].Tag.ToString() == blog.Id))
				{
					treeViewExists = true;
					break;
				}
			}
			if (!treeViewExists)
			{
				TreeNode node = new TreeNode(blog.Name, 47, 47);
				node.Tag = blog.Id;
				NntpTree.Nodes.Add(node);
			}
			
			if (showConfig)
			{
				ShowPlopConfigUI(nntpPlop);
			}
			
			if (display)
			{
				blog = OpenBlog(blog, true, true);
			}

			return blog;
		}

		/// <summary>
		/// For each RSS blog, every RssSubscription plop that is due is synchronized. A plop is due
		/// when LastSynchronized plus the syncInterval setting in minutes is earlier than now; for
		/// example, a last sync at 10:00 with "30" is due after 10:30. int.Parse throws if
		/// syncInterval is missing or not a number.
		/// </summary>
		private void RssSyncTimer_Tick(object sender, System.EventArgs e)
		{
			for (int i=0; i<this.RssBlogs.Count; i++)
			{
				Plop plop = null;
				for (int j=0; j<RssBlogs[i].Plops.Count; j++)
				{
					if (RssBlogs[i].Plops[j].Type == "RssSubscription")
					{
						plop = RssBlogs[i].Plops[j];
						Plop.PlopEventHandler plopSyncStarted;
						StatusUpdateEventHandler plopSyncProgress;
						Plop.PlopEventHandler plopSyncStopped;
						AsyncCaller async;
						if (plop.LastSynchronized.AddMinutes(int.Parse(plop.Settings["syncInterval"])) < DateTime.Now)
						{
							// The status handlers are attached only for this one run and detached
							// once the sync thread ends.
							plopSyncStarted = new Plop.PlopEventHandler(Rss_SynchronizeStarted);
							plop.SynchronizeStarted += plopSyncStarted;
							
							plopSyncProgress = new StatusUpdateEventHandler(Rss_SynchronizeProgress);
							plop.SynchronizeProgress += plopSyncProgress;

							plopSyncStopped = new Plop.PlopEventHandler(Rss_SynchronizeStopped);
							plop.SynchronizeStopped += plopSyncStopped;
							async = plop.Async_Synchronize();
							// Blocks until the sync thread ends, so plops synchronize one at a
							// time. DoEvents keeps the form processing messages meanwhile.
							while(async.Thread.IsAlive)
							{
								System.Threading.Thread.Sleep(0);
								Application.DoEvents();
							}

							plop.SynchronizeStarted -= plopSyncStarted;
							plop.SynchronizeProgress -= plopSyncProgress;
							plop.SynchronizeStopped -= plopSyncStopped;
						}
					}
					plop = null;
				}
			}
		}

		/// <summary>
		/// Acts only while CurrentStatus is OpeningBlog. If any other BlogBrowser tab's Status
		/// starts with "Loading", the status is kept. The last browser to finish reverts it.
		/// </summary>
		private void BlogBrowser_BlogLoaded(object sender, EventArgs e)
		{
			if (CurrentStatus == MainForm.StatusType.OpeningBlog)
			{
				// Check for other blogs...
				for (int i=0; i<this.DocList.TabPages.Count; i++)
				{
					if (DocList.TabPages[i].Control.GetType() == typeof(BlogBrowser))
					{
						if (DocList.TabPages[i].Control != sender)
						{
							BlogBrowser cbb = (BlogBrowser)DocList.TabPages[i].Control;
							if (cbb.Status.IndexOf("Loading") == 0)
							{
								return;
							}
						}
					}
				}
				// Nope... just us.
				RevertStatus(StatusType.OpeningBlog);
			}
		}

		/// <summary>
		/// Repeated loading events leave the status as OpeningBlog. BlogBrowser_BlogLoaded decides
		/// when to revert it.
		/// </summary>
		private void BlogBrowser_BlogLoading(object sender, EventArgs e)
		{
			if (this.CurrentStatus != StatusType.OpeningBlog)
			{
				CurrentStatus = StatusType.OpeningBlog;
			}
		}

		/// <summary>
		/// Ties the close button, the arrows and the visibility of DocList to whether it has any
		/// tabs. It is called right after a tab is added.
		/// </summary>
		private void CheckDocListVisibility()
		{
			if (DocList.TabPages.Count > 0)
			{
				DocList.ShowClose = true;
				DocList.ShowArrows = true;
				DocList.Visible = true;
			}
			else
			{
				DocList.ShowClose = false;
				DocList.ShowArrows = false;
				DocList.Visible = false;
			}
		}
		#endregion
		#region new sub : OpenBrowser()
		public WebBrowser OpenBrowser()
		{
			// Opens the product's start page and passes the URL-encoded application version as a
			// query value.
			return OpenBrowser("http://www.homepage.example/?inApp=true&version=" + BlogObjects.Util.UrlEncode(Application.ProductVersion));
		}
		public WebBrowser OpenBrowser(string Url)
		{
			// The URL doubles as the window id, so opening the same URL again reuses its tab.
			return OpenBrowser(Url, Url, false);
		}

		/// <summary>
		/// Unless newWindow is true, the first WebBrowser tab whose WindowId equals windowId is
		/// selected and returned, and it navigates only if its current URL differs. Otherwise a new
		/// tab is created, titled with the URL until a title change arrives.
		/// </summary>
		public WebBrowser OpenBrowser(string Url, string windowId, bool newWindow)
		{
			if (!newWindow)
			{
				for (int i=0; i<this.DocList.TabPages.Count; i++)
				{
					if (DocList.TabPages[i].Control.GetType() == typeof(WebBrowser))
					{
						WebBrowser tmpWb = (WebBrowser)DocList.TabPages[i].Control;
						if (tmpWb.WindowId == windowId)
						{
							DocList.SelectedIndex = i;
							if (tmpWb.CurrentUrl != Url)
							{
								tmpWb.Navigate(Url);
							}
							return tmpWb;
						}
					}
				}
			}

			WebBrowser wb = new WebBrowser();
			wb.NavigateComplete += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(Browser_NavigateComplete);
			wb.TitleChanged += new StringModifiedEventHandler(Browser_TitleChanged);
			wb.StatusTextChanged += new DescribedEventHandler(Browser_StatusTextChanged);
			wb.Navigate(Url);
			wb.WindowId = windowId;
			TabPage tpg = new TabPage(Url, wb, ImageToIcon(new Bitmap(this.Images16.Images[IMG_WEB])));
			// Browser_TitleChanged uses this back-reference to find the tab to retitle.
			wb.Container = tpg;
			DocList.TabPages.Add(tpg);
			wb.TitleChanged += new StringModifiedEventHandler(Browser_TitleChanged);
			CheckDocListVisibility();
			DocList.SelectedTab = tpg;
			tpg.Select();
			return wb;
		}
		#endregion
		
		/// <summary>
		/// Returns false when no article is selected or the user cancels either dialog. In all
		/// other cases it returns true, including when no BlogBrowser is selected. The web-removal
		/// question is asked only for articles with a publish date.
		/// </summary>
		public bool QueryDeleteSelectedArticle()
		{
			Galvirel.Applications.PowerBlog.BlogObjects.Article selected = null;

			if (SelectedBlogBrowser != null)
			{
				BlogBrowser bb = this.SelectedBlogBrowser;
				selected = bb.SelectedArticle;
				if (selected == null)
				{
					return false;
				}

				bool prompt = false;
				DialogResult dres = MessageBox.Show(this, "Delete this article?", "Delete", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
		
				if (dres == DialogResult.Cancel)
				{
					return false;
				}
				if ( selected.PlopReferences.Count>0 )
				{
					for (int i=0; i<selected.PlopReferences.Count; i++)
					{
						// One plop reference with a non-empty publishDate is enough to count the
						// article as published.
						if ( selected.PlopReferences[i].Settings["publishDate"] != "" )
						{
							prompt = true;
							break;
						}
					}
				}
				if ( prompt==true )
				{
					dres = MessageBox.Show(this, "Remove this article from the web as well?", "Remove from web?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk);
					if (dres == DialogResult.Cancel)
					{
						return false;
					}
					if ( dres == DialogResult.Yes || dres == DialogResult.OK )
					{
						// On the first confirmation, the article is removed from the web and only
						// flagged Deleted. It is deleted locally only when it was already flagged.
						// As in publishing, the blog's plops may ask for a login and log the removal.
						selected.OwnerBlog.PlopCredentialsRequested += Blog_PlopCredentialsRequested;
						selected.OwnerBlog.PlopLogEvent += Blog_PlopLogEvent;
						bb.RemovePost(selected, true, (selected.Deleted == true));
						// The handlers are detached straight after RemovePost, so later operations
						// on the blog do not call back into the form.
						selected.OwnerBlog.PlopCredentialsRequested -= Blog_PlopCredentialsRequested;
						selected.OwnerBlog.PlopLogEvent -= Blog_PlopLogEvent;
						if ( selected.Deleted == true )
						{
							bb.DeleteArticle(selected);
						}
						else
						{
							selected.Deleted = true;
						}
					}
					else
					{
						// Answering No deletes the article locally and leaves the web copy
						// untouched.
						bb.DeleteArticle(selected);
					}
				}
				else
				{
					bb.DeleteArticle(selected);
				}
			}
			return true;
		}

		#region new sub : Browser_Title/StatusChanged()
		private void Browser_StatusTextChanged(object sender, DescribedEventArgs e)
		{
			// Browser status text is shown as temporary status text.
			this.TempStatusText = e.Description;
		}

		private void Browser_TitleChanged(object sender, StringModifiedEventArgs e)
		{
			try
			{
				// Only the browser in the selected tab updates the UI, so background tabs keep
				// their old titles. Any exception, such as there being no selected tab, is
				// ignored.
				if (DocList.SelectedTab.Control == sender)
				{
					DocList_SelectionChanged(DocList, new EventArgs());
					((TabPage)((WebBrowser)sender).Container).Title = e.NewValue;
				}
			}
			catch {}
		}
		#endregion

		public Icon ImageToIcon(Bitmap img)
		{
			// Makes an icon handle from the bitmap and wraps it as an Icon for tab pages.
			return Icon.FromHandle(img.GetHicon());
		}

		#region new sub : SelectedArticle/Plop/Template/Script()
		/// <summary>
		/// Reads only the selected DocList tab. It returns an article only for a BlogBrowser in
		/// Article view, and null when there are no tabs, the control is something else, or the
		/// view is another one. Types are matched by simple class name.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Article SelectedArticle
		{
			get
			{
				BlogObjects.Article selected = null;
				Control cur = null;
					
				if (DocList.TabPages.Count > 0)
				{
					cur = DocList.SelectedTab.Control;
					if (cur != null)
					{
						switch (cur.GetType().Name)
						{
							case "BlogBrowser":
								if (((BlogBrowser)cur).CurrentView == BlogBrowser.BlogBrowserView.Article)
								{
									selected = ((BlogBrowser)cur).SelectedArticle;
								}
								break;
						}
					}
				}
				return selected;
			}
		}

		/// <summary>
		/// Tries each source in turn until it finds a plop: a BlogBrowser in Plop view, then a
		/// BlogTree node that is neither a blog node nor an articles-type node, then the tree node
		/// whenever the blog tree tab is active, and finally the DefaultPlop of SelectedBlog.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop SelectedPlop
		{
			get
			{
				Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop selected = null;
					
				switch (this.SelectedControl.GetType().Name)
				{
					case "BlogBrowser":
						if (((BlogBrowser)SelectedControl).CurrentView == BlogBrowser.BlogBrowserView.Plop)
						{
							selected = ((BlogBrowser)SelectedControl).SelectedPlop;
						}
						break;
					case "BlogTreeView":
						if ((BlogTree.SelectedNode != null)
							&& (! BlogTree.IsBlogNode(BlogTree.SelectedNode))
							&& (! BlogTree.IsArticlesTypeNode(BlogTree.SelectedNode))
							)
						{
							selected = BlogTree.PlopFromNode(BlogTree.SelectedNode);
						}
						break;
				}
				if ((selected == null) && (ViewTabs.SelectedTab == BlogTreeTab))
				{
					selected = BlogTree.PlopFromNode(BlogTree.SelectedNode);
				}

				if (selected == null)
				{
					BlogObjects.Blog blog = SelectedBlog;
					if (blog != null)
					{
						if (blog.DefaultPlop != null)
						{
							selected = blog.DefaultPlop;
						}
					}
				}
					
				return selected;
			}
		}

		/// <summary>
		/// A template is found only when the focused control is the blog tree and its selected node
		/// is a template node. Otherwise the result is null.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Template SelectedTemplate
		{
			get
			{
				Galvirel.Applications.PowerBlog.BlogObjects.Template selected = null;

				switch (this.SelectedControl.GetType().Name)
				{
					case "BlogTreeView":
						if ((BlogTree.SelectedNode != null)
							&& (! BlogTree.IsBlogNode(BlogTree.SelectedNode))
							&& (! BlogTree.IsArticlesTypeNode(BlogTree.SelectedNode))
							&& (BlogTree.IsTemplateNode(BlogTree.SelectedNode))
							)
						{
							selected = BlogTree.TemplateFromNode(BlogTree.SelectedNode);
						}
						break;
				}
					
				return selected;
			}
		}

		/// <summary>
		/// Works like SelectedTemplate, but for script nodes of the blog tree.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Script SelectedScript
		{
			get
			{
				Galvirel.Applications.PowerBlog.BlogObjects.Script selected = null;

				switch (this.SelectedControl.GetType().Name)
				{
					case "BlogTreeView":
						if ((BlogTree.SelectedNode != null)
							&& (! BlogTree.IsBlogNode(BlogTree.SelectedNode))
							&& (! BlogTree.IsArticlesTypeNode(BlogTree.SelectedNode))
							&& (BlogTree.IsScriptNode(BlogTree.SelectedNode))
							)
						{
							selected = BlogTree.ScriptFromNode(BlogTree.SelectedNode);
						}
						break;
				}
					
				return selected;
			}
		}

		public BlogBrowser SelectedBlogBrowser
		{
			get
			{
				try
				{
					// Prefers the focused control and falls back to the selected DocList tab. Any
					// exception, such as there being no selected tab, gives null.
					if (SelectedControl.GetType() == typeof(BlogBrowser))
					{
						return (BlogBrowser)SelectedControl;
					}
					else 
					{
						if (DocList.SelectedTab.Control.GetType() == typeof(BlogBrowser))
						{
							return (BlogBrowser)DocList.SelectedTab.Control;
						}
					}
				}
				catch {}
				return null;
			}
		}

		public Galvirel.Applications.PowerBlog.BlogObjects.Blog SelectedBlog
		{
			get
			{
				Galvirel.Applications.PowerBlog.BlogObjects.Blog selected = null;
					
				// Only a BlogBrowser or the blog tree yields a blog. Any other focused control
				// gives null.
				switch (this.SelectedControl.GetType().Name)
				{
					case "BlogBrowser":
						selected = ((BlogBrowser)SelectedControl).Blog;
						break;
					case "BlogTreeView":
						if (BlogTree.SelectedNode != null)
						{
							selected = BlogTree.BlogFromNode(BlogTree.SelectedNode);
						}
						break;
				}

				return selected;
			}
		}
		#endregion

		#region new sub : Article[Editor_Closed/Closing]()

		/// <summary>
		/// Handles the Closed event of the ArticleEditor control
		/// </summary>
		/// <param name="sender">ArticleEditor object</param>
		/// <param name="e">event args</param>
		private void ArticleEditor_Closed(object sender, System.EventArgs e)
		{
			try
			{
				// Removes the entry OpenArticle stored under the editor Id plus "_Closed". A
				// failure here is ignored.
				EditorWindowEventHandlers.Remove( ((ArticleEditor)sender).Id + "_Closed" );
			}
			catch {}
		}

		/// <summary>
		/// Handles the Closing event of the ArticleEditor control
		/// </summary>
		/// <param name="sender">ArticleEditor object</param>
		/// <param name="e">event args</param>
		private void ArticleEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Unless closing is canceled, an article whose "new" setting reads true through
			// MiscUtil.CBln is removed from its owner blog, so an editor closed on a new article
			// leaves no entry behind.
			if (!e.Cancel)
			{
				Article art = ((ArticleEditor)sender).Article;
				if (art != null)
				{
					if (MiscUtil.CBln(art.Settings["new"]))
					{
						art.OwnerBlog.RemoveArticle(art);
					}
				}
				try
				{
					EditorWindowEventHandlers.Remove( ((ArticleEditor)sender).Id + "_Closing" );
				}
				catch {}
			}
		}
		#endregion

		/// <remarks>
		/// Given a (non-null) Galvirel.Applications.PowerBlog.BlogObjects.Article object,
		/// opens an ArticleEditor window for that Article...
		/// </remarks>
		public void OpenArticle(BlogObjects.Article art)
		{
			// Does nothing for a null article. An article whose owner blog is in LoadedBlogs gets
			// an editor that also receives the loaded blog collection. Any exception is shown in
			// an error box.
			try
			{
				if (art != null)
				{
					BlogCollection relevantLoadedBlogs = null;
					
					for(int i=0; i<this.LoadedBlogs.Count; i++)
					{
						if (this.LoadedBlogs[i] == art.OwnerBlog)
						{
							relevantLoadedBlogs = this.LoadedBlogs;
							break;
						}
					}
					ArticleEditor aEdit = null;
					
					if (relevantLoadedBlogs != null)
					{
						aEdit = new ArticleEditor(art, this.LoadedBlogs);
					}
					else
					{
						aEdit = new ArticleEditor(art);
					}
					
					EventHandler aEditorClosed = new EventHandler(ArticleEditor_Closed);
					aEdit.Closed += aEditorClosed;
					System.ComponentModel.CancelEventHandler aEditorClosing = new System.ComponentModel.CancelEventHandler(ArticleEditor_Closing);
					aEdit.Closing += aEditorClosing;

					// Both handlers are stored under the editor Id so the close events can drop
					// them. An Id that is already stored keeps one entry.
					this.EditorWindowEventHandlers[ aEdit.Id + "_Closed" ] = aEditorClosed;
					this.EditorWindowEventHandlers[ aEdit.Id + "_Closing" ] = aEditorClosing;

					// If an editor with this Id is already in App.EditorWindows, that window is
					// shown and brought forward instead of the newly built one.
					if (App.EditorWindows[aEdit.Id] == null)
					{
						App.EditorWindows.Add(aEdit);
						aEdit.Show();
					}
					else
					{
						App.EditorWindows[aEdit.Id].Show();
						App.EditorWindows[aEdit.Id].BringToFront();
						App.EditorWindows[aEdit.Id].Focus();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public Galvirel.Applications.PowerBlog.BlogObjects.Article CreateArticle()
		{
			// Creation goes through the selected BlogBrowser. Without one, a message box is shown
			// and null is returned.
			if (this.SelectedBlogBrowser != null)
			{
				return this.SelectedBlogBrowser.CreateArticle();
			}
			else
			{
				MessageBox.Show("TODO: new article from non-blog browser");
			}
			return null;
		}
	}
}
