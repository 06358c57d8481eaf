/*
 * Shows one blog's articles in a sortable grid with an HTML preview below it, and a second tab
 * that lists the blog's plops next to the selected plop's configuration form. Setting a blog
 * subscribes to its article, plop and setting events, and those handlers keep single grid rows in
 * step with the blog. A full reload clears the grid and adds one row per matching article, each
 * keyed by the article Id stored in the COL_KEY cell; most lookups read the Id from that cell. The
 * flags bResettingList and ArticleList.PB_Resetting make selection reads return null during a
 * reload. A grid selection raises SelectedArticleChanged, which sets CurrentArticle and redraws
 * the preview, and ArticleReadTimer then marks the shown article read. The find panel builds an
 * ArticleFilter and assigns it to Filter, which reloads the grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

using Galvirel;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;
using Galvirel.Applications.PowerBlog.PersonalClient;

namespace Galvirel.Applications.PowerBlog.Controls
{
    /// <summary>
    /// Summary description for BlogBrowser.
    /// </summary>
    public class BlogBrowser : System.Windows.Forms.UserControl {
        /// <summary>
        /// BlogLoading and BlogLoaded bracket a ResetArticleList run that has a non-null blog.
        /// BlogLoaded is raised only when the run reaches its end.
        /// </summary>
        public event System.EventHandler BlogLoading;
        public event System.EventHandler BlogLoaded;
        /// <summary>
        /// Raised by the Status setter with text only, and with a progress value while rows load
        /// and while the mouse moves over a list that is still loading.
        /// </summary>
        public event TempStatusTextEventHandler StatusTextChange;
        public delegate void BlogBrowserArticleChangedEventHandler(object sender, BlogBrowserArticleChangedEventArgs e);
        /// <summary>
        /// The constructor subscribes this control's own handler, so the raises in
        /// ArticleList_SelectionChange and the next/previous methods, which skip the null check,
        /// always find at least that handler.
        /// </summary>
        public event BlogBrowserArticleChangedEventHandler SelectedArticleChanged;
        /// <summary>
        /// Raised on a right-button mouse up over the grid, with the grid's own sender and event
        /// arguments passed on unchanged.
        /// </summary>
        public event AxPBGrid6.__PBGrid_MouseUpEventHandler RequestArticleListContextMenu;
        /// <summary>
        /// Raised from Blog_SettingChanged when the blog's "Name" setting changes.
        /// </summary>
        public event BasicBlogEventHandler BlogNameChanged;

        #region Internal Classes
        /// <summary>
        /// Passed with SelectedArticleChanged. ArticleRow is the 1-based grid row of
        /// SelectedArticle, and PreviouslySelectedArticle is whatever CurrentArticle held before
        /// the change.
        /// </summary>
        public class BlogBrowserArticleChangedEventArgs {
            public int ArticleRow;
            public Article SelectedArticle;
            public Article PreviouslySelectedArticle;
            public BlogBrowserArticleChangedEventArgs(Article art, Article prevArt, int row) {
                SelectedArticle = art;
                PreviouslySelectedArticle = prevArt;
                ArticleRow = row;
            }
        }
        #endregion

        #region State Information
        /// <summary>
        /// The values match the tab indexes in ArticleListTabs: 0 is the Articles tab and 1 is the
        /// Plops tab.
        /// </summary>
        public enum BlogBrowserView {
            Article = 0,
            Plop = 1
        }

        /// <summary>
        /// The getter reports Plop for any tab index other than 0. The setter changes nothing for a
        /// value outside the enum.
        /// </summary>
        public BlogBrowserView CurrentView {
            get {
                if(ArticleListTabs.SelectedIndex == 0) {
                    return BlogBrowserView.Article;
                } else {
                    return BlogBrowserView.Plop;
                }
            }
            set {
                switch(value) {
                    case BlogBrowserView.Article:
                        ArticleListTabs.SelectedIndex = 0;
                        break;
                    case BlogBrowserView.Plop:
                        ArticleListTabs.SelectedIndex = 1;
                        break;
                }
            }
        }
        #endregion

        #region Declarations
        public Crownwood.Magic.Controls.TabControl ArticleListTabs;
        private Crownwood.Magic.Controls.TabPage ArticleListTab;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The blog on display. It is set by the constructor, by the Blog property and by
        /// ResetArticleList, and Dispose clears it.
        /// </summary>
        protected Blog BlogObject = null;
        private System.Windows.Forms.ImageList BrowserImages;
        /// <summary>
        /// The last whole percent worked out in ResetArticleList. No code here sets it back to 0,
        /// so it keeps its value from one load to the next.
        /// </summary>
        private short shLoadProgress = 0;
		public short LoadProgress {
			get {
				return shLoadProgress;
			}
		}
        private Crownwood.Magic.Controls.TabPage PlopsTab;
        private System.Windows.Forms.Splitter splitter1;
        private AxSHDocVw.AxWebBrowser ArticlePreview;
        private AxPBGrid6.AxPBGrid ArticleList;
		/// <summary>
		/// When the pane is shown, the list docks to the top so the splitter and the filling
		/// preview share the tab. When it is hidden, the list fills the whole tab.
		/// </summary>
		public bool ShowPreviewPane {
			get {
				return ArticlePreview.Visible;
			}
			set {
				ArticlePreview.Visible = value;
				if(value) {
                    ArticleList.Dock = DockStyle.Top;
                    ArticlePreview.BringToFront();
                } else {
					ArticleList.Dock = DockStyle.Fill;
				}
			}
		}
        private System.Windows.Forms.Timer PreloadTimer;
        private System.Windows.Forms.Timer ArticleReadTimer;
        private System.Windows.Forms.Panel PlopConfigPanel;
        private System.Windows.Forms.ListBox PlopList;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.Button cmdExternUI;
        private System.Windows.Forms.Panel FindPanel;
        private System.Windows.Forms.Label lblFind;
        private System.Windows.Forms.Panel FindSimplePanel;
        private System.Windows.Forms.Button cmdFindAdvanced;
        private System.Windows.Forms.TextBox txtSimpleFind;
        private System.Windows.Forms.Button cmdSimpleSearch;
        private System.Windows.Forms.Button cmdFindClose;
        private System.Windows.Forms.Panel SimpleFindClosePanel;
        private System.Windows.Forms.Timer SaveRegSettingsTimer;
		/// <summary>
		/// While this flag is true, every read of AutoPreview takes the value again from the user's
		/// view settings.
		/// </summary>
		private bool bResetAutoPreviewCheck = true;
		private bool bAutoPreview = false;
		public bool AutoPreview {
			get {
                if(bResetAutoPreviewCheck) {
				    bAutoPreview = App.UserViewSettings.AutoPreview;
                }
				return bAutoPreview;
			}
			set {
				bAutoPreview = value;
				// An assigned value is kept instead of the user setting.
				bResetAutoPreviewCheck = false;
				// Rebuilds every row so that each COL_BODY cell either shows body text or is
				// emptied, as ResetArticleListRow decides from AutoPreview.
				ResetArticleList();
			}
		}
		/// <summary>
		/// Setting Status raises StatusTextChange with the text and no progress value.
		/// </summary>
		private string sStatus = "";
		public string Status {
			get {
				return sStatus;
			}
			set {
				sStatus = value;
				if(StatusTextChange != null) {
					StatusTextChange(this, new StatusUpdateEventArgs(value));
				}
			}
		}

		private ArticleFilter oFilter = new ArticleFilter();
		#endregion

		#region Constructor
		/// <summary>
		/// The self-subscription added here is what turns every SelectedArticleChanged into a
		/// CurrentArticle update and a preview refresh.
		/// </summary>
		public BlogBrowser() {
			InitializeComponent();
			SelectedArticleChanged += new BlogBrowserArticleChangedEventHandler(OnSelectedArticleChanged);
		}
		/// <summary>
		/// Unlike the Blog setter, this does not enable PreloadTimer itself; the first fill happens
		/// after BlogBrowser_Load enables it.
		/// </summary>
		public BlogBrowser(Galvirel.Applications.PowerBlog.BlogObjects.Blog blog) : this() {
			BlogObject = blog;
			ResetBlogSync();
		}
		#endregion		

		#region Properties
		public Galvirel.Applications.PowerBlog.BlogObjects.Blog Blog {
			get {
				return BlogObject;
			}
			set {
				BlogObject = value;
				// Putting the reload on the timer makes it run later from the message loop, not
				// inside the setter's caller.
				PreloadTimer.Enabled = true;
				ResetBlogSync();
			}
		}

		/// <summary>
		/// Dereferences Blog and Blog.Plops, so a blog must already be set. Each call adds another
		/// set of handlers to the current blog and then rebuilds the plop list.
		/// </summary>
		private void ResetBlogSync() {
			Blog.ArticleSettingChanged += new StringModifiedEventHandler(Blog_ArticleSettingChanged);
			Blog.ArticleRemoved += new Blog.ArticleEventHandler(Blog_ArticleRemoved);
			Blog.ArticleDeletedStateChanged += new Blog.ArticleEventHandler(Blog_ArticleDeletedStateChanged);
			Blog.ArticleChanged += new ElementModifiedEventHandler(Blog_ArticleChanged);
			Blog.Plops.PlopListChanged += new System.EventHandler(Plops_PlopListChanged);
            Blog.SettingChanged += new StringModifiedEventHandler(Blog_SettingChanged);
			ResetPlopList();
		}

		/// <summary>
		/// The setter keeps ShowDeleted and ShowUndeleted opposite, so the list shows either
		/// deleted articles only or undeleted ones only, then reloads.
		/// </summary>
		public bool ShowDeleted {
			get {
				return Filter.ShowDeleted;
			}
			set {
				Filter.ShowDeleted = value;
				Filter.ShowUndeleted = !value;		
				ResetArticleList(BlogObject, Filter);
			}
		}

		/// <summary>
		/// Assigning a filter also switches to the Articles tab before the reload, so the results
		/// are visible.
		/// </summary>
		public ArticleFilter Filter {
			get {
				return oFilter;
			}
			set {
				oFilter = value;
				ArticleListTabs.SelectedIndex = 0;
				ResetArticleList(BlogObject, value);
			}
		}

		/// <summary>
		/// PlopList indexes line up with Blog.Plops because ResetPlopList fills the list in that
		/// order. The setter compares references, and a plop that is not found leaves the selection
		/// as it was.
		/// </summary>
		public Plop SelectedPlop {
			get {
				//if we don't have a selection, return null
				int selection = PlopList.SelectedIndex;
				if(selection == -1) {return null;}
				
				return Blog.Plops[selection];
			}
			set {
				for(int i=0;i<Blog.Plops.Count;i++) {
					if(Blog.Plops[i] == value) {
						PlopList.SelectedIndex = i;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Grid rows are 1-based, so a selected row of 0 or above Rows counts as no selection. The
		/// setter finds the row whose COL_KEY equals the article's Id; with no match the selection
		/// stays. Null clears CurrentArticle and tries row 0, and any exception from the grid is
		/// swallowed.
		/// </summary>
		public Article SelectedArticle {
			get {
				if(ArticleList.PB_Resetting || bResettingList) {
					return null;
				}
				if(ArticleList.SelectedRow > 0 && ArticleList.SelectedRow <= ArticleList.Rows) {
					return GetArticleFromRow(ArticleList.SelectedRow);
				} else {
					return null;
				}
			}
			set {
				if(value != null) {
					for(int i=1;i<=ArticleList.Rows;i++) {
						if(GetArticleRowId(i) == value.Id) {
							ArticleList.SelectedRow = i;
							break;
						}
					}
				} else {
					CurrentArticle = null;
					try {
						ArticleList.SelectedRow = 0;
					} catch {}
				}
			}
		}

		/// <summary>
		/// Setting CurrentArticle redraws the preview straight away.
		/// </summary>
		private Article oCurrentArticle = null;
		public Article CurrentArticle {
			get {
				return oCurrentArticle;
			}
			set {
				oCurrentArticle = value;
				RefreshPreview();
			}
		}

		/// <summary>
		/// bPreviewInit records that the preview template page has been loaded, which happens once.
		/// bArticlePreviewNavigating is cleared by ArticlePreview_NavigateComplete. LoadArt is the
		/// article shown when nothing is selected: the loading placeholder during a reload, then
		/// the first row.
		/// </summary>
		private bool bPreviewInit = false;
		private bool bArticlePreviewNavigating = false;
		private Article LoadArt = null;
		/// <summary>
		/// Shows the selected article or, failing that, LoadArt. On the first call it writes the
		/// embedded template to a randomly named temp file, navigates to it and waits, then deletes
		/// the file; when the pane is hidden it returns before that and nothing is drawn. Every
		/// later call only replaces the body's innerHTML.
		/// </summary>
		private void RefreshPreview() {
			Article art = SelectedArticle;
			if(art == null && LoadArt != null) {
				art = LoadArt;
			}
			if(!bPreviewInit) {
				if(!ArticlePreview.Visible) {return;}
				object nav = null;
				bArticlePreviewNavigating = true;
				string prevHtml = (string)App.GetEmbeddedResource("Resources/ArticlePreview.htm");
				string tempFName = App.GetTempPath() + "PowerBlog_" + MiscUtil.RandomString(10) + ".htm";
				StreamWriter outStream = File.CreateText(tempFName);
				outStream.Write(prevHtml);
				outStream.Flush();
				outStream.Close();
				ArticlePreview.Navigate(tempFName,ref nav,ref nav,ref nav,ref nav);
				// Pumping messages here lets NavigateComplete2 run and clear the flag; without
				// DoEvents this loop would never end on the UI thread.
				while(bArticlePreviewNavigating) {
					Application.DoEvents();
					System.Threading.Thread.Sleep(0);
				}
				bPreviewInit = true;
				File.Delete(tempFName);
			}
			string content = "<div id=\"PBPreviewHead\" class=\"PBPreviewHead\">" + GeneratePreviewHeader(art) + "</div><div id=\"PBPreviewBody\" class=\"PBPreviewBody\">";
			// Only Html and PlainText bodies add content; any other encoding leaves the body div
			// empty.
			if(art.BodyEncoding == Article.BodyTextEncoding.Html) {
				content = content + art.Body;
			} else if(art.BodyEncoding == Article.BodyTextEncoding.PlainText) {
				content = content + BlogObjects.Util.TextToHtml(art.Body);
			}
			content = content + "</div>";
			PreviewDocument.body.innerHTML = content;
			// Turning the timer off and on again restarts its 5000 ms countdown, so an article is
			// marked read only when it stays in the preview for the whole interval.
			ArticleReadTimer.Enabled = false;
			ArticleReadTimer.Enabled = true;
		}

		/// <summary>
		/// Every value passes through EncodeHtml before it goes into the markup. The title becomes
		/// a link only when Url is not blank. An author name gets its own line, linked when
		/// AuthorUrl is set and followed by an email link when AuthorEmail is set; with no name,
		/// the email address itself serves as the author link text.
		/// </summary>
		private string GeneratePreviewHeader(Article art) {
			string displayHeader = "<span style=\"font-size:12pt;\"><b>";
			if(art.Url.Trim() != "") {
				displayHeader = displayHeader + "<a href=\"" + EncodeHtml(art.Url) + "\">";
			}
			displayHeader = displayHeader + EncodeHtml(art.Title);
			if(art.Url.Trim() != "") {
				displayHeader = displayHeader + "</a>";
			}
			displayHeader = displayHeader + "</b></span>";
			if(art.OwnerBlog.Url.Trim() != "") {
				displayHeader = displayHeader + "<br><a href=\"" + EncodeHtml(art.OwnerBlog.Url) + "\">" + EncodeHtml(art.OwnerBlog.Name) + "</a>";
			}
			if(art.Author != "") {
				if(art.AuthorUrl != "") {
					displayHeader = displayHeader + "<br>Author: <a href=\"" + EncodeHtml(art.AuthorUrl) + "\">" + EncodeHtml(art.Author) + "</a>";
				} else {
					displayHeader = displayHeader + "<br>Author: " + EncodeHtml(art.Author);
				}
				if(art.AuthorEmail != "") {
					displayHeader = displayHeader + " &nbsp;[ <a href=\"mailto:" + EncodeHtml(art.AuthorEmail) + "\">email</a> ]";
				}
			} else if(art.AuthorEmail != "") {
				displayHeader = displayHeader + "<br>Author: <a href=\"mailto:" + EncodeHtml(art.AuthorEmail) + "\">" + EncodeHtml(art.AuthorEmail) + "</a>";
			}
			if(art.PublishDate != "") {
				displayHeader = displayHeader + "<br>Published: " + MiscUtil.ParseDateTime(art.PublishDate).ToString();
			}
			if(art.ModifyDate != "") {
				displayHeader = displayHeader + "<br>Modified: " + MiscUtil.ParseDateTime(art.ModifyDate).ToString();
			}
			if(art.Modified) {
				displayHeader = displayHeader + "<div class=\"PBPreviewHeadInfo\">This article has been modified since it was last published.</div>";
			}
			return displayHeader;
		}

		/// <summary>
		/// The &amp; replacement has to come first. For "a&lt;b" the result is "a&amp;lt;b"; if
		/// &amp; were replaced last, that "&amp;lt;" would turn into "&amp;amp;lt;". Null gives "".
		/// </summary>
		private static string EncodeHtml(string text) {
			if(text == null) {return "";}
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
		}

		/// <summary>
		/// Casts the browser's current document. It has the template's body only after the first
		/// navigation in RefreshPreview has finished.
		/// </summary>
		private mshtml.HTMLDocument PreviewDocument {
			get {
				return (mshtml.HTMLDocument)ArticlePreview.Document;
			}
		}
		#endregion

		#region ArticleList Control
		/// <summary>
		/// Called from BlogBrowser_Load. PB_Setup runs only when a blog is already set.
		/// </summary>
		private void SetupArticleList() {
			ArticleList.PB_HandleSorting = true;
			ArticleList.Clear(true);
        	if(BlogObject != null) {
        		ArticleList.PB_Setup((short)1, "PowerBlog 2", BlogObject.Id);
        	}
		}

		/// <summary>
		/// Row 0 or below gives "". The column is looked up by its key, so the lookup holds after
		/// the user reorders columns.
		/// </summary>
		public string GetArticleRowId(int r) {
			if(r <= 0) {return "";}
			return (string)ArticleList.get_Cell(r,(int)ArticleList.get_ColumnIndex("COL_KEY")).Text;
		}

		/// <summary>
		/// The row's COL_KEY text is used as the key into Blog.Articles.
		/// </summary>
		public Article GetArticleFromRow(int row) {
			return Blog.Articles[GetArticleRowId(row)];
		}

        public void ResetArticleList() {
            ResetArticleList(Blog,Filter);
        }

		/// <summary>
		/// bResettingList makes SelectedArticle return null during a reload. bLoading stays true
		/// until BlogBrowser_Load finishes, which keeps ArticleList_Resize from saving the height
		/// while the control is set up.
		/// </summary>
		private bool bResettingList = false;
		private bool bLoading = true;
		/// <summary>
		/// lock is re-entrant on one thread, and the DoEvents calls below can run handlers that
		/// call back in here. The PB_Resetting check is therefore what ends a nested call early. A
		/// null blog throws NullReferenceException after the flag is cleared.
		/// </summary>
		public void ResetArticleList(Blog blog, ArticleFilter filter) {
			lock(this) {
				bResettingList = true;
				bool showDeleted = filter.ShowDeleted;
				oCurrentArticle = null;
				if(blog != null) {
					Status = "Loading, please wait...";
                    if(BlogLoading != null) {
                        BlogLoading(this,new System.EventArgs());
                    }
					Cursor = Cursors.AppStarting;

					//gotta get out of sync mode so we don't get data randomly replaced by library controls, causing our events to fire
					//this will get reset when we're done loading
					if(ArticleList.PB_Resetting) {
                        bResettingList = false;
						return;
					}
					ArticleList.PB_Resetting = true;
					
                    BlogObject = blog;
					Article prevSelected = SelectedArticle;

					//rm all rows
					ArticleList.PB_SetMousePointer((short)11);
					Application.DoEvents();
					ArticleList.Clear(false);
                    // The placeholder has blank author fields, so its preview header has no author
                    // line. Its Body is rewritten with a progress bar on each matching article,
                    // and LoadArt points at it so that RefreshPreview shows it while no row is
                    // selected.
                    Article art = new Article();
                    art.Author="";
                    art.AuthorNickname="";
                    art.AuthorEmail="";
                    art.AuthorUrl="";
                    art.CreateDate="";
                    
					LoadArt = art;

					art.Title = "[ loading... ]";
					AddArticleListRow(art);

					//hide our work from the person
					ArticleList.Redraw = false;

					//rm all rows
					ArticleList.Clear(false);

					int total = 0;
    				int articleCount = BlogObject.Articles.Count;
					// A null filter is replaced by a default ArticleFilter on the first pass. The
					// deleted check comes before Match: with showDeleted false, an article whose
					// Deleted is true is skipped without being matched.
					for(int cnt = 0;cnt<BlogObject.Articles.Count;cnt++) {
                        Article Art = BlogObject.Articles[cnt];
						if(filter == null) {
							filter = new ArticleFilter();
						}
						if(showDeleted && Art.Deleted || (!Art.Deleted && !showDeleted)) {
							if(filter.Match(Art)) {
								if(AddArticleListRow(Art)) {
									total++;
								}
                                
								// Progress is cnt / articleCount * 100 with the fraction cut off,
								// so 7 of 40 articles gives "17.5" and then 17, whatever the
								// locale's decimal separator. An exact value such as "25" has no
								// "." and leaves shLoadProgress unchanged, and the value never
								// reaches 100 inside the loop.
								string percent = ((((double)cnt/(double)articleCount)*(double)100)).ToString(System.Globalization.CultureInfo.InvariantCulture);
								if(percent.IndexOf(".") > -1) {
									percent = percent.Substring(0,percent.IndexOf("."));
									shLoadProgress = short.Parse(percent);
								}
								
								if(StatusTextChange != null) {
									StatusTextChange(this,new StatusUpdateEventArgs("Loading, please wait...",LoadProgress));
								}

								// The inner bar is LoadProgress*2 pixels wide inside a 202-pixel
								// table, so 50% draws a 100-pixel bar. The text reads, for
								// example, "7 article(s) of 40 (17%)".
								art.Body = "<table width=\"100%\" height=\"100%\" border=\"0\"><tr><td valign=\"middle\" align=\"center\"><table border=\"0\"><tr><td nowrap align=\"center\"><font size=\"2\">" + cnt + " article(s) of " + articleCount + " (" + LoadProgress + "%)</font><br><table border=\"1\" bgcolor=\"ffffff\" cellpadding=\"0\" cellspacing=\"0\" width=\"202\" height=\"7\" bordercolor=\"#e0e0e0\"><tr><td  bordercolor=\"#ffffff\" style=\"border=none;border-style:none\" nowrap><table border=\"0\" width=\"" + (LoadProgress*2) + "\" height=\"5\" cellspacing=\"0\" cellpadding=\"0\" bgcolor=\"#e0e0e0\"><tr><td nowrap><font size=\"1\">&nbsp;</font></td></tr></table></td></tr></table></td></tr></table></td></tr></table>";
								// Refreshing the preview and pumping messages on each matching
								// article keeps the progress bar and the window painting while the
								// grid's redraw is off.
								RefreshPreview();

								Application.DoEvents();
							}
						}
					}
					// Rows are added at the top one at a time, so the grid is sorted again once,
					// before redraw comes back.
					ArticleList.PB_ReSort();
					ArticleList.Redraw = true;
					if(ArticleList.Rows > 0) {
						if(prevSelected != null) {
							SelectedArticle = prevSelected;
						} else {
							// With no earlier selection, the first row's article replaces the
							// placeholder as LoadArt so the preview shows real content.
							LoadArt = GetArticleFromRow(1);
							RefreshPreview();
						}
					}

					//Turn off sync mode
					ArticleList.PB_SetMousePointer((short)0);
					// Clearing PB_Resetting here lets selection reads, hover and ArticleIdFromRow
					// work on the list again.
					ArticleList.PB_Resetting = false;
					Cursor = Cursors.Default;
					if(BlogLoaded != null) {
						BlogLoaded(this,new System.EventArgs());
					}
					Status = "Loaded.";

					// Row 1 is selected after the load, which replaces any selection restored from
					// prevSelected above. The list is no longer resetting, so SelectedArticle reads it.
					bResettingList = false;
					if(ArticleList.Rows > 0) {
						ArticleList.SelectedRow = 1;
						RefreshPreview();
					}
				} else {
                    bResettingList = false;
        			throw new NullReferenceException("A null value was sent to BlogBrowser.ResetArticleList(..) where a Blog object was expected.");
				}
                bResettingList = false;
			}
		}

		#region Row Manipulation
		/// <summary>
		/// RowBefore 0 lets the two-argument overload choose where the row goes.
		/// </summary>
		public bool AddArticleListRow(Article art) {
			return AddArticleListRow(art,0);
		}

		/// <summary>
		/// Returns false, adding nothing, when the owner blog reports that the article does not
		/// exist. With RowBefore 0 the row goes to the top when rows exist (1), or is appended (-1)
		/// to an empty grid. The grid row key is "blogId:articleId", but COL_KEY holds the bare
		/// article Id that the other lookups compare against.
		/// </summary>
		public bool AddArticleListRow(Article art,int RowBefore) { 
			//tho must exist (may not be added for other reasons, including AutoDownload=false)
			if(!art.OwnerBlog.ArticleExists(art)) {return false;}

			//add row
			if(RowBefore == 0) { //no rb specified
				if(ArticleList.Rows > 0) {
					RowBefore = 1;
				} else {
					RowBefore = -1;
				}
			}

			ArticleList.AddRow(RowBefore, art.OwnerBlog.Id + ":" + art.Id, true, 16, false, 1);
			
			//store row information in columns
			int row = 0;
			// After AddRow, an appended row is the last one and an inserted row sits at RowBefore.
			// Inserting at 1 into 5 rows puts the new row at row 1, and appending makes it row
			// Rows.
			if(RowBefore < 1) {
				row = ArticleList.Rows;
			} else {
				row = RowBefore;
			}
			
			ArticleList.get_Cell(row,GetArticleListRealColIndex("COL_KEY")).Text = art.Id;
			ArticleList.PB_SetArticleHdrColumn(row,GetArticleListRealColIndex("COL_BLOGKEY"),art.OwnerBlog.Id,ArticleList.Font.Name,!art.ReadState);
			ResetArticleListRow(art);

			return true;
		}

		/// <summary>
		/// The row is found by a COL_KEY lookup; GetArticleRow returns 0 when the article is not in
		/// the grid.
		/// </summary>
		public void RemoveArticleListRow(Article art) {
			int row = GetArticleRow(art);
			ArticleList.RemoveRow(row);
		}

		/// <summary>
		/// Returns early when the grid is empty or the article has no row. Every header cell is
		/// drawn bold while ReadState is false, and a read article has every cell unbolded
		/// explicitly. The preview is redrawn when the row belongs to CurrentArticle.
		/// </summary>
		public void ResetArticleListRow(Article art) {
			if(ArticleList.Rows == 0) {return;}
			int row = GetArticleRow(art);
			if(row == 0) {return;}
			
			// The date is parsed even when empty and then replaced by "", so an empty date string
			// shows as a blank cell whatever ParseDateTime returns for it.
			string createDate = MiscUtil.ParseDateTime(art.CreateDate).ToString();
			if(art.CreateDate == "") {createDate = "";}

			string publishDate = MiscUtil.ParseDateTime(art.PublishDate).ToString();
			if(art.PublishDate == "") {publishDate = "";}

			string modDate = MiscUtil.ParseDateTime(art.ModifyDate).ToString();
			if(art.ModifyDate == "") {modDate = "";}

			ArticleList.PB_SetArticleSigColumn(row,GetArticleListRealColIndex("COL_SIGNIFICANCE"),art.Significance);
			
			ArticleList.PB_SetArticlePubColumn(row,GetArticleListRealColIndex("COL_PUBLISH"),art.PublishDate,art.Modified,art.Deleted);
			
			ArticleList.PB_SetArticleHdrColumn(row,GetArticleListRealColIndex("COL_TITLE"),art.Title,ArticleList.Font.Name,!art.ReadState);
			ArticleList.PB_SetArticleHdrColumn(row,GetArticleListRealColIndex("COL_AUTHOR"),art.Author,ArticleList.Font.Name,!art.ReadState);
			ArticleList.PB_SetArticleHdrColumn(row,GetArticleListRealColIndex("COL_CREATEDATE"),createDate,ArticleList.Font.Name,!art.ReadState);
			ArticleList.PB_SetArticleHdrColumn(row,GetArticleListRealColIndex("COL_PUBLISHDATE"),publishDate,ArticleList.Font.Name,!art.ReadState);
			ArticleList.PB_SetArticleHdrColumn(row,GetArticleListRealColIndex("COL_MODIFYDATE"),modDate,ArticleList.Font.Name,!art.ReadState);
			ArticleList.PB_SetArticleHdrColumn(row,GetArticleListRealColIndex("COL_CATEGORY"),art.Category,ArticleList.Font.Name,!art.ReadState);
			ArticleList.PB_SetArticleHdrColumn(row,GetArticleListRealColIndex("COL_BLOGKEY"),art.OwnerBlog.Id,ArticleList.Font.Name,!art.ReadState);

			//mark the rows read state
			if(art.ReadState) {
				for(int i=1;i<=ArticleList.Columns;i++) {
					PBGrid6.cGridCell cell = ArticleList.get_Cell(row,i);
					cell.Font.Bold = false;
				}
			}

			if(AutoPreview) {
				string txt = art.BodyText;
				// Text of 200 characters or more is cut to 197 plus "...". A 250-character body
				// shows 200 characters; a 199-character body is shown whole.
				if(txt.Length >= 200) {
					txt = txt.Substring(0,197) + "...";
				}
				ArticleList.PB_SetArticleBdyColumn(row,GetArticleListRealColIndex("COL_BODY"),txt,true,ArticleList.Font.Name,false,true,System.Drawing.ColorTranslator.ToWin32(Color.Blue));
			} else {
				ArticleList.PB_SetArticleBdyColumn(row,GetArticleListRealColIndex("COL_BODY"),"",false,ArticleList.Font.Name,false,true,System.Drawing.ColorTranslator.ToWin32(Color.Blue));
			}
			if(art == CurrentArticle) {
				RefreshPreview();
			}
		}

		/// <summary>
		/// A linear scan of rows 1 to Rows comparing COL_KEY with art.Id. The first match wins, and
		/// 0 means the article has no row.
		/// </summary>
		public int GetArticleRow(Article art) {
			string id = art.Id;
			int keyColNum = GetArticleListRealColIndex("COL_KEY");
			int retRow = 0;
			for(int i = 0; i<ArticleList.Rows;i++) {
				PBGrid6.cGridCell cell = ArticleList.get_Cell(i+1,keyColNum);
				string val = (string)cell.Text;
				if(val == id) {
					return i+1;
				}
			}
			return retRow;
		}
		#endregion

		#region Column Stuff
		private int GetArticleListRealColIndex(string colKey) {
            //this just eliminates having to cast the damn thing every time we want the index
			return (int)ArticleList.get_ColumnIndex(colKey);
		}
		#endregion
		#endregion

		/// <summary>
		/// Drops the references this control holds. Any exception, including one from base.Dispose,
		/// is swallowed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            try {
                if( disposing ) {
                    oCurrentArticle = null;
                    oFilter = null;
                    BlogObject = null;
					if(components != null) {
						components.Dispose();
					}
                }
					
				base.Dispose( disposing );
            } catch {}
		}

		#region Component Designer generated code
		/// <summary>
		/// Builds the child controls and wires their handlers. ArticleReadTimer is set to 5000 ms
		/// and SaveRegSettingsTimer to 500 ms; PreloadTimer keeps the default interval. The find
		/// panel starts hidden, and the Plops tab starts unselected.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BlogBrowser));
			this.ArticleListTabs = new Crownwood.Magic.Controls.TabControl();
			this.ArticleListTab = new Crownwood.Magic.Controls.TabPage();
			this.ArticlePreview = new AxSHDocVw.AxWebBrowser();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.ArticleList = new AxPBGrid6.AxPBGrid();
			this.BrowserImages = new System.Windows.Forms.ImageList(this.components);
			this.PlopsTab = new Crownwood.Magic.Controls.TabPage();
			this.cmdExternUI = new System.Windows.Forms.Button();
			this.PlopConfigPanel = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.PlopList = new System.Windows.Forms.ListBox();
			this.PreloadTimer = new System.Windows.Forms.Timer(this.components);
			this.ArticleReadTimer = new System.Windows.Forms.Timer(this.components);
			this.FindPanel = new System.Windows.Forms.Panel();
			this.FindSimplePanel = new System.Windows.Forms.Panel();
			this.txtSimpleFind = new System.Windows.Forms.TextBox();
			this.cmdSimpleSearch = new System.Windows.Forms.Button();
			this.cmdFindAdvanced = new System.Windows.Forms.Button();
			this.SimpleFindClosePanel = new System.Windows.Forms.Panel();
			this.cmdFindClose = new System.Windows.Forms.Button();
			this.lblFind = new System.Windows.Forms.Label();
			this.SaveRegSettingsTimer = new System.Windows.Forms.Timer(this.components);
			this.ArticleListTabs.SuspendLayout();
			this.ArticleListTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ArticlePreview)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ArticleList)).BeginInit();
			this.PlopsTab.SuspendLayout();
			this.FindPanel.SuspendLayout();
			this.FindSimplePanel.SuspendLayout();
			this.SimpleFindClosePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// ArticleListTabs
			// 
			this.ArticleListTabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ArticleListTabs.IDEPixelArea = true;
			this.ArticleListTabs.Location = new System.Drawing.Point(0, 32);
			this.ArticleListTabs.Name = "ArticleListTabs";
			this.ArticleListTabs.SelectedIndex = 0;
			this.ArticleListTabs.SelectedTab = this.ArticleListTab;
			this.ArticleListTabs.Size = new System.Drawing.Size(400, 296);
			this.ArticleListTabs.TabIndex = 0;
			this.ArticleListTabs.TabPages.AddRange(new Crownwood.Magic.Controls.TabPage[] {
				this.ArticleListTab,
				this.PlopsTab});
			this.ArticleListTabs.SelectionChanged += new System.EventHandler(this.ArticleListTabs_SelectionChanged);
			// 
			// ArticleListTab
			// 
			this.ArticleListTab.Controls.Add(this.ArticlePreview);
			this.ArticleListTab.Controls.Add(this.splitter1);
			this.ArticleListTab.Controls.Add(this.ArticleList);
			this.ArticleListTab.ImageIndex = 0;
			this.ArticleListTab.ImageList = this.BrowserImages;
			this.ArticleListTab.Location = new System.Drawing.Point(0, 0);
			this.ArticleListTab.Name = "ArticleListTab";
			this.ArticleListTab.Size = new System.Drawing.Size(400, 271);
			this.ArticleListTab.TabIndex = 3;
			this.ArticleListTab.Title = "Articles";
			// 
			// ArticlePreview
			// 
			this.ArticlePreview.ContainingControl = this;
			this.ArticlePreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ArticlePreview.Enabled = true;
			this.ArticlePreview.Location = new System.Drawing.Point(0, 164);
			this.ArticlePreview.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ArticlePreview.OcxState")));
			this.ArticlePreview.Size = new System.Drawing.Size(400, 107);
			this.ArticlePreview.TabIndex = 6;
			this.ArticlePreview.StatusTextChange += new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler(this.ArticlePreview_StatusTextChange);
			this.ArticlePreview.NavigateComplete2 += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(this.ArticlePreview_NavigateComplete);
			this.ArticlePreview.NewWindow2 += new AxSHDocVw.DWebBrowserEvents2_NewWindow2EventHandler(this.ArticlePreview_NewWindow2);
			this.ArticlePreview.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.ArticlePreview_BeforeNavigate);
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.Control;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 160);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(400, 4);
			this.splitter1.TabIndex = 4;
			this.splitter1.TabStop = false;
			this.splitter1.MouseEnter += new System.EventHandler(this.splitter1_MouseEnter);
			this.splitter1.MouseLeave += new System.EventHandler(this.splitter1_MouseLeave);
			// 
			// ArticleList
			// 
			this.ArticleList.ContainingControl = this;
			this.ArticleList.Dock = System.Windows.Forms.DockStyle.Top;
			this.ArticleList.Enabled = true;
			this.ArticleList.Location = new System.Drawing.Point(0, 0);
			this.ArticleList.Name = "ArticleList";
			this.ArticleList.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ArticleList.OcxState")));
			this.ArticleList.Size = new System.Drawing.Size(400, 160);
			this.ArticleList.TabIndex = 7;
			this.ArticleList.KeyDownEvent += new AxPBGrid6.__PBGrid_KeyDownEventHandler(this.ArticleList_KeyDown);
			this.ArticleList.Resize += new System.EventHandler(this.ArticleList_Resize);
			this.ArticleList.MouseDownEvent += new AxPBGrid6.__PBGrid_MouseDownEventHandler(this.ArticleList_MouseDown);
			this.ArticleList.ColumnWidthStartChange += new AxPBGrid6.__PBGrid_ColumnWidthStartChangeEventHandler(this.ArticleList_ColumnWidthStartChange);
			this.ArticleList.DblClick += new AxPBGrid6.__PBGrid_DblClickEventHandler(this.ArticleList_DblClick);
			this.ArticleList.ColumnOrderChanged += new System.EventHandler(this.ArticleList_ColumnOrderChanged);
			this.ArticleList.ColumnWidthChanging += new AxPBGrid6.__PBGrid_ColumnWidthChangingEventHandler(this.ArticleList_ColumnWidthChanging);
			this.ArticleList.ColumnWidthChanged += new AxPBGrid6.__PBGrid_ColumnWidthChangedEventHandler(this.ArticleList_ColumnWidthChanged);
			this.ArticleList.ColumnClick += new AxPBGrid6.__PBGrid_ColumnClickEventHandler(this.ArticleList_ColumnClick);
			this.ArticleList.SelectionChange += new AxPBGrid6.__PBGrid_SelectionChangeEventHandler(this.ArticleList_SelectionChange);
			this.ArticleList.MouseMoveEvent += new AxPBGrid6.__PBGrid_MouseMoveEventHandler(this.ArticleList_MouseMove);
			this.ArticleList.MouseUpEvent += new AxPBGrid6.__PBGrid_MouseUpEventHandler(this.ArticleList_MouseUp);
			this.ArticleList.AfterMouseDown += new AxPBGrid6.__PBGrid_AfterMouseDownEventHandler(this.ArticleList_AfterMouseDown);
			// 
			// BrowserImages
			// 
			this.BrowserImages.ImageSize = new System.Drawing.Size(16, 16);
			this.BrowserImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("BrowserImages.ImageStream")));
			this.BrowserImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// PlopsTab
			// 
			this.PlopsTab.Controls.Add(this.cmdExternUI);
			this.PlopsTab.Controls.Add(this.PlopConfigPanel);
			this.PlopsTab.Controls.Add(this.splitter2);
			this.PlopsTab.Controls.Add(this.PlopList);
			this.PlopsTab.ImageIndex = 14;
			this.PlopsTab.ImageList = this.BrowserImages;
			this.PlopsTab.Location = new System.Drawing.Point(0, 0);
			this.PlopsTab.Name = "PlopsTab";
			this.PlopsTab.Selected = false;
			this.PlopsTab.Size = new System.Drawing.Size(400, 271);
			this.PlopsTab.TabIndex = 4;
			this.PlopsTab.Title = "Plops";
			// 
			// cmdExternUI
			// 
			this.cmdExternUI.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdExternUI.BackColor = System.Drawing.Color.Transparent;
			this.cmdExternUI.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cmdExternUI.Image = ((System.Drawing.Image)(resources.GetObject("cmdExternUI.Image")));
			this.cmdExternUI.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cmdExternUI.Location = new System.Drawing.Point(374, 2);
			this.cmdExternUI.Name = "cmdExternUI";
			this.cmdExternUI.Size = new System.Drawing.Size(24, 24);
			this.cmdExternUI.TabIndex = 7;
			this.cmdExternUI.Click += new System.EventHandler(this.cmdExternUI_Click);
			// 
			// PlopConfigPanel
			// 
			this.PlopConfigPanel.AutoScroll = true;
			this.PlopConfigPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PlopConfigPanel.Location = new System.Drawing.Point(124, 0);
			this.PlopConfigPanel.Name = "PlopConfigPanel";
			this.PlopConfigPanel.Size = new System.Drawing.Size(276, 271);
			this.PlopConfigPanel.TabIndex = 3;
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point(120, 0);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(4, 271);
			this.splitter2.TabIndex = 6;
			this.splitter2.TabStop = false;
			// 
			// PlopList
			// 
			this.PlopList.Dock = System.Windows.Forms.DockStyle.Left;
			this.PlopList.Location = new System.Drawing.Point(0, 0);
			this.PlopList.Name = "PlopList";
			this.PlopList.Size = new System.Drawing.Size(120, 264);
			this.PlopList.TabIndex = 5;
			this.PlopList.SelectedIndexChanged += new System.EventHandler(this.PlopList_SelectedIndexChanged);
			// 
			// PreloadTimer
			// 
			this.PreloadTimer.Tick += new System.EventHandler(this.PreloadTimer_Tick);
			// 
			// ArticleReadTimer
			// 
			this.ArticleReadTimer.Interval = 5000;
			this.ArticleReadTimer.Tick += new System.EventHandler(this.ArticleReadTimer_Tick);
			// 
			// FindPanel
			// 
			this.FindPanel.Controls.Add(this.FindSimplePanel);
			this.FindPanel.Controls.Add(this.lblFind);
			this.FindPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.FindPanel.DockPadding.All = 4;
			this.FindPanel.Location = new System.Drawing.Point(0, 0);
			this.FindPanel.Name = "FindPanel";
			this.FindPanel.Size = new System.Drawing.Size(400, 32);
			this.FindPanel.TabIndex = 1;
			this.FindPanel.Visible = false;
			// 
			// FindSimplePanel
			// 
			this.FindSimplePanel.Controls.Add(this.txtSimpleFind);
			this.FindSimplePanel.Controls.Add(this.cmdSimpleSearch);
			this.FindSimplePanel.Controls.Add(this.cmdFindAdvanced);
			this.FindSimplePanel.Controls.Add(this.SimpleFindClosePanel);
			this.FindSimplePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.FindSimplePanel.Location = new System.Drawing.Point(68, 4);
			this.FindSimplePanel.Name = "FindSimplePanel";
			this.FindSimplePanel.Size = new System.Drawing.Size(328, 24);
			this.FindSimplePanel.TabIndex = 1;
			// 
			// txtSimpleFind
			// 
			this.txtSimpleFind.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtSimpleFind.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtSimpleFind.Location = new System.Drawing.Point(0, 0);
			this.txtSimpleFind.Name = "txtSimpleFind";
			this.txtSimpleFind.Size = new System.Drawing.Size(152, 21);
			this.txtSimpleFind.TabIndex = 0;
			this.txtSimpleFind.Text = "";
			// 
			// cmdSimpleSearch
			// 
			this.cmdSimpleSearch.Dock = System.Windows.Forms.DockStyle.Right;
			this.cmdSimpleSearch.Location = new System.Drawing.Point(152, 0);
			this.cmdSimpleSearch.Name = "cmdSimpleSearch";
			this.cmdSimpleSearch.Size = new System.Drawing.Size(56, 24);
			this.cmdSimpleSearch.TabIndex = 2;
			this.cmdSimpleSearch.Text = "Search";
			this.cmdSimpleSearch.Click += new System.EventHandler(this.cmdSimpleSearch_Click);
			// 
			// cmdFindAdvanced
			// 
			this.cmdFindAdvanced.Dock = System.Windows.Forms.DockStyle.Right;
			this.cmdFindAdvanced.Location = new System.Drawing.Point(208, 0);
			this.cmdFindAdvanced.Name = "cmdFindAdvanced";
			this.cmdFindAdvanced.Size = new System.Drawing.Size(88, 24);
			this.cmdFindAdvanced.TabIndex = 1;
			this.cmdFindAdvanced.Text = "Advanced >>";
			this.cmdFindAdvanced.Click += new System.EventHandler(this.cmdFindAdvanced_Click);
			// 
			// SimpleFindClosePanel
			// 
			this.SimpleFindClosePanel.Controls.Add(this.cmdFindClose);
			this.SimpleFindClosePanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.SimpleFindClosePanel.Location = new System.Drawing.Point(296, 0);
			this.SimpleFindClosePanel.Name = "SimpleFindClosePanel";
			this.SimpleFindClosePanel.Size = new System.Drawing.Size(32, 24);
			this.SimpleFindClosePanel.TabIndex = 4;
			// 
			// cmdFindClose
			// 
			this.cmdFindClose.Dock = System.Windows.Forms.DockStyle.Right;
			this.cmdFindClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cmdFindClose.Image = ((System.Drawing.Image)(resources.GetObject("cmdFindClose.Image")));
			this.cmdFindClose.Location = new System.Drawing.Point(8, 0);
			this.cmdFindClose.Name = "cmdFindClose";
			this.cmdFindClose.Size = new System.Drawing.Size(24, 24);
			this.cmdFindClose.TabIndex = 3;
			this.cmdFindClose.Click += new System.EventHandler(this.cmdFindClose_Click);
			// 
			// lblFind
			// 
			this.lblFind.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblFind.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFind.Location = new System.Drawing.Point(4, 4);
			this.lblFind.Name = "lblFind";
			this.lblFind.Size = new System.Drawing.Size(64, 24);
			this.lblFind.TabIndex = 0;
			this.lblFind.Text = "Find";
			this.lblFind.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// SaveRegSettingsTimer
			// 
			this.SaveRegSettingsTimer.Interval = 500;
			this.SaveRegSettingsTimer.Tick += new System.EventHandler(this.SaveRegSettingsTimer_Tick);
			// 
			// BlogBrowser
			// 
			this.Controls.Add(this.ArticleListTabs);
			this.Controls.Add(this.FindPanel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "BlogBrowser";
			this.Size = new System.Drawing.Size(400, 328);
			this.Load += new System.EventHandler(this.BlogBrowser_Load);
			this.ArticleListTabs.ResumeLayout(false);
			this.ArticleListTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ArticlePreview)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ArticleList)).EndInit();
			this.PlopsTab.ResumeLayout(false);
			this.FindPanel.ResumeLayout(false);
			this.FindSimplePanel.ResumeLayout(false);
			this.SimpleFindClosePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		/// <summary>
		/// The saved list height is applied while bLoading is still true, so that resize does not
		/// start the save timer; bLoading is cleared last.
		/// </summary>
		private void BlogBrowser_Load(object sender, System.EventArgs e) {
        	SetupArticleList();
			PreloadTimer.Enabled = true;
			ArticleList.Height = App.UserViewSettings.ArticleListHeight;
			bLoading = false;
		}

		/// <summary>
		/// Throws IndexOutOfRangeException for a row below 1 and returns "" when the grid gives no
		/// cell. Both the row and the Id are written to the debug log.
		/// </summary>
		public string ArticleIdFromRow(int row) {
			App.Log("Selected row: " + row, BlogObjects.Util.LogLevel.Debug);
			if(row < 1) {
				throw new IndexOutOfRangeException();
			}
			string id = "";
			PBGrid6.cGridCell cell = ArticleList.get_Cell(row,GetArticleListRealColIndex("COL_KEY")); // make sure to use the "real" column index
			if(cell != null) {
				id = (string)cell.Text;
			}
			App.Log("Selected article id: " + id, BlogObjects.Util.LogLevel.Debug);
			return id;
		}

		/// <summary>
		/// Articles come back in the grid's current row order, rows 1 to Rows.
		/// </summary>
		public Article[] GetVisibleArticles() {
			ArrayList ret = new ArrayList();
			for(int i=0;i<ArticleList.Rows;i++) {
				ret.Add(GetArticleFromRow(i + 1));
			}
			return (Article[])ret.ToArray(typeof(Article));
		}

		/// <summary>
		/// A row whose key cell is empty raises no event. The previous article is taken from
		/// CurrentArticle, not from the grid.
		/// </summary>
		private void ArticleList_SelectionChange(object sender, AxPBGrid6.__PBGrid_SelectionChangeEvent e) {
			//raise the SelectedArticleChanged event
			Article prevArt = CurrentArticle;
			string id = ArticleIdFromRow(e.lRow);
			if(id != "") {
				Article selArt = Blog.Articles[id];
				SelectedArticleChanged(this,new BlogBrowserArticleChangedEventArgs(selArt,prevArt,e.lRow));
			}
		}

		private void ArticleList_ColumnClick(object sender, AxPBGrid6.__PBGrid_ColumnClickEvent e) {

		}

		/// <summary>
		/// The main form opens the article when it exists; otherwise this control opens its own
		/// editor.
		/// </summary>
		private void ArticleList_DblClick(object sender, AxPBGrid6.__PBGrid_DblClickEvent e) {
            if(App.fMainForm != null && SelectedArticle != null) {
                App.fMainForm.OpenArticle(SelectedArticle);
            } else {
                if(SelectedArticle != null) {
				    OpenArticle(SelectedArticle);
                }
			}
		}

        private void ArticleList_KeyDown(object sender, AxPBGrid6.__PBGrid_KeyDownEvent e) {
            if(e.keyCode == 13 || e.keyCode == 10) { //systems vary as to return, but basically any form of return should work the edit control
                if(App.fMainForm != null && SelectedArticle != null) {
                    App.fMainForm.OpenArticle(SelectedArticle);
                } else {
                    if(SelectedArticle != null) {
                        OpenArticle(SelectedArticle);
                    }
                }
            }
        }

        /// <summary>
        /// Without a main form, a new editor is built first and its Id is checked against the open
        /// editor windows. When one with that Id is already open, that window is shown and focused
        /// and the new editor is not shown.
        /// </summary>
        public void OpenArticle(Article art) {
            if(App.fMainForm != null && art != null) {
                App.fMainForm.OpenArticle(art);
            } else {
                ArticleEditor newEditor = new ArticleEditor(art,new BlogCollection(new Blog[]{art.OwnerBlog}));
                if(App.EditorWindows[newEditor.Id] == null) {
                    App.EditorWindows.Add(newEditor);
                    newEditor.Show();
                } else {
                    App.EditorWindows[newEditor.Id].Show();
                    App.EditorWindows[newEditor.Id].Focus();
                }
            }
		}
		
		private void ArticleList_MouseUp(object sender, AxPBGrid6.__PBGrid_MouseUpEvent e) {
			// The grid reports button 2 for the right button.
			if(RequestArticleListContextMenu != null && e.button == 2) { //right button
				RequestArticleListContextMenu(sender,e);
			}
        }

		private void ArticleList_MouseDown(object sender, AxPBGrid6.__PBGrid_MouseDownEvent e) {

		}

		private void ArticleList_AfterMouseDown(object sender, AxPBGrid6.__PBGrid_AfterMouseDownEvent e) {

		}

		private void ArticleList_ColumnWidthChanging(object sender, AxPBGrid6.__PBGrid_ColumnWidthChangingEvent e) {

		}

		private void ArticleList_ColumnWidthChanged(object sender, AxPBGrid6.__PBGrid_ColumnWidthChangedEvent e) {

		}

		private void ArticleList_ColumnOrderChanged(object sender, System.EventArgs e) {

		}

		private void ArticleList_ColumnWidthStartChange(object sender, AxPBGrid6.__PBGrid_ColumnWidthStartChangeEvent e) {

		}

		/// <summary>
		/// Rows 0 and above Rows are ignored. A cell lookup that throws is skipped.
		/// </summary>
		private void UnHoverRow(int row) {
			if(row == 0 || row > ArticleList.Rows) {return;}
			// Every column HoverRow coloured, 1 through Columns, is reset.
			for(int i=1;i<=ArticleList.Columns;i++) {
				PBGrid6.cGridCell cell = null;
				try {
					cell = ArticleList.get_Cell(row,i);
				} catch {}
				if(cell != null) {
					cell.DefaultBackColor();
				}
			}
		}

		/// <summary>
		/// Does nothing while HoverRows is false. The COL_BODY cell keeps its colour, and
		/// LastHoverRow is updated only when some other cell was coloured.
		/// </summary>
		private void HoverRow(int row) {
			if(HoverRows) {
				if(row == 0 || row > ArticleList.Rows) {return;}
				for(int i=1;i<=ArticleList.Columns;i++) {
					PBGrid6.cGridCell cell = null;
					try {
						cell = ArticleList.get_Cell(row,i);
					} catch {}
					if(cell != null) {
						if(ArticleList.get_ColumnKey(i) != "COL_BODY") {
							cell.BackColor = (uint)System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Beige);
							LastHoverRow = row;
						}
					}
				}
			}
		}

		private int LastHoverRow = 0;
		/// <summary>
		/// Read from the user's view settings once, when the control is created.
		/// </summary>
		private bool bHoverRows = App.UserViewSettings.ArticleListHoverRows;
		public bool HoverRows {
			get {return bHoverRows;}
			set {bHoverRows = value;}
		}
		/// <summary>
		/// While a reload runs, moving the mouse re-raises the loading progress. Otherwise the
		/// hover highlight moves to the row under the pointer, and the status becomes "Author:
		/// Title", followed by " - CreateDate" and " (Published: PublishDate)" when those are not
		/// empty.
		/// </summary>
		private void ArticleList_MouseMove(object sender, AxPBGrid6.__PBGrid_MouseMoveEvent e) {
			if(ArticleList.PB_Resetting) {
				if(StatusTextChange != null) {
					StatusTextChange(this,new StatusUpdateEventArgs("Loading, please wait...",LoadProgress));
				}
			} else {
				int c=0,r=0;
				ArticleList.CellFromPoint((int)e.x/15,(int)e.y/15,ref c,ref r);
				int row = c;
				if(row != LastHoverRow) {
					UnHoverRow(LastHoverRow);
					HoverRow(row);
				}
				if(row != 0) {
					Article Art = GetArticleFromRow(row);
					string autoStatus = Art.Author + ": " + Art.Title;
					if(Art.CreateDate != "") {
						autoStatus = autoStatus + " - " + Art.CreateDate;
					}
					if(Art.PublishDate != "") {
						autoStatus = autoStatus + " (Published: " + Art.PublishDate + ")";
					}
					if(StatusTextChange != null) {
						StatusTextChange(this,new StatusUpdateEventArgs(autoStatus));
					}
        		}
			}
		}
		#endregion

		#region Preload
		/// <summary>
		/// A one-shot timer: it turns itself off before the reload so that the reload runs only
		/// once per enable.
		/// </summary>
		private void PreloadTimer_Tick(object sender, System.EventArgs e) {
			PreloadTimer.Enabled = false;
			ResetArticleList(BlogObject, Filter);
		}
		#endregion

		#region Webbrowser Magic
		/// <summary>
		/// When the main form exists, a navigation in the preview is handed to its browser and
		/// cancelled here. Without a main form, links open inside the preview pane.
		/// </summary>
		private void ArticlePreview_BeforeNavigate(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e) {        
			// Cancel the event when it fires for anything but the initial display.
			if(PreviewDocument != null && App.fMainForm != null) {
				App.fMainForm.OpenBrowser(e.uRL.ToString());
				e.cancel = true;
			}
		}

		/// <summary>
		/// Ends the wait loop in RefreshPreview.
		/// </summary>
		private void ArticlePreview_NavigateComplete(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e) {
			bArticlePreviewNavigating = false;
		}

		private void ArticlePreview_NewWindow2(object sender, AxSHDocVw.DWebBrowserEvents2_NewWindow2Event e) {

		}

		/// <summary>
		/// The browser's status text goes through Status, so it reaches StatusTextChange too.
		/// </summary>
		private void ArticlePreview_StatusTextChange(object sender, AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEvent e) {
			Status = e.text;
		}
		#endregion

		#region Selection/delete stuff
		/// <summary>
		/// Nothing happens on the last row. The event is raised here with the article that was
		/// selected before the move and the new row.
		/// </summary>
		public void SelectNextArticle() {
			Article curArt = SelectedArticle;
			if(ArticleList.SelectedRow < ArticleList.Rows) {
				ArticleList.SelectedRow = ArticleList.SelectedRow + 1;
                Article newArt = GetArticleFromRow(ArticleList.SelectedRow);
				SelectedArticleChanged(this,new BlogBrowserArticleChangedEventArgs(newArt,curArt,ArticleList.SelectedRow));
			}
		}

		/// <summary>
		/// Nothing happens on row 1 or when no row is selected.
		/// </summary>
		public void SelectPreviousArticle() {
			Article curArt = SelectedArticle;
			if(ArticleList.SelectedRow > 1) {
				ArticleList.SelectedRow = ArticleList.SelectedRow - 1;
				Article newArt = GetArticleFromRow(ArticleList.SelectedRow);
				SelectedArticleChanged(this,new BlogBrowserArticleChangedEventArgs(newArt,curArt,ArticleList.SelectedRow));
			}
		}

		/// <summary>
		/// Compares the selected article's row, found again by Id, with the row count.
		/// </summary>
		public bool CanSelectNextArticle {
			get {
				if(SelectedArticle != null) {
					int row = GetArticleRow(SelectedArticle);
					return row < ArticleList.Rows;
				} else {
					return false;
				}
			}
		}
		public bool CanSelectPreviousArticle {
			get {
				if(SelectedArticle != null) {
					int row = GetArticleRow(SelectedArticle);
					return row > 1;
				} else {
					return false;
				}
			}
		}

		public bool CanDeleteArticle {
			get {
				return SelectedArticle != null;
			}
		}

		/// <summary>
		/// Deleting takes two steps. The first call only sets Deleted, and
		/// Blog_ArticleDeletedStateChanged then adds or removes the row according to Filter. A call
		/// on an article already marked deleted removes it from its blog, and this method removes
		/// the row only when RemoveArticle returns false.
		/// </summary>
		public void DeleteArticle(Article art) {
            if(art.Deleted) {
                if(!art.OwnerBlog.RemoveArticle(art)) {
                    RemoveArticleListRow(art);
                }
            } else {
                art.Deleted = true;
            }
		}

        public void RemovePost(Article art, bool bRepublish, bool bDelete) {
            art.OwnerBlog.RemoveRemotePost(art,bRepublish,bDelete);
        }
		#endregion

		#region Article Adding
		/// <summary>
		/// The title uses the incremented counter: with App.NewArticleCount at 4, the article is
		/// titled "Untitled5". Both branches pass RowBefore 0, so the new row goes to the top when
		/// rows exist.
		/// </summary>
		public Article CreateArticle() {
			return CreateArticle("");
		}
		public Article CreateArticle(string id) {
			Article art = Blog.CreateArticle(id);
			art.Title = "Untitled" + (++App.NewArticleCount);
			if(ArticleList.Rows > 0) {
				AddArticleListRow(art, 0);
			} else {
				AddArticleListRow(art);
			}
			return art;
		}

		/// <summary>
		/// Rewrites the COL_KEY cell of the first row holding the old Id, so later lookups find the
		/// article by its new Id. A null old value is ignored.
		/// </summary>
		private void UpdateArticleId(string oldValue, string newValue) {
			if(oldValue == null) {return;}
			for(int i=1;i<=ArticleList.Rows;i++) {
				string id = ArticleIdFromRow(i);
				if(id == oldValue) {
					PBGrid6.cGridCell idCell = ArticleList.get_Cell(i,GetArticleListRealColIndex("COL_KEY"));
					idCell.Text = newValue;
					return;
				}
			}
		}
		#endregion

		#region Article Object Sync
		/// <summary>
		/// "id" is compared case-sensitively, while the column names below are lower-cased first.
		/// The sender is cast to Article to redraw its row.
		/// </summary>
		private void Blog_ArticleSettingChanged(object sender, StringModifiedEventArgs e) {
			if(e.Name == "id") {
				UpdateArticleId(e.OldValue, e.NewValue);
			}
			if(e.Name.ToLower() == "publishdate" || e.Name.ToLower() == "title" || e.Name.ToLower() == "significance" || e.Name.ToLower() == "modifydate" || e.Name.ToLower() == "createdate" || e.Name.ToLower() == "author" || e.Name.ToLower() == "category") {
				ResetArticleListRow((Article)sender);
			}
		}

		/// <summary>
		/// When a row was removed and a row is still selected, the article on that row becomes
		/// CurrentArticle, which redraws the preview.
		/// </summary>
		private void Blog_ArticleRemoved(object sender, Blog.ArticleEventArgs e) {
			if(GetArticleRow(e.Article) > 0) {
				RemoveArticleListRow(e.Article);
				if(ArticleList.SelectedRow > 0 && ArticleList.SelectedRow <= ArticleList.Rows) {
					CurrentArticle = GetArticleFromRow(ArticleList.SelectedRow);
				}
			}
		}

		/// <summary>
		/// A one-shot timer: it marks the article selected when it fires, then redraws the row so
		/// its bold goes away.
		/// </summary>
		private void ArticleReadTimer_Tick(object sender, System.EventArgs e) {
			ArticleReadTimer.Enabled = false;
			Article sel = SelectedArticle;
			if(sel != null) {
				sel.ReadState = true;
				ResetArticleListRow(sel);
			}
		}

		/// <summary>
		/// Filter.Match decides visibility after a delete or undelete: a matching article without a
		/// row is added at the top, and one that no longer matches loses its row.
		/// </summary>
		private void Blog_ArticleDeletedStateChanged(object sender, Blog.ArticleEventArgs e) {
			Article art = e.Article;
			
			if(Filter.Match(art)) {
				if(GetArticleRow(art) == 0) {
					AddArticleListRow(art);
				}
			} else {
				if(GetArticleRow(art) != 0) {
					RemoveArticleListRow(art);
				}
			}

		}

		/// <summary>
		/// Acts only on Article senders and only while some article is selected. The preview is
		/// redrawn when the changed article has the selected article's Id.
		/// </summary>
		private void Blog_ArticleChanged(object sender, ElementModifiedEventArgs e) {
			if(sender.GetType() == typeof(Article) && SelectedArticle != null) {
				switch(e.ElementName.ToLower().Trim()) {
					case "title":
					case "body":
					case "description":
					case "createdate":
					case "modifydate":
					case "publishdate":
					case "category":
					case "author":
						ResetArticleListRow((Article)sender);
						if(SelectedArticle.Id == ((Article)sender).Id) {
							RefreshPreview();
						}
						break;
				}
			}
		}
		#endregion

		#region BlogView Sync
		/// <summary>
		/// The CurrentArticle setter already refreshes the preview, so the preview is drawn twice
		/// per selection change.
		/// </summary>
		private void OnSelectedArticleChanged(object sender, BlogBrowserArticleChangedEventArgs e) {
			CurrentArticle = e.SelectedArticle;
			RefreshPreview();
		}
		#endregion

		#region Plop Stuff
		/// <summary>
		/// PlopHandles maps each plop to the SettingChanged handler added for it, so that
		/// ResetPlopList can detach exactly that delegate. EventHandles is only read, by
		/// EventHandled.
		/// </summary>
		private Hashtable PlopHandles = new Hashtable();
		private Hashtable EventHandles = new Hashtable();
		/// <summary>
		/// Handlers from the last fill are detached before the list is rebuilt in Blog.Plops order.
		/// Selecting index 0 raises SelectedIndexChanged, which shows the first plop's
		/// configuration form.
		/// </summary>
		private void ResetPlopList() {
			System.Collections.IDictionaryEnumerator en = PlopHandles.GetEnumerator();
			for(int i=0;i<PlopHandles.Count;i++) {
				en.MoveNext();
				((Plop)en.Key).SettingChanged -= (StringModifiedEventHandler)en.Value;
			}
			PlopHandles.Clear();
			PlopList.Items.Clear();
			for(int i=0;i<Blog.Plops.Count;i++) {
				PlopList.Items.Add(Blog.Plops[i].Name);
				StringModifiedEventHandler d = new StringModifiedEventHandler(Plop_SettingChanged);
				Blog.Plops[i].SettingChanged += d;
				PlopHandles.Add(Blog.Plops[i],d);
			}
			if(PlopList.Items.Count > 0) {
				PlopList.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Only a configuration form that is a UserControl subclass can be placed in the panel;
		/// anything else, or null, shows the "not available" label.
		/// </summary>
		private void PlopList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int selection = PlopList.SelectedIndex;
			if(selection == -1) {return;}
			
			Plop plop = Blog.Plops[selection];
			IPlopConfigForm ctrl = plop.ConfigForm;
			if(ctrl != null) {
				if(ctrl.GetType().IsSubclassOf(typeof(UserControl))) {
					ShowPlopConfig(plop,(UserControl)ctrl);
				} else {
					ShowNoPlopConfig();
				}
			} else {
				ShowNoPlopConfig();
			}
        }

		/// <summary>
		/// The form is docked to fill the panel and named after the plop Id. Each of its three
		/// events gets a handler unless EventHandled reports one for this plop.
		/// </summary>
		private void ShowPlopConfig(Plop plop, UserControl ctrl) {
			if(ctrl == null) {ShowNoPlopConfig(); return;}
			PlopConfigPanel.Controls.Clear();
			for(int i=0;i<PlopConfigPanel.Controls.Count;i++) {
				PlopConfigPanel.Controls.RemoveAt(PlopConfigPanel.Controls.Count-i-1);
			}
			PlopConfigPanel.Controls.Add(ctrl);
			ctrl.Dock = DockStyle.Fill;
			ctrl.Location = new System.Drawing.Point(0, 0);
			ctrl.Name = plop.Id;
			ctrl.TabIndex = 5;
			if(!EventHandled(ctrl,"ShowScriptEditor",plop.Id)) {
				DescribedEventHandler evData = new DescribedEventHandler(ConfigForm_ShowScriptEditor);
				((IPlopConfigForm)ctrl).ShowScriptEditor += evData;
			}
			if(!EventHandled(ctrl,"ShowTemplateEditor",plop.Id)) {
				DescribedEventHandler evData = new DescribedEventHandler(ConfigForm_ShowTemplateEditor);
				((IPlopConfigForm)ctrl).ShowTemplateEditor += evData;
			}
			if(!EventHandled(ctrl,"ConfigSaved",plop.Id)) {
				EventHandler evData = new EventHandler(ConfigForm_ConfigSaved);
				((IPlopConfigForm)ctrl).ConfigSaved += evData;
			}
		}
		
		/// <summary>
		/// Replaces whatever the panel holds with a grey centred message label.
		/// </summary>
		private void ShowNoPlopConfig() {
			PlopConfigPanel.Controls.Clear();
			System.Windows.Forms.Label msgLabel = new System.Windows.Forms.Label();
			PlopConfigPanel.Controls.Add(msgLabel);
			msgLabel.Dock = DockStyle.Fill;
			msgLabel.ForeColor = SystemColors.ControlDark;
			msgLabel.Location = new System.Drawing.Point(124, 0);
			msgLabel.Name = "lblNoConfig";
			msgLabel.Size = new System.Drawing.Size(276, 303);
			msgLabel.TabIndex = 5;
			msgLabel.Text = "Plop Configuration Not Available";
			msgLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
		}

		private void Plops_PlopListChanged(object sender, System.EventArgs e) {
			ResetPlopList();
		}

		/// <summary>
		/// Returns true only when the object's type declares an event with this name and
		/// EventHandles has a key equal to key or to key + "_" + eventName. For key "p1" and
		/// "ConfigSaved", an entry "p1_ConfigSaved" matches. A type without the event always gives
		/// false.
		/// </summary>
		private bool EventHandled(object o, string eventName, string key) {
			System.Reflection.EventInfo[] info = o.GetType().GetEvents();
			System.Reflection.EventInfo ctrlInfo = null;
			for(int i=0;i<info.Length;i++) {
				if(((System.Reflection.EventInfo)info.GetValue(i)).Name == eventName) {
					ctrlInfo = ((System.Reflection.EventInfo)info.GetValue(i));
					break;
				}
			}
			if(ctrlInfo != null) {
				System.Collections.IDictionaryEnumerator en = EventHandles.GetEnumerator();
				for(int i=0;i<EventHandles.Count;i++) {
					en.MoveNext();
					if(en.Key == (object)key || en.Key.ToString() == key.ToString() + "_" + eventName) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A non-blank Description names the script to open. The editor comes from the main form
		/// when it exists; otherwise a new one is made and shown.
		/// </summary>
		private void ConfigForm_ShowScriptEditor(object sender, DescribedEventArgs e) {
			Plop thePlop = ((IPlopConfigForm)sender).Plop;
			if(App.fMainForm != null) {
				ScriptEditor scriptEditor = App.fMainForm.ShowScriptEditor(thePlop);
				if((e.Description.Trim() != "")) {
					scriptEditor.CurrentScript = thePlop.Scripts[e.Description];
				}
			} else {
				ScriptEditor scriptEditor = new ScriptEditor();
				scriptEditor.OwnerPlop = thePlop;
				if((e.Description.Trim() != "")) {
					scriptEditor.CurrentScript = thePlop.Scripts[e.Description];
				}
				scriptEditor.Show();
			}
		}

		/// <summary>
		/// Works like the script case, with Description naming a template.
		/// </summary>
		private void ConfigForm_ShowTemplateEditor(object sender, DescribedEventArgs e) {
			Plop thePlop = ((IPlopConfigForm)sender).Plop;
			if(App.fMainForm != null) {
				TemplateEditor templateEditor = App.fMainForm.ShowTemplateEditor(thePlop);
				if((e.Description.Trim() != "")) {
					templateEditor.CurrentTemplate = thePlop.Templates[e.Description];
				}
			} else {
				TemplateEditor templateEditor = new TemplateEditor();
				templateEditor.OwnerPlop = thePlop;
				if((e.Description.Trim() != "")) {
					templateEditor.CurrentTemplate = thePlop.Templates[e.Description];
				}
				templateEditor.Show();
			}
		}

		/// <summary>
		/// Only "plopName" changes are handled, and only the first list entry equal to the old name
		/// is renamed.
		/// </summary>
		private void Plop_SettingChanged(object sender, StringModifiedEventArgs e) {
			if(e.Name == "plopName") {
				for(int i=0;i<PlopList.Items.Count;i++) {
					if(((string)PlopList.Items[i]) == e.OldValue) {
						PlopList.Items[i] = e.NewValue;
						return;
					}
				}
			}
		}

		/// <summary>
		/// With AutoSaveBlogs on, the owning blog is saved and the view goes back to the Articles
		/// tab.
		/// </summary>
		private void ConfigForm_ConfigSaved(object sender, System.EventArgs e) {
			if(UserConfig.AutoSaveBlogs) {
				((IPlopConfigForm)sender).Plop.OwnerBlog.Save();
				CurrentView = BlogBrowserView.Article;
			}
		}

		/// <summary>
		/// A panel control that is not an IPlopConfigForm throws on the cast; the exception is
		/// caught and that control is skipped.
		/// </summary>
		public void UnloadPlopConfig(Plop plop) {
			int foundIndex = -1;
			for(int i=0;i<PlopConfigPanel.Controls.Count;i++) {
				try {
					IPlopConfigForm ctrl = ((IPlopConfigForm)PlopConfigPanel.Controls[i]);
					if(ctrl.Plop == plop) {
						foundIndex = i;
						break;
					}
				} catch {}
			}
			if(foundIndex > -1) {
				PlopConfigPanel.Controls.RemoveAt(foundIndex);
				// Nothing is selected until the plop has left the blog, so no row points past its plops.
				PlopList.SelectedIndex = -1;
			}
		}
		#endregion

		#region Misc Menthod Forwarding
		/// <summary>
		/// Switching to the Plops tab reruns the selection handler, and the main form's status is
		/// set to match the tab.
		/// </summary>
		private void ArticleListTabs_SelectionChanged(object sender, System.EventArgs e) {
			// The Plops tab gets a new form made on the plop's current settings, which may have changed since.
			if(CurrentView == BlogBrowserView.Plop) {PlopList_SelectedIndexChanged(PlopList, EventArgs.Empty);}
			if(App.fMainForm != null) {
				if(CurrentView == BlogBrowserView.Plop) {
					App.fMainForm.CurrentStatus = MainForm.StatusType.EditingPlop;
				} else {
					App.fMainForm.CurrentStatus = MainForm.StatusType.BrowsingArticles;
				}
			}
		}
		#endregion

		#region Plop configuration stuff
		/// <summary>
		/// After the plop's own UI is shown, the embedded form is reloaded so that it picks up
		/// changes made there.
		/// </summary>
		private void cmdExternUI_Click(object sender, System.EventArgs e) {
			Plop plop = SelectedPlop;
			if(plop != null) {
				SelectedPlop.ShowConfigUI(true, this.ParentForm);
				ReloadPlopConfig(plop);
			}
		}

		/// <summary>
		/// Shows the plop's configuration form again when it is the selected one: the form holds the
		/// values it was made with, so a change made in the plop's own window would not show.
		/// </summary>
		public void ReloadPlopConfig(Plop plop) {
			// Rerunning the selection handler asks the plop for its configuration form again and
			// places that in the panel.
			if(plop == SelectedPlop) {
				PlopList_SelectedIndexChanged(PlopList, EventArgs.Empty);
			}
		}
		#endregion

		#region Splitter highlighting
		/// <summary>
		/// The splitter is darkened while the pointer is over it and gets its normal colour back on
		/// leave.
		/// </summary>
		private void splitter1_MouseEnter(object sender, System.EventArgs e)
		{
			splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
		}

		private void splitter1_MouseLeave(object sender, System.EventArgs e)
		{
			splitter1.BackColor = System.Drawing.SystemColors.Control;
		}
		#endregion

		#region Sync stuff
        /// <summary>
        /// Only the "Name" setting is passed on, with the new value.
        /// </summary>
        private void Blog_SettingChanged(object sender, StringModifiedEventArgs e) {
            switch(e.Name) {
                case "Name":
                    if(BlogNameChanged != null) {
                        BlogNameChanged(this,new BasicBlogEventArgs((Blog)sender,"Name",e.NewValue));
                    }
                    break;
            }
        }
		#endregion

        #region Find Panel Stuff
        /// <summary>
        /// Runs only while the advanced area is collapsed. A comma in the text takes priority over
        /// spaces: "a, b" splits on the comma into "a" and " b", with the space kept. Body, title
        /// and category each get their own sub-filter of the words, and each sub-filter copies the
        /// current deleted flags.
        /// </summary>
        private void cmdSimpleSearch_Click(object sender, System.EventArgs e) {
            if(cmdFindAdvanced.Text == "Advanced >>") {
                string findText = txtSimpleFind.Text;
                //preserve deleted state of current filter, if any
                ArticleFilter body = new ArticleFilter();
                body.ShowDeleted = Filter.ShowDeleted;
                body.ShowUndeleted = Filter.ShowUndeleted;
                //split up words
                if(findText.IndexOf(" ") == -1 && findText.IndexOf(",") == -1) {
                    body.RequireContains.Add("Body",findText);
                } else {
                    if(findText.IndexOf(",") > -1) {
                        string[] finds = (findText).Split(',');
                        foreach(string val in finds) {
                            body.RequireContains.Add("Body",val);
                        }
                    } else if(findText.IndexOf(" ") > -1) {
                        string[] finds = (findText).Split(' ');
                        foreach(string val in finds) {
                            body.RequireContains.Add("Body",val);
                        }
                    }
                }
                
                ArticleFilter title = new ArticleFilter();
                title.ShowDeleted = Filter.ShowDeleted;
                title.ShowUndeleted = Filter.ShowUndeleted;
                //split up words
                if(findText.IndexOf(" ") == -1 && findText.IndexOf(",") == -1) {
                    title.RequireContains.Add("Title",findText);
                } else {
                    if(findText.IndexOf(",") > -1) {
                        string[] finds = (findText).Split(',');
                        foreach(string val in finds) {
                            title.RequireContains.Add("Title",val);
                        }
                    } else if(findText.IndexOf(" ") > -1) {
                        string[] finds = (findText).Split(' ');
                        foreach(string val in finds) {
                            title.RequireContains.Add("Title",val);
                        }
                    }
                }

                ArticleFilter cat = new ArticleFilter();
                cat.ShowDeleted = Filter.ShowDeleted;
                cat.ShowUndeleted = Filter.ShowUndeleted;
                //split up words
                if(findText.IndexOf(" ") == -1 && findText.IndexOf(",") == -1) {
                    cat.RequireContains.Add("Category",findText);
                } else {
                    if(findText.IndexOf(",") > -1) {
                        string[] finds = (findText).Split(',');
                        foreach(string val in finds) {
                            cat.RequireContains.Add("Category",val);
                        }
                    } else if(findText.IndexOf(" ") > -1) {
                        string[] finds = (findText).Split(' ');
                        foreach(string val in finds) {
                            cat.RequireContains.Add("Category",val);
                        }
                    }
                }

                //if the text is a VALID date, add date filters too
                //create date
                ArticleFilter createDate = null;
                // Text that parses to a date after 1 January 1500 adds an exact-match sub-filter
                // on the RFC 822 form of that date; a parse failure leaves that sub-filter null
                // and out of the search.
                try {
                    DateTime valDateCr = MiscUtil.ParseDateTime(findText);
                    if(valDateCr > DateTime.Parse("January 1, 1500")) {
                        createDate = new ArticleFilter();
                        createDate.ShowDeleted = Filter.ShowDeleted;
                        createDate.ShowUndeleted = Filter.ShowUndeleted;
                        createDate.RequireMatch.Add("CreateDate",MiscUtil.DateToRFC822String(valDateCr,true));
                    }
                } catch {}
                //modify date
                ArticleFilter modDate = null;
                try {
                    DateTime valDateMo = MiscUtil.ParseDateTime(findText);
                    if(valDateMo > DateTime.Parse("January 1, 1500")) {
                        modDate = new ArticleFilter();
                        modDate.ShowDeleted = Filter.ShowDeleted;
                        modDate.ShowUndeleted = Filter.ShowUndeleted;
                        modDate.RequireMatch.Add("ModifyDate",MiscUtil.DateToRFC822String(valDateMo,true));
                    }
                } catch {}
                //publish date
                ArticleFilter publishDate = null;
                try {
                    DateTime valDatePu = MiscUtil.ParseDateTime(findText);
                    if(valDatePu > DateTime.Parse("January 1, 1500")) {
                        publishDate = new ArticleFilter();
                        publishDate.ShowDeleted = Filter.ShowDeleted;
                        publishDate.ShowUndeleted = Filter.ShowUndeleted;
                        publishDate.RequireMatch.Add("PublishDate",MiscUtil.DateToRFC822String(valDatePu,true));
                    }
                } catch {}

                //make filter
                ArticleFilter finalFilter = new ArticleFilter();
                finalFilter.ShowDeleted = Filter.ShowDeleted;
                finalFilter.ShowUndeleted = Filter.ShowUndeleted;
                finalFilter.SubFilters.Add(body);
                finalFilter.SubFilters.Add(title);
                finalFilter.SubFilters.Add(cat);
                if(createDate != null) {
                    finalFilter.SubFilters.Add(createDate);
                }
                if(modDate != null) {
                    finalFilter.SubFilters.Add(modDate);
                }
                if(publishDate != null) {
                    finalFilter.SubFilters.Add(publishDate);
                }
                // With Any, an article needs to match only one of the sub-filters. Assigning
                // Filter reloads the grid.
                finalFilter.SubFiltersMatchQuality = ArticleFilter.MatchQuality.Any;
                Filter = finalFilter;
            }
        }

        /// <summary>
        /// Height 0 hides the panel in a way that ShowFind treats as closed. The current filter
        /// keeps its deleted flags and loses its sub-filters, and the assignment reloads the grid.
        /// </summary>
        private void cmdFindClose_Click(object sender, System.EventArgs e) {
            FindPanel.Height = 0;
            ArticleFilter clear = Filter;
            clear.SubFilters.Clear();
            Filter = clear;
        }

        /// <summary>
        /// Switches the panel between 32 and 128 pixels high. While it is expanded, the simple
        /// search box and button are disabled, and cmdSimpleSearch_Click checks this button's text
        /// as well.
        /// </summary>
        private void cmdFindAdvanced_Click(object sender, System.EventArgs e) {
            if(cmdFindAdvanced.Text == "Advanced >>") {
                cmdFindAdvanced.Text = "<< Advanced";
                FindPanel.Height = 128;
                cmdSimpleSearch.Enabled = false;
                txtSimpleFind.Enabled = false;
            } else {
                FindPanel.Height = 32;
                cmdFindAdvanced.Text = "Advanced >>";
                cmdSimpleSearch.Enabled = true;
                txtSimpleFind.Enabled = true;
            }
        }

        /// <summary>
        /// The text box gets focus only at the simple 32-pixel height, not while the advanced area
        /// is open.
        /// </summary>
        public void ShowFind() {
            if(FindPanel.Height == 0 || !FindPanel.Visible) {
                FindPanel.Height = 32;
                FindPanel.Visible = true;
            }
            FindPanel.Focus();
            if(FindPanel.Height == 32) {
                txtSimpleFind.Focus();
            }
        }
        #endregion

		#region Remember Settings Stuff
		/// <summary>
		/// A resize after loading only starts the 500 ms timer. The height is read when the timer
		/// fires.
		/// </summary>
		private bool bResizedList = false;
		private void ArticleList_Resize(object sender, System.EventArgs e) {
			if(!bLoading) {
				bResizedList = true;
				SaveRegSettingsTimer.Enabled = true;
			}
		}

		/// <summary>
		/// The timer is one-shot: it turns itself off, then saves the list height when a resize was
		/// recorded.
		/// </summary>
		private void SaveRegSettingsTimer_Tick(object sender, System.EventArgs e) {
			SaveRegSettingsTimer.Enabled = false;
			if(bResizedList) {
				App.UserViewSettings.ArticleListHeight = ArticleList.Height;
			}
		}
		#endregion
	}
}
