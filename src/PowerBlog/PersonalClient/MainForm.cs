/*
 * Keeps the main window's shared state: its controls, a status history, the loaded blog, RSS and
 * newsgroup collections, and an optional log file. The constructor opens the log file when
 * settings ask for it, then builds the controls, then selects the blog tree, which refreshes the
 * status text and view. Other members let code find or switch the selected document tab and the
 * selected control, and listen for load progress. LogLevel keeps the setting and the menu check
 * marks in step. Dispose empties the blog and RSS collections and closes the log before disposing
 * the designer components.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web.Services.Description;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using static Galvirel.Applications.PowerBlog.BlogObjects.Util;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ContextMenu BlogContextMenu;
		private System.Windows.Forms.MenuItem mnuRemoveBlog;
		private AxSHDocVw.AxWebBrowser IETool;
		private System.Windows.Forms.Label lblWebsListTopPanel;
		private System.Windows.Forms.Label lblRssListTopPanel;
		private System.Windows.Forms.Label lblNgListTopPanel;
		private System.Windows.Forms.ContextMenu PlopContextMenu;
		private System.Windows.Forms.ContextMenu TemplateContextMenu;
		private System.Windows.Forms.ContextMenu ScriptContextMenu;
		private System.Windows.Forms.StatusBarPanel StatusProgressBar;
		private System.Windows.Forms.Timer StatusProgressBarTest;
		private System.Windows.Forms.ContextMenu WebsContextMenu;
		private System.Windows.Forms.ContextMenu RssContextMenu;
		private System.Windows.Forms.ContextMenu NewsgroupContextMenu;
		private System.Windows.Forms.MenuItem WebsContextMenu_Remove;
		private System.Windows.Forms.MenuItem RssContextMenu_Remove;
		private System.Windows.Forms.MenuItem NewsgroupContextMenu_Remove;
		private System.Windows.Forms.TreeView RssTree;
		private System.Windows.Forms.TreeView NntpTree;
		private System.Windows.Forms.MenuItem WebsContextMenu_View;
		private System.Windows.Forms.MenuItem RssContextMenu_View;
		private System.Windows.Forms.MenuItem NewsgroupContextMenu_View;
		private System.Windows.Forms.ToolBarButton tbuttonSep5;
		private System.Windows.Forms.ToolBarButton tbuttonBrowse;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem LogMenuClear;
		private System.Windows.Forms.Timer RssSyncTimer;
		private System.Windows.Forms.ToolBarButton tbuttonSep6;
		private System.Windows.Forms.ToolBarButton tbuttonSync;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem RssContextMenu_Sync;
		private System.Windows.Forms.MenuItem NewsgroupContextMenu_Sync;
		private System.Windows.Forms.MenuItem menuItem4;
		private Crownwood.Magic.Controls.TabPage RssListTab;
		private System.Windows.Forms.ToolBarButton tbuttonRefresh;
		public System.Windows.Forms.RichTextBox txtLog;

		/// <summary>
		/// Idle is the first member, so it is also the enum's default value, which the status
		/// fields below rely on when they start as Idle.
		/// </summary>
		public enum StatusType
		{
			Idle,
			OpeningBlog,
			OpeningPost,
			OpeningPlop,
			SavingBlog,
			EditingPost,
			EditingPlop,
			PublishingBlog,
			PublishingPost,
			Browsing,
			BrowsingWeb,
			BrowsingRss,
			BrowsingNntp,
			Syncing,
			Finding,
			FindingReplacing,
			BrowsingArticles,
			EditingArticle,
			PublishingArticle,
			RemovingArticle,
			PlopImporting,
			PlopExporting,
			ModifyingPlopAsset
		}

		// *** CLASS-LEVEL CONSTANTS *** //
		// Icons
		public const int ICON_BLOG_CLOSED	    = 61,
									ICON_BLOG_OPEN	    = 62;

		private const int IMG_BLOG					= 45, 
						  IMG_WEB					= 37;


		private LoadStatusUpdateEventHandler evtLoadStatusUpdate;
		/// <summary>
		/// The accessors are marked Synchronized, so on this instance event they lock the form, and
		/// subscribing and unsubscribing from different threads cannot lose a handler.
		/// Delegate.Combine with a null list returns just the new handler, and Remove returns null
		/// once the last handler is gone.
		/// </summary>
		public event LoadStatusUpdateEventHandler LoadStatusUpdate
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				evtLoadStatusUpdate = (LoadStatusUpdateEventHandler)System.Delegate.Combine(evtLoadStatusUpdate, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				evtLoadStatusUpdate = (LoadStatusUpdateEventHandler)System.Delegate.Remove(evtLoadStatusUpdate, value);
			}
		}
		/// <summary>
		/// Does nothing when no handler is attached; otherwise passes the status text and progress
		/// value unchanged in a StatusUpdateEventArgs, with the form as sender.
		/// </summary>
		private void RaiseLoadStatusUpdate(string Status, short Progress1to100)
		{
			if (evtLoadStatusUpdate != null) {
				evtLoadStatusUpdate(this, new StatusUpdateEventArgs(Status, Progress1to100));
			}
		}


		private BlogCollection clnLoadedBlogs = null;
		/// <summary>
		/// The first non-null collection from BlogTree.LoadedBlogs is cached and returned from then
		/// on. If the tree returns null, nothing is cached and the next read asks again.
		/// </summary>
		public BlogCollection LoadedBlogs
		{
			get
			{
				if (clnLoadedBlogs == null)
				{
					clnLoadedBlogs = this.BlogTree.LoadedBlogs;
				}

				return clnLoadedBlogs;
			}
		}

		private System.Collections.Specialized.NameValueCollection clnWebSites = null;
		/// <summary>
		/// Built empty on first read and kept after that, so callers can add to it without a null
		/// check. A NameValueCollection can hold several values under one key.
		/// </summary>
		public System.Collections.Specialized.NameValueCollection WebSites
		{
			get
			{
				if (clnWebSites == null)
				{
					clnWebSites = new System.Collections.Specialized.NameValueCollection();
				}

				return clnWebSites;
			}
		}

		private System.Windows.Forms.Timer StatusbarTicker;
		private System.Windows.Forms.ImageList Images32;
		private Crownwood.Magic.Controls.TabControl OutputTabs;
		private Crownwood.Magic.Controls.TabPage LogTab;
		private Crownwood.Magic.Controls.TabControl ViewTabs;
		private System.Windows.Forms.PictureBox BlogTitlePic;
		private System.Windows.Forms.Label BlogTitle;
		private System.Windows.Forms.ToolBar MainToolbar;
		private System.Windows.Forms.Panel BlogTitleArea;
		private System.Windows.Forms.Panel MainArea;
		private System.Windows.Forms.ToolBarButton tbuttonNewArticle;
		private System.Windows.Forms.ToolBarButton tbuttonSep1;
		private System.Windows.Forms.ToolBarButton tbuttonAddBlog;
		private System.Windows.Forms.ToolBarButton tbuttonOpenBlog;
		private System.Windows.Forms.ToolBarButton tbuttonSaveBlog;
		private System.Windows.Forms.ToolBarButton tbuttonSep2;
		private System.Windows.Forms.ToolBarButton tbuttonAddPlop;
		private System.Windows.Forms.ToolBarButton tbuttonPublish;
		private System.Windows.Forms.ToolBarButton tbuttonSep3;
		private System.Windows.Forms.ToolBarButton tbuttonUp;
		private System.Windows.Forms.ToolBarButton tbuttonDown;
		private System.Windows.Forms.ToolBarButton tbuttonSep4;
		private System.Windows.Forms.ToolBarButton tbuttonDelete;
		private System.Windows.Forms.Splitter LogSplitter;
		private System.Windows.Forms.Panel ToolbarPanel;
		private System.Windows.Forms.PictureBox ToolbarHandle;
		private System.Windows.Forms.Panel ToolbarHandlePanel;
		private Crownwood.Magic.Controls.TabPage WebTreeTab;
		private Crownwood.Magic.Controls.TabPage BlogTreeTab;
		private Crownwood.Magic.Controls.TabPage NewsgroupsTab;
		private BlogTreeView BlogTree;
		private System.Windows.Forms.Label lblBlogListTopPanel;
		private System.Windows.Forms.TreeView WebTree;
		private System.Windows.Forms.Button cmdHideViewDesc;
		private System.Windows.Forms.Button cmdHideViewDesc2;
		private System.Windows.Forms.Button cmdHideViewDesc3;
		private System.Windows.Forms.Button cmdHideViewDesc4;
		private System.Windows.Forms.Panel ViewDescPanel;
		private System.Windows.Forms.Button ViewDescAddButton;
		private System.Windows.Forms.Panel ViewDescPanel2;
		private System.Windows.Forms.Panel ViewDescPanel3;
		private System.Windows.Forms.Panel ViewDescPanel4;
		private System.Windows.Forms.Button ViewDescAddButton2;
		private System.Windows.Forms.Button ViewDescAddButton3;
		private System.Windows.Forms.Button ViewDescAddButton4;
		private System.Windows.Forms.Label lblViewDesc;
		private System.Windows.Forms.Label lblViewDesc2;
		private System.Windows.Forms.Label lblViewDesc3;
		private System.Windows.Forms.Label lblViewDesc4;
		private System.Windows.Forms.StatusBar sbStatusBar;
		private System.Windows.Forms.StatusBarPanel MainStatusPanel;
		private System.Windows.Forms.StatusBarPanel DateTimePanel;
		private System.Windows.Forms.StatusBarPanel StatusImagePanel;
		private System.Windows.Forms.ImageList Images16;
		private System.Windows.Forms.StatusBarPanel OperationStatus;
		internal Crownwood.Magic.Controls.TabControl DocList;
		private System.Windows.Forms.Splitter ViewSplitter;
		private Crownwood.Magic.Menus.MenuControl MainMenu;
		private System.Windows.Forms.ContextMenu LogContextMenu;
		private System.Windows.Forms.MenuItem LogMenuCopy;
		private System.Windows.Forms.MenuItem LogMenuCopyAll;
		private System.Windows.Forms.Panel DocListContainer;
		private System.Windows.Forms.OpenFileDialog OpenDialog;
		private System.Windows.Forms.SaveFileDialog SaveDialog;
		private System.Windows.Forms.Splitter BlogsArticlesSplitter;
		private System.ComponentModel.IContainer components;
		private UserConfig oUserConfig;

		/// <summary>
		/// The getter catches any exception and returns null, which covers the case where no tab is
		/// selected and SelectedTab is null.
		/// </summary>
		public System.Windows.Forms.Control SelectedTabControl
		{
			get
			{
				try
				{
					return this.DocList.SelectedTab.Control;
				}
				catch
				{
					return null;
				}
			}
			// Searches the tab pages in order and selects the first one hosting the given control;
			// for example, with three tabs and the control on the second, SelectedIndex becomes 1.
			// If no page hosts the control, an exception is thrown and the selection does not
			// change.
			set
			{
				for (int i = 0; i < this.DocList.TabPages.Count; i++)
				{
					if (this.DocList.TabPages[i].Control == value)
					{
						this.DocList.SelectedIndex = i;
						return;
					}
				}

				throw new Exception("Specified control not found.");
			}
		}


		private System.Windows.Forms.Control ctrlSelectedControl = null;

		/// <summary>
		/// Reading falls back to BlogTree while nothing is stored, so setting null makes BlogTree
		/// the answer again.
		/// </summary>
		public System.Windows.Forms.Control SelectedControl
		{
			get
			{
				return ctrlSelectedControl == null ? BlogTree : ctrlSelectedControl;
			}
			set
			{
				// The value is stored before ResetStatusText and UpdateView run, so both already
				// see the new selection.
				ctrlSelectedControl = value;
				ResetStatusText();
				UpdateView();
			}
		}


		/// <summary>
		/// Kept apart from the blog tree's LoadedBlogs; Dispose clears this collection along with
		/// the tree's.
		/// </summary>
		public BlogCollection RssBlogs = new BlogCollection();
		public BlogCollection NntpBlogs = new BlogCollection();

		/// <summary>
		/// Starts from the saved view settings when the form is built, so a level chosen in an
		/// earlier session applies at once.
		/// </summary>
		private Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel llLogLevel = App.UserViewSettings.LogLevel;
		public Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel LogLevel
		{
			get
			{
				return llLogLevel;
			}
			set
			{
				// The new level is written to the field and to App.UserViewSettings, so the
				// property and the saved setting agree.
				llLogLevel = value;

				App.UserViewSettings.LogLevel = value;

				// Each of the four menu items is looked up by its exact caption, including the
				// ampersand, and is checked only if it matches the value, so one level is checked
				// at a time. Renaming a menu caption breaks this lookup.
				MainMenu.MenuCommands["&View"].MenuCommands["Log"].MenuCommands["Log &Level"].MenuCommands["&NONE"].Checked = (value == Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel.None);
				MainMenu.MenuCommands["&View"].MenuCommands["Log"].MenuCommands["Log &Level"].MenuCommands["&BASIC"].Checked = (value == Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel.Basic);
				MainMenu.MenuCommands["&View"].MenuCommands["Log"].MenuCommands["Log &Level"].MenuCommands["DE&TAILED"].Checked = (value == Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel.Detailed);
				MainMenu.MenuCommands["&View"].MenuCommands["Log"].MenuCommands["Log &Level"].MenuCommands["DE&BUG"].Checked = (value == Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel.Debug);
			}
		}

		/// <summary>
		/// Returns the same object as App.UserViewSettings, so changes made through this property
		/// go straight to the shared settings.
		/// </summary>
		public ViewConfig ViewSettings
		{
			get
			{
				return App.UserViewSettings;
			}
		}


		// *** CLASS-LEVEL PRIVATE VARIABLES *** //
		private string RealStatusText = "";
		/// <summary>
		/// The current status plus five older slots, all starting as Idle.
		/// </summary>
		private MainForm.StatusType stCurrentStatus = StatusType.Idle;
		private MainForm.StatusType stPreviousStatus0 = StatusType.Idle;
		private MainForm.StatusType stPreviousStatus1 = StatusType.Idle;
		private MainForm.StatusType stPreviousStatus2 = StatusType.Idle;
		private MainForm.StatusType stPreviousStatus3 = StatusType.Idle;
		private MainForm.StatusType stPreviousStatus4 = StatusType.Idle;

		/// <summary>
		/// These are ints rather than bools, so each one can count above one.
		/// </summary>
		internal int bStatus_OpeningBlog      = 0, 
					 bStatus_OpeningPost      = 0, 
					 bStatus_OpeningPlop      = 0,
					 bStatus_SavingBlog       = 0,
					 bStatus_EditingPost      = 0,
					 bStatus_EditingPlop      = 0, 
					 bStatus_PublishingBlog   = 0,
					 bStatus_PublishingPost   = 0,
					 bStatus_Finding          = 0,
					 bStatus_FindingReplacing = 0;

		/// <summary>
		/// Built from SystemColors.ControlDark when the form is created, so it does not follow a
		/// later change to the system colour scheme.
		/// </summary>
		private System.Drawing.Pen ProgressPen = new Pen(System.Drawing.SystemColors.ControlDark);
		private bool bMenuToggle = false;

		private int iStatusIconToggle = 0;
		private int iBlogEnumerator = 0;

		/// <summary>
		/// Public and keyed by whatever callers choose to store; a Hashtable throws if a key is
		/// added twice.
		/// </summary>
		public System.Collections.Hashtable OpenedTemplateEditors = new Hashtable();
		public System.Collections.Hashtable OpenedScriptEditors = new Hashtable();

		private System.Collections.Hashtable EditorWindowEventHandlers = new System.Collections.Hashtable();

		/// <summary>
		/// Stays null unless LogToFile was on when the form was created; Dispose checks for null
		/// before closing it.
		/// </summary>
		private System.IO.FileStream LogFile = null;
		private System.IO.StreamWriter LogFileWriter = null;


		public bool			Initialized = false;

		public MainForm()
		{
			// FileMode.Create overwrites any existing PowerBlog.log, so each run starts a fresh
			// log. The file is opened before InitializeComponent, so it is already open while the
			// controls are being built.
			if (App.UserViewSettings.LogToFile)
				LogFile = System.IO.File.Open(App.AppDir + @"\PowerBlog.log", System.IO.FileMode.Create, System.IO.FileAccess.Write);

			// Must run before the selection below, because the SelectedControl setter calls
			// UpdateView and needs BlogTree to exist.
			InitializeComponent();

			// Initial Settings
			this.SelectedControl = this.BlogTree;
		}

		protected override void Dispose( bool disposing )
		{
			// Managed cleanup runs only when disposing is true; if this is reached from
			// finalization, only base.Dispose runs.
			if( disposing )
			{
				// Both collections are emptied before the log is closed and the components are
				// disposed.
				this.BlogTree.LoadedBlogs.Clear();
				this.RssBlogs.Clear();
				// The log file is released with the form.
				if (LogFileWriter != null) LogFileWriter.Close();
				// StreamWriter.Close flushes buffered text before releasing its stream, and the
				// writer is closed before the file stream.
				if (LogFile != null) LogFile.Close();
	
				if(components != null )
				{
					components.Dispose();
				}
			}
			// Called whether or not disposing is true, so the base Form always releases its own
			// resources.
			base.Dispose( disposing );
		}

		#region " Misc "

		short progress = 0;

		private bool bLogFontResetting = false;

		#endregion
	}
}
