/*
 * Lets the PowerBlog main window import, export, create and open blogs, their articles and plops
 * through modal dialogs, and keep one script or template editor open per plop. Blogs reach the
 * window through LoadBlog, which reuses an already loaded instance or adds the blog to the blog
 * tree, and OpenBlog then shows it. Most dialog methods set CurrentStatus on entry and call
 * RevertStatus on each exit path. LoadUserDefaults and SaveUserDefaults carry the lists of blogs,
 * web sites, RSS and newsgroup subscriptions between sessions through UserConfig.
 */
namespace Galvirel.Applications.PowerBlog.PersonalClient {
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Xml;
	using System.IO;
	using Galvirel.Applications.PowerBlog.BlogObjects;
	using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
	using Galvirel.Applications.PowerBlog.BlogObjects.Rss;
	using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
	using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;
	using Galvirel.Applications.PowerBlog.Controls;

	///<summary>
	///The mainform for the PowerBlog Manager application.
	///</summary>
	public partial class MainForm : System.Windows.Forms.Form {

		#region Import methods.
		///<summary>
		///Shows the modal Import Blog Articles dialog.
		///</summary>
		public bool ShowImportBlogArticlesDialog() {
			// Without a selected blog there is nowhere to import into, so the method gives up
			// before showing any dialog.
			if ( SelectedBlog == null ) {
				return false;
			}
			if ( MessageBox.Show( this, "Import articles into selected blog (\"" + SelectedBlog.Name + "\" [" + SelectedBlog.Id + "])?", "Import articles to blog?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question ) == DialogResult.Cancel ) {
				return false;
			}
			OpenFileDialog oDialog = new OpenFileDialog();
			oDialog.Filter = "Blog archives (*.blog)|*.blog|Article files (*.ba)|*.ba|HTML files (*.htm, *.html)|*.htm;*.html";
			oDialog.Multiselect = true;
			if (oDialog.ShowDialog(this) == DialogResult.Cancel ) {
				return false;
			}
			try {
				foreach ( string sItem in oDialog.FileNames ) {
					// FilterIndex is 1-based, so subtracting one maps the chosen filter to cases 0
					// to 2. Every selected file is handled by the chosen filter rather than its
					// own extension; picking "Article files (*.ba)" gives index 2 and case 1 for
					// all files.
					switch ( oDialog.FilterIndex - 1 ) {
						case 0:
							Blog oBlog = new Blog( sItem );
							// The whole .blog archive is loaded as a Blog, and its articles are
							// copied into the selected blog.
							this.SelectedBlog.ImportArticles( true, Blog.ImportDuplicateIdOption.AssertUniqueId, oBlog );
						break;
						case 1:

							XmlDocument oXmlDoc = new XmlDocument();
							// With no XmlResolver, the loader does not fetch external DTDs or
							// entities referenced by the file.
							oXmlDoc.XmlResolver = null;
							oXmlDoc.Load( sItem );

							// A .ba file is expected to hold a single root article element, which
							// is passed to the import.
							XmlNode oArticleNode = oXmlDoc.SelectSingleNode( "/article" );

							this.SelectedBlog.ImportArticles( true, Blog.ImportDuplicateIdOption.AssertUniqueId, oArticleNode );
							
						break;
						case 2:
							// An HTML file becomes a new article whose creation date is the file's
							// creation time, written as an RFC 822 string.
							FileInfo oFile = new FileInfo(sItem);
						
							Article oArticle = this.SelectedBlog.CreateArticle();
							oArticle.CreateDate = MiscUtil.DateToRFC822String( oFile.CreationTime, true );

							// A hidden browser control parses the page so that its title and the
							// inner HTML of its body can be read. The control is disposed once
							// they are copied.
							Galvirel.Applications.PowerBlog.Controls.WebBrowser oBrowser = new Galvirel.Applications.PowerBlog.Controls.WebBrowser();
							oBrowser.Navigate( sItem, true );
							oArticle.Title = oBrowser.Title;
							oArticle.Body = ((mshtml.DispHTMLDocument) oBrowser.Document).body.innerHTML;
							oBrowser.Dispose();
						break;
					}				
				}
			} catch ( Exception e ) {
				// The first failing file ends the loop. Files imported before it stay in the blog,
				// but the article list refresh and the auto-save below are skipped.
				MessageBox.Show( this, e.Message, "Error during import", MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;		
			}
			this.ResetArticleLists( this.SelectedBlog );
			MessageBox.Show( this, "Import complete.", "Import complete", MessageBoxButtons.OK, MessageBoxIcon.Information );
			if ( App.AutoSaveBlogs ) {
				this.SelectedBlog.Save();
			}
			return true;
		}

		public bool ShowImportPlopDialog() {
			return ShowImportPlopDialog( "" );
		}
		public bool ShowImportPlopDialog( string plopFile ) {
			// An empty or missing path makes the user pick a .plop file, so both overloads end
			// with a path chosen in a dialog when none was usable.
			if ( plopFile == "" || !File.Exists( plopFile )) {
				OpenFileDialog oOpen = new OpenFileDialog();
				oOpen.Filter = "Plop files (*.plop)|*.plop";
				if ( oOpen.ShowDialog(this) == DialogResult.Cancel ) {
					return false;
				}
				plopFile = oOpen.FileName;
			}
			if ( File.Exists( plopFile )) {
				// Imported plops are kept as copies in the "Scripted Plops" folder under the
				// application directory, which is created if needed. The copy keeps the source
				// file's name.
				string sNewFileDir = App.AppDir + @"\Scripted Plops";
				string sNewFile = sNewFileDir + @"\" + MiscUtil.GetFileName( plopFile );
				MiscUtil.CreatePath( sNewFileDir );

				if ( File.Exists( sNewFile ) == true ) {
					if ( MessageBox.Show( this, "A plop file with that name has already been imported. Do you wish to overwrite?", "Overwrite?", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning ) == DialogResult.Cancel ) {
						return false;
					}
				}
				// Overwrite is passed as true because the user has already confirmed replacing a
				// plop with the same name.
				File.Copy( plopFile, sNewFile, true );
				MessageBox.Show( this, "Plop imported.", "Import Successful", MessageBoxButtons.OK, MessageBoxIcon.Information );
				return true;
			}
			return false;
		}

		#endregion
		#region Export methods.
		public bool ShowExportRSSDialog() {
			if ( SelectedBlog == null ) {
				return false;
			}
			TempStatusText = "Generating RSS...";
			// The RSS document is built before the save dialog appears, so the work is done even
			// when the user then cancels.
			RssDocument oRssDoc = SelectedBlog.ToRss();
			TempStatusText = "RSS generated";
			SaveFileDialog oDialog = new SaveFileDialog();
			oDialog.Filter = "RSS files (*.rss)|*.rss|XML files (*.xml)|*.xml|All files (*.*)|*.*";
			oDialog.OverwritePrompt = true;
			if (oDialog.ShowDialog(this) == DialogResult.Cancel ) {
				return false;
			}
			oRssDoc.XmlDocument.Save( oDialog.FileName );
			MessageBox.Show( this, "Blog export to RSS 2.0 document successful.", "Export Complete", MessageBoxButtons.OK, MessageBoxIcon.Information );
			return true;
		}

		#endregion
		#region Authentication methods
		public bool ShowCredentialsDialog( CredentialsRequestedEventArgs e ) {
			
			// A request that is already cancelled returns true at once without showing the login
			// form.
			if ( e.Cancel == true ) {
				return true;
			}
			Login oLogin = new Login();
			oLogin.Username = e.LoginId;
			oLogin.Password = e.Password;
			if ( e.Message.Trim() != "" ) {
				oLogin.Message = e.Message;
			}
			if ( oLogin.ShowDialog(this) == DialogResult.Cancel ) {
				e.Cancel = true;
			} else {
				// Only when the user asks to save are the credentials written to the plop. The
				// password is stored through DecodedValue.
				if ( oLogin.Save == true ) {
					e.Plop.LoginId = oLogin.Username;
					e.Plop.Password.DecodedValue = oLogin.Password;
				}
			}
			// The entered values go back to the event args whether or not they were saved, and the
			// return value is true only when the request was cancelled.
			e.LoginId = oLogin.Username;
			e.Password = oLogin.Password;
			return e.Cancel;		
		}
		#endregion
		#region New methods
		/// <summary>
		///Shows the modal new blogger's dialog. Returns false if cancelled.
		/// </summary>
		public bool ShowNewBlogDialog() {
			try {
				if ( this.CurrentStatus != StatusType.OpeningBlog ) {
					this.CurrentStatus = StatusType.OpeningBlog;
				}
				Blog oNewBlog = new Blog();

				bool lNameFound = false;
				while ( !lNameFound ) {
					bool lIsTaken = false;
					// iBlogEnumerator is a form field, so numbering goes on across calls. With the
					// counter at 0 and "Untitled Blog 1" already loaded, the loop tries 1, finds
					// it taken, and settles on "Untitled Blog 2".
					oNewBlog.Name = "Untitled Blog " + (++this.iBlogEnumerator);
					for ( int i=0; i < this.LoadedBlogs.Count; i++ ) {
						if ( LoadedBlogs[i].Name == oNewBlog.Name ) {
							lIsTaken = true;
							break;
						}
					}
					if ( !lIsTaken ) {
						lNameFound = true;
					}
				}

				// Cancelling the description dialog drops the new blog before it is added to the
				// tree.
				if ( !ShowBlogDescriptionDialog( oNewBlog ) ) {
					this.RevertStatus( StatusType.OpeningBlog );
					return false;
				}
				// The order matters: the blog is added to the tree and optionally saved before the
				// plop dialog, because the plops it creates are attached to this blog before it is
				// opened.
				oNewBlog = LoadBlog( oNewBlog );
				if ( UserConfig.AutoSaveBlogs == true ) {
					oNewBlog.Save();
				}
				ShowNewPlopDialog( oNewBlog ); 
				OpenBlog( oNewBlog );
				this.RevertStatus( StatusType.OpeningBlog );
				return true;
			} catch ( Exception ee ) {
				MessageBox.Show( this, ee.Message );
				this.RevertStatus( StatusType.OpeningBlog );
				return false;
			}
		}

		public void StartOpenBlog() {
			// Quick exit out if we want to.
			if ( !this.QueryClearBlogs()) {
				return;
			}
			ShowOpenBlogDialog();
		}

		public bool ShowOpenBlogDialog() {
			if ( this.CurrentStatus != StatusType.OpeningBlog ) {
				this.CurrentStatus = StatusType.OpeningBlog;
			}
			OpenFileDialog oOpen = new OpenFileDialog();
			oOpen.Filter = "Blog Archives (*.blog)|*.blog";
			if ( oOpen.ShowDialog() == DialogResult.Cancel ) {
				this.RevertStatus( StatusType.OpeningBlog );
				return false;
			}		
			if ( !File.Exists( oOpen.FileName ) ) {
				MessageBox.Show( this, "File " + oOpen.FileName + " doesn't exist!", "File not found", MessageBoxButtons.OK, MessageBoxIcon.Error );
				this.RevertStatus( StatusType.OpeningBlog );
				return false;
			}
			// The extension is taken from the last dot and compared case-sensitively, so only a
			// name ending in exactly ".blog" reaches OpenBlog. Any other ending falls through to
			// the "not recognized" message.
			string sExt = oOpen.FileName.Substring( oOpen.FileName.LastIndexOf( "." ) );
			switch ( sExt ) {
				case ".blog":
					try {
						this.OpenBlog(oOpen.FileName);
						this.RevertStatus( StatusType.OpeningBlog );
						return true;
					} catch ( Exception e ) {
						MessageBox.Show( this, e.Message + "\r\n\r\n" + oOpen.FileName, "Error while opening file", MessageBoxButtons.OK, MessageBoxIcon.Error );
						this.RevertStatus( StatusType.OpeningBlog );
						return false;
					}
			}
			MessageBox.Show( this, "File type not recognized: " + oOpen.FileName, "Not supported", MessageBoxButtons.OK, MessageBoxIcon.Error );
			this.RevertStatus( StatusType.OpeningBlog );
			return false;
		}

		/// <summary>
		///Shows the modal new plop dialog.
		/// </summary>
		public bool ShowNewPlopDialog( Blog blog ) {
			if ( blog == null ) {
				return false;
			}
			if ( this.CurrentStatus != StatusType.EditingPlop ) {
				this.CurrentStatus = StatusType.EditingPlop;
			}
			AddPlopDialog oDialog = new AddPlopDialog();
			if ( oDialog.ShowDialog(this) != DialogResult.Cancel ) {
				foreach ( PlopTypeDescriptor oScriptDescriptor in oDialog.Values ) {					
					bool lIsCustomPlop = false;
					// "CustomScriptedPlop:" is 19 characters long. A usage name longer than that
					// carries a file path after the prefix: "CustomScriptedPlop:C:\x.plop" yields
					// "C:\x.plop" below.
					if ( oScriptDescriptor.UsageName.Length > 19 && oScriptDescriptor.UsageName.Substring( 0, 19 ) == "CustomScriptedPlop:" ) {
						lIsCustomPlop = true;
					}
					if ( !lIsCustomPlop ) {
						// A built-in plop is created from the descriptor's type name, named
						// through the description dialog, and shown in the refreshed tree.
						Plop oPlop = blog.CreatePlop( oScriptDescriptor.Type.Name );

						ShowPlopDescriptionDialog(oPlop);
						UpdateBlogTree();

						if ( oPlop.UsesConfigUI == true ) {
							try {
								// The editor handlers are attached only while the config UI is
								// open, so buttons in that UI can open the script and template
								// editors. They are detached again whatever the result.
								DescribedEventHandler deConfigScriptEditor = new DescribedEventHandler( Plop_ShowScriptEditor );
								oPlop.ShowScriptEditor += deConfigScriptEditor;
								DescribedEventHandler deConfigTemplateEditor = new DescribedEventHandler( Plop_ShowTemplateEditor );
								oPlop.ShowTemplateEditor += deConfigTemplateEditor;
								bool lCancelled = false;
								if ( oPlop.ShowConfigUI( true, this ) == DialogResult.Cancel ) {
									lCancelled = true;
								}
								oPlop.ShowScriptEditor -= deConfigScriptEditor;
								oPlop.ShowTemplateEditor -= deConfigTemplateEditor;
								// A cancelled config removes the new plop from the blog and
								// unloads its config from the browser. An accepted config is
								// reloaded in the browser instead.
								if ( lCancelled == true ) {
									if ( SelectedBlogBrowser != null ) {
										SelectedBlogBrowser.UnloadPlopConfig( oPlop );
									}
									blog.RemovePlop( oPlop );
								} else if ( SelectedBlogBrowser != null ) {
									SelectedBlogBrowser.ReloadPlopConfig( oPlop );
								}
								UpdateBlogTree();
							} catch ( Exception exception ) {
								MessageBox.Show( this, exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
							}
						}
					} else {
						// A custom plop is imported from its XML file, which is read without
						// resolving external entities, using its "plop" element.
						string sFile = oScriptDescriptor.UsageName.Substring( 19 );
						XmlDocument oXmlDoc = new XmlDocument();
						oXmlDoc.XmlResolver = null;
						oXmlDoc.Load( sFile );
						XmlNode oPlopNode = oXmlDoc.SelectSingleNode( "plop" );
						blog.ImportPlop( oPlopNode );
					}
				}
			}
			this.RevertStatus( StatusType.EditingPlop );
			return false;
		}
		#endregion
		#region Editor methods

		/// <summary>
		/// Shows the template editor associated with the specified plop.
		/// </summary>
		/// <param name="plop">A plop that must be associated with a template editor.</param>
		/// <returns>A reference to the template editor associated with the plop.</returns>
		public TemplateEditor ShowTemplateEditor( Plop plop ) {
			// OpenedTemplateEditors keeps at most one editor per plop Id. An editor already open
			// is brought to the front and returned instead of creating a second one.
			if ( OpenedTemplateEditors[plop.Id] != null ) {
				TemplateEditor theEditor = (TemplateEditor) OpenedTemplateEditors[plop.Id];
				theEditor.Show();
				theEditor.Activate();
				return theEditor;
			}
			TemplateEditor editor = new TemplateEditor();
			// The Closed and Saved handlers are hooked before the editor is registered and shown,
			// so the form hears about every close and save.
			editor.Closed += new EventHandler(this.TemplateEditor_Closed);
			editor.Saved += new EventHandler(this.TemplateEditor_Saved);
			editor.OwnerPlop = plop;
			this.OpenedTemplateEditors.Add( plop.Id, editor );
			editor.Show();
			editor.Activate();
			return editor;
		}

		public TemplateEditor ShowTemplateEditor( System.Windows.Forms.TreeNode node ) {
			// A template node counts only when it sits under a templates node under a plop node.
			// The editor then opens with that template selected. A templates node or plop node
			// opens the plop's editor, and a blog node opens its DefaultPlop's editor. Any other
			// node gives null.
			if ( BlogTree.IsTemplateNode(node) && BlogTree.IsTemplatesNode(node.Parent) && BlogTree.IsPlopNode(node.Parent.Parent) ) {
				Plop oPlop = BlogTree.PlopFromNode(node);
				if ( oPlop != null ) {
					TemplateEditor oEditor = ShowTemplateEditor( oPlop );
					if ( oEditor != null ) {
						oEditor.CurrentTemplate = BlogTree.TemplateFromNode(node);
					}
					return oEditor;
				}
			} else if ( BlogTree.IsTemplatesNode(node) && BlogTree.IsPlopNode(node.Parent) ) {
				Plop oPlop = BlogTree.PlopFromNode(node);
				if ( oPlop != null ) {
					return ShowTemplateEditor( oPlop );
				}
			} else if ( BlogTree.IsPlopNode(node) ) {
				Plop oPlop = BlogTree.PlopFromNode(node);
				if ( oPlop != null ) {
					return ShowTemplateEditor( oPlop );
				}
			} else if ( BlogTree.IsBlogNode(node) ) {
				Plop oPlop = BlogTree.BlogFromNode(node).DefaultPlop;
				if ( oPlop != null ) {
					return ShowTemplateEditor( oPlop );
				}
			}
			return null; 
		}

		
		/// <summary>
		/// Shows the script editor associated with the specified plop.
		/// </summary>
		/// <param name="plop">A plop that must be associated with a script editor.</param>
		/// <returns>A reference to the script editor associated with the plop.</returns>
		public ScriptEditor ShowScriptEditor( Plop plop ) {
			// Mirrors ShowTemplateEditor: OpenedScriptEditors keeps one script editor per plop Id,
			// and an open one is reused and activated.
			if ( OpenedScriptEditors[plop.Id] != null ) {
				ScriptEditor theEditor = (ScriptEditor) OpenedScriptEditors[plop.Id];
				theEditor.Show();
				theEditor.Activate();
				return theEditor;
			}
			ScriptEditor editor = new ScriptEditor();
			editor.Closed += new EventHandler(this.ScriptEditor_Closed);
			editor.Saved += new EventHandler(this.ScriptEditor_Saved);
			editor.OwnerPlop = plop;
			this.OpenedScriptEditors.Add( plop.Id, editor );
			editor.Show();
			editor.Activate();
			return editor;
		}

		public ScriptEditor ShowScriptEditor( System.Windows.Forms.TreeNode node ) {
			// The node rules follow the template overload: a script node under a scripts node
			// under a plop node also selects that script in the editor.
			if ( BlogTree.IsScriptNode(node) && BlogTree.IsScriptsNode(node.Parent) && BlogTree.IsPlopNode(node.Parent.Parent) ) {
				Plop oPlop = BlogTree.PlopFromNode(node);
				if ( oPlop != null ) {
					ScriptEditor oEditor = ShowScriptEditor( oPlop );
					if ( oEditor != null ) {
						oEditor.CurrentScript = BlogTree.ScriptFromNode(node);
					}
					return oEditor;
				}
			} else if ( BlogTree.IsScriptsNode(node) && BlogTree.IsPlopNode(node.Parent) ) {
				Plop oPlop = BlogTree.PlopFromNode(node);
				if ( oPlop != null ) {
					return ShowScriptEditor( oPlop );
				}
			} else if ( BlogTree.IsPlopNode(node) ) {
				Plop oPlop = BlogTree.PlopFromNode(node);
				if ( oPlop != null ) {
					return ShowScriptEditor( oPlop );
				}
			} else if ( BlogTree.IsBlogNode(node) ) {
				Plop oPlop = BlogTree.BlogFromNode(node).DefaultPlop;
				if ( oPlop != null ) {
					return ShowScriptEditor( oPlop );
				}
			}
			return null; 
		}
		#endregion
		#region Event delegates
		private void BlogBrowser_SelectedArticleChanged( object sender, BlogBrowser.BlogBrowserArticleChangedEventArgs e ) {
			CurrentStatus = StatusType.BrowsingArticles;
			this.TempStatusText = e.SelectedArticle.OwnerBlog.Name + ": " + e.SelectedArticle.Title;
			this.UpdateView();
		}
		private void BlogBrowser_StatusTextChange( object sender, StatusUpdateEventArgs e ) {
			// Only status from the control currently selected is shown, so background browsers do
			// not overwrite the status bar.
			if ( SelectedControl == (System.Windows.Forms.Control) sender ) {
				string sStatus = e.Status;
				// A progress of -1 means none is reported. Status "Loading" with progress 40 shows
				// "Loading (40%)". "Loaded." therefore matches below only when no progress is
				// attached.
				if ( e.Progress > -1 ) {
					sStatus += " (" + e.Progress + "%)";
				}
				this.Progress = e.Progress;
				this.TempStatusText = sStatus;
				if ( sStatus == "Loaded." ) {
					this.RevertStatus();
				} else if ( CurrentStatus == StatusType.Idle ) {
					CurrentStatus = StatusType.BrowsingArticles;
				}
			}
		}
		#endregion
		#region Misc. helper methods
		public void LoadUserDefaults() {
			string[] sDefaultBlogs = UserConfig.DefaultBlogs;
			for ( int i=0; i < sDefaultBlogs.Length; i++ ) {
				string sBlog = (string) sDefaultBlogs.GetValue(i);
				// A blog that fails to load is logged and skipped, so one bad entry does not stop
				// the others from loading.
				try {
					this.LoadBlog( sBlog );
				} catch ( Exception e ) {
					this.Log(  e.Message + " : " + sBlog,  BlogObjects.Util.LogLevel.Error, BlogObjects.Util.LogEventSeverity.High );
				}
			}

			string[] sDefaultWebs = UserConfig.DefaultWebs;
			for ( int i=0; i < sDefaultWebs.Length; i++ ) {
				string sWeb = (string) sDefaultWebs.GetValue(i);
				// Each saved web site uses its URL as both its name and its tag, and is added to
				// WebSites and to the web tree.
				System.Windows.Forms.TreeNode oNode = CreateWebSiteNode( sWeb, sWeb );
				oNode.Tag = sWeb;
				this.WebSites.Add( sWeb, sWeb );
				this.WebTree.Nodes.Add( oNode );
			}

			string[] sDefaultRssSubscriptions = UserConfig.DefaultRssSubscriptions;
			foreach ( string sRssSubscription in sDefaultRssSubscriptions ) {
				try {
					this.OpenRssBlog( new Blog( sRssSubscription ), false, false );
				} catch ( Exception e ) {
					this.Log(  e.Message + " : " + sRssSubscription,  BlogObjects.Util.LogLevel.Error, BlogObjects.Util.LogEventSeverity.High );
				}
			}

			string[] sDefaultNewsgroupSubscriptions = UserConfig.DefaultNewsgroupSubscriptions;
			foreach ( string sNewsgroupSubscription in sDefaultNewsgroupSubscriptions ) {
				try {
					this.OpenNntpBlog( new Blog( sNewsgroupSubscription ), false, false );
				} catch ( Exception e ) {
					this.Log(  e.Message + " : " + sNewsgroupSubscription,  BlogObjects.Util.LogLevel.Error, BlogObjects.Util.LogEventSeverity.High );
				}
			}

			// When nothing else opened a tab, a single loaded blog is opened. Otherwise, with none
			// or several loaded, the web browser is shown.
			if ( this.DocList.TabPages.Count == 0 ) {
				if ( LoadedBlogs.Count == 1 ) {
					try {
						OpenBlog( LoadedBlogs[0] );
					} catch ( Exception e ) {
						this.Log(  e.Message,  BlogObjects.Util.LogLevel.Error, BlogObjects.Util.LogEventSeverity.High );
					}
				} else {
					this.OpenBrowser();
				}
			}
		}

		public void SaveUserDefaults() {
			// Auto-save blogs
			if ( PersonalClient.UserConfig.AutoSaveBlogs ) {
				for ( int i=0; i < this.LoadedBlogs.Count; i++ ) {
					this.LoadedBlogs[i].Save();
				}
				for ( int i=0; i < this.RssBlogs.Count; i++ ) {
					this.RssBlogs[i].Save();
				}
				for ( int i=0; i < this.NntpBlogs.Count; i++ ) {
					this.NntpBlogs[i].Save();
				}
			}
			// Update default blogs regardless
			ArrayList oString = new ArrayList();
			for ( int i=0; i < this.LoadedBlogs.Count; i++ ) {
				// Blogs with a blank SourceFile, such as new blogs never saved, cannot be
				// reloaded, so they are left out of the default list.
				if ( LoadedBlogs[i].SourceFile.Trim() != "" ) {
					oString.Add( LoadedBlogs[i].SourceFile );
				}
			}
			this.UserConfig.DefaultBlogs = (string[]) oString.ToArray( typeof(string) );
			oString.Clear();

			// Web sites are stored from the tree node text, which LoadUserDefaults sets to the
			// URL.
			for ( int i=0; i < this.WebTree.Nodes.Count; i++ ) {
				oString.Add( this.WebTree.Nodes[i].Text );
			}
			this.UserConfig.DefaultWebs = (string[]) oString.ToArray( typeof(string) );
			oString.Clear();

			for ( int i=0; i < this.RssBlogs.Count; i++ ) {
				oString.Add( this.RssBlogs[i].SourceFile );
			}
			this.UserConfig.DefaultRssSubscriptions = (string[]) oString.ToArray( typeof(string) );
			oString.Clear();

			for ( int i=0; i < this.NntpBlogs.Count; i++ ) {
				oString.Add( this.NntpBlogs[i].SourceFile );
			}
			this.UserConfig.DefaultNewsgroupSubscriptions = (string[]) oString.ToArray( typeof(string) );

			// Everything is written to the config in one save after all four lists are rebuilt.
			this.UserConfig.Save();
		}

		public UserConfig UserConfig {
			get {
				// The config object is created on first access and reused after that.
				if ( oUserConfig == null ) {
					oUserConfig = new UserConfig();
				}
				return oUserConfig;
			}
		}

		/// <summary>
		///Adds a web site and optionally opens it in the web browser window. Returns false if a problem occurred.
		/// </summary>
		public bool AddWebSite( string url ) {
			return this.AddWebSite( url, url );
		}
		public bool AddWebSite( string url, string name ) {
			return this.AddWebSite( url, name, true );
		}
		public bool AddWebSite( string url, string name, bool showSite ) {
			try {
				// Any failure while adding or showing the site is reported in a message box, and
				// the method returns false.
				this.WebSites.Add( url, name );
				this.UpdateWebSiteTree();
				if ( showSite ) {
					OpenBrowser(url);
				}
				return true;
			} catch ( Exception e ) {
				MessageBox.Show( this, e.Message, "Error while adding web site", MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;
			}
		}
		#endregion

		#region Load and open blog methods

		public Blog LoadBlog( string blogFile ) {
			Blog oBlog = null;

			// "file:" URLs are decoded into a plain path before the existence check.
			if ( blogFile.Substring( 0, 5 ) == "file:" ) {
				blogFile = App.FileUrlDecode( blogFile );
			}

			if ( File.Exists(blogFile) ) {
				// A local file already loaded returns the existing instance, so the same file
				// never appears twice.
				for (int i = 0; i < this.LoadedBlogs.Count; i++) {
					Blog loadedBlog = this.LoadedBlogs[i];
					if (loadedBlog.SourceFile == blogFile) {
						return loadedBlog;
					}
				}
				oBlog = new Blog( blogFile );
			} else {
				try {
					// Load through HTTP
					string sValue = Util.StringFromURL( blogFile );
					if ( sValue != null && sValue != "" ) {
						// remove the HTTP HEADERS bits
						sValue = sValue.Substring( sValue.IndexOf("<blog"), (sValue.Length - (sValue.IndexOf("<blog"))) );
						XmlDocument oXmlDoc = new XmlDocument();
						oXmlDoc.XmlResolver = null;
						oXmlDoc.LoadXml( sValue );
						if ( oXmlDoc.OuterXml != "" ) {
							// The URL is kept as SourceFile so the blog can be matched and listed
							// again later. Any failure on this path is swallowed and leaves oBlog
							// null.
							oBlog = new Blog( oXmlDoc  );
							oBlog.SourceFile = blogFile;
						}
					}
				} catch {

				}
			}
			return LoadBlog( oBlog );
		}

		public Blog LoadBlog( Blog blog ) {
			return this.LoadBlog( blog, false );
		}
		public Blog LoadBlog( Blog blog, bool open ) {
			// A blog is treated as already loaded when it is the same instance, or when it has the
			// same Id and SourceFile. The existing instance is returned and, if asked, opened.
			foreach ( Blog oBlog in this.LoadedBlogs ) {
				if ( oBlog == blog ) {
					if ( open == true ) {
						this.OpenBlog( oBlog );
					}
					return oBlog;
				} else if ( oBlog.Id == blog.Id && oBlog.SourceFile == blog.SourceFile ) {
					// Like blogs from from the same source file 
					// and with the same ID is probably an instance
					// of the same blog file.
					if ( open == true ) {
						this.OpenBlog( oBlog );
					}					
					return oBlog;
				}
			}
			// AddBlog's return value replaces the argument, and the blog it returns is the one
			// hooked for save logging and opened.
			blog = this.BlogTree.AddBlog( blog );
			blog.Saved += new DescribedEventHandler(LogBlogSave);
			if ( open == true ) {
				blog = this.OpenBlog( blog, true, false );			
			}
			return blog;
		}

		/// <summary>
		/// Every save of a loaded blog is logged with the blog's name, Id and the description
		/// carried by the save event.
		/// </summary>
		private void LogBlogSave( object sender, DescribedEventArgs e ) {
			Blog oBlog = (Blog) sender;
			this.Log( "Blog \"" + oBlog.Name + "\" (" + oBlog.Id + ") saved to " + e.Description + ".", BlogObjects.Util.LogLevel.Information );
		}

		public Blog OpenBlog( string blogFile ) {
			// Loading first means a file already loaded is opened as its existing instance rather
			// than as a new copy.
			return this.OpenBlog( this.LoadBlog( blogFile ) );
		}

		public Blog OpenBlog( Blog blog ) {
			return this.OpenBlog( blog, true, false );
		}
		#endregion
	}

}
