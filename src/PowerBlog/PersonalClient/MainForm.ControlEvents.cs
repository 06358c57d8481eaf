/*
 * Handles the main window's control events: toolbar commands, the four collapsible description
 * panels, the output and log tabs, the document tabs and the tree views. Most handlers read or
 * update the shared SelectedControl, which tracks the active tab or the focused tree; the Browse
 * toolbar command then uses it to pick a URL. The document tab list (DocList) is the other shared
 * state: closing pages, removing blogs and shutting down the form all go through it, and OpenBlogs
 * is rebuilt from it. Plop configuration attaches editor-request handlers only around the
 * configuration call. Closing the form saves settings, asks whether the blogs may be cleared, and
 * only then records window placement and closes every tab.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.Controls;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using mshtml;
using Microsoft.VisualBasic;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// The form for PowerBlog's main user interface.
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Dispatches on the clicked button's Tag text. A tag that matches no case does nothing,
		/// and a button whose Tag is null throws at ToString before the switch is reached.
		/// </summary>
		private void MainToolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			string sButtonTag = e.Button.Tag.ToString();

			switch (sButtonTag)
			{
				case "NewArticle":
					StartNewArticle();
					break;
				case "AddBlog":
					this.ShowAddBlogDialog();
					break;
				case "OpenBlog":
					this.ShowOpenBlogDialog();
					break;
				// Save and Publish act only on SelectedBlog, and do nothing when no blog is
				// selected.
				case "SaveBlog":
					if (this.SelectedBlog != null)
						this.SelectedBlog.Save();
					break;
				case "AddPlop":
					this.ShowNewPlopDialog(this.SelectedBlog);
					break;
				case "Publish":
					if (this.SelectedBlog != null)
						this.PublishBlog(this.SelectedBlog, Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop.PublishMode.Update);
					break;
				case "Down":
					NavDown();
					break;
				case "Up":
					NavUp();
					break;
				// Browse takes the first source available, in a fixed order: the selected article,
				// then the selected plop, then the focused control (a blog browser, a blog tree
				// node, a web site node or any RSS node). Blank or whitespace-only URLs are
				// skipped, so no browser is opened for them.
				case "Browse":
					if (this.SelectedArticle != null)
					{
						if (this.SelectedArticle.Url.Trim() != "")
							OpenBrowser(this.SelectedArticle.Url);
					}
					else if (this.SelectedPlop != null)
					{
						if (this.SelectedPlop.Url.Trim() != "")
							OpenBrowser(this.SelectedPlop.Url);
					}
					else if (this.SelectedControl != null)
					{
						// The exact type is compared with GetType, so a subclass of BlogBrowser or
						// BlogTreeView falls through to the later branches.
						if (this.SelectedControl.GetType() == typeof(BlogBrowser))
						{
							string sUrl = ((BlogBrowser)SelectedControl).Blog.Url;
							if (sUrl.Trim() != "")
								OpenBrowser(sUrl);
						}
						else if (this.SelectedControl.GetType() == typeof(BlogTreeView))
						{
							// BlogFromNode can return null for a node that gives no blog, hence
							// the null check before Url is read.
							Galvirel.Applications.PowerBlog.BlogObjects.Blog blog = ((BlogTreeView)SelectedControl).BlogFromNode(((BlogTreeView)SelectedControl).SelectedNode);
							if (blog != null)
								if (blog.Url.Trim() != "")
									OpenBrowser(blog.Url);
						}
						else if (this.SelectedControl == this.WebTree)
						{
							// IsWebSiteNode rules out folder nodes, whose Tag holds the folder
							// name plus "_FOLDER" instead of a URL.
							if (IsWebSiteNode(((TreeView)SelectedControl).SelectedNode))
								OpenBrowser(((TreeView)SelectedControl).SelectedNode.Tag.ToString());
						}
						else if (this.SelectedControl == this.RssTree)
						{
							// Any selected RSS node counts here, and its Tag text is passed on as
							// the address.
							if (((TreeView)SelectedControl).SelectedNode != null)
								OpenBrowser(((TreeView)SelectedControl).SelectedNode.Tag.ToString());
						}
					}
					break;
				case "Synchronize":
					// Synchronize prefers the blog of the active document tab and falls back to
					// the selected blog, also when no tab is open.
					System.Windows.Forms.Control ctl = this.SelectedTabControl;
					if (ctl != null && ctl.GetType() == typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser))
					{
						Galvirel.Applications.PowerBlog.Controls.BlogBrowser bb = ((Galvirel.Applications.PowerBlog.Controls.BlogBrowser)ctl);
						this.SynchronizeBlog(bb.Blog);
					}
					else
					{
						if (this.SelectedBlog != null)
							this.SynchronizeBlog(this.SelectedBlog);
					}
					break;
				case "Refresh":
					// Refresh acts only on the active document tab and leaves the switch at once
					// when there is none. A blog browser reloads its article list. A web browser
					// re-requests its page through Refresh2, whose COM signature takes its
					// argument by reference, so a null object variable is passed.
					System.Windows.Forms.Control ctl2 = this.SelectedTabControl;
					if (ctl2 == null)
					{
						break;
					}
					if (ctl2.GetType() == typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser))
					{
						Galvirel.Applications.PowerBlog.Controls.BlogBrowser bb = ((Galvirel.Applications.PowerBlog.Controls.BlogBrowser)ctl2);
						bb.ResetArticleList();
					}
					else if (ctl2.GetType() == typeof(Galvirel.Applications.PowerBlog.Controls.WebBrowser))
					{
						Galvirel.Applications.PowerBlog.Controls.WebBrowser wb = (Galvirel.Applications.PowerBlog.Controls.WebBrowser)ctl2;
						object oNull = null;
						wb.Browser.Refresh2(ref oNull);
					}
					break;
				// Delete needs a selected blog browser. Confirmation and deletion are left to
				// QueryDeleteSelectedArticle.
				case "Delete":
					if (this.SelectedBlogBrowser != null)
					{
						QueryDeleteSelectedArticle();
					}
					break;
			}
		}

		/// <summary>
		/// The first button's image index doubles as the shared state of all four panels. At 51 the
		/// panels are tall, so a click shrinks each one to just below its button and sets the
		/// images to 48; otherwise all four go back to 64 pixels with image 51. Example: a button
		/// with Top 4 and Height 16 gives a collapsed panel height of 4 + 16 + 2 = 22.
		/// </summary>
		private void cmdHideViewDesc_Click(object sender, System.EventArgs e)
		{
			if (cmdHideViewDesc.ImageIndex == 51)
			{
                cmdHideViewDesc.ImageIndex = 48;
                cmdHideViewDesc2.ImageIndex = 48;
                cmdHideViewDesc3.ImageIndex = 48;
                cmdHideViewDesc4.ImageIndex = 48;

				this.ViewDescPanel.Height = this.cmdHideViewDesc.Top + this.cmdHideViewDesc.Height + 2;
				this.ViewDescPanel2.Height = this.cmdHideViewDesc2.Top + this.cmdHideViewDesc2.Height + 2;
				this.ViewDescPanel3.Height = this.cmdHideViewDesc3.Top + this.cmdHideViewDesc3.Height + 2;
				this.ViewDescPanel4.Height = this.cmdHideViewDesc4.Top + this.cmdHideViewDesc4.Height + 2;
			}
			else
			{
                cmdHideViewDesc.ImageIndex = 51;
                cmdHideViewDesc2.ImageIndex = 51;
                cmdHideViewDesc3.ImageIndex = 51;
                cmdHideViewDesc4.ImageIndex = 51;

				this.ViewDescPanel.Height = 64;
				this.ViewDescPanel2.Height = 64;
				this.ViewDescPanel3.Height = 64;
				this.ViewDescPanel4.Height = 64;
			}
			this.lblViewDesc.Select();
		}

		/// <summary>
		/// Only the first panel's width drives the layout. Every button takes its right-aligned
		/// Left (4 px margin), and every label takes its label width. Example: a panel 200 wide and
		/// a button 20 wide give Left = 176. The other panels line up only while they are as wide
		/// as the first.
		/// </summary>
		private void ViewDescPanel_Resize(object sender, System.EventArgs e)
		{
			cmdHideViewDesc.Left = ViewDescPanel.Width - cmdHideViewDesc.Width - 4;
			cmdHideViewDesc2.Left = cmdHideViewDesc.Left;
			cmdHideViewDesc3.Left = cmdHideViewDesc.Left;
			cmdHideViewDesc4.Left = cmdHideViewDesc.Left;

			lblViewDesc.Width = ViewDescPanel.Width - lblViewDesc.Left;
			lblViewDesc2.Width = lblViewDesc.Width;
			lblViewDesc3.Width = lblViewDesc.Width;
			lblViewDesc4.Width = lblViewDesc.Width;
		}

		/// <summary>
		/// Closing the log tab also unchecks View &gt; Log &gt; Show Log and stores DisplayLog =
		/// false, so the menu and the saved setting stay in step with the tab. MenuCmdByName
		/// returns null when that path does not resolve, and setting Checked would then throw.
		/// </summary>
		public void CloseOutputTab(Crownwood.Magic.Controls.TabPage tab)
		{
			if (tab.Name == "LogTab")
			{
				// mark the log menu item unchecked.
				this.MenuCmdByName("View", "Log", "Show Log").Checked = false;
				App.UserViewSettings.DisplayLog = false;
			}
			// Removal comes first so that the visibility check below sees the new page count.
			this.OutputTabs.TabPages.Remove(tab);
			CheckOutputTabsVisibility();
		}
		private void OutputTabs_ClosePressed(object sender, System.EventArgs e)
		{
			this.CloseOutputTab(OutputTabs.SelectedTab);
		}
		/// <summary>
		/// Shows the output tab strip and its splitter exactly while at least one output tab
		/// remains.
		/// </summary>
		private void CheckOutputTabsVisibility()
		{
			if (OutputTabs.TabPages.Count == 0)
			{
				// hide the whole thing
				OutputTabs.Visible = false;
				LogSplitter.Visible = false;
			}
			else
			{
				OutputTabs.Visible = true;
				LogSplitter.Visible = true;
			}
		}

		/// <summary>
		/// On a right-click, the first context menu item is enabled only while some log text is
		/// selected.
		/// </summary>
		private void txtLog_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// handle right-clicks
				LogContextMenu.MenuItems[0].Enabled = txtLog.SelectionLength > 0;
			}
		}
		/// <summary>
		/// Forces the log back to 8.25 pt Courier New whenever its style changes. Setting Font can
		/// bring this handler back in, and the flag makes that nested call do nothing, which
		/// prevents a loop.
		/// </summary>
		private void txtLog_StyleChanged(object sender, System.EventArgs e)
		{
			if (!bLogFontResetting)
			{
				bLogFontResetting = true;
				txtLog.Font = new System.Drawing.Font("Courier New", 8.25F);
				bLogFontResetting = false;
			}
		}


		/// <summary>
		/// Keeps SelectedControl, the title text and icon, and CurrentStatus in step with the
		/// active document tab. For a blog, the icon is the default plop's 16-pixel icon, or image
		/// 14 when the blog has no default plop. The status is BrowsingArticles in article view and
		/// EditingPlop in any other view. Other control types update only SelectedControl, and with
		/// no tab selected nothing changes.
		/// </summary>
		private void DocList_SelectionChanged(object sender, System.EventArgs e)
		{
			if (this.DocList.SelectedTab != null)
			{
				this.SelectedControl = this.DocList.SelectedTab.Control;

				if (this.SelectedControl != null)
				{
					if (this.SelectedControl.GetType() == typeof(BlogBrowser))
					{
						// blog
						this.BlogTitle.Text = ((Galvirel.Applications.PowerBlog.Controls.BlogBrowser)SelectedControl).Blog.Name;
						// title pic is the default plop icon.. or the question!
						if (((BlogBrowser)SelectedControl).Blog.DefaultPlop != null)
							this.BlogTitlePic.Image = ((BlogBrowser)SelectedControl).Blog.DefaultPlop.Icon16.ToBitmap();
						else
							this.BlogTitlePic.Image = this.Images16.Images[14];

						if (((BlogBrowser)SelectedControl).CurrentView == BlogBrowser.BlogBrowserView.Article)
							this.CurrentStatus = StatusType.BrowsingArticles;
						else
							this.CurrentStatus = StatusType.EditingPlop;
						return;
					}
					if (this.SelectedControl.GetType() == typeof(Galvirel.Applications.PowerBlog.Controls.WebBrowser))
					{
						this.BlogTitlePic.Image = this.Images16.Images[IMG_WEB];
						this.BlogTitle.Text = ((Galvirel.Applications.PowerBlog.Controls.WebBrowser)SelectedControl).Title;
						this.CurrentStatus = StatusType.BrowsingWeb;
						return;
					}
				}
			}
		}

		/// <summary>
		/// After each completed navigation, the IETool control's document is stored in
		/// Util.SharedHtmlDocument; the cast throws if that document is not an HTMLDocument.
		/// </summary>
		private void IETool_NavigateComplete(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
		{
			Galvirel.Applications.PowerBlog.BlogObjects.Util.SharedHtmlDocument = (HTMLDocument)IETool.Document;
		}

		/// <summary>
		/// Runs once the close has gone ahead. Any remaining document tabs are removed from last to
		/// first, so the indexes still to be visited stay valid as the list shrinks.
		/// </summary>
		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			int inxTabLast = this.DocList.TabPages.Count - 1;
			for (int i = inxTabLast; i >= 0; i--)
			{
				this.DocList.TabPages.RemoveAt(i);
			}
			// remove all tabpages (and thereby BlogBrowsers) so that I can close down
		}

		/// <summary>
		/// The order is: save user defaults, ask whether the loaded blogs may be cleared (a false
		/// answer cancels), then, only if the close is still allowed, record the window placement
		/// and close every tab. The e.Cancel test also honours a cancel set by an earlier handler.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
				// User defaults are saved before the clear-blogs prompt, so they are written even
				// when the user then cancels the close. A form closed before it finished loading
				// (an accepted update) has not read them yet and leaves them as they are.
				if (this.Initialized) this.SaveUserDefaults();
				if (this.QueryClearBlogs() == false)
				{
					e.Cancel = true;
				}

				if (e.Cancel == false)
				{
					// Bounds are stored only in the Normal state. A maximized window records just
					// the flag, so the bounds saved earlier are kept, and a minimized window
					// changes nothing.
					if (this.WindowState == FormWindowState.Maximized)
					{
						ViewSettings.MainForm_Maximize = true;
					}
					else if (this.WindowState == FormWindowState.Normal)
					{
						ViewSettings.MainForm_Maximize = false;

						ViewSettings.MainForm_Left = this.Left;
						ViewSettings.MainForm_Top = this.Top;
						ViewSettings.MainForm_Width = this.Width;
						ViewSettings.MainForm_Height = this.Height;
					}

					// Each tab is selected and pending messages are processed with DoEvents before
					// it is removed, so that selection handlers such as DocList_SelectionChanged
					// run for that page first. DoEvents also lets other queued input run partway
					// through the loop.
					int inxTabLast = this.DocList.TabPages.Count - 1;
					for (int i = inxTabLast; i >= 0; i--)
					{
						this.DocList.SelectedTab = this.DocList.TabPages[i];
						System.Windows.Forms.Application.DoEvents();
						this.DocList.TabPages.Remove(DocList.SelectedTab);
					}
				}
		}

        /// <summary>
        /// Clears SelectedControl when the closing tab holds it; CloseDocListPage repeats the same
        /// check for callers that do not come through here.
        /// </summary>
        private void DocList_ClosePressed(object sender, System.EventArgs e)
        {
            if (DocList.SelectedTab != null)
            {
                if (DocList.SelectedTab.Control == SelectedControl)  // clear it
                    SelectedControl = null;
                this.CloseDocListPage(DocList.SelectedTab);
            }
        }

        /// <summary>
        /// Resolves the page by its position in DocList and closes it like any other page.
        /// </summary>
        public void CloseDocListPage(int pageIndex)
        {
            CloseDocListPage(DocList.TabPages[pageIndex]);
        }
        /// <summary>
        /// The control is read before the page is removed, so it can still be compared with the
        /// selection and tested for type afterwards. When the last page closes, the status that
        /// matches that page's kind is reverted: BrowsingArticles for a blog, BrowsingWeb for a web
        /// page.
        /// </summary>
        public void CloseDocListPage(Crownwood.Magic.Controls.TabPage tb)
        {
            System.Windows.Forms.Control ctl = tb.Control;

            DocList.TabPages.Remove(tb);
            CheckDocListVisibility();
            // A closed page's control must not stay the selected one (Blog > Remove, File > Close).
            if (ctl == ctrlSelectedControl)
                SelectedControl = null;

            if (DocList.TabPages.Count == 0)
            {

                if (ctl.GetType() == typeof(BlogBrowser))
                    this.RevertStatus(StatusType.BrowsingArticles);

                if (ctl.GetType() == typeof(Galvirel.Applications.PowerBlog.Controls.WebBrowser))
                    this.RevertStatus(StatusType.BrowsingWeb);

            }
        }


		/// <summary>
		/// Line endings are normalized by stripping every \r and then turning each \n into \r\n, so
		/// "a\r\nb" and "a\nb" both copy as "a\r\nb". Without the strip, an existing pair would
		/// become \r\r\n. Passing true keeps the data on the clipboard after the application exits.
		/// </summary>
		private void LogMenuCopyAll_Click(object sender, System.EventArgs e)
		{
            Clipboard.SetDataObject(txtLog.Text.Replace("\r", "").Replace("\n", "\r\n"), true); // have to datastrip first, b'or else you get a CrLfCrLf instead of CrLf!
		}
		/// <summary>
		/// Same normalization as Copy All, applied to the selected text only.
		/// </summary>
		private void LogMenuCopy_Click(object sender, System.EventArgs e)
		{
            Clipboard.SetDataObject(txtLog.SelectedText.Replace("\r", "").Replace("\n", "\r\n"), true);
		}
		private void LogMenuClear_Click(object sender, System.EventArgs e)
		{
			txtLog.Clear();
		}

		/// <summary>
		/// Each of the four description panels has its own Add button, which opens the add dialog
		/// for that panel's kind: blogs, web sites, RSS feeds or newsgroups.
		/// </summary>
		private void ViewDescAddButton_Click(object sender, System.EventArgs e)
		{
			this.ShowAddBlogDialog();
		}
		private void ViewDescAddButton2_Click(object sender, System.EventArgs e)
		{
			this.ShowAddWebSiteDialog();
		}
		private void ViewDescAddButton3_Click(object sender, System.EventArgs e)
		{
			this.ShowAddRssDialog();
		}
		private void ViewDescAddButton4_Click(object sender, System.EventArgs e)
		{
			this.ShowAddNewsgroupDialog();
		}

		/// <summary>
		/// Walks a menu path such as ("View", "Log", "Show Log") one level at a time, searching
		/// each name among the children of the previous match. When a level finds nothing,
		/// curMenuCmd becomes null and the next name is searched from the top-level menu again
		/// rather than stopping. An empty path returns null.
		/// </summary>
		private Crownwood.Magic.Menus.MenuCommand MenuCmdByName(params string[] NameTree)
		{
			Crownwood.Magic.Menus.MenuCommand curMenuCmd = null;
			for (int i = 0; i < NameTree.Length; i++)
			{
				curMenuCmd = MenuCmdByName(curMenuCmd, (string)NameTree.GetValue(i));
			}
			return curMenuCmd;
		}
		/// <summary>
		/// Makes up to three passes, each only when the previous one found nothing, and takes the
		/// first match in collection order. Pass one compares exact text. Pass two drops
		/// accelerator ampersands but keeps a doubled "&amp;&amp;" as a literal "&amp;", so "Show
		/// Log" matches "Show &amp;Log". Pass three drops all ampersands and folds each double
		/// space into one.
		/// </summary>
		private Crownwood.Magic.Menus.MenuCommand MenuCmdByName(Crownwood.Magic.Menus.MenuCommand ParentCommand, string name)
		{
			Crownwood.Magic.Collections.MenuCommandCollection mnuCmdCol = null;
			if (ParentCommand == null)
				mnuCmdCol = MainMenu.MenuCommands;
			else
				mnuCmdCol = ParentCommand.MenuCommands;

			Crownwood.Magic.Menus.MenuCommand retMenuCmd = null;
			for (int i = 0; i < mnuCmdCol.Count; i++)
			{
				if (mnuCmdCol[i].Text == name)
				{
					retMenuCmd = mnuCmdCol[i];
					break;
				}
			}
			if (retMenuCmd == null)
			{
				for (int i = 0; i < mnuCmdCol.Count; i++)
				{
					if (mnuCmdCol[i].Text.Replace("&&", "*_").Replace("&", "").Replace("*_", "&") == name.Replace("&&", "*_").Replace("&", "").Replace("*_", "&"))
					{
						retMenuCmd = mnuCmdCol[i];
						break;
					}
				}
			}
			if (retMenuCmd == null)
			{
				for (int i = 0; i < mnuCmdCol.Count; i++)
				{
					// remove ampersands and make double-space s single-space 
					if (mnuCmdCol[i].Text.Replace("&", "").Replace("  ", " ") == name.Replace("&", "").Replace("  ", " "))
					{
						retMenuCmd = mnuCmdCol[i];
						break;
					}
				}
			}
			return retMenuCmd;
		}

		/// <summary>
		/// Adds a node only for sites past the current count of top-level nodes: site i gets one
		/// only while the tree holds no more than i nodes. Existing nodes are never changed or
		/// removed. WebSites is read by position, with GetKey(i) as the shown name and the value as
		/// the URL.
		/// </summary>
		public void UpdateWebSiteTree()
		{
			for(int i=0;i<this.WebSites.Count;i++)
			{
				if (this.WebTree.Nodes.Count <= i)
				{
					TreeNode node = this.CreateWebSiteNode(this.WebSites[i], this.WebSites.GetKey(i));

					WebTree.Nodes.Add(node);
				}
			}
		}

		/// <summary>
		/// Site nodes are later recognized by the IMG_WEB image index, with the URL kept in Tag.
		/// </summary>
		public TreeNode CreateWebSiteNode(string url, string name)
		{
			TreeNode node = new TreeNode(name, IMG_WEB, IMG_WEB);
			node.Tag = url;

			return node;
		}

		/// <summary>
		/// The "_FOLDER" suffix in Tag is what IsWebSiteFolder checks. Image 64 is swapped with 65
		/// when the folder expands or collapses.
		/// </summary>
		public TreeNode CreateWebSiteFolder(string name)
		{
			TreeNode node = new TreeNode(name, 64, 64);
			node.Tag = name + "_FOLDER";

			return node;
		}

		public void UpdateBlogTree()			
		{
			this.BlogTree.UpdateTree();
		}

		/// <summary>
		/// The configuration UI can ask for the script or template editor, so both handlers are
		/// attached only around ShowConfigUI. The catch handles every Exception, so the detach
		/// lines below run after a failure too. An error whose message starts with "Specified
		/// method" and contains "not supported" is shown as "no configuration window"; the test is
		/// on the text, not the exception type.
		/// </summary>
		public void ShowPlopConfigUI(Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop plop)
		{
			DescribedEventHandler ehShowScriptEditor = new DescribedEventHandler(Plop_ShowScriptEditor);
			DescribedEventHandler ehShowTemplateEditor = new DescribedEventHandler(Plop_ShowTemplateEditor);
			plop.ShowScriptEditor += ehShowScriptEditor;
			plop.ShowTemplateEditor += ehShowTemplateEditor;
			try
			{
				plop.ShowConfigUI(true, this);
			}
			catch (Exception ex)
			{
				if (ex.Message.IndexOf("Specified method") == 0 && ex.Message.IndexOf("not supported") > -1)
				{
					MessageBox.Show(this, "This plop type (" + plop.GetType().Name + ") doesn't have a configuration window.","Cannot configure", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			plop.ShowTemplateEditor -= ehShowTemplateEditor;
			plop.ShowScriptEditor -= ehShowScriptEditor;
			// Afterwards the selected blog browser, if any, reloads the plop's configuration.
			if (this.SelectedBlogBrowser != null) this.SelectedBlogBrowser.ReloadPlopConfig(plop);
		}

		/// <summary>
		/// Opens the plop's script editor and, when the event names a script, selects it. A name
		/// missing from Scripts is ignored by the empty catch, leaving the editor open on its
		/// default.
		/// </summary>
		private void Plop_ShowScriptEditor(object sender, DescribedEventArgs e)
		{
			Plop plop = (Plop)sender;
			ScriptEditor scriptEditor = this.ShowScriptEditor(plop);
			if (e.Description != "")
			{
				try
				{
					scriptEditor.CurrentScript = plop.Scripts[e.Description];
				}
				catch {}
			}
		}
		/// <summary>
		/// Template counterpart of the script handler: a named template is selected, and an unknown
		/// name is ignored.
		/// </summary>
		private void Plop_ShowTemplateEditor(object sender, DescribedEventArgs e)
		{
			Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop plop = (Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop)sender;
			TemplateEditor templateEditor = this.ShowTemplateEditor(plop);
			if (e.Description != "")
			{
				try
				{
					templateEditor.CurrentTemplate = plop.Templates[e.Description];
				}
				catch {}
			}
		}

		/// <summary>
		/// The node kind decides the action. Blogs are opened, plops get their configuration UI,
		/// and the templates and scripts collection nodes and their single items open the matching
		/// editor. Each test is a separate if, so a node matching more than one kind runs each of
		/// them.
		/// </summary>
		private void BlogTree_DoubleClick(object sender, System.EventArgs e)
		{
			TreeNode nd = this.BlogTree.SelectedNode;

			if (this.BlogTree.IsBlogNode(nd))
			{
				this.OpenBlog(this.BlogTree.BlogFromNode(this.BlogTree.SelectedNode));
			}

			// The tree toggles a node's expansion on double-click before this runs, so the node's
			// expanded state says nothing about the user's intent here.
			if (this.BlogTree.IsPlopNode(nd))
			{
				nd.Expand();
				Plop plop = this.BlogTree.PlopFromNode(nd);
				this.ShowPlopConfigUI(plop);
			}
			if (this.BlogTree.IsPlopTemplatesNode(nd))
			{
				nd.Expand();
				this.ShowTemplateEditor(nd);
			}
			if (this.BlogTree.IsTemplateNode(nd))
			{
				this.ShowTemplateEditor(nd);
			}
			if (this.BlogTree.IsScriptsNode(nd))
			{
				nd.Expand();
				this.ShowScriptEditor(nd);
			}
			if (this.BlogTree.IsPlopScriptNode(nd))
			{
				this.ShowScriptEditor(nd);
			}
		}

		/// <summary>
		/// The selected node's Tag is read as a blog code followed by six characters, which are cut
		/// off before the LoadedBlogs lookup; a 10-character tag keeps its first 4. Any failure,
		/// such as no selection, a tag shorter than six characters or an unknown code, is
		/// swallowed, and the item then does nothing.
		/// </summary>
		private void mnuRemoveBlog_Click(object sender, System.EventArgs e)
		{
			try
			{
				string sBlogCode = this.BlogTree.SelectedNode.Tag.ToString();
				sBlogCode = sBlogCode.Substring(0, sBlogCode.Length-6);
				Blog blog = this.LoadedBlogs[sBlogCode];
				this.QueryRemoveBlog(blog);
			}
			catch {}
		}

		/// <summary>
		/// Only Cancel, including closing the box, stops the removal. A dirty blog is saved at once
		/// when AutoSaveBlogs is on; otherwise Yes saves, No removes without saving, and Cancel
		/// stops. Then every tab showing this blog is closed, the blog leaves LoadedBlogs, and the
		/// tree is rebuilt.
		/// </summary>
		public void QueryRemoveBlog(Blog blog)
		{
			DialogResult dres = MessageBox.Show(this, "Remove this blog from your list?", "Remove blog?", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
			if (dres != DialogResult.Cancel)
			{
				if (blog.Dirty == true)
				{
					if (Galvirel.Applications.PowerBlog.PersonalClient.UserConfig.AutoSaveBlogs)
						blog.Save();
					else
					{
						DialogResult dresSave = MessageBox.Show(this, "Save blog before removing it?", "Save blog?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
						if (dresSave == DialogResult.Cancel)
							return;
						if (dresSave == DialogResult.Yes)
							blog.Save();
					}
				}
				// close doclist guys for the blog I'm removing here...
				for (int i = 0; i < this.DocList.TabPages.Count; i++)
				{
					if (this.DocList.TabPages[i].Control.GetType() == typeof(BlogBrowser)
						&& ((BlogBrowser)this.DocList.TabPages[i].Control).Blog == blog
						)
					{
						this.CloseDocListPage(i);
						// Closing page i moves the later pages down by one. Without the decrement,
						// the page after each closed one would be skipped.
						i--; // compensate for modifying the list
					}
				}
				LoadedBlogs.Remove(blog);
				this.BlogTree.UpdateTree();
			}
		}

		
		private void BlogTree_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// An Articles or Deleted Articles node opens its blog. If the browser now selected shows
		/// that same blog, it switches to article view with a filter: undeleted articles only for
		/// Articles, deleted only for Deleted Articles. A filter is replaced only when its
		/// Description differs from the expected text. UpdateView runs for every selection, and any
		/// exception is swallowed.
		/// </summary>
		private void BlogTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			try
			{
				bool bNoMatch = false;
				TreeNode tn = BlogTree.SelectedNode;
				if (this.BlogTree.IsArticlesNode(tn))
				{// all I can do here is show my PowerBrowser configured specifically for the blog of this node.
					this.OpenBlog(this.BlogTree.BlogFromNode(tn));	// make sure it's open
					if (SelectedBlogBrowser != null)
					{
						if (SelectedBlogBrowser.Blog == this.BlogTree.BlogFromNode(tn))
						{	// only do this if we just brought the unfiltered view,... 
							// so always check the filter description and reset to filter
							// if alright!
							ArticleFilter filter = SelectedBlogBrowser.Filter;
							if (filter.Description != "all non-deleted")
							{
								filter = new ArticleFilter();
								filter.ShowDeleted = false;
								filter.ShowUndeleted = true;
								filter.Description = "all non-deleted";
								SelectedBlogBrowser.Filter = filter;
							}
							SelectedBlogBrowser.CurrentView = BlogBrowser.BlogBrowserView.Article  ;
						}
						else
							bNoMatch = true;
					}
					else
						bNoMatch = true;
				}
				else if (this.BlogTree.IsDeletedArticlesNode(tn))
				{	// similar code to above here, except that we use a different filter...
					this.OpenBlog(this.BlogTree.BlogFromNode(tn));	// make sure it's open
					if (SelectedBlogBrowser != null)
					{
						if (SelectedBlogBrowser.Blog == this.BlogTree.BlogFromNode(tn))
						{	// only do this if we just brought the unfiltered view,... 
							// so always check the filter description and reset to filter
							// if alright!
							ArticleFilter filter = SelectedBlogBrowser.Filter;
							if (filter.Description != "all deleted")
							{
								filter = new ArticleFilter();
								filter.ShowDeleted = true;
								filter.ShowUndeleted = false;
								SelectedBlogBrowser.Filter = filter;
							}
							SelectedBlogBrowser.CurrentView = BlogBrowser.BlogBrowserView.Article  ;
						}
						else
							bNoMatch = true;
					}
					if (bNoMatch)
						MessageBox.Show(this, "Error: Couldn't match up selected blog with visible blog. BlogTree_DoubleClick", "Error! Report me!");
				}
				this.UpdateView();
			}
			catch {}
		}

		/// <summary>
		/// Every activation of the form reverts the EditingArticle status.
		/// </summary>
		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			this.RevertStatus(StatusType.EditingArticle);
		}

		/// <summary>
		/// Only blog nodes switch between the open and closed icons; other nodes keep their image.
		/// </summary>
		private void BlogTree_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (this.BlogTree.IsBlogNode(e.Node))
				e.Node.ImageIndex = ICON_BLOG_OPEN;
		}

		private void BlogTree_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (this.BlogTree.IsBlogNode(e.Node))
				e.Node.ImageIndex = ICON_BLOG_CLOSED;
		}

		/// <summary>
		/// Open editors are tracked by their owning plop's Id, and closing one removes its entry.
		/// Failures are logged at Exception level with their stack trace instead of being thrown;
		/// the script editor handler below does the same.
		/// </summary>
		private void TemplateEditor_Closed(object sender, System.EventArgs e)
		{
			try
			{
				this.OpenedTemplateEditors.Remove(((TemplateEditor)sender).OwnerPlop.Id);
			}
			catch(Exception ex)
			{
				this.Log(ex.Message + "\r\n" + ex.StackTrace, Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel.Exception);			
			}
		}
		private void ScriptEditor_Closed(object sender, System.EventArgs e)
		{
			try
			{
				this.OpenedScriptEditors.Remove(((ScriptEditor)sender).OwnerPlop.Id);
			}
			catch(Exception ex)
			{
				this.Log(ex.Message + "\r\n" + ex.StackTrace, Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel.Exception);			
			}
		}

		/// <summary>
		/// Saving in either editor rebuilds the blog tree so it shows the saved state.
		/// </summary>
		private void TemplateEditor_Saved(object sender, System.EventArgs e)
		{
			this.UpdateBlogTree();
		}
		private void ScriptEditor_Saved(object sender, System.EventArgs e)
		{
			this.UpdateBlogTree();
		}

		/// <summary>
		/// Focusing the blog tree, or selecting in the web tree, makes it SelectedControl, which
		/// the Browse command reads.
		/// </summary>
		private void BlogTree_Enter(object sender, System.EventArgs e)
		{
			this.SelectedControl = this.BlogTree;
		}

		/// <summary>
		/// A site node is any non-folder node with the IMG_WEB image; a null node is neither a site
		/// nor a folder.
		/// </summary>
		private bool IsWebSiteNode(TreeNode node)
		{
			if (node == null)
				return false;

			return this.IsWebSiteFolder(node) == false && node.ImageIndex == IMG_WEB;
		}
		private bool IsWebSiteFolder(TreeNode node)
		{
			if (node == null)
				return false;
			if (node.Tag == null)
				return false;
			string tag = node.Tag.ToString();
			// The tag must be longer than 7 characters, so "News_FOLDER" (11) counts as a folder,
			// while a tag of just "_FOLDER" does not.
			if (tag.Length > 7 && tag.Substring(tag.Length - 7) == "_FOLDER")
				return true;
			return false;
		}

		private void WebTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			this.SelectedControl = this.WebTree;
		}

		/// <summary>
		/// A node with no Tag gives its Text, and a site node gives its Tag. Any other node gives
		/// the URL of its first direct child that is a site node, without searching deeper, or ""
		/// when it has none. A null node throws.
		/// </summary>
		public string WebTreeUrl(TreeNode node)
		{			
			if (node.Tag == null)
				return node.Text;

			if (this.IsWebSiteNode(node))
				return node.Tag.ToString();

			for (int i = 0; i < node.Nodes.Count; i++)
			{
				if (IsWebSiteNode(node.Nodes[i]))
					return node.Nodes[i].Tag.ToString();
			}

			return "";
		}

		/// <summary>
		/// Image 64 means a closed folder and 65 an open one; nodes with other images are left
		/// alone.
		/// </summary>
		private void WebTree_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (e.Node.ImageIndex == 64)
				e.Node.ImageIndex = 65;
		}
		private void WebTree_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (e.Node.ImageIndex == 65)
				e.Node.ImageIndex = 64;
		}


		/// <summary>
		/// Built fresh on every read from the document tabs, in tab order, so changing the returned
		/// collection does not affect the form.
		/// </summary>
		public Galvirel.Applications.PowerBlog.BlogObjects.Collections.BlogCollection  OpenBlogs
		{
			get
			{
				Galvirel.Applications.PowerBlog.BlogObjects.Collections.BlogCollection ret = new Galvirel.Applications.PowerBlog.BlogObjects.Collections.BlogCollection();
				for(int i = 0; i < this.DocList.TabPages.Count; i++)
				{
					if(this.DocList.TabPages[i].Control.GetType() == typeof(BlogBrowser))
					{
						ret.Add(((BlogBrowser)this.DocList.TabPages[i].Control).Blog);
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// The start and end of a sync are logged and shown as temporary status text. The end also
		/// resets the owning blog's article lists so that the synchronized articles appear.
		/// Progress events are ignored.
		/// </summary>
		private void Rss_SynchronizeStarted(object sender, Plop.PlopEventArgs e)
		{
			string s = "Synchronizing " + e.Plop.OwnerBlog.Name;
			Log(s);
			TempStatusText = s;
		}

		private void Rss_SynchronizeProgress(object sender, StatusUpdateEventArgs e)
		{
		}

		private void Rss_SynchronizeStopped(object sender, Plop.PlopEventArgs e)
		{
			string s = "Synchronization ended for " + e.Plop.OwnerBlog.Name;
			Log(s);
			TempStatusText = s;
			this.ResetArticleLists(e.Plop.OwnerBlog);
		}

		/// <summary>
		/// Shows what a background synchronize started at load brought in; the handler is
		/// attached for that one run.
		/// </summary>
		private void Plop_SynchronizeStopped(object sender, Plop.PlopEventArgs e)
		{
			// Detaching first makes this a one-time handler. A new delegate removes the earlier
			// one because delegates for the same method and target compare equal.
			e.Plop.SynchronizeStopped -= new Plop.PlopEventHandler(Plop_SynchronizeStopped);
			this.ResetArticleLists(e.Plop.OwnerBlog);
		}

		private void Plop_PublishBlogStarted(object sender, Plop.PublishEventArgs e)
		{
			// The sender must be a Plop, or the cast throws; its owning blog is passed on with the
			// event data.
			Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop p = (Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop)sender;
			this.Blog_PlopPublishStarted(p.OwnerBlog, e);
		}
	}
}
