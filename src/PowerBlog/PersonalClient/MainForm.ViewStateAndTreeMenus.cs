/*
 * Handles mouse and menu events for the main form's blog, web-site, RSS and newsgroup trees, and
 * keeps menu commands and toolbar buttons in step with the current selection. Right-click popups
 * are built by looking up an existing main-menu command by its caption path through MenuCmdByName
 * and adding the same MenuCommand instances it holds, so the enable states that UpdateView sets
 * apply to the popup as well. To find the BlogBrowser that shows a given blog, the code scans
 * DocList's tab pages by exact control type and compares each one's Blog. The RSS and newsgroup
 * trees store a blog Id in each feed node's Tag, which is looked up in RssBlogs or NntpBlogs
 * before the blog is opened, synchronized or removed.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects;
using static Galvirel.Applications.PowerBlog.BlogObjects.Util;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Blogger;
using Galvirel.Applications.PowerBlog.Controls;
using Microsoft.Win32;
using Microsoft.VisualBasic.Compatibility.VB6;
using Crownwood.Magic.Menus;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// On a right-click, the node under the pointer is selected and a popup is built from the
		/// main-menu branch that matches the node's kind. The four kind checks are separate ifs,
		/// not else-ifs. On a left-click on a plop node, the open BlogBrowser tab for that node's
		/// blog is brought to the front and switched to the plop view. If no tab is open for that
		/// blog, nothing happens.
		/// </summary>
		private void BlogTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Windows.Forms.TreeNode NodeUnder = BlogTree.GetNodeAt(e.X,e.Y);
			if(e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				if(BlogTree.IsBlogNode(NodeUnder))
				{
					if (NodeUnder != null)
					{
						BlogTree.SelectedNode = NodeUnder;
					}
					PopupMenu Menu = new PopupMenu();
					// MenuCmdByName takes a caption path from the top-level menu downward. A
					// one-element path returns the top-level command, whose children become the
					// popup items.
					MenuCommand BlogMenu = MenuCmdByName(new string[]{"Blog"});
					for(int i=0;i<BlogMenu.MenuCommands.Count;i++)
					{
						Menu.MenuCommands.Add(BlogMenu.MenuCommands[i]);
					}
					// PointToScreen of the control's origin gives its top-left corner on screen,
					// and the click offset is added to that. For example, with the origin at
					// (100,200) and a click at (15,30), the popup opens at screen point (115,230).
					System.Drawing.Point Location = ((Control)sender).PointToScreen(new System.Drawing.Point(0, 0));
					Menu.TrackPopup(new System.Drawing.Point(Location.X+e.X,Location.Y+e.Y));
				}
				if(BlogTree.IsPlopNode(NodeUnder) || BlogTree.IsPlopsNode(NodeUnder))
				{
					if (NodeUnder != null)
					{
						BlogTree.SelectedNode = NodeUnder;
					}
					PopupMenu Menu = new PopupMenu();
					MenuCommand PlopMenu = MenuCmdByName(new string[]{"Plop"});
					for(int i=0;i<PlopMenu.MenuCommands.Count;i++)
					{
						Menu.MenuCommands.Add(PlopMenu.MenuCommands[i]);
					}
					System.Drawing.Point Location = ((Control)sender).PointToScreen(new System.Drawing.Point(0, 0));
					Menu.TrackPopup(new System.Drawing.Point(Location.X+e.X,Location.Y+e.Y));
				}
				if(BlogTree.IsScriptNode(NodeUnder) || BlogTree.IsScriptsNode(NodeUnder))
				{
					if (NodeUnder != null)
					{
						BlogTree.SelectedNode = NodeUnder;
					}
					PopupMenu Menu = new PopupMenu();
					// Scripts and Templates are submenus under Plop, so a two-name path is needed
					// to reach them.
					MenuCommand ScriptsMenu = MenuCmdByName(new string[]{"Plop","Scripts"});
					for(int i=0;i<ScriptsMenu.MenuCommands.Count;i++)
					{
						Menu.MenuCommands.Add(ScriptsMenu.MenuCommands[i]);
					}
					System.Drawing.Point Location = ((Control)sender).PointToScreen(new System.Drawing.Point(0, 0));
					Menu.TrackPopup(new System.Drawing.Point(Location.X+e.X,Location.Y+e.Y));
				}
				if(BlogTree.IsTemplateNode(NodeUnder) || BlogTree.IsTemplatesNode(NodeUnder))
				{
					if (NodeUnder != null)
					{
						BlogTree.SelectedNode = NodeUnder;
					}
					PopupMenu Menu = new PopupMenu();
					MenuCommand TemplatesMenu = MenuCmdByName(new string[]{"Plop","Templates"});
					for(int i=0;i<TemplatesMenu.MenuCommands.Count;i++)
					{
						Menu.MenuCommands.Add(TemplatesMenu.MenuCommands[i]);
					}
					System.Drawing.Point Location = ((Control)sender).PointToScreen(new System.Drawing.Point(0, 0));
					Menu.TrackPopup(new System.Drawing.Point(Location.X+e.X,Location.Y+e.Y));
				}
			}
			else if((e.Button == System.Windows.Forms.MouseButtons.Left) && 
				NodeUnder!=null &&
				BlogTree.IsPlopNode(NodeUnder))
			{
				for(int idx=0;idx<DocList.TabPages.Count;idx++)
				{
					// GetType() == typeof matches the exact BlogBrowser type only, so a subclass
					// of BlogBrowser hosted in a tab would not be recognized here.
					if(DocList.TabPages[idx].Control.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser))
					{
						Galvirel.Applications.PowerBlog.Controls.BlogBrowser blogbrowser = (Galvirel.Applications.PowerBlog.Controls.BlogBrowser)DocList.TabPages[idx].Control;
						if(blogbrowser.Blog == BlogTree.BlogFromNode(NodeUnder))
						{
							DocList.SelectedIndex = idx;
							blogbrowser.CurrentView = Galvirel.Applications.PowerBlog.Controls.BlogBrowser.BlogBrowserView.Plop;
							// The view is switched to the plop view before the plop is selected,
							// and the loop stops at the first tab that shows this blog.
							blogbrowser.SelectedPlop = BlogTree.PlopFromNode(NodeUnder);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the article's row in every BlogBrowser tab whose Blog is the article's owner
		/// blog. The loop does not stop at the first match, so each such tab is refreshed.
		/// </summary>
		public void UpdateArticle(Galvirel.Applications.PowerBlog.BlogObjects.Article art)
		{
			for(int i=0;i < DocList.TabPages.Count;i++)
			{
				if(DocList.TabPages[i].Control.GetType() == typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser))
				{
					Galvirel.Applications.PowerBlog.Controls.BlogBrowser Browser = (Galvirel.Applications.PowerBlog.Controls.BlogBrowser)DocList.TabPages[i].Control;
					if(Browser.Blog == art.OwnerBlog)
					{
						try
						{
							// Any exception from the row reset is swallowed, so one failing
							// browser does not stop the remaining tabs from being refreshed.
							Browser.ResetArticleListRow(art);
						}
						catch
						{
							
						}
					}
				}
			}
		}

		/// <summary>
		/// Recomputes the enabled, checked and caption state of menu commands and toolbar buttons
		/// from the current selection. It does nothing until Initialized is set. Each selection
		/// property is read once into a local here, so every rule below works from the same
		/// snapshot.
		/// </summary>
		public void UpdateView()
		{
			if(!Initialized) return;
			Galvirel.Applications.PowerBlog.BlogObjects.Blog SelBlog = SelectedBlog;
			Galvirel.Applications.PowerBlog.Controls.BlogBrowser SelBlogBrowser = SelectedBlogBrowser;
			Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Plop SelPlop = SelectedPlop;
			Galvirel.Applications.PowerBlog.BlogObjects.Article SelArticle = SelectedArticle;
			Galvirel.Applications.PowerBlog.BlogObjects.Template SelTemplate = SelectedTemplate;
			Galvirel.Applications.PowerBlog.BlogObjects.Script SelScript = SelectedScript;
			Control SelTab = SelectedTabControl;
			// When no tab control is selected, the selected side control is used instead, so the
			// type checks on SelTab below still have a control to test.
			if(SelTab == null) SelTab=SelectedControl;
			// adjust menu buttoms for current status
			MenuCommand mc = null;
			MenuCommand mc2 = null;
			mc = MenuCmdByName(new string[]{"File","New Blog Article"});
			// New Blog Article requires both a selected blog and that blog's PublishEnabled flag.
			if(SelBlog!=null) mc.Enabled = SelBlog.PublishEnabled;
			else mc.Enabled = false;
			mc = MenuCmdByName(new string[]{"File","Import","Blog Articles"});
			mc.Enabled = !(SelBlog==null);
			mc = MenuCmdByName(new string[]{"File","Export","RSS 2.0 Document"});
			mc.Enabled = !(SelBlog==null);
			mc = MenuCmdByName(new string[]{"File","Close"});
			// Close tests SelectedControl rather than SelTab, so it is enabled only when the
			// focused control itself is a BlogBrowser.
			mc.Enabled = (SelBlog!=null && SelectedControl.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser));
			mc = MenuCmdByName(new string[]{"File","Close All"});
			mc.Enabled = DocList.TabPages.Count > 0;
			mc = MenuCmdByName(new string[]{"File","Save Blog"});
			mc.Enabled = !(SelBlog==null);
			mc = MenuCmdByName(new string[]{"File","Save Blog As..."});
			mc.Enabled = !(SelBlog==null);
			mc = MenuCmdByName(new string[]{"File","Save Article (copy) As..."});
			mc.Enabled = SelArticle!=null;
			mc = MenuCmdByName(new string[]{"File","Save All"});
			mc.Enabled = OpenBlogs.Count > 0;
			mc = MenuCmdByName(new string[]{"Edit","Find..."});
			mc.Enabled = !(SelBlogBrowser==null);
			mc = MenuCmdByName(new string[]{"Edit","Replace..."});
			mc.Enabled = false;
			mc = MenuCmdByName(new string[]{"View","Toolbar","Show Toolbar"});
			mc2 = MenuCmdByName(new string[]{"View","Toolbar","Show Captions"});
			// Show Captions is usable only while Show Toolbar is checked.
			mc2.Enabled = mc.Checked;
			mc = MenuCmdByName(new string[]{"View","Refresh Lists"});
			mc.Enabled = !(SelBlogBrowser==null);
			mc = MenuCmdByName(new string[]{"View","Refresh Current Browser"});
			mc.Enabled = SelTab.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.WebBrowser);
			mc = MenuCmdByName(new string[]{"View","AutoPreview"});
			mc.Enabled = (SelBlog!=null && SelTab.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser));
			mc = MenuCmdByName(new string[]{"View","Preview Pane"});
			mc.Enabled = (SelBlog!=null && SelTab.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser));
			mc = MenuCmdByName(new string[]{"View","Highlight Hover"});
			mc.Enabled = (SelBlog!=null && SelTab.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser));
			// The top-level Blog command is disabled when no blog is selected. Its sub-items are
			// adjusted only when a blog exists, so otherwise they keep their last state.
			mc = MenuCmdByName(new string[]{"Blog"});
			mc.Enabled = !(SelBlog==null);
			if(SelBlog!=null)
			{
				mc = MenuCmdByName(new string[]{"Blog","Publish"});
				mc.Enabled = SelBlog.PublishEnabled;
				mc = MenuCmdByName(new string[]{"Blog","View In Browser"});
				bool Enabled=false;
				// Both browser-view commands need a default plop with a non-empty Url. Without a
				// default plop, Enabled stays false.
				if(SelBlog.DefaultPlop!=null)
				{
					Enabled=false;
					if(SelBlog.DefaultPlop.Url!="") Enabled=true;
				}
				mc.Enabled = Enabled;
				mc = MenuCmdByName(new string[]{"Blog","View In External Browser"});
				mc.Enabled = Enabled;
			}
			mc = MenuCmdByName(new string[]{"Plop"});
			mc.Enabled = SelPlop!=null;
			if(SelPlop!=null)
			{
				mc = MenuCmdByName(new string[]{"Plop","Publish New && Updated (default)"});
				mc.Enabled = SelPlop.PublishEnabled;
				mc = MenuCmdByName(new string[]{"Plop","Publish"});
				mc.Enabled = SelPlop.PublishEnabled;
				// Primary is checked when the selected plop has the same Id as the blog's default
				// plop. With no blog selected, it is disabled and its check mark is left as it
				// was.
				mc = MenuCmdByName(new string[]{"Plop","Primary"});
				if(SelBlog!=null) 
				{
					mc.Enabled = true;
					if(SelBlog.DefaultPlop != null)
					{
						mc.Checked = SelBlog.DefaultPlop.Id == SelPlop.Id;
					}
					else mc.Checked = false;
				}
				else mc.Enabled = false;
				mc = MenuCmdByName(new string[]{"Plop","Import Recent Articles"});
				// SupportList is indexed by capability name, and each import command follows the
				// plop's matching capability flag.
				mc.Enabled = SelPlop.SupportList["ImportRecentPosts"];
				mc = MenuCmdByName(new string[]{"Plop","Import All Articles"});
				mc.Enabled = SelPlop.SupportList["ImportAllPosts"];
				mc = MenuCmdByName(new string[]{"Plop","Import Template(s)"});
				mc.Enabled = SelPlop.SupportList["ImportTemplates"];
				mc = MenuCmdByName(new string[]{"Plop","Configuration..."});
				mc.Enabled = SelPlop.UsesConfigUI;
				// This one command is renamed between Disable and Enable, so it is looked up under
				// either caption. Its text then reflects the action it will take: a plop with
				// PublishEnabled true shows "Disable".
				mc = MenuCmdByName(new string[]{"Plop","Disable"});
				if(mc==null) mc = MenuCmdByName(new string[]{"Plop","Enable"});
				if(mc!=null)
				{
					if(SelPlop.PublishEnabled) mc.Text = "Disable";
					else mc.Text = "Enable";
				}
				mc = MenuCmdByName(new string[]{"Plop","Templates","New Template..."});
				mc.Enabled = SelPlop.SupportList["CustomTemplates"];
				mc = MenuCmdByName(new string[]{"Plop","Templates","Edit Template..."});
				mc.Enabled = !(SelTemplate==null);
				mc = MenuCmdByName(new string[]{"Plop","Templates","Delete Template..."});
				// Locked templates cannot be deleted, and with no template selected the Delete
				// command is off. Scripts follow the same rule below.
				if(SelTemplate!=null) mc.Enabled=!(SelTemplate.Locked);
				else mc.Enabled=false;
				mc = MenuCmdByName(new string[]{"Plop","Scripts","New Script..."});
				mc.Enabled = SelPlop.SupportList["CustomScripts"];
				mc = MenuCmdByName(new string[]{"Plop","Scripts","Edit Script..."});
				mc.Enabled = !(SelScript==null);
				mc = MenuCmdByName(new string[]{"Plop","Scripts","Delete Script..."});
				if(SelScript!=null) mc.Enabled=!(SelScript.Locked);
				else mc.Enabled=false;
			}
			mc = MenuCmdByName(new string[]{"Article"});
			mc.Enabled = SelArticle!=null;
			if(SelArticle!=null)
			{
				mc = MenuCmdByName(new string[]{"Article","Publish Article"});
				mc.Enabled = SelArticle.OwnerBlog.PublishEnabled;
				Control current = null;
				// SelectedTab is read only when at least one tab exists.
				if(DocList.TabPages.Count>0) current = DocList.SelectedTab.Control;
				if((current!=null) && (current.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser)))
				{
					Galvirel.Applications.PowerBlog.Controls.BlogBrowser cb = (Galvirel.Applications.PowerBlog.Controls.BlogBrowser)current;
					// Previous and Next Article are updated only when the front tab is a
					// BlogBrowser. With any other tab in front, they keep their previous state.
					mc = MenuCmdByName(new string[]{"Article","Previous Article"});
					mc.Enabled = cb.CanSelectPreviousArticle;
					mc = MenuCmdByName(new string[]{"Article","Next Article"});
					mc.Enabled = cb.CanSelectNextArticle;
				}
				mc = MenuCmdByName(new string[]{"Article","View In Browser"});
				mc.Enabled = SelArticle.Url!="";
				mc = MenuCmdByName(new string[]{"Article","View In External Browser"});
				mc.Enabled = SelArticle.Url!="";
			}
			// adjust buttons for current status
			System.Windows.Forms.ToolBarButton tb = null;
			// Each toolbar button is matched by the string form of its Tag. Buttons with no Tag,
			// or with a tag not listed below, are left unchanged.
			for(int i=0;i<MainToolbar.Buttons.Count;i++)
			{
				tb = MainToolbar.Buttons[i];
				if(tb.Tag!=null)
				{
					string tag = tb.Tag.ToString();
					switch(tag)
					{
						case "NewArticle":
							if(SelBlog!=null) tb.Enabled = SelBlog.PublishEnabled;
							else tb.Enabled=false;
							break;
						case "SaveBlog":
							tb.Enabled = !(SelBlog==null);
							break;
						case "AddPlop":
							tb.Enabled = !(SelBlog==null);
							break;
						// When no blog is selected, the Publish button keeps whatever state it
						// already had.
						case "Publish":
							if(SelBlog!=null) tb.Enabled = SelBlog.PublishEnabled;
							break;
						// Up and Down mirror the BlogBrowser's CanSelectPreviousArticle and
						// CanSelectNextArticle, and both are disabled for any other kind of tab or
						// when no tab is open.
						case "Up":
							Control current = null;
							if(DocList.TabPages.Count>0) current = DocList.SelectedTab.Control;
							if(current!=null)
							{
								if(current.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser))
								{
									Galvirel.Applications.PowerBlog.Controls.BlogBrowser cb = (Galvirel.Applications.PowerBlog.Controls.BlogBrowser)current;
									tb.Enabled = cb.CanSelectPreviousArticle;
								}
								else tb.Enabled = false;
							}
							else tb.Enabled = false;
							break;
						case "Down":
							// current was declared in the Up section. Switch sections share one
							// declaration space, so Down reuses the variable and must reset it
							// before use.
							current = null;
							if(DocList.TabPages.Count>0) current = DocList.SelectedTab.Control;
							if(current!=null)
							{
								if(current.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser))
								{
									Galvirel.Applications.PowerBlog.Controls.BlogBrowser cb = (Galvirel.Applications.PowerBlog.Controls.BlogBrowser)current;
									tb.Enabled = cb.CanSelectNextArticle;
								}
								else tb.Enabled = false;
							}
							else tb.Enabled = false;
							break;
						case "Browse":
							// Browse is enabled if an article, plop or blog is selected. It is
							// also enabled if the focused tree is WebTree with a web-site node
							// selected, or RssTree with any node selected.
							bool browseIsEnabled = false;
							if(SelArticle!=null) browseIsEnabled=true;
							if(SelPlop!=null) browseIsEnabled=true;
							if(SelBlog!=null) browseIsEnabled=true;
							// special-case web control and rss node
							if(SelectedControl == WebTree && WebTree.SelectedNode != null && 
								IsWebSiteNode(WebTree.SelectedNode))
							{
								browseIsEnabled=true;
							}
							if(SelectedControl == RssTree && RssTree.SelectedNode != null)
							{
								browseIsEnabled=true;
							}
							tb.Enabled = browseIsEnabled;
							break;
						case "Synchronize":
							// Synchronize starts disabled. It is enabled as soon as one plop of
							// the front BlogBrowser's blog reports the Synchronize capability, and
							// the scan stops there.
							tb.Enabled = false;
							Control cm = DocList.TabPages.Count > 0 ? DocList.SelectedTab.Control : null;
							if(cm!=null && (cm.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser)))
							{
								Galvirel.Applications.PowerBlog.Controls.BlogBrowser blogb =
									(Galvirel.Applications.PowerBlog.Controls.BlogBrowser)cm;
								Galvirel.Applications.PowerBlog.BlogObjects.Blog blog = blogb.Blog;
								for(int i2=0;i2<blog.Plops.Count;i2++)
								{
									if(blog.Plops[i2].SupportList["Synchronize"])
									{
										tb.Enabled = true;
										break;
									}
								}
							}
							break;
						case "Refresh":
							// With no tab open, the Refresh button is left unchanged. Otherwise it
							// is enabled for a front BlogBrowser, or when the focused control is a
							// WebBrowser.
							Control current2 = DocList.TabPages.Count > 0 ? DocList.SelectedTab.Control : null;
							if(current2!=null)
							{
								if((current2.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser)) || (SelectedControl.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.WebBrowser)))
								{
									tb.Enabled = true;
								}
								else tb.Enabled = false;
							}
							break;
						case "Delete":
							tb.Enabled = (SelArticle!=null);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Shows the Article menu's commands as a popup at the grid position where the mouse was
		/// released in a BlogBrowser's article list.
		/// </summary>
		private void BlogBrowser_RequestArticleListContextMenu(object sender, AxPBGrid6.__PBGrid_MouseUpEvent e)
		{
			PopupMenu popMenu = new PopupMenu();
			MenuCommand contextMenu = MenuCmdByName(new string[]{"Article"});
			for(int i=0;i<contextMenu.MenuCommands.Count;i++)
			{
				popMenu.MenuCommands.Add(contextMenu.MenuCommands[i]);
			}
			// The grid's mouse coordinates are divided by twips per pixel to turn them into
			// pixels. For example, at 15 twips per pixel, an x of 1500 becomes 100 pixels, which
			// is then added to the control's screen origin.
			float twpx = Support.TwipsPerPixelX();
			float twpy = Support.TwipsPerPixelY();
			System.Drawing.Point Location = ((Control)sender).PointToScreen(new System.Drawing.Point(0, 0));
			popMenu.TrackPopup(new System.Drawing.Point(Location.X+(int)(e.x/twpx),Location.Y+(int)(e.y/twpy)));
		}

		/// <summary>
		/// Renames every tab whose BlogBrowser shows the renamed blog. The direct cast requires
		/// e.Value to be a string.
		/// </summary>
		private void BlogBrowser_BlogNameChanged(object sender, Galvirel.Applications.PowerBlog.BlogObjects.BasicBlogEventArgs e)
		{
			for(int i=0;i<DocList.TabPages.Count;i++)
			{
				if(DocList.TabPages[i].Control.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser) && 
					((Galvirel.Applications.PowerBlog.Controls.BlogBrowser)DocList.TabPages[i].Control).Blog==e.Blog)
				{
					DocList.TabPages[i].Title = (string)e.Value;
				}
			}
		}

		private void Browser_NavigateComplete(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
		{
			// Re-runs the tab selection handling only when the finished navigation belongs to the
			// tab in front, so the menus follow that page. A page that finishes loading after its
			// tab was closed (no tab left) changes nothing.
			if(DocList.SelectedTab!=null && DocList.SelectedTab.Control==sender) DocList_SelectionChanged(DocList, new System.EventArgs());
		}

		/// <summary>
		/// Removes the WebSites entry matching the selected node's displayed text, then removes the
		/// node itself. The text must be read before the node is removed.
		/// </summary>
		private void WebsContextMenu_Remove_Click(object sender, System.EventArgs e)
		{
			if(WebTree.SelectedNode == null) return;
			WebSites.Remove(WebTree.SelectedNode.Text);
			WebTree.SelectedNode.Remove();
		}

		/// <summary>
		/// Looks up the subscription by the Id stored in the node's Tag and asks for confirmation.
		/// Any answer other than Cancel removes the entry from RssBlogs and then the node. The loop
		/// stops after the first Id match whether or not the entry was removed, so the user is
		/// asked only once.
		/// </summary>
		private void RssContextMenu_Remove_Click(object sender, System.EventArgs e)
		{
			if(RssTree.SelectedNode != null && RssTree.SelectedNode.Tag != null)
			{
				for(int i=0;i<RssBlogs.Count;i++)
				{
					if(RssBlogs[i].Id == RssTree.SelectedNode.Tag.ToString())
					{
						if(MessageBox.Show(this, "Remove RSS subscription \"" + RssBlogs[i].Name + "\"?", "Remove?", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Cancel)
						{
							RssBlogs.RemoveAt(i);
							RssTree.SelectedNode.Remove();
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Works the same way as the RSS removal, but on NntpTree and NntpBlogs.
		/// </summary>
		private void NewsgroupContextMenu_Remove_Click(object sender, System.EventArgs e)
		{
			if(NntpTree.SelectedNode != null && NntpTree.SelectedNode.Tag != null)
			{
				for(int i=0;i<NntpBlogs.Count;i++)
				{
					if(NntpBlogs[i].Id == NntpTree.SelectedNode.Tag.ToString())
					{
						if(MessageBox.Show(this, "Remove newsgroup subscription \"" + NntpBlogs[i].Name + "\"?", "Remove?", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Cancel)
						{
							NntpBlogs.RemoveAt(i);
							NntpTree.SelectedNode.Remove();
						}
						break;
					}
				}
			}
		}

		private void RssTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		}

		/// <summary>
		/// Brings the tab for the selected feed to the front, or opens the feed if no tab shows it
		/// yet.
		/// </summary>
		private void RssTree_DoubleClick(object sender, System.EventArgs e)
		{
			System.Windows.Forms.TreeNode node = RssTree.SelectedNode;
			// Only feed nodes carry the blog Id in their Tag.
			if(node==null || node.Tag==null) return;
			string blogid = node.Tag.ToString();
			Galvirel.Applications.PowerBlog.BlogObjects.Blog blog = null;
			// The lookup loop does not break, so if two entries share an Id, the last one wins.
			for(int i=0;i<RssBlogs.Count;i++)
			{
				if(RssBlogs[i].Id == blogid)
				{
					blog = RssBlogs[i];
				}
			}
			for (int i=0;i<DocList.TabPages.Count;i++)
			{
				if(DocList.TabPages[i].Control.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser) && 
					((Galvirel.Applications.PowerBlog.Controls.BlogBrowser)DocList.TabPages[i].Control).Blog==blog)
				{
					DocList.SelectedTab = DocList.TabPages[i];
					return;
				}
			}
			// OpenBlog is reached only when no tab matched and the Id was found in RssBlogs.
			if(blog!=null) OpenBlog(blog,true,true);
		}


		private void WebTree_Click(object sender, System.EventArgs e)
		{
		}

		private void WebTree_DoubleClick(object sender, System.EventArgs e)
		{
			// A double-click runs the same action as the context menu's View item.
			WebsContextMenu_View_Click(sender, e);
		}

		private void WebsContextMenu_View_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.TreeNode node = WebTree.SelectedNode;
			if(node==null) return;
			// Only web-site nodes open a browser, using the address from WebTreeUrl. Any other
			// node logs a warning instead.
			if(IsWebSiteNode(node))
			{
				OpenBrowser(WebTreeUrl(node));
			}
			else
			{
				Log(node.Text + " is not a web site node.",Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel.Warning);
			}
		}

		/// <summary>
		/// The context menu's View item shares the double-click path, so it focuses an open tab
		/// before opening a new one.
		/// </summary>
		private void RssContextMenu_View_Click(object sender, System.EventArgs e)
		{
			RssTree_DoubleClick(sender, e);
		}

		/// <summary>
		/// Synchronizes the selected feed's blog without opening or focusing a tab. If the Tag's Id
		/// is not in RssBlogs, nothing happens.
		/// </summary>
		private void RssContextMenu_Sync_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.TreeNode node = RssTree.SelectedNode;
			if(node==null || node.Tag==null) return;
			string blogid = node.Tag.ToString();
			Galvirel.Applications.PowerBlog.BlogObjects.Blog blog = null;
			for(int i=0;i<RssBlogs.Count;i++)
			{
				if(RssBlogs[i].Id == blogid)
				{
					blog = RssBlogs[i];
				}
			}
			if(blog!=null) SynchronizeBlog(blog);
		}

		/// <summary>
		/// Works the same way as the RSS view action, but looks up the Id in NntpBlogs.
		/// </summary>
		private void NewsgroupContextMenu_View_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.TreeNode node = NntpTree.SelectedNode;
			if(node==null || node.Tag==null) return;
			string blogid = node.Tag.ToString();
			Galvirel.Applications.PowerBlog.BlogObjects.Blog blog = null;
			for(int i=0;i<NntpBlogs.Count;i++)
			{
				if(NntpBlogs[i].Id == blogid)
				{
					blog = NntpBlogs[i];
				}
			}
			for (int i=0;i<DocList.TabPages.Count;i++)
			{
				if(DocList.TabPages[i].Control.GetType()==typeof(Galvirel.Applications.PowerBlog.Controls.BlogBrowser) && 
					((Galvirel.Applications.PowerBlog.Controls.BlogBrowser)DocList.TabPages[i].Control).Blog==blog)
				{
					DocList.SelectedTab = DocList.TabPages[i];
					return;
				}
			}
			if(blog!=null) OpenBlog(blog,true,true);
		}

		/// <summary>
		/// Works the same way as the RSS synchronize action, but looks up the Id in NntpBlogs.
		/// </summary>
		private void NewsgroupContextMenu_Sync_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.TreeNode node = NntpTree.SelectedNode;
			if(node==null || node.Tag==null) return;
			string blogid = node.Tag.ToString();
			Galvirel.Applications.PowerBlog.BlogObjects.Blog blog = null;
			for(int i=0;i<NntpBlogs.Count;i++)
			{
				if(NntpBlogs[i].Id == blogid)
				{
					blog = NntpBlogs[i];
				}
			}
			if(blog!=null) SynchronizeBlog(blog);
		}

		private void WebTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				System.Windows.Forms.TreeNode NodeUnder = WebTree.GetNodeAt(e.X,e.Y);
				if (NodeUnder != null)
				{
					// The WinForms context menu takes coordinates relative to the control, so the
					// event coordinates are passed unchanged. View and Remove act on the node clicked.
					WebTree.SelectedNode = NodeUnder;
					WebsContextMenu.Show((Control)sender, new System.Drawing.Point(e.X,e.Y));
				}
			}
		}

		/// <summary>
		/// A right-click selects the node under the pointer and shows the RSS context menu at the
		/// click point. Releasing the left button runs the double-click action on the selected
		/// node, so a single click opens or focuses the feed.
		/// </summary>
		private void RssTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ((e.Button == System.Windows.Forms.MouseButtons.Right))
			{
				System.Windows.Forms.TreeNode NodeUnder = RssTree.GetNodeAt(e.X,e.Y);
				if (NodeUnder != null)
				{
					RssTree.SelectedNode = NodeUnder;
					RssContextMenu.Show((Control)sender, new System.Drawing.Point(e.X,e.Y));
				}
			}
			else if(e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				RssTree_DoubleClick(sender,new System.EventArgs());
			}
		}
		/// <summary>
		/// The newsgroup tree reacts only to the right button here. Opening a newsgroup takes a
		/// double-click, which is handled below.
		/// </summary>
		private void NewsgroupsTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ((e.Button == System.Windows.Forms.MouseButtons.Right))
			{
				System.Windows.Forms.TreeNode NodeUnder = NntpTree.GetNodeAt(e.X,e.Y);
				if (NodeUnder != null)
				{
					NntpTree.SelectedNode = NodeUnder;
					NewsgroupContextMenu.Show((Control)sender, new System.Drawing.Point(e.X,e.Y));
				}
			}
		}
		/// <summary>
		/// Reuses the context menu's View action, which focuses an open tab for the newsgroup or
		/// opens it.
		/// </summary>
		private void NntpTree_DoubleClick(object sender, System.EventArgs e)
		{
			NewsgroupContextMenu_View_Click(sender, e);
		}
	}
}
