using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;

using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using static Galvirel.Applications.PowerBlog.BlogObjects.Util;
using Galvirel.Applications.PowerBlog.Controls;


namespace Galvirel.Applications.PowerBlog.PersonalClient {
	public partial class MainForm : Form {

		///<summary>Posts and publishes a blog to its Web site, waiting until publishing has finished.</summary>
		///<param name="blog">Blog.</param>
		///<param name="mode">Posting mode.</param>
		public void PublishBlog(Blog blog, Plop.PublishMode mode) {
			// A null blog, or one with publishing disabled, returns at once and never touches the
			// event handlers below.
			if (blog == null) return;
			if (!blog.PublishEnabled) return;

			// Handlers are attached before waiting so that progress, log and credential events
			// raised by the publishing thread reach this form. Every one must have a matching
			// removal at the end of the method, or the form keeps receiving events from this blog
			// after publishing is over.
			blog.PublishStarted += Blog_PublishStarted;
			blog.PlopArticlePublishedStateChanged += Blog_PlopArticlePublishedStateChanged;
			blog.PublishProgress += Blog_PublishProgress;
			blog.PublishStopped += Blog_PublishStopped;
			blog.PlopPublishStarted += Blog_PlopPublishStarted;
			blog.PlopPublishBlogProgress += Blog_PlopPublishBlogProgress;
			blog.PlopPublishArticleProgress += Blog_PlopPublishArticleProgress;
			blog.PlopLogEvent += Blog_PlopLogEvent;
			blog.PlopPublishStopped += Blog_PlopPublishStopped;
			blog.PlopCredentialsRequested += Blog_PlopCredentialsRequested;

			try {
				bool logShownWaiting = false;
				// Blocks until an earlier publish of the same blog finishes. DoEvents keeps the
				// window painting and lets the handlers above run while the loop spins, and
				// Sleep(0) yields the rest of the time slice to other threads.
				while (blog.BusyPublishing) {

					Thread.Sleep(0);
					Application.DoEvents();

					// The warning is logged only once per call, however long the wait lasts.
					if (!logShownWaiting) {
						logShownWaiting = true;
						Log("Waiting for previous blog-publish command to complete. If PowerBlog cannot resume" +
							" publishing in a short while, please save this blog (\"" + blog.Name + "\" / " +
							blog.Id + "), quit PowerBlog, and restart PowerBlog.", LogLevel.Info,
							LogEventSeverity.Warning);
					}
				}

				Article[] artSel;
				// When this blog is shown in the selected browser, only the articles visible there
				// are published, so any filter in the list limits what is published. Otherwise
				// every article of the blog is used.
				if (SelectedControl.GetType() == typeof(BlogBrowser) && ((BlogBrowser)SelectedControl).Blog == blog) {
					artSel = ((BlogBrowser)SelectedControl).GetVisibleArticles();
				} else {
					artSel = blog.Articles.ToArray();
				}
				blog.UserSelectedArticles = artSel;

				// Publishing runs on its own thread. The method returns only after that thread has
				// ended, pumping messages meanwhile.
				var ac = blog.Async_Publish(mode);
				while (ac.Thread.IsAlive) {
					Thread.Sleep(0);
					Application.DoEvents();
				}
			} catch (Exception ex) {
				// The exception is logged and not rethrown, so control always reaches the handler
				// removal below.
				RevertStatus(StatusType.PublishingBlog);
				Log("An exception occurred while publishing blog \"" + blog.Name + "\" (" + blog.Id +
					"): " + ex.Message, LogLevel.Info, LogEventSeverity.Critical);
			}

			blog.PublishStarted -= Blog_PublishStarted;
			blog.PublishProgress -= Blog_PublishProgress;
			blog.PublishStopped -= Blog_PublishStopped;
			blog.PlopPublishStarted -= Blog_PlopPublishStarted;
			blog.PlopArticlePublishedStateChanged -= Blog_PlopArticlePublishedStateChanged;
			blog.PlopPublishBlogProgress -= Blog_PlopPublishBlogProgress;
			blog.PlopPublishArticleProgress -= Blog_PlopPublishArticleProgress;
			blog.PlopLogEvent -= Blog_PlopLogEvent;
			blog.PlopPublishStopped -= Blog_PlopPublishStopped;
			blog.PlopCredentialsRequested -= Blog_PlopCredentialsRequested;
		}

		public void PostAndCloseEditor(ArticleEditor editor, Article article, bool publish) {
			// Edits are written to the article, either by saving or by updating it from the
			// editor, before the editor closes. Without this the post would use the article's
			// content from before editing.
			Thread.Sleep(5);
			if (UserConfig.AutoSaveBlogs) {
				editor.Save();
			} else {
				editor.UpdateToArticle();
			}
			editor.Close();
			PostArticle(article, publish);
		}

		///<summary>Posts (and optionally publishes) an article, waiting until posting has finished.
		///</summary>
		public void PostArticle(Article article, bool publish) {

			// The same subscribe, wait and unsubscribe pattern as PublishBlog, applied to a single
			// article.
			article.PublishStarted += Article_PublishStarted;
			article.PublishProgress += Article_PublishProgress;
			article.PublishStopped += Article_PublishStopped;
			article.PlopPublishStarted += Article_PlopPublishStarted;
			article.PlopPublishProgress += Article_PlopPublishProgress;
			article.PlopLogEvent += Article_PlopLogEvent;
			article.PlopPublishStopped += Article_PlopPublishStopped;
			article.PlopCredentialsRequested += Article_PlopCredentialsRequested;

			try {
				bool logShownWaiting = false;
				while (article.BusyPublishing) {
					Thread.Sleep(0);
					Application.DoEvents();

					if (!logShownWaiting) {
						logShownWaiting = true;
						var blg = article.OwnerBlog;
						Log("Waiting for previous blog-publish command to complete. If PowerBlog cannot resume" +
							" publishing in a short while, please save this blog (\"" + blg.Name + "\" / " +
							blg.Id + "), quit PowerBlog, and restart PowerBlog.", LogLevel.Info,
							LogEventSeverity.Warning);
					}
				}

				article.Async_Post(publish);
				// Unlike PublishBlog, completion is detected through BusyPublishing and not
				// through a thread handle.
				while (article.BusyPublishing) {
					Thread.Sleep(0);
					Application.DoEvents();
				}
			} catch (Exception ex) {
				RevertStatus(StatusType.PublishingArticle);
				Log("An exception occurred while posting article \"" + article.Title + "\" (" + article.Id +
					"): " + ex.Message, LogLevel.Info, LogEventSeverity.Critical);
			}

			article.PublishStarted -= Article_PublishStarted;
			article.PublishProgress -= Article_PublishProgress;
			article.PublishStopped -= Article_PublishStopped;
			article.PlopPublishStarted -= Article_PlopPublishStarted;
			article.PlopPublishProgress -= Article_PlopPublishProgress;
			article.PlopLogEvent -= Article_PlopLogEvent;
			article.PlopPublishStopped -= Article_PlopPublishStopped;
			article.PlopCredentialsRequested -= Article_PlopCredentialsRequested;
		}


		///<summary>Shows the modal Blog Description dialog.</summary>
		///<param name="blog">Blog object whose properties to show/edit.</param>
		///<returns>True if the dialog was confirmed, false if it was cancelled.</returns>
		public bool ShowBlogDescriptionDialog(Blog blog) {
			var dlg = new DescriptionDialog();
			dlg.Text = "Blog Description";
			dlg.Value_Name = blog.Name;
			dlg.Value_Description = blog.Description;
			dlg.BrowseUrl = blog.Url;
			dlg.Author = blog.Author;
			dlg.AuthorEmail = blog.AuthorEmail;
			dlg.AuthorNickname = blog.AuthorNickname;
			dlg.AuthorUrl = blog.AuthorUrl;

			var result = dlg.ShowDialog(this);
			// Either a Cancel result or the dialog's own Cancel flag discards every edit.
			if (result == DialogResult.Cancel || dlg.Cancel) return false;

			// Only fields that actually differ are assigned, so setters are not called for
			// unchanged values.
			if (blog.Url != dlg.BrowseUrl) blog.Url = dlg.BrowseUrl;
			if (blog.Name != dlg.Value_Name) blog.Name = dlg.Value_Name;
			if (blog.Description != dlg.Value_Description) blog.Description = dlg.Value_Description;
			if (blog.Author != dlg.Author) blog.Author = dlg.Author;
			if (blog.AuthorEmail != dlg.AuthorEmail) blog.AuthorEmail = dlg.AuthorEmail;
			if (blog.AuthorNickname != dlg.AuthorNickname) blog.AuthorNickname = dlg.AuthorNickname;
			if (blog.AuthorUrl != dlg.AuthorUrl) blog.AuthorUrl = dlg.AuthorUrl;

			return true;
		}

		///<summary>Shows the modal Plop Description dialog.</summary>
		///<param name="plop">Plop object whose properties to show/edit.</param>
		///<returns>True if the dialog was confirmed, false if it was cancelled.</returns>
		public bool ShowPlopDescriptionDialog(Plop plop) {
			var dlg = new DescriptionDialog();
			dlg.Text = "Plop Description";
			dlg.Value_Name = plop.Name;
			dlg.Value_Description = plop.Description;
			dlg.BrowseUrl = plop.Url;
			dlg.Author = plop.Author;
			dlg.AuthorEmail = plop.AuthorEmail;
			dlg.AuthorNickname = plop.AuthorNickname;
			dlg.AuthorUrl = plop.AuthorUrl;

			var result = dlg.ShowDialog(this);
			if (result == DialogResult.Cancel || dlg.Cancel) return false;

			if (plop.Name != dlg.Value_Name) plop.Name = dlg.Value_Name;
			if (plop.Description != dlg.Value_Description) plop.Description = dlg.Value_Description;
			if (plop.Url != dlg.BrowseUrl) plop.Url = dlg.BrowseUrl;
			if (plop.Author != dlg.Author) plop.Author = dlg.Author;
			if (plop.AuthorEmail != dlg.AuthorEmail) plop.AuthorEmail = dlg.AuthorEmail;
			if (plop.AuthorNickname != dlg.AuthorNickname) plop.AuthorNickname = dlg.AuthorNickname;
			if (plop.AuthorUrl != dlg.AuthorUrl) plop.AuthorUrl = dlg.AuthorUrl;

			return true;
		}



		///<summary>Hides or shows the Log panel.</summary>
		public void ToggleLogView() {
			// bMenuToggle is true only while the log tab is being added or removed here.
			bMenuToggle = true;

			var oCmd = MenuCmdByName("View", "Log", "Show Log");
			oCmd.Checked = !oCmd.Checked;
			// The new menu state is saved to the user view settings, so it carries over to later
			// sessions.
			App.UserViewSettings.DisplayLog = oCmd.Checked;

			if (oCmd.Checked) {
				// Showing the log adds the tab back, and hiding it closes the tab; the tab page
				// itself is kept and reused.
				OutputTabs.TabPages.Add(LogTab);
				CheckOutputTabsVisibility();
			} else {
				CloseOutputTab(LogTab);
			}

			bMenuToggle = false;
		}

		///<summary>Toggles whether list rows will change color when the user
		///hovers the mouse over them.</summary>
		public void ToggleHoverRows() {
			var oCmd = MainMenu.MenuCommands["&View"].MenuCommands["&Highlight Hover"];
			oCmd.Checked = !oCmd.Checked;
			App.UserViewSettings.ArticleListHoverRows = oCmd.Checked;

			// Only tabs holding a BlogBrowser are updated; other document tabs are skipped.
			for (int i = 0; i < DocList.TabPages.Count; i++) {
				if (DocList.TabPages[i].Control.GetType() == typeof(BlogBrowser)) {
					((BlogBrowser)DocList.TabPages[i].Control).HoverRows = oCmd.Checked;
				}
			}
		}

		///<summary>Toggles whether article content should be displayed in the
		///browser when the user selects an article in the list.</summary>
		public void TogglePreviewPane() {
			var oCmd = MainMenu.MenuCommands["&View"].MenuCommands["&Preview Pane"];
			oCmd.Checked = !oCmd.Checked;
			App.UserViewSettings.DisplayPreviewPane = oCmd.Checked;

			for (int i = 0; i < DocList.TabPages.Count; i++) {
				if (DocList.TabPages[i].Control.GetType() == typeof(BlogBrowser)) {
					((BlogBrowser)DocList.TabPages[i].Control).ShowPreviewPane = oCmd.Checked;
				}
			}
		}

		public void ToggleAutoPreview() {
			var oCmd = MainMenu.MenuCommands["&View"].MenuCommands["&AutoPreview"];
			oCmd.Checked = !oCmd.Checked;
			App.UserViewSettings.AutoPreview = oCmd.Checked;

			for (int i = 0; i < DocList.TabPages.Count; i++) {
				if (DocList.TabPages[i].Control.GetType() == typeof(BlogBrowser)) {
					((BlogBrowser)DocList.TabPages[i].Control).ResetArticleList();
				}
			}
		}

		///<summary>Toggles display of the title bar above the article list.</summary>
		public void ToggleTitlePanelVisibility() {
			// The menu check follows the panel's real visibility instead of being flipped on its
			// own, so the two cannot drift apart.
			bool newVisible = !BlogTitleArea.Visible;
			BlogTitleArea.Visible = newVisible;

			var oCmd = MainMenu.MenuCommands["&View"].MenuCommands["&Title Panel"];
			oCmd.Checked = newVisible;
			App.UserViewSettings.DisplayTitlePanel = oCmd.Checked;
		}

		///<summary>Sets the size of the toolbar icons to 32x32 (large) or 16x16 (small).</summary>
		public void SetMainToolbarIconSize(bool large) {
			var oCmdSmall = MainMenu.MenuCommands["&View"].MenuCommands["T&oolbar"].MenuCommands["Icon &Size"].MenuCommands["Small"];
			var oCmdLarge = MainMenu.MenuCommands["&View"].MenuCommands["T&oolbar"].MenuCommands["Icon &Size"].MenuCommands["Large"];
			oCmdLarge.Checked = large;
			oCmdSmall.Checked = !large;
			if (large) {
				MainToolbar.ImageList = Images32;
				App.UserViewSettings.MainToolbarIconSize = IconSize.Large;
			} else {
				MainToolbar.ImageList = Images16;
				App.UserViewSettings.MainToolbarIconSize = IconSize.Small;
			}
			// The toolbar height depends on the image size, so it is resized after the image list
			// changes.
			SizeMainToolbar();
		}

		public void ToggleStatusBarVisibility() {
			sbStatusBar.Visible = !sbStatusBar.Visible;
			// In Windows Forms, controls at the back of the z-order dock first. Sending the status
			// bar to the back lets it take the bottom edge before the other docked controls fill
			// the space left over.
			if(sbStatusBar.Visible) sbStatusBar.SendToBack();
			var oCmd = MainMenu.MenuCommands["&View"].MenuCommands["&Status Bar"];
			oCmd.Checked = sbStatusBar.Visible;
			App.UserViewSettings.DisplayStatusBar = oCmd.Checked;
		}

		///<summary>Toggles display of captions on toolbar icons.</summary>
		public void ToggleToolbarCaptions() {
			var oCmd = MainMenu.MenuCommands["&View"].MenuCommands["T&oolbar"].MenuCommands["Show &Captions"];
			oCmd.Checked = !oCmd.Checked;

			for (int i = 0; i < MainToolbar.Buttons.Count; i++) {
				if (oCmd.Checked) {
					// Captions reuse each button's tooltip text. Hiding them sets an empty string,
					// which leaves the tooltip text unchanged.
					MainToolbar.Buttons[i].Text = MainToolbar.Buttons[i].ToolTipText;
				} else {
					MainToolbar.Buttons[i].Text = "";
				}
			}
			SizeMainToolbar();
			App.UserViewSettings.DisplayMainToolbarCaptions = oCmd.Checked;
		}

		///<summary>Toggles visibility of the main toolbar.</summary>
		public void ToggleShowToolbar() {
			MainToolbar.Visible = !MainToolbar.Visible;
			var oCmd = MainMenu.MenuCommands["&View"].MenuCommands["T&oolbar"].MenuCommands["Show &Toolbar"];
			oCmd.Checked = MainToolbar.Visible;
			SizeMainToolbar();
			// A panel sized while hidden can keep its old height, so the form is laid out again.
			PerformLayout();
			App.UserViewSettings.DisplayMainToolbar = oCmd.Checked;
		}


		///<summary>Opens the selected blog if it is not yet shown in a blog browser.</summary>
		///<returns>The opened blog, or null if there is nothing to open.</returns>
		public Blog ShowSelectLoadedBlogs() {
			// Returns null both when nothing is selected and when the selected blog is already
			// open in a browser.
			if (SelectedBlog != null && SelectedBlogBrowser == null) {
				return OpenBlog(SelectedBlog);
			}
			return null;
		}

		///<summary>Selects the next visible article in the list of the currently selected blog.</summary>
		public void NavDown() {
			if (SelectedBlogBrowser != null) {
				SelectedBlogBrowser.SelectNextArticle();
			}
		}

		///<summary>Selects the previous visible article in the list of the currently selected blog.</summary>
		public void NavUp() {
			if (SelectedBlogBrowser != null) {
				SelectedBlogBrowser.SelectPreviousArticle();
			}
		}


		///<summary>Saves a blog.</summary>
		/// <returns>True on success, false on failure or if user canceled.</returns>
		public bool SaveBlog(Blog blog) {
			return blog.Save();
		}

		///<summary>Saves the blog of the selected blog browser, or else the selected blog.</summary>
		public bool SaveBlog() {
			if (SelectedBlogBrowser != null) {
				return SaveBlog(SelectedBlogBrowser.Blog);
			}
			// With no browser selected, the selected blog is opened first. Nothing is saved if
			// there is no selected blog or it is already open.
			var oBlog = ShowSelectLoadedBlogs();
			if (oBlog == null) return false;
			return SaveBlog(oBlog);
		}

		///<summary>Saves a blog to the given file.</summary>
		/// <returns>True on success, false on failure or if user canceled.</returns>
		public bool SaveBlogAs(Blog blog, string filepath) {
			return blog.SaveAs(filepath);
		}

		///<summary>Saves a blog after clearing its source file, so that a new file is asked for.
		///The previous source file is restored if saving fails.</summary>
		/// <returns>True on success, false on failure or if user canceled.</returns>
		public bool SaveBlogAs(Blog blog) {
			string Filename = blog.SourceFile;
			// Clearing the source file makes Save treat the blog as never saved, so it asks for a
			// file name.
			blog.SourceFile = "";

			bool success = blog.Save();

			// On failure or cancel, the old path is put back so the blog keeps its previous file.
			if(success == false) blog.SourceFile = Filename;
			return success;
		}

		///<summary>Saves the blog of the selected blog browser, or else the selected blog, to the given file.</summary>
		public bool SaveBlogAs(string filepath) {
			if (SelectedBlogBrowser != null) {
				return SaveBlogAs(SelectedBlogBrowser.Blog, filepath);
			}
			var oBlog = ShowSelectLoadedBlogs();
			if (oBlog == null) return false;
			return SaveBlogAs(oBlog, filepath);
		}

		///<summary>Saves the blog of the selected blog browser, or else the selected blog, under a new file.</summary>
		public bool SaveBlogAs() {
			if (SelectedBlogBrowser != null) {
				return SaveBlogAs(SelectedBlogBrowser.Blog);
			}
			var oBlog = ShowSelectLoadedBlogs();
			if (oBlog == null) return false;
			return SaveBlogAs(oBlog);
		}

		///<summary>Creates a new article in the selected blog and opens it for editing.
		///If no blog is available, the user is asked to add one first.</summary>
		public bool StartNewArticle() {

			if (SelectedBlogBrowser != null) {
				var oNewArticle = SelectedBlogBrowser.CreateArticle();
				// The "new" setting is stored as the string form of true and marks the article as
				// freshly created.
				oNewArticle.Settings["new"] = true.ToString();
				OpenArticle(oNewArticle);
				return true;

			} else {
				var oBlog = ShowSelectLoadedBlogs();
				if (oBlog != null) {
					oBlog = OpenBlog(oBlog);
					if (SelectedBlogBrowser != null) {
						if (SelectedBlogBrowser.Blog == oBlog) {
							var oNewArticle = SelectedBlogBrowser.CreateArticle();
							oNewArticle.Settings["new"] = true.ToString();
							OpenArticle(oNewArticle);
							return true;
						} else {
							MessageBox.Show(this, "Error: The blog I tried to select for you is not the blog you selected. " +
								"I need glasses, I think I'm nearsighted. Or am I farsighted?", "Error! Please report!",
								MessageBoxButtons.OK, MessageBoxIcon.Stop);
							return false;
						}
					} else if (SelectedBlog != null) {
						var oNewArticle = SelectedBlog.CreateArticle();
						oNewArticle.Settings["new"] = true.ToString();
						OpenArticle(oNewArticle);
						return true;
					} else {
						// With no blog available, the user may add one. The method then calls
						// itself again to create the article in the newly selected blog.
						if (ShowAddBlogDialog()) {
							if (SelectedBlog != null) {
								return StartNewArticle();
							}
						}
						return false;
					}
				} else {
					// With no blog selected, the user may add one, as above.
					if (SelectedBlog == null && ShowAddBlogDialog() && SelectedBlog != null) {
						return StartNewArticle();
					}
					return false;
				}
			}
		}


		public bool QueryClearBlogs() {
			// With auto-save on, every dirty blog is saved without asking. Otherwise the user
			// chooses which blogs to save.
			if (UserConfig.AutoSaveBlogs) {
				for (int i = 0; i < LoadedBlogs.Count; i++) {
					if (LoadedBlogs[i].Dirty) {
						LoadedBlogs[i].Save();
					}
				}
			} else {
				var arDirtyBlogs = new ArrayList();
				var arDirtyNames = new ArrayList();
				for (int i = 0; i < LoadedBlogs.Count; i++) {
					if (LoadedBlogs[i].Dirty) {
						arDirtyBlogs.Add(LoadedBlogs[i]);
						// Names are added in step with arDirtyBlogs, so an index the dialog
						// returns maps to the same blog in both lists.
						arDirtyNames.Add("Blog: \"" + LoadedBlogs[i].Name + "\"");
					}
				}
				if (arDirtyBlogs.Count > 0) {
					var dlg = new SaveItemsDialog();
					// Cancelling the save dialog returns false and leaves all blogs loaded and
					// every tab open.
					dlg.Value = (string[])arDirtyNames.ToArray(typeof(string));		//must be explicitly typed as an array of string
					if (dlg.ShowDialog() == DialogResult.Cancel || dlg.Cancel) return false;

					for (int i = 0; i < dlg.SelectedIndices.Count; i++) {
						((Blog)arDirtyBlogs[dlg.SelectedIndices[i]]).Save();
					}
				}
			}

			for (int i = 0; i < DocList.TabPages.Count; i++) {
				if (DocList.TabPages[i].Control.GetType() == typeof(BlogBrowser)) {
					var oBlogBrowser = (BlogBrowser)DocList.TabPages[i].Control;
					for (int j = 0; j < LoadedBlogs.Count; j++) {
						if (oBlogBrowser.Blog == LoadedBlogs[j]) {
							CloseDocListPage(i);
							// Closing a page shifts the pages after it down by one, so the same
							// index is looked at again.
							i--;
							break;
						}
					}
				}
			}
			// The loaded list is emptied even for blogs that were dirty but not chosen in the
			// dialog.
			LoadedBlogs.Clear();

			return true;
		}

		public void StartNewBlog() {
			// A new blog is started only after the loaded blogs are cleared; a cancel here stops
			// it.
			if (!QueryClearBlogs()) return;
			ShowNewBlogDialog();
		}


		public bool ShowAddWebSiteDialog() {
			var dlg = new UrlDialog();

			dlg.Text = "Enter the URL of the web site to add.";
			if (dlg.ShowDialog(this) == DialogResult.Cancel) return false;
			if (dlg.Url.Trim() == "http://" || dlg.Url.Trim() == "") return false;

			return AddWebSite(dlg.Url);
		}

		public bool ShowAddRssDialog() {
			var dlg = new UrlDialog();

			dlg.Text = "Enter the URL of the RSS feed to add.";
			if (dlg.ShowDialog(this) == DialogResult.Cancel) return false;
			if (dlg.Url.Trim() == "http://" || dlg.Url.Trim() == "") return false;

			string FeedUrl = dlg.Url;
			Blog oBlog = null;
			try {
				oBlog = OpenRssBlog(FeedUrl, true, true);
			} catch (Exception ex) {
				Log(ex.Message, LogLevel.Info, LogEventSeverity.Error);
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			if (oBlog != null) {
				return true;
			}
			return false;
		}

		public bool ShowAddNewsgroupDialog() {
			var dlg = new UrlDialog();

			// The field starts with the scheme filled in; submitting it unchanged is treated as no
			// input.
			dlg.Url = "news://";
			dlg.Text = "Enter the URL of the newsgroup to add.";
			if (dlg.ShowDialog(this) == DialogResult.Cancel) return false;
			if (dlg.Url.Trim() == "news://" || dlg.Url.Trim() == "") return false;

			string GroupUrl = dlg.Url;
			// This initial value is always replaced or an exception is thrown, because the Uri
			// constructor throws on a malformed string. The catch below reports that error.
			Uri oUri = new Uri("news://news.blogserver.example/blog.discussion");
			try {
				// The news scheme has no host part of its own, so the URL is read as nntp.
				oUri = new Uri(Regex.Replace(GroupUrl, "^news:", "nntp:"));
				string Server = oUri.Host;
				int Port = oUri.Port;
				string Group = oUri.AbsolutePath.Replace("/", "");
				// A host, a positive port and a group name must all be present before the group is
				// opened.
				if (Server != "" && Port > 0 && Group != "") {
					OpenNntpBlog(GroupUrl, true, true);
					return true;
				} else {
					MessageBox.Show(this, "An NNTP URL should look like this:\r\nnews://news.host.com/news.group", "Invalid URL",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			} catch (Exception ex) {
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
		}



		public bool ShowAddBlogDialog() {
			try {
				var dlg = new NewOrOpenBlogDialog();
				// The dialog's choice decides between creating a new blog and opening an existing
				// one. Any exception is shown in a message box and reported as false.
				if (dlg.ShowDialog(this) == DialogResult.Cancel || dlg.Cancel) return false;

				if (dlg.Value == OpenOrNewBlogDialogResult.New) {
					return ShowNewBlogDialog();
				} else {
					return ShowOpenBlogDialog();
				}
			} catch (Exception ex) {
				MessageBox.Show(this, ex.Message);
				return false;
			}
		}

	}
}
