/*
 * Runs the main window's status bar, toolbar sizing and main menu. Each menu handler forwards to
 * form methods or to the selected blog, plop or article. A menu item's description shows as
 * temporary status text until the mouse next moves over the form or one of its main controls. The
 * operation status keeps a five-deep history: setting a new status pushes the old one and
 * reverting pops it. The status bar's tick handler redraws the date, the status caption and the
 * status icon. At startup the menu is loaded from an embedded XML resource, and its check marks
 * are brought in line with the saved view settings by running the same handlers a user click
 * would.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Microsoft.VisualBasic;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.Controls;
using LogLevel = Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel;

using Galvirel.Applications.Util.Menuing;
using Crownwood.Magic.Menus;


namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	public partial class MainForm : Form
	{
		#region Control Events

		/// <summary>
		/// Sends mouse moves from the form and from each of its main areas to one handler, so that
		/// moving over any of them restores the status text a menu hover replaced.
		/// </summary>
		private void AddMouseMoveEventHandlers()
		{
			this.MouseMove += new MouseEventHandler(MainForm_MouseMove);
			this.BlogTitle.MouseMove += new MouseEventHandler(this.MainFormControls_MouseMove);
			this.BlogTitleArea.MouseMove += new MouseEventHandler(this.MainFormControls_MouseMove);
			this.MainToolbar.MouseMove += new MouseEventHandler(this.MainFormControls_MouseMove);
			this.BlogTree.MouseMove += new MouseEventHandler(this.MainFormControls_MouseMove);
			this.ViewTabs.MouseMove += new MouseEventHandler(this.MainFormControls_MouseMove);
			this.txtLog.MouseMove += new MouseEventHandler(this.MainFormControls_MouseMove);
			this.sbStatusBar.MouseMove += new MouseEventHandler(this.MainFormControls_MouseMove);
		}

		/// <summary>
		/// Ignores the coordinates and only restores the status text that a temporary message
		/// replaced.
		/// </summary>
		public void MainFormControls_MouseMove(object sender, int x, int y)
		{
			ResetStatusText();
		}
		public void MainFormControls_MouseMove(object sender, MouseEventArgs e)
		{
			MainFormControls_MouseMove(sender, e.X, e.Y);
		}

		public void MainForm_MouseMove(object sender, MouseEventArgs e)
		{
			MainFormControls_MouseMove(sender, e.X, e.Y);
		}
		#endregion

		#region MainToolbar

		/// <summary>
		/// Copies each button's tooltip into its caption, so every button starts with a caption,
		/// and then sizes the toolbar to match.
		/// </summary>
		private void ConfigToolbar()
		{
			MainToolbar.ImageList = this.Images16;
			for (int n = 0; n < MainToolbar.Buttons.Count; n++)
			{
				MainToolbar.Buttons[n].Text = MainToolbar.Buttons[n].ToolTipText;
			}

			SizeMainToolbar();
		}
		/// <summary>
		/// Derives the toolbar height from the image size, whether any button has a caption, the
		/// divider and the border, and gives the hosting panel the same height. With 16-pixel
		/// images, captions, a divider and a FixedSingle border: the button height is 6 + 16 + 16 =
		/// 38, and the toolbar height is 38 + 2 + 2 = 42.
		/// </summary>
		private void SizeMainToolbar()
		{
			// A hidden toolbar collapses itself and its panel to zero height, so the panel takes
			// up no space.
			if (!MainToolbar.Visible)
			{
				MainToolbar.Height = 0;
				ToolbarPanel.Height = 0;
				return;
			}

			int iButtonHeight = 6 + this.MainToolbar.ImageSize.Height;
			bool bHasCaptions = false;
			// One non-empty caption is enough to add the 16 pixels of caption room to every
			// button.
			for (int i = 0; i < this.MainToolbar.Buttons.Count; i++)
			{
				if (this.MainToolbar.Buttons[i].Text != "")
				{
					bHasCaptions = true;
					break;
				}
			}
			if (bHasCaptions)
			{
				iButtonHeight += 16;
			}

			// The button size is set before the divider and border allowances are added, so those
			// allowances only enlarge the toolbar and panel.
			this.MainToolbar.ButtonSize = new System.Drawing.Size(this.MainToolbar.ButtonSize.Width, iButtonHeight);
			if (this.MainToolbar.Divider) iButtonHeight += 2;
			if (this.MainToolbar.BorderStyle == BorderStyle.FixedSingle) iButtonHeight += 2;
			if (this.MainToolbar.BorderStyle == BorderStyle.Fixed3D) iButtonHeight += 4;

			MainToolbar.Height = iButtonHeight;
			ToolbarPanel.Height = MainToolbar.Height;
		}

		public void MainToolbar_Resize(object sender, EventArgs e)
		{
			if (MainToolbar.Buttons.Count > 1)
			{
				if (MainToolbar.ImageSize.Height == 16 && MainToolbar.Buttons[1].Text == "")
				{
					return;
				}
				else if (MainToolbar.ImageSize.Height == 32 && MainToolbar.Buttons[1].Text != "")
				{
					return;
				}
			}
		}
		#endregion

		#region Statusbar
		/// <summary>
		/// Pops the history only when the current status is still the given one. An operation that
		/// ends can then drop its own status without removing a status that another operation set
		/// in the meantime.
		/// </summary>
		public MainForm.StatusType RevertStatus(MainForm.StatusType fromStatusType)
		{
			if (this.CurrentStatus == fromStatusType) return RevertStatus();
			return CurrentStatus;
		}
		/// <summary>
		/// Pops the status history. The most recent previous status becomes current, each older
		/// entry moves up one place, and the deepest entry becomes Idle. For example, Idle then
		/// SavingBlog leaves current SavingBlog and previous Idle; reverting makes Idle current
		/// again. The progress value is reset to 0.
		/// </summary>
		public MainForm.StatusType RevertStatus()
		{
			stCurrentStatus = stPreviousStatus0;
			stPreviousStatus0 = stPreviousStatus1;
			stPreviousStatus1 = stPreviousStatus2;
			stPreviousStatus2 = stPreviousStatus3;
			stPreviousStatus3 = stPreviousStatus4;
			stPreviousStatus4 = MainForm.StatusType.Idle;
			this.CurrentStatus = this.stCurrentStatus;
			Progress = 0;
			return stCurrentStatus;
		}

		public MainForm.StatusType CurrentStatus
		{
			get
			{
				return this.stCurrentStatus;
			}
			set
			{
				// Setting the same status again neither pushes history nor redraws, so repeated
				// sets do not fill the history with duplicates.
				if (this.stCurrentStatus != value)
				{
					stPreviousStatus4 = stPreviousStatus3;
					stPreviousStatus3 = stPreviousStatus2;
					stPreviousStatus2 = stPreviousStatus1;
					stPreviousStatus1 = stPreviousStatus0;
					stPreviousStatus0 = stCurrentStatus;
					stCurrentStatus = value;
					// Redraws right away, so the new status shows without waiting for the next
					// timer tick.
					StatusbarTicker_Tick(this, new EventArgs());
				}
			}
		}

		public MainForm.StatusType Status
		{
			get
			{
				return CurrentStatus;
			}
			set
			{
				// Assigns through CurrentStatus, so history is kept, and then redraws the status
				// bar once more.
				CurrentStatus = value;
				StatusbarTicker_Tick(null, null);
			}
		}

		/// <summary>
		/// Each read flips the value between 0 and 1 and returns the new value, so two reads in a
		/// row give different answers.
		/// </summary>
		private int StatusIconToggle
		{
			get
			{
				if (iStatusIconToggle == 0)
				{
					iStatusIconToggle = 1;
				}
				else
				{
					iStatusIconToggle = 0;
				}
				return iStatusIconToggle;
			}
		}


		/// <summary>
		/// While a temporary text is showing, returns the saved permanent text rather than what the
		/// panel displays. Setting it drops any saved text, so the new value becomes the permanent
		/// text.
		/// </summary>
		public string StatusText
		{
			get
			{
				if (RealStatusText == "")
				{
					return MainStatusPanel.Text;
				}
				else
				{
					return RealStatusText;
				}
			}
			set
			{
				RealStatusText = "";
				MainStatusPanel.Text = value;
			}
		}
		/// <summary>
		/// Saves the panel's current text only if nothing is saved yet. A chain of temporary
		/// messages therefore still restores the text that was showing before the first one.
		/// </summary>
		public string TempStatusText
		{
			get
			{
				return MainStatusPanel.Text;
			}
			set
			{
				if (RealStatusText == "")
				{
					RealStatusText = MainStatusPanel.Text;
				}
				MainStatusPanel.Text = value;
			}
		}
		/// <summary>
		/// Writes the saved text back through StatusText, which also clears the saved copy, and
		/// does nothing when no temporary text is pending.
		/// </summary>
		public void ResetStatusText()
		{
			if (RealStatusText != "")
			{
				StatusText = RealStatusText;
			}
		}
		/// <summary>
		/// Runs on the status bar timer and after each status change.
		/// </summary>
		private void StatusbarTicker_Tick(object sender, System.EventArgs e)
		{
			string sTime = "";
			sTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
			// The date and time text is written only when it has changed since the last tick.
			if (sTime != DateTimePanel.Text) DateTimePanel.Text = sTime;

			// Turns the enum name into a caption by inserting a space before each character after
			// the first whose upper-case form equals itself. For example, SavingBlog gives Saving
			// Blog. The index skips past the inserted space, so the same capital is not handled
			// twice. Digits also count as such characters and get a space too.
			string strStatus = CurrentStatus.ToString();
			for (int i = 1; i < strStatus.Length; i++)
			{
				if (strStatus.Substring(i, 1).ToUpper() == strStatus.Substring(i, 1))
				{
					strStatus = strStatus.Substring(0, i) + " " + strStatus.Substring(i);
					i = i + 1;
				}
			}

			switch (CurrentStatus)
			{
				case MainForm.StatusType.SavingBlog:
				{
					// Alternates between the icon at the status's own index and the one right
					// after it on each tick, so the saving icon blinks. The toggle flips on every
					// read, so read it only once per tick. The frame's bitmap is released once the
					// icon is made from it.
					using (Bitmap frame = new Bitmap(this.Images16.Images[(int)CurrentStatus + (StatusIconToggle)]))
						this.StatusImagePanel.Icon = Icon.FromHandle(frame.GetHicon());
					break;
				}
				// Alternates between the icon at the status's own index and the one 24 places
				// further on, so the publishing icon animates on each tick.
				case MainForm.StatusType.PublishingBlog:
				{
					using (Bitmap frame = new Bitmap(this.Images16.Images[(int)CurrentStatus + (StatusIconToggle * 24)]))
						this.StatusImagePanel.Icon = Icon.FromHandle(frame.GetHicon());
					break;
				}
				default:
				{
					// For other statuses the icon is rebuilt only when the caption differs from
					// the one shown, that is, when the status has changed since the last redraw.
					if (OperationStatus.Text != strStatus)
					{
						using (Bitmap frame = new Bitmap(this.Images16.Images[(int)CurrentStatus]))
							this.StatusImagePanel.Icon = Icon.FromHandle(frame.GetHicon());
					}
					break;
				}
			}

			if (OperationStatus.Text != strStatus)
			{
				OperationStatus.Text = strStatus;
			}
		}
		#endregion

		#region Configure Menu

		/// <summary>
		/// Builds the main menu from the embedded menu XML and shows each item's description as
		/// temporary status text while it is selected.
		/// </summary>
		private void ConfigMenu()
		{
			XmlDocument xd = (XmlDocument)App.GetEmbeddedResource("Resources/MainMenu.xml");
			MagicMenuLoader.LoadMenu(this, this.Images16, this.MainMenu.MenuCommands, xd.SelectSingleNode("/menu"));
			this.MainMenu.Selected += new CommandHandler(MainMenu_Selected);

			MenuCommand mc;
			mc = MenuCmdByName("View", "AutoPreview");
			// AutoPreview's check mark is set directly. The items below are toggled through their
			// click handlers instead, so their side effects run as well.
			mc.Checked = App.UserViewSettings.AutoPreview;

			mc = MenuCmdByName("View", "Log", "Show Log");
			// Each handler below flips its own state, so it is called only when the check mark
			// differs from the saved setting. Calling it otherwise would invert the setting.
			if (mc.Checked != App.UserViewSettings.DisplayLog) MainMenuViewLogShow_Log_Click(mc, new System.EventArgs());

			mc = MenuCmdByName("View", "Log", "Log To File");
			if (mc.Checked != App.UserViewSettings.LogToFile) MainMenuViewLogLog_To_File_Click(mc, new System.EventArgs());

			mc = MenuCmdByName("View", "Toolbar", "Show Toolbar");
			if (mc.Checked != App.UserViewSettings.DisplayMainToolbar) MainMenuViewToolbarShow_Toolbar_Click(mc, new System.EventArgs());

			mc = MenuCmdByName("View", "Toolbar", "Show Captions");
			if (mc.Checked != App.UserViewSettings.DisplayMainToolbarCaptions) MainMenuViewToolbarShow_Captions_Click(mc, new System.EventArgs());

			mc = MenuCmdByName("View", "Preview Pane");
			if (mc.Checked != App.UserViewSettings.DisplayPreviewPane) MainMenuViewPreview_Pane_Click(mc, new System.EventArgs());

			mc = MenuCmdByName("View", "Status Bar");
			if (mc.Checked != App.UserViewSettings.DisplayStatusBar) MainMenuViewStatus_Bar_Click(mc, new System.EventArgs());

			mc = MenuCmdByName("View", "Title Panel");
			if (mc.Checked != App.UserViewSettings.DisplayTitlePanel) MainMenuViewTitle_Panel_Click(mc, new System.EventArgs());

			mc = MenuCmdByName("View", "Log", "Focus On Log Window");
			if (mc.Checked != App.UserViewSettings.FocusLogWindow) MainMenuViewLogFocus_On_Log_Window_Click(mc, new System.EventArgs());

			// The log level handlers ignore their sender; the item passed is just the last one
			// looked up.
			switch (App.UserViewSettings.LogLevel)
			{
				case LogLevel.NONE:
					MainMenuViewLogLog_LevelNONE_Click(mc, new System.EventArgs());
					break;
				case LogLevel.BASIC:
					MainMenuViewLogLog_LevelBASIC_Click(mc, new System.EventArgs());
					break;
				case LogLevel.DETAILED:
					MainMenuViewLogLog_LevelDETAILED_Click(mc, new System.EventArgs());
					break;
				case LogLevel.DEBUG:
					MainMenuViewLogLog_LevelDEBUG_Click(mc, new System.EventArgs());
					break;
			}

			mc = MenuCmdByName("View", "Toolbar", "Icon Size", "Small");
			// The return after applying the small size skips the large check. If the saved size
			// matches an item that is already checked, nothing changes.
			if (App.UserViewSettings.MainToolbarIconSize == IconSize.Small && mc.Checked == false)
			{
				MainMenuViewToolbarIcon_SizeSmall_Click(mc, new System.EventArgs());
				return;
			}
			mc = MenuCmdByName("View", "Toolbar", "Icon Size", "Large");
			if (App.UserViewSettings.MainToolbarIconSize == IconSize.Large && mc.Checked == false)
			{
				MainMenuViewToolbarIcon_SizeLarge_Click(mc, new System.EventArgs());
			}

		}
		#endregion

		#region MainMenuFile Events

		public void MainMenuFileExit_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Shows the selected command's description until the next mouse move restores the earlier
		/// text.
		/// </summary>
		private void MainMenu_Selected(MenuCommand menuCommand)
		{
			TempStatusText = menuCommand.Description;
		}

		public void MainMenuFileNew_Blog_Click(object sender, EventArgs e)
		{
			StartNewBlog();
		}
		public void MainMenuFileNew_Blog_Article_Click(object sender, EventArgs e)
		{
			StartNewArticle();
		}
		public void MainMenuFileOpen_Blog_Click(object sender, EventArgs e)
		{
			this.ShowOpenBlogDialog();
		}
		public void MainMenuFileAdd_New_Blog_Click(object sender, EventArgs e)
		{
			this.ShowNewBlogDialog();
		}
		public void MainMenuFileAdd_Blog_Click(object sender, EventArgs e)
		{
			this.ShowAddBlogDialog();
		}

		public void MainMenuFileImportBlog_Articles_Click(object sender, EventArgs e)
		{
			ShowImportBlogArticlesDialog();
		}
		public void MainMenuFileImportPlop_Click(object sender, EventArgs e)
		{
			ShowImportPlopDialog();
		}
		public void MainMenuFileExportRSS_20_Document_Click(object sender, EventArgs e)
		{
			ShowExportRSSDialog();
		}

		public void MainMenuFileClose_Click(object sender, EventArgs e)
		{
			if (DocList.SelectedTab != null)
				CloseDocListPage(DocList.SelectedTab);
		}
		/// <summary>
		/// Selects each tab and runs the close handler on it, going from the last tab to the first
		/// so that removing a page does not shift the indexes still to be visited.
		/// </summary>
		public void MainMenuFileClose_All_Click(object sender, EventArgs e)
		{
			for (int i = DocList.TabPages.Count - 1; i >= 0; i--)
			{
				DocList.SelectedTab = DocList.TabPages[i];
				DocList_ClosePressed(DocList, new EventArgs());
			}
		}
		public void MainMenuFileSave_Blog_Click(object sender, EventArgs e)
		{
			SaveBlog();
		}
		public void MainMenuFileSave_Blog_As_Click(object sender, EventArgs e)
		{
			SaveBlogAs();
		}

		/// <summary>
		/// Saves the selected article under a new name: the Article filter writes its XML node as a
		/// standalone document, and the HTML filter writes the page produced by
		/// GenerateArticleHtml. Cancelling does nothing, and an error from either branch is shown
		/// in a message box.
		/// </summary>
		public void MainMenuFileSave_Article_copy_As__Click(object sender, EventArgs e)
		{
			Article article = SelectedArticle;
			if (article != null)
			{
				SaveFileDialog dlgFile = new SaveFileDialog();
				dlgFile.Title = "Save article copy";
				dlgFile.FileName = article.Title + ".ba";
				dlgFile.Filter = "Article files (*.ba)|*.ba|HTML files (*.htm,*.html)|*.htm,*.html";

				if (dlgFile.ShowDialog() != DialogResult.Cancel)
				{
					try
					{
						switch (dlgFile.FilterIndex)
						{
							case 1:
							{
								XmlDocument xd = new XmlDocument();
								xd.LoadXml(article.ArticleNode.OuterXml);
								xd.Save(dlgFile.FileName);
								break;
							}
							case 2:
							{
								string html = BlogObjects.Util.GenerateArticleHtml(article);
								// The writer is closed in the finally block, so the file handle is
								// released even when the write fails.
								StreamWriter sw = System.IO.File.CreateText(dlgFile.FileName);
								try
								{
									sw.Write(html);
								}
								finally
								{
									sw.Close();
								}
								break;
							}
						}
					}
					catch (Exception exc)
					{
						MessageBox.Show(this, exc.Message, "Error while saving file", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}

		/// <summary>
		/// Saves every loaded blog in list order; an exception from one blog stops the blogs after
		/// it from being saved.
		/// </summary>
		public void MainMenuFileSave_All_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < LoadedBlogs.Count; i++)
			{
				LoadedBlogs[i].Save();
			}
		}
		#endregion

		#region MainMenuEdit Events

		public void MainMenuEditFind_Click(object sender, EventArgs e)
		{
			if (SelectedBlogBrowser != null) SelectedBlogBrowser.ShowFind();
		}
		public void MainMenuEditReplace_Click(object sender, EventArgs e)
		{
			MessageBox.Show("TODO: MainMenuEditReplace");
		}
		#endregion

		#region MainMenuView Events

		public void MainMenuViewToolbarShow_Toolbar_Click(object sender, EventArgs e)
		{
			ToggleShowToolbar();
		}
		public void MainMenuViewToolbarShow_Captions_Click(object sender, EventArgs e)
		{
			ToggleToolbarCaptions();
		}
		public void MainMenuViewToolbarIcon_SizeSmall_Click(object sender, EventArgs e)
		{
			SetMainToolbarIconSize(false);
		}
		public void MainMenuViewToolbarIcon_SizeLarge_Click(object sender, EventArgs e)
		{
			SetMainToolbarIconSize(true);
		}
		public void MainMenuViewStatus_Bar_Click(object sender, EventArgs e)
		{
			ToggleStatusBarVisibility();
		}
		public void MainMenuViewRefresh_Lists_Click(object sender, EventArgs e)
		{
			Control ctlTemp;
			// Only pages whose control is exactly a BlogBrowser are refreshed; the type test does
			// not match subclasses.
			foreach (Crownwood.Magic.Controls.TabPage page in DocList.TabPages)
			{
				ctlTemp = page.Control;
				if (ctlTemp.GetType() == typeof(BlogBrowser))
				{
					((BlogBrowser)ctlTemp).ResetArticleList();
				}
			}
		}
		public void MainMenuViewRefresh_Current_Browser_Click(object sender, EventArgs e)
		{
			MessageBox.Show("TODO: MainMenuViewRefresh_Current_Browser");
		}
		public void MainMenuViewNew_Web_Browser_Click(object sender, EventArgs e)
		{
			OpenBrowser();
		}
		public void MainMenuViewNew_External_Web_Browser_Click(object sender, EventArgs e)
		{
			App.OpenExternalBrowser("http://www.product-site.example/?inApp=true&version="+BlogObjects.Util.UrlEncode(Application.ProductVersion));
		}
		public void MainMenuViewTitle_Panel_Click(object sender, EventArgs e)
		{
			ToggleTitlePanelVisibility();
		}
		public void MainMenuViewAutoPreview_Click(object sender, EventArgs e)
		{
			ToggleAutoPreview();
		}
		public void MainMenuViewPreview_Pane_Click(object sender, EventArgs e)
		{
			TogglePreviewPane();
		}
		public void MainMenuViewHighlight_Hover_Click(object sender, EventArgs e)
		{
			ToggleHoverRows();
		}

		/// <summary>
		/// Does nothing while bMenuToggle is set, so the log view is toggled only when that flag is
		/// clear.
		/// </summary>
		public void MainMenuViewLogShow_Log_Click(object sender, EventArgs e)
		{
			if (!bMenuToggle) ToggleLogView();
		}
		/// <summary>
		/// Flips the check mark and stores the new state in the view settings. When called from
		/// ConfigMenu, because the mark differed from the setting, the flip makes them agree again.
		/// </summary>
		public void MainMenuViewLogLog_To_File_Click(object sender, EventArgs e)
		{
			MenuCommand mc;
			mc = MenuCmdByName("View", "Log", "Log To File");
			mc.Checked = !mc.Checked;
			App.UserViewSettings.LogToFile = mc.Checked;
		}
		public void MainMenuViewLogFocus_On_Log_Window_Click(object sender, EventArgs e)
		{
			MenuCommand mc;
			mc = MenuCmdByName("View", "Log", "Focus On Log Window");
			mc.Checked = !mc.Checked;
			App.UserViewSettings.FocusLogWindow = mc.Checked;
		}
		public void MainMenuViewLogLog_LevelNONE_Click(object sender, EventArgs e)
		{
			this.LogLevel = LogLevel.NONE;
		}
		public void MainMenuViewLogLog_LevelBASIC_Click(object sender, EventArgs e)
		{
			this.LogLevel = LogLevel.BASIC;
		}
		public void MainMenuViewLogLog_LevelDETAILED_Click(object sender, EventArgs e)
		{
			this.LogLevel = LogLevel.DETAILED;
		}
		public void MainMenuViewLogLog_LevelDEBUG_Click(object sender, EventArgs e)
		{
			this.LogLevel = LogLevel.DEBUG;
		}
		#endregion

		#region MainMenuBlog Events

		public void MainMenuBlogNew_Blog_Click(object sender, EventArgs e)
		{
			this.ShowNewBlogDialog();
		}
		/// <summary>
		/// Behaves the same as the explicit new-and-updated publish command.
		/// </summary>
		public void MainMenuBlogPublish_New__Updated_default_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null)
				PublishBlog(blog, Plop.PublishMode.NewAndUpdated);
		}

		public void MainMenuBlogPublishAll_articles_update_all_posts_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null)
			{
				PublishBlog(blog, Plop.PublishMode.Full);
			}
		}
		public void MainMenuBlogPublishNew_and_updated_articles_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null)
			{
				PublishBlog(blog, Plop.PublishMode.NewAndUpdated);
			}
		}
		public void MainMenuBlogPublishNew_articles_only_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null)
			{
				PublishBlog(blog, Plop.PublishMode.NewOnly);
			}
		}
		public void MainMenuBlogPublishRemotely_no_article_updates_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null)
			{
				PublishBlog(blog, Plop.PublishMode.Remote);
			}
		}
		public void MainMenuBlogNew_Plop_Publishing_Mechanism_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null)
			{
				ShowNewPlopDialog(blog);
			}
		}

		public void MainMenuBlogImport_Recent_Articles_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if(blog != null && blog.DefaultPlop != null)
			{
				ImportRecentArticles(blog.DefaultPlop);
			}
		}
		public void MainMenuBlogImport_All_Articles_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null && blog.DefaultPlop != null)
			{
				blog.DefaultPlop.ImportAllPosts();
				this.ResetArticleLists(blog);
			}
		}
		public void MainMenuBlogImport_Templates_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null && blog.DefaultPlop != null)
			{
				ImportRemoteTemplates(blog.DefaultPlop);
			}
		}

		/// <summary>
		/// Pulls the plop's remote templates while the status handlers report start, progress and
		/// end of the import.
		/// </summary>
		public void ImportRemoteTemplates(Plop plop)
		{
			// The handlers are attached only for the length of the call and detached afterwards,
			// also when the import throws, so repeated imports do not stack duplicate handlers.
			DescribedEventHandler deh = new DescribedEventHandler(Plop_ImportStarted);
			plop.ImportStarted += deh;
			StatusUpdateEventHandler suh = new StatusUpdateEventHandler(Plop_ImportProgress);
			plop.ImportProgress += suh;
			DescribedEventHandler deh2 = new DescribedEventHandler(Plop_ImportStopped);
			plop.ImportStopped += deh2;
			try
			{
				plop.ImportRemoteTemplates();
			}
			finally
			{
				plop.ImportStarted -= deh;
				plop.ImportProgress -= suh;
				plop.ImportStopped -= deh2;
			}
		}

		/// <summary>
		/// Toggles whether the selected blog is published and mirrors the new value in the menu
		/// check mark.
		/// </summary>
		public void MainMenuBlogEnabled_Click(object sender, EventArgs e)
		{
			if (SelectedBlog != null)
			{
				MenuCommand mc;
				mc = MenuCmdByName("Blog", "Enabled");
				Blog b = SelectedBlog;
				if (b != null)
				{
					b.PublishEnabled = !b.PublishEnabled;
					mc.Checked = b.PublishEnabled;
				}
			}
		}
		public void MainMenuBlogDescription_Click(object sender, EventArgs e)
		{
			if (SelectedBlog != null) ShowBlogDescriptionDialog(SelectedBlog);
		}

		public void MainMenuBlogClose_Open_Articles_Click(object sender, EventArgs e)
		{
			Blog blog = SelectedBlog;
			if (blog != null)
			{
				// Walks the editor windows from the end, since closing one may remove it from the
				// collection. Windows with no article are skipped.
				for (int i = App.EditorWindows.Count - 1; i >= 0; i--)
				{
					if (App.EditorWindows[i].Article != null && App.EditorWindows[i].Article.OwnerBlog == blog)
					{
						App.EditorWindows[i].Close();
					}
				}
			}
		}
		public void MainMenuBlogRemove_Click(object sender, EventArgs e)
		{
			if (SelectedBlog != null) QueryRemoveBlog(SelectedBlog);
		}
		/// <summary>
		/// Opens the blog's own address if it has one, otherwise its default plop's address, and
		/// otherwise an empty browser.
		/// </summary>
		public void MainMenuBlogView_In_Browser_Click(object sender, EventArgs e)
		{
			if (SelectedBlog != null)
			{
				if (SelectedBlog.Url != "")
				{
					OpenBrowser(SelectedBlog.Url);
				}
				else
				{
					if (SelectedBlog.DefaultPlop != null)
					{
						OpenBrowser(SelectedBlog.DefaultPlop.Url);
					}
					else
					{
						OpenBrowser();
					}
				}
			}
		}
		/// <summary>
		/// Uses the same fallback order as the in-app browser command, but opens the system's
		/// external browser.
		/// </summary>
		public void MainMenuBlogView_In_External_Browser_Click(object sender, EventArgs e)
		{
			if (SelectedBlog != null)
			{
				if (SelectedBlog.Url != "")
				{
					App.OpenExternalBrowser(SelectedBlog.Url);
				}
				else
				{
					if (SelectedBlog.DefaultPlop != null)
					{
						App.OpenExternalBrowser(SelectedBlog.DefaultPlop.Url);
					}
					else
					{
						App.OpenExternalBrowser();
					}
				}
			}
		}
		public void MainMenuBlogReload_Click(object sender, EventArgs e)
		{
			if (SelectedBlogBrowser != null)
				SelectedBlogBrowser.ResetArticleList();
		}
		#endregion

		#region MainMenuPlop Events
		public void MainMenuPlopNew_Plop_Click(object sender, EventArgs e)
		{
			ShowNewPlopDialog(SelectedBlog);
		}

		public void MainMenuPlopPublish_New__Updated_default_Click(object sender, EventArgs e)
		{
			this.MainMenuPlopPublishNew_and_updated_articles_Click(sender, e);
		}

		public void MainMenuPlopPublishNew_and_updated_articles_Click(object sender, EventArgs e)
		{
			Plop plop = SelectedPlop;
			if (plop != null)
			{
				this.PublishBlog(plop, Plop.PublishMode.NewAndUpdated);
			}
		}
		public void MainMenuPlopPublishAll_articles_update_all_Click(object sender, EventArgs e)
		{
			Plop plop = SelectedPlop;
			if (plop != null)
			{
				this.PublishBlog(plop, Plop.PublishMode.Full);
			}
		}
		public void MainMenuPlopPublishNew_articles_only_Click(object sender, EventArgs e)
		{
			Plop plop = SelectedPlop;
			if (plop != null)
			{
				this.PublishBlog(plop, Plop.PublishMode.NewOnly);
			}
		}
		public void MainMenuPlopPublishRemotely_no_article_updates_Click(object sender, EventArgs e)
		{
			Plop plop = SelectedPlop;
			if (plop != null)
			{
				this.PublishBlog(plop, Plop.PublishMode.Remote);
			}
		}
		/// <summary>
		/// Makes the selected plop the default of the blog that owns it.
		/// </summary>
		public void MainMenuPlopPrimary_Click(object sender, EventArgs e)
		{
			Plop plop = SelectedPlop;
			if (plop != null)
			{
				plop.OwnerBlog.DefaultPlop = plop;
			}
		}

		/// <summary>
		/// Imports nothing unless the plop's support list marks ImportRecentPosts as available. The
		/// article lists are refreshed only after the import returns normally, while the status
		/// handlers are detached in either case.
		/// </summary>
		public void ImportRecentArticles(Plop plop)
		{
			if (plop == null) return;
			if (plop.SupportList["ImportRecentPosts"] == true)
			{
				DescribedEventHandler deh = new DescribedEventHandler(Plop_ImportStarted);
				plop.ImportStarted += deh;
				StatusUpdateEventHandler suh = new StatusUpdateEventHandler(Plop_ImportProgress);
				plop.ImportProgress += suh;
				DescribedEventHandler deh2 = new DescribedEventHandler(Plop_ImportStopped);
				plop.ImportStopped += deh2;
				try
				{
					plop.ImportRecentPosts(plop.MaxRecentPosts);
					this.ResetArticleLists(plop.OwnerBlog);
				}
				finally
				{
					plop.ImportStarted -= deh;
					plop.ImportProgress -= suh;
					plop.ImportStopped -= deh2;
				}
			}
		}
		/// <summary>
		/// Prefers the plop selected in the tree and falls back to the selected blog's default
		/// plop.
		/// </summary>
		public void MainMenuPlopImport_Recent_Articles_Click(object sender, EventArgs e)
		{
			Plop plop = null;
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
				ImportRecentArticles(plop);
			}
		}

		#endregion
	}
}
