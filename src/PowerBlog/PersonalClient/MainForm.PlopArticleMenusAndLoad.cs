/*
 * Draws a progress block in the status bar, runs blog synchronization and plop publishing while
 * pumping UI messages, and handles the menu commands for plops, templates, scripts, articles,
 * tools and help. It also writes log lines to a panel and an optional file, and performs start-up
 * loading. Menu handlers find their target from the current selection (SelectedPlop, SelectedBlog
 * or the BlogTree's selected node) and do nothing when there is none. Synchronizing and publishing
 * attach the form's handlers to the blog or plop events for one call, detach them afterwards, and
 * refresh the article lists of open BlogBrowser tabs. MainForm_Load runs in a fixed order: update
 * check, plop-type setting, browser, toolbar, menu, user defaults, window bounds, background
 * synchronizations, then startup-file arguments.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.Magic.Menus;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region Procedures

		#region StatusProgress Paint Code

		/// <summary>
		/// Dictates the width of the progress directly.
		/// </summary>
		/// <value>Progress value between 0 and 100</value>
		public short Progress
		{
			get
			{
				return progress;
			}
			set
			{
				progress = value;
				// The setter stores the value in the field used by painting and also writes it as
				// text into the StatusProgressBar panel.
				this.StatusProgressBar.Text = value.ToString();
			}
		}

		/// <summary>
		/// Paints status bar when given event args.
		/// </summary>
		private void PaintStatusProgressBar(StatusBarDrawItemEventArgs sbdevent)
		{
			Graphics g = sbdevent.Graphics;

			// The bar starts 5 pixels right of the first panel's edge, at y 6, and is 12 pixels
			// high. Its width in pixels is the progress value as is: with a first panel 200 wide
			// and progress 40, it spans x 205 to 245.
			g.FillRectangle(this.ProgressPen.Brush, this.sbStatusBar.Panels[0].Width + 5, 6, this.progress, 12);
		}

		#endregion

		#region Blog Synchronization/Publishing

		/// <summary>
		/// A null blog returns before any handler is attached. Otherwise the four synchronize
		/// events are hooked to this form, Synchronize runs on the calling thread, and the article
		/// lists are refreshed once it returns.
		/// </summary>
		public void SynchronizeBlog(BlogObjects.Blog blog)
		{
			if (blog == null)
			{
				return;
			}

			// The stored delegate is the one removed later; it compares equal to the separately
			// created instance attached on the next line because both have the same target and
			// method.
			BlogObjects.Publishing.Plop.PlopEventHandler nopeh = new BlogObjects.Publishing.Plop.PlopEventHandler(Blog_PlopSynchronizeStarted);
			blog.PlopSynchronizeStarted+=new BlogObjects.Publishing.Plop.PlopEventHandler(Blog_PlopSynchronizeStarted);
			StatusUpdateEventHandler npeh = new StatusUpdateEventHandler(Blog_PlopSynchronizeProgress);
			blog.PlopSynchronizeProgress+=new StatusUpdateEventHandler(Blog_PlopSynchronizeProgress);
			BlogObjects.Publishing.Plop.PlopEventHandler npsseh = new BlogObjects.Publishing.Plop.PlopEventHandler(Blog_PlopSynchronizeStopped);
			blog.PlopSynchronizeStopped+=new BlogObjects.Publishing.Plop.PlopEventHandler(Blog_PlopSynchronizeStopped);
			BlogObjects.Publishing.Plop.PlopLogEventHandler nleh = new BlogObjects.Publishing.Plop.PlopLogEventHandler(Blog_PlopLogEvent);
			blog.PlopLogEvent+=nleh;
			// Synchronize is called directly and blocks until it returns. The handlers are
			// detached only afterwards, even when it throws, so they stay attached for the whole call.
			try
			{
				blog.Synchronize();
			}
			finally
			{
				blog.PlopSynchronizeStarted-=nopeh;
				blog.PlopSynchronizeProgress-=npeh;
				blog.PlopSynchronizeStopped-=npsseh;
				blog.PlopLogEvent-=nleh;
			}

			// update article lists to make sure new posts
			// if any, are shown.
			this.ResetArticleLists(blog);
		}

		/// <summary>
		/// Resets the article list of each tab showing the blog, so articles that arrived in it
		/// (synchronized or imported) are shown.
		/// </summary>
		public void ResetArticleLists(BlogObjects.Blog blog)
		{
			// Only tabs whose control type is exactly BlogBrowser and whose Blog is this same
			// object are reset. A blog shown in no tab causes no work.
			for (int i=0; i<this.DocList.TabPages.Count; i++)
			{
				if (this.DocList.TabPages[i].Control.GetType() == typeof(PowerBlog.Controls.BlogBrowser))
				{
					if ( ((Controls.BlogBrowser)this.DocList.TabPages[i].Control).Blog == blog )
					{
						((Controls.BlogBrowser)this.DocList.TabPages[i].Control).ResetArticleList();
					}
				}
			}
		}

		/// <summary>
		/// A null plop, or one with publishing switched off, returns at once. Otherwise the method
		/// waits out any earlier publish, picks the articles, starts an asynchronous publish and
		/// blocks until its thread ends.
		/// </summary>
		public void PublishBlog(BlogObjects.Publishing.Plop plop, BlogObjects.Publishing.Plop.PublishMode publishMode)
		{
			if (plop == null)
			{
				return;
			}
			else if (! plop.PublishEnabled)
			{
				return;
			}

			// The owner blog is used for choosing articles and in the log messages below.
			BlogObjects.Blog blog = plop.OwnerBlog;
			BlogObjects.Publishing.Plop.PublishEventHandler peh = new BlogObjects.Publishing.Plop.PublishEventHandler(Plop_PublishBlogStarted);
			plop.PublishBlogStarted+=new BlogObjects.Publishing.Plop.PublishEventHandler(Plop_PublishBlogStarted);
			StatusUpdateEventHandler npeh = new StatusUpdateEventHandler(Plop_PublishBlogProgress);
			plop.PublishBlogProgress+=new StatusUpdateEventHandler(Plop_PublishBlogProgress);
			BlogObjects.Publishing.Plop.PlopLogEventHandler nleh = new BlogObjects.Publishing.Plop.PlopLogEventHandler(Plop_LogEvent);
			plop.LogEvent+=new BlogObjects.Publishing.Plop.PlopLogEventHandler(Plop_LogEvent);
			BlogObjects.Publishing.Plop.PublishResultsEventHandler npreh = new BlogObjects.Publishing.Plop.PublishResultsEventHandler(Plop_PublishBlogStopped);
			plop.PublishBlogStopped+=new BlogObjects.Publishing.Plop.PublishResultsEventHandler(Plop_PublishBlogStopped);
			BlogObjects.Publishing.CredentialsRequestedEventHandler ncreh = new BlogObjects.Publishing.CredentialsRequestedEventHandler(Plop_CredentialsRequested);
			plop.CredentialsRequested+=new BlogObjects.Publishing.CredentialsRequestedEventHandler(Plop_CredentialsRequested);

			// enforce some kind of order to blog-publishing
			// so the app doesn't throw exceptions.

			try
			{
				bool haslogged = false;
				// The loop has no time limit and spins until the earlier publish clears
				// BusyPublishingBlog. Sleep(0) yields the time slice and DoEvents keeps the form
				// responsive. The haslogged flag limits the warning to one log line per call.
				while (plop.BusyPublishingBlog)
				{
					System.Threading.Thread.Sleep(0);
					System.Windows.Forms.Application.DoEvents();

					if (! haslogged)
					{
						haslogged = true;
						Log("Waiting for previous blog-publish command to complete. If PowerBlog cannot resume publishing in a short while, please save this blog (\"" + blog.Name + "\" / " + blog.Id + "), quit PowerBlog, and restart PowerBlog.", BlogObjects.Util.LogLevel.Normal, BlogObjects.Util.LogEventSeverity.Error);
					}
				}

				// get list of poss. articles to post to this plop...
				
				// if the user is currently viewing the blog being published
				// and the plop is a browser-type plop, use the user-selected
				// articles...
				BlogObjects.Article[] plopposarticles;
				
				// Visible articles are used only when the selected tab is a BlogBrowser showing
				// this same blog. For example, if the user has filtered that browser to 3 of 50
				// articles, only those 3 are offered. In any other case all of the blog's articles
				// are offered.
				if (this.SelectedControl.GetType() == typeof(PowerBlog.Controls.BlogBrowser))
				{
					if ( ((Controls.BlogBrowser)this.SelectedControl).Blog == blog )
					{
						plopposarticles = ((Controls.BlogBrowser)this.SelectedControl).GetVisibleArticles();
					}
					else
					{
						plopposarticles = blog.Articles.ToArray();
					}
				}
				else
				{
					plopposarticles = blog.Articles.ToArray();
				}

				// This is set before Async_PublishBlog so the publish run sees the chosen
				// articles.
				plop.UserSelectedArticles = plopposarticles;

				// Pumping messages while the publish thread is alive lets the progress, log and
				// credentials handlers update the UI. The handlers stay attached until the thread
				// finishes.
				AsyncCaller pb = plop.Async_PublishBlog(publishMode);
				while (pb.Thread.IsAlive)
				{
					System.Threading.Thread.Sleep(0);
					System.Windows.Forms.Application.DoEvents();
				}
			}
			catch (Exception ex)
			{
				// Any failure reverts the publishing status and logs a Critical entry. Execution
				// then continues to the detach steps below.
				RevertStatus(MainForm.StatusType.PublishingBlog);
				Log("An exception occurred while publishing blog \"" + blog.Name + "\" (" + blog.Id + ") to plop \"" + plop.Name + "\" (" + plop.Id + "): " + ex.Message, BlogObjects.Util.LogLevel.Normal, BlogObjects.Util.LogEventSeverity.Critical);
			}

			// The handlers are detached after the publish thread has ended or an exception was
			// caught.
			plop.PublishBlogStarted-=peh;
			plop.PublishBlogProgress-=npeh;
			plop.LogEvent-=nleh;
			plop.PublishBlogStopped-=npreh;
			plop.CredentialsRequested-=ncreh;
		}

		#endregion

		#endregion

		#region Members

		#region Main Menu Handlers

		#region Edit > Plop Menu Handlers

		/// <summary>
		/// The target is the selected plop, else the selected blog's default plop; with neither,
		/// nothing happens. After the import, the owner blog's article lists are reset so imported
		/// posts appear.
		/// </summary>
		public void MainMenuPlopImport_All_Articles_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = null;

			if (this.SelectedPlop != null)
			{
				plop = this.SelectedPlop;
			}
			else if (this.SelectedBlog != null)
			{
				plop = this.SelectedBlog.DefaultPlop;
			}

			if (plop != null)
			{
				plop.ImportAllPosts();
				this.ResetArticleLists(plop.OwnerBlog);
			}
		}

		/// <summary>
		/// The plop is chosen the same way as for importing articles: the selected plop first, then
		/// the selected blog's default.
		/// </summary>
		public void MainMenuPlopImport_Templates_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = null;

			if (this.SelectedPlop != null)
			{
				plop = this.SelectedPlop;
			}
			else if (this.SelectedBlog != null)
			{
				plop = this.SelectedBlog.DefaultPlop;
			}

			if (plop != null)
			{
				this.ImportRemoteTemplates(plop);
			}
		}

		public void MainMenuPlopRename_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = this.SelectedPlop;
            
			if (plop != null)
			{
				InputBox inputBox = new InputBox();
				inputBox.Caption = "Rename Plop";
				inputBox.Message = "Enter the plop name below:";
				inputBox.Value = plop.Name;
				// Any dialog result other than Cancel is accepted. A blank or whitespace-only
				// entry leaves the name unchanged; otherwise the untrimmed text is stored.
				if (inputBox.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
				{
					if (inputBox.Value.Trim() != "")
					{
						plop.Name = inputBox.Value;
					}
				}
			}
		}

		public void MainMenuPlopConfiguration_Click(object sender, System.EventArgs e)
		{
			// These handlers take the plop from the tree's selected node, so a template or script
			// node can also resolve to its plop.
			BlogObjects.Publishing.Plop plop = this.BlogTree.PlopFromNode(this.BlogTree.SelectedNode);
			if (plop != null)
			{
				this.ShowPlopConfigUI(plop);
			}
		}

		public void MainMenuPlopDescription_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = this.BlogTree.PlopFromNode(this.BlogTree.SelectedNode);
			if (plop != null)
			{
				this.ShowPlopDescriptionDialog(plop);
			}
		}

		#endregion

		#region Edit > Plop > Templates Menu Handlers

		public void MainMenuPlopTemplatesTemplate_Editor_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = this.BlogTree.PlopFromNode(this.BlogTree.SelectedNode);
			if (plop != null)
			{
				this.ShowTemplateEditor(plop);
			}
		}

		public void MainMenuPlopTemplatesNew_Template_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = this.BlogTree.PlopFromNode(this.BlogTree.SelectedNode);
			if (plop != null)
			{
				// The editor is opened or shown first, and then a new template is started in it.
				TemplateEditor te = this.ShowTemplateEditor(plop);
				te.StartNewTemplate();
			}
		}

		public void MainMenuPlopTemplatesEdit_Template_Click(object sender, System.EventArgs e)
		{
			// Only a node the tree reports as a template node opens the editor; other selections
			// are ignored.
			if (this.BlogTree.IsTemplateNode(this.BlogTree.SelectedNode))
			{
				this.ShowTemplateEditor(this.BlogTree.SelectedNode);
			}
		}

		public void MainMenuPlopTemplatesDelete_Template_Click(object sender, System.EventArgs e)
		{
			// Both the template and its plop are resolved from the same node. Removal happens only
			// when both are found, and the tree is then rebuilt to drop the node.
			BlogObjects.Template template = this.BlogTree.TemplateFromNode(this.BlogTree.SelectedNode);
			BlogObjects.Publishing.Plop plop = this.BlogTree.PlopFromNode(this.BlogTree.SelectedNode);
			if (template != null && plop != null)
			{
				plop.Templates.Remove(template);
				this.UpdateBlogTree();
			}
		}

		#endregion

        #region Edit > Plop > Scripts Menu Handlers

		public void MainMenuPlopScriptsScript_Editor_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = this.BlogTree.PlopFromNode(this.BlogTree.SelectedNode);
			if (plop != null)
			{
				this.ShowScriptEditor(plop);
			}
		}

		public void MainMenuPlopScriptsNew_Script_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = this.BlogTree.PlopFromNode(this.BlogTree.SelectedNode);
			if (plop != null)
			{
				ScriptEditor se = this.ShowScriptEditor(plop);
				se.StartNewScript();
			}
		}

		public void MainMenuPlopScriptsEdit_Script_Click(object sender, System.EventArgs e)
		{
			if (this.BlogTree.IsScriptNode(this.BlogTree.SelectedNode))
			{
				this.ShowScriptEditor(this.BlogTree.SelectedNode);
			}
		}

		public void MainMenuPlopScriptsDelete_Script_Click(object sender, System.EventArgs e)
		{
			// The script is removed in the same way as templates: both the script and its plop
			// must resolve from the selected node before the tree is rebuilt.
			BlogObjects.Script script = this.BlogTree.ScriptFromNode(this.BlogTree.SelectedNode);
			BlogObjects.Publishing.Plop plop = this.BlogTree.PlopFromNode(this.BlogTree.SelectedNode);
			if (script != null && plop != null)
			{
				plop.Scripts.Remove(script);
				this.UpdateBlogTree();
			}
		}

		#endregion

		/// <summary>
		/// Each call flips PublishEnabled. The menu item is looked up by its old caption and
		/// renamed to the new one: after enabling, the item found as "Enable" becomes "Disable",
		/// and the reverse. If the lookup finds nothing, only the flag and the view change.
		/// </summary>
		public void MainMenuPlopDisable_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = this.SelectedPlop;
			if (plop != null)
			{
				plop.PublishEnabled = ! plop.PublishEnabled;
				if (plop.PublishEnabled)
				{
					MenuCommand cmd = this.MenuCmdByName(new string[]{"Plop", "Enable"});
					if (cmd != null)
					{
						cmd.Text = "Disable";
					}
				}
				else
				{
					MenuCommand cmd = this.MenuCmdByName(new string[]{"Plop", "Disable"});
					if (cmd != null)
					{
						cmd.Text = "Enable";
					}
				}

				this.UpdateView();
			}
		}

		/// <summary>
		/// Both menu entries share one toggle, so the outcome depends on the plop's current state
		/// and not on which entry was clicked.
		/// </summary>
		public void MainMenuPlopEnable_Click(object sender, System.EventArgs e)
		{
			// same as disable, just does the reverse...
			this.MainMenuPlopDisable_Click(sender, e);
		}

		public void MainMenuPlopRemove_Plop_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Publishing.Plop plop = this.SelectedPlop;
			if (plop != null)
			{
				// With OKCancel buttons only OK gets past the check below.
				DialogResult result = MessageBox.Show(this, "Are you sure you want to remove the plop \"" + plop.Name + " (" + plop.Id + ")\"?", "Remove Plop?", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
				if (result != DialogResult.Cancel && result != DialogResult.No)
				{
					// remove plop config tab if found...

					for (int i=0; i<this.DocList.TabPages.Count; i++)
					{
						// The config tab is unloaded from the first BlogBrowser showing the owner
						// blog only; the loop stops there.
						if (this.DocList.TabPages[i].Control.GetType() == typeof(PowerBlog.Controls.BlogBrowser))
						{
							if ( ((Controls.BlogBrowser)this.DocList.TabPages[i].Control).Blog == plop.OwnerBlog )
							{
								((Controls.BlogBrowser)this.DocList.TabPages[i].Control).UnloadPlopConfig(plop);
								break;
							}
						}
					}

					// The plop leaves its owner blog's list after its config UI is unloaded.
					plop.OwnerBlog.Plops.Remove(plop);
				}
			}
		}

		#region Edit > Article Menu Handlers

		public void MainMenuArticlePublish_Article_Click(object sender, System.EventArgs e)
		{
			BlogObjects.Article article = this.SelectedArticle;
			if (article != null)
			{
				this.PostArticle(article, true);
			}
		}

		public void MainMenuArticleEdit_Article_Click(object sender, System.EventArgs e)
		{
			if (this.SelectedArticle != null)
			{
				this.OpenArticle(this.SelectedArticle);
			}
		}

		public void MainMenuArticlePrevious_Article_Click(object sender, System.EventArgs e)
		{
			if (this.SelectedBlog != null)
			{
				// The browser is asked first whether a previous article exists, so nothing moves
				// at the start of the list.
				if (this.SelectedBlogBrowser.CanSelectPreviousArticle)
				{
					this.SelectedBlogBrowser.SelectPreviousArticle();
				}
			}
		}

		public void MainMenuArticleNext_Article_Click(object sender, System.EventArgs e)
		{
			if (this.SelectedBlog != null)
			{
				if (this.SelectedBlogBrowser.CanSelectNextArticle)
				{
					this.SelectedBlogBrowser.SelectNextArticle();
				}
			}
		}

		public void MainMenuArticleDelete_Article_Click(object sender, System.EventArgs e)
		{
			if (this.SelectedArticle != null)
			{
				this.QueryDeleteSelectedArticle();
			}
		}

		#endregion

		#region Edit > View Menu Handlers

		public void MainMenuArticleView_In_Browser_Click(object sender, System.EventArgs e)
		{
			if (this.SelectedArticle != null)
			{
				// The article's Url opens in the form's own browser, while the next handler hands
				// it to the external browser.
				this.OpenBrowser(this.SelectedArticle.Url);
			}
		}

		public void MainMenuArticleView_In_External_Browser_Click(object sender, System.EventArgs e)
		{
			if (this.SelectedArticle != null)
			{
				App.OpenExternalBrowser(this.SelectedArticle.Url);
			}
		}

		#endregion

		#region Tools Menu Handlers

		public void MainMenuToolsOptions_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("TODO: MainMenuToolsOptions");
		}

		#endregion

		#region Tools > More Plops Menu Handlers

		public void MainMenuToolsDownload_More_Plops_Click(object sender, System.EventArgs e)
		{
			// The application's product version is URL-encoded into the query string of the page
			// opened here and below.
			this.OpenBrowser("http://www.blogtool.example/plops/?inApp=true&version=" + BlogObjects.Util.UrlEncode(System.Windows.Forms.Application.ProductVersion));
		}

		public void MainMenuToolsSelect_A_Blog_Host_Click(object sender, System.EventArgs e)
		{
			this.OpenBrowser("http://www.blogtool.example/hosts/?inApp=true&version=" + BlogObjects.Util.UrlEncode(System.Windows.Forms.Application.ProductVersion));
		}

		#endregion

		#region Help Menu Handlers

		public void MainMenuHelpContents_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("TODO: MainMenuHelpContents");
		}

		public void MainMenuHelpSearch_For_Help_On_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("TODO: MainMenuHelpSearch_For_Help_On");
		}

		public void MainMenuHelpDiscussion_Click(object sender, System.EventArgs e)
		{
			this.OpenNewsgroup("news://news.blogtool.example/blogtool.discussion");
		}

		public void MainMenuHelpAbout_Click(object sender, System.EventArgs e)
		{
			// The splash screen is reused as the about box and shown without blocking the form.
			SplashScreen ss = new SplashScreen();
			ss.ShowingAbout = true;
			ss.Show();
		}

		#endregion

		#endregion

		#region Utility

		/// <summary>
		/// Logs event to log panel.
		/// </summary>
		/// <param name="Text">Text for logging.</param>
		public void Log(string Text, BlogObjects.Util.LogLevel Level, BlogObjects.Util.LogEventSeverity Severity)
		{
			// Messages whose level is greater than the form's LogLevel are dropped before any
			// focus change, prefixing or writing.
			if (Level > this.LogLevel)
			{
				return;
			}
			
			if (App.UserViewSettings.FocusLogWindow && this.LogTab.Visible)
			{
				OutputTabs.SelectedTab = this.LogTab;
				LogTab.Focus();
				this.txtLog.Focus();
			}

			// Severities at or above CriticalError move focus to the log box and beep, in addition
			// to any focus setting above.
			if (Severity >= BlogObjects.Util.LogEventSeverity.CriticalError)
			{
				this.txtLog.Focus();
				App.Beep();
			}

			// Only the three error severities get a prefix; for example, an Error entry "timeout"
			// becomes "Error: timeout". Normal and any other severity are left unchanged.
			switch (Severity)
			{
				case BlogObjects.Util.LogEventSeverity.Error:
					Text = "Error: " + Text;
					break;
				case BlogObjects.Util.LogEventSeverity.CriticalError:
					Text = "Major Error: " + Text;
					break;
				case BlogObjects.Util.LogEventSeverity.Critical:
					Text = "CRITICAL ERROR: " + Text;
					break;
			}

			// log to file?...
			if (App.UserViewSettings.LogToFile)
			{
				// The writer is created on the first line logged while file logging is on, and the
				// header is written only then. FileMode.Create truncates an existing log file of
				// that name.
				if (LogFileWriter == null)
				{
					// Switched on after start-up, the file is opened here as the constructor does.
					if (LogFile == null) LogFile = System.IO.File.Open(App.AppDir + @"\PowerBlog.log", System.IO.FileMode.Create, System.IO.FileAccess.Write);
					LogFileWriter = new StreamWriter(LogFile);
					
					// add header...
					LogFileWriter.WriteLine(Application.ProductName + " " + Application.ProductVersion + " Log File created on " + System.DateTime.Now.ToString());
					LogFileWriter.WriteLine("_____________________________________________________________________\r\n");
				}

				LogFileWriter.WriteLine(Text);
				// Flushing after each line keeps the file current even if the application ends
				// without closing the writer.
				LogFileWriter.Flush();
			}

			// The active control is saved because moving the caret in the log box can take focus;
			// it is refocused after the append.
			Control c = this.ActiveControl;

			// add to GUI log panel...
			this.txtLog.SelectionLength = 0;
			// The caret is put at the end with nothing selected, so the appended text always lands
			// at the bottom and the box scrolls to it.
			this.txtLog.SelectionStart = this.txtLog.Text.Length;
			this.txtLog.ScrollToCaret();
			this.txtLog.AppendText(Text + "\r\n");
			
			// restore focus...

			if (c != null)
			{
				c.Focus();
			}
		}

		/// <summary>
		/// This overload keeps the caller's level and uses Normal severity.
		/// </summary>
		public void Log(string Text, BlogObjects.Util.LogLevel Level)
		{
			this.Log(Text, Level, BlogObjects.Util.LogEventSeverity.Normal);
		}

		/// <summary>
		/// Logs event to log panel.
		/// </summary>
		/// <param name="Text">Text for logging.</param>
		public void Log(string Text)
		{
			// Both the level and the severity default to Normal here.
			this.Log(Text, BlogObjects.Util.LogLevel.Normal, BlogObjects.Util.LogEventSeverity.Normal);
		}

		/// <summary>
		/// Moves the caret to the end of the log when the log box is entered.
		/// </summary>
		private void txtLog_Enter(object sender, System.EventArgs e)
		{
			this.txtLog.Focus();
			// Selecting zero characters at TextLength places the caret after the last character
			// without highlighting any text.
			this.txtLog.Select(this.txtLog.TextLength, 0);
			this.txtLog.ScrollToCaret();
		}

		public void OpenNewsgroup(string groupUrl)
		{
			App.OpenNewsgroup(groupUrl);
		}

		private bool CBln(object expr)
		{
			// The conversion is forwarded to App.CBln unchanged.
			return App.CBln(expr);
		}

		#endregion

		#region Auto-Save

		public void ExecAutoSaveBlog(BlogObjects.Blog blog)
		{
			if (UserConfig.AutoSaveBlogs)
			{
				// The notice is logged at High level, so Log may filter it out while the save
				// still happens.
				Log("Autosaving blog \"" + blog.Name + "\" (" + blog.Id + ")  to file " + blog.SourceFile + "...", BlogObjects.Util.LogLevel.High, BlogObjects.Util.LogEventSeverity.Normal);
				blog.Save();
			}
		}

		#endregion

		#region Form Events

		/// <summary>
		/// Initializes the form when it is loaded.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// First thing we do is check for updates...

			this.RaiseLoadStatusUpdate("Checking for PowerBlog updates", 40);

			// The update check runs before anything else is loaded. If the user accepts the
			// update, the form closes and the rest of loading is skipped. An unreachable or
			// failing version service, or a version it gives that does not parse, skips the check.
			if (UserConfig.AutoUpdate)
			{
				try
				{
					// get app version...

					PowerBlog.PersonalClient.net.powerblog.services.version.VersionSvc vs = new PowerBlog.PersonalClient.net.powerblog.services.version.VersionSvc();
					// The service is first asked whether the installed version is current. Only
					// when it is not are the current version and download URL fetched.
					if (! vs.isCurrentVersion("YOUR-PRODUCT-KEY", "YOUR-CLIENT-SOFTWARE-ID", Application.ProductVersion))
					{
						string sver = vs.getCurrentVersion("YOUR-PRODUCT-KEY", "YOUR-CLIENT-SOFTWARE-ID");
						// A null or empty version string skips the prompt. Any other string must parse
						// as a Version, or the constructor throws and the check is skipped.
						if (sver != null && sver != "")
						{
							Version ver = new Version(sver);
							string srvurl = vs.getCurrentDownloadURL("YOUR-PRODUCT-KEY", "YOUR-CLIENT-SOFTWARE-ID");

							// prompt...
							if (MessageBox.Show(this, "There is a newer version of PowerBlog available for download.\r\n\r\nCURRENT VERSION: " + sver + "\r\n\r\nINSTALLED VERSION: " + Application.ProductVersion + "\r\n\r\nDo you wish to download and install this version?", "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
								App.OpenExternalBrowser(srvurl);
						
								// Closing and returning here skips the rest of loading, including
								// user defaults and background synchronization.
								this.Close();
								return;
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}

			// check for plop updates...

			this.RaiseLoadStatusUpdate("Checking for plop updates", 50);

			if (UserConfig.AutoInstallPlopUpdates)
			{
				// Remote plop types are set to auto-load only when plop types are already loaded;
				// otherwise an error box is shown and loading continues.
				if (BlogObjects.Globals.PlopTypesLoaded)
				{
					BlogObjects.Globals.AutoLoadRemotePlopTypes = true;
				}
				else
				{
					MessageBox.Show(this, "Plop types not loaded. Please reinstall PowerBlog.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// navigate browser to a blank page...

			object o = null;
			// The browser's optional arguments are passed by reference, so one null object serves
			// for all four of them.
			this.IETool.Navigate("about:blank", ref o, ref o, ref o, ref o);
			
			this.RaiseLoadStatusUpdate("Loading", 60);

			// Add toolbar buttons before the menu applies the saved captions and icon size
			this.ConfigToolbar();

			// configure menu...
			this.ConfigMenu();
			
			// List to mouse move events to set the current base page
			this.AddMouseMoveEventHandlers();

			// Initialization...
			this.RaiseLoadStatusUpdate("Retrieving Font List", 65);
			// The installed font families are read once here and kept in App.SystemFonts.
			App.SystemFonts = System.Drawing.FontFamily.Families;

			// initialize the script control...
			// so it's ready quickly
			// for execution...
			this.RaiseLoadStatusUpdate("Initializing Scripter", 70);
			Galvirel.Applications.PowerBlog.BlogObjects.Util.ResetScriptControl();

			this.RaiseLoadStatusUpdate("Setting up view", 80);
            // The resize handler is called directly so the toolbar is laid out once without a real
            // resize.
            this.MainToolbar_Resize(this, new System.EventArgs());

			// Configure multipane
			this.DocList.Appearance = Crownwood.Magic.Controls.TabControl.VisualAppearance.MultiDocument;
			
			this.Log("PowerBlog Personal Client\r\nThe Essential Weblog Publishing Client\r\n");

			this.OpenDialog.InitialDirectory = App.UserDir;
			this.SaveDialog.InitialDirectory = App.UserDir;

			MenuCommand mc = null;

			// ConfigMenu must already have created these three items, because each lookup result
			// is used without a null check.
			mc = this.MenuCmdByName(new string[]{"View", "AutoPreview"});
			mc.Checked = App.UserViewSettings.AutoPreview;

			mc = this.MenuCmdByName(new string[]{"View", "Preview Pane"});
			mc.Checked = App.UserViewSettings.DisplayPreviewPane;

			mc = this.MenuCmdByName(new string[]{"View", "Highlight Hover"});
			mc.Checked = App.UserViewSettings.ArticleListHoverRows;

			// Load default user blogs, feeds, docs, etc
			this.RaiseLoadStatusUpdate("Loading user default blogs, feeds, etc", 90);
			this.LoadUserDefaults();
			
			// must toggle tabs so tabpage events triggered - need data
			this.ViewTabs.SelectedTab = this.WebTreeTab;
			this.ViewTabs.SelectedTab = this.BlogTreeTab;

			if (ViewSettings.MainForm_Maximize)
			{
				this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			}
			else
			{
				// The designer starts the form minimized, so it is made normal for the bounds to take.
				this.WindowState = System.Windows.Forms.FormWindowState.Normal;
				// A saved value of zero keeps the current value for that bound. For example, a
				// saved Top of 0 with a saved Left of 120 changes only the horizontal position.
				if (ViewSettings.MainForm_Top != 0)
				{
					this.Top = ViewSettings.MainForm_Top;
				}
				if (ViewSettings.MainForm_Left != 0)
				{
					this.Left = ViewSettings.MainForm_Left;
				}
				if (ViewSettings.MainForm_Height != 0)
				{
					this.Height = ViewSettings.MainForm_Height;
				}
				if (ViewSettings.MainForm_Width != 0)
				{
					this.Width = ViewSettings.MainForm_Width;
				}
			}

			// finish initializing...
			this.Initialized = true;

			// trigger bg syncs to be safe...

			string message;
			// This runs after Initialized is set. For each plop marked SynchronizeOnLoad in the
			// loaded, RSS and NNTP blog lists, a message is logged, Plop_SynchronizeStopped is
			// attached, and then the asynchronous synchronize is started. Attaching before
			// starting means the stop event cannot fire before a handler is there.
			for (int i=0; i<LoadedBlogs.Count; i++)
			{
				for (int j=0; j<this.LoadedBlogs[i].Plops.Count; j++)
				{
					if (this.LoadedBlogs[i].Plops[j].SynchronizeOnLoad)
					{
						message = "Synchronizing " + this.LoadedBlogs[i].Name + " : " + this.LoadedBlogs[i].Plops[j].Name + " in the background.";
						this.Log(message);

						this.LoadedBlogs[i].Plops[j].SynchronizeStopped += new BlogObjects.Publishing.Plop.PlopEventHandler(Plop_SynchronizeStopped);
						this.LoadedBlogs[i].Plops[j].Async_Synchronize();
					}
				}
			}

			for (int i=0; i<RssBlogs.Count; i++)
			{
				for (int j=0; j<this.RssBlogs[i].Plops.Count; j++)
				{
					if (this.RssBlogs[i].Plops[j].SynchronizeOnLoad)
					{
						message = "Synchronizing " + this.RssBlogs[i].Name + " : " + this.RssBlogs[i].Plops[j].Name + " in the background.";
						this.Log(message);

						this.RssBlogs[i].Plops[j].SynchronizeStopped += new BlogObjects.Publishing.Plop.PlopEventHandler(Plop_SynchronizeStopped);
						this.RssBlogs[i].Plops[j].Async_Synchronize();
					}
				}
			}

			for (int i=0; i<NntpBlogs.Count; i++)
			{
				for (int j=0; j<this.NntpBlogs[i].Plops.Count; j++)
				{
					if (this.NntpBlogs[i].Plops[j].SynchronizeOnLoad)
					{
						message = "Synchronizing " + this.NntpBlogs[i].Name + " : " + this.NntpBlogs[i].Plops[j].Name + " in the background.";
						this.Log(message);

						this.NntpBlogs[i].Plops[j].SynchronizeStopped += new BlogObjects.Publishing.Plop.PlopEventHandler(Plop_SynchronizeStopped);
						this.NntpBlogs[i].Plops[j].Async_Synchronize();
					}
				}
			}			

			// open other blogs...

			string[] strStartupArgs = App.StartupArgs;
			// Only arguments naming existing files are handled. The extension is lower-cased and
			// trimmed before matching, and files with any other extension are ignored.
			for (int i=0; i<strStartupArgs.Length; i++)
			{
				string sarg = strStartupArgs[i];
				if (File.Exists(sarg))
				{
					string fext = Galvirel.MiscUtil.GetFileExtension(sarg).ToLower().Trim();
					switch (fext)
					{
						case ".blog":
							this.OpenBlog(sarg);
							break;

						case ".ba":
						{
							XmlDocument baXml = new XmlDocument();
							// The file is parsed as XML, and its root article element is what gets
							// imported.
							baXml.Load(sarg);
							
							BlogObjects.Blog blog = new BlogObjects.Blog();
							// A lone article is loaded into a new throwaway blog so it can be
							// opened. The first entry is opened when the import added one.
							blog.ImportArticles(true, BlogObjects.Blog.ImportDuplicateIdOption.AllowImportDuplicate, baXml.SelectSingleNode("/article"));

							if (blog.Articles.Count > 0) this.OpenArticle(blog.Articles[0]);
							break;
						}
					
						case ".plop":
						{
							// A plop file is not loaded directly; it goes through the import
							// dialog.
							this.ShowImportPlopDialog(sarg);
							break;
						}
					}
				}
			}
		}

		#endregion

		#endregion
	}
}
