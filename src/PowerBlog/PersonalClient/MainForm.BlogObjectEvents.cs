/*
 * Turns events raised by plops, blogs and articles during removal, import, export, asset changes,
 * synchronization and publishing into status bar state, progress values, log entries and event
 * sounds on the main form. Most start handlers claim CurrentStatus with one StatusType. Progress
 * and completion handlers for removal, import, export and asset changes act only while that type
 * is still current; completion resets Progress and calls RevertStatus. Some Plop_ handlers forward
 * to the matching Blog_ handlers. Every credential request goes to ShowCredentialsDialog, and the
 * publish completion handlers end with ExecAutoSaveBlog on the owning blog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml.Serialization;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;
using static Galvirel.Applications.PowerBlog.BlogObjects.Util;
using Galvirel.Applications.PowerBlog.Controls;
using Crownwood.Magic.Menus;
using Brush=System.Drawing.Brush;
using Color=System.Drawing.Color;
using ComboBox=System.Windows.Forms.ComboBox;
using Font=System.Drawing.Font;
using Image=System.Drawing.Image;
using Panel=System.Windows.Forms.Panel;
using Pen=System.Drawing.Pen;
using Point=System.Drawing.Point;
using Rectangle=System.Drawing.Rectangle;
using TextBox=System.Windows.Forms.TextBox;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Main application form. Manages most of the control of the application.
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region AppEvents

		#region Plop Event Handlers

		private void Plop_LogEvent(object sender, Plop.PlopLogEventArgs e)
		{
			// Sender is passed through unchanged; Blog_PlopLogEvent reads the plop from e.Plop and
			// never uses sender, so a Plop sender works here.
			Blog_PlopLogEvent(sender, e);
		}

		private void Plop_PublishBlogProgress(object sender, StatusUpdateEventArgs e)
		{
			// The owning blog is passed as sender because Blog_PlopPublishBlogProgress casts
			// sender to Blog to read its Name and Id; passing the plop itself would throw an
			// InvalidCastException.
			Blog_PlopPublishBlogProgress(((Plop) sender).OwnerBlog, e);
		}

		private void Plop_CredentialsRequested(object sender, CredentialsRequestedEventArgs e)
		{
			ShowCredentialsDialog(e);
		}

		private void Plop_PublishBlogStopped(object sender, Plop.PublishResultsEventArgs e)
		{
			// Same substitution as for progress: Blog_PlopPublishStopped casts sender to Blog.
			Blog_PlopPublishStopped(((Plop) sender).OwnerBlog, e);
		}

		private void Plop_RemovePostStarted(object sender, EventArgs e)
		{
			// Claiming the status first lets the progress and completion handlers below ignore
			// removal events once another operation has taken CurrentStatus.
			CurrentStatus = StatusType.RemovingArticle;
			StatusText = "Removing article";
			Progress = 20;
		}

		private void Plop_RemovePostProgress(object sender, StatusUpdateEventArgs e)
		{
			// If a different operation now owns CurrentStatus, removal progress is dropped so it
			// cannot overwrite that operation's bar and text.
			if( CurrentStatus == StatusType.RemovingArticle )
			{
				Progress = e.Progress;
				StatusText = e.Status;
			}
		}

		private void Plop_RemovePostComplete(object sender, EventArgs e)
		{
			if( CurrentStatus == StatusType.RemovingArticle )
			{
				Progress = 0;
				// Progress is cleared before RevertStatus, and StatusText is assigned after it, so
				// the completion message is the last text this handler writes.
				RevertStatus();
				StatusText = "Remove post completed";
			}
		}

		private void Plop_ImportStarted(object sender, DescribedEventArgs e)
		{
			Plop plop = (Plop)sender;
			CurrentStatus = StatusType.PlopImporting;
			StatusText = "Importing from plop " + plop.Name;
			Log("Plop \"" + plop.Name + "\" (" + plop.Id + "): " + e.Description, LogLevel.Normal, LogEventSeverity.Info);
		}

		private void Plop_ImportProgress(object sender, StatusUpdateEventArgs e)
		{
			if( CurrentStatus == StatusType.PlopImporting )
			{
				Progress = e.Progress;
				StatusText = e.Status;
			}
		}

		private void Plop_ImportStopped(object sender, DescribedEventArgs e)
		{
			Plop plop = (Plop) sender;
			// Unlike the export and removal completions, this calls RevertStatus with the status
			// type and does no CurrentStatus check, so the log, the message and the sound run on
			// every import stop.
			RevertStatus(StatusType.PlopImporting);
			Progress = 0;
			Log("Import completed for plop \"" + plop.Name + "\" (" + plop.Id + "). " + e.Description, LogLevel.Normal, LogEventSeverity.Info);
			StatusText = "Import complete.";
			App.PlayEventSound(App.SoundEvent.ImportComplete);
		}

		private void Plop_ExportStarted(object sender, EventArgs e)
		{
			Plop plop = (Plop) sender;
			CurrentStatus = StatusType.PlopExporting;
			StatusText = "Exporting using plop " + plop.Name;
		}

		private void Plop_ExportProgress(object sender, StatusUpdateEventArgs e)
		{
			if( CurrentStatus == StatusType.PlopExporting )
			{
				Progress = e.Progress;
				StatusText = e.Status;
			}
		}

		private void Plop_ExportComplete(object sender, EventArgs e)
		{
			if( CurrentStatus == StatusType.PlopExporting )
			{
				Progress = 0;
				RevertStatus();
				StatusText = "Export completed";
			}
		}

		private void Plop_ModifyAssetStarted(object sender, EventArgs e)
		{
			Plop plop = (Plop) sender;
			CurrentStatus = StatusType.ModifyingPlopAsset;
			StatusText = "Modifying asset for " + plop.Name;
		}

		private void Plop_ModifyAssetProgress(object sender, StatusUpdateEventArgs e)
		{
			if( CurrentStatus == StatusType.ModifyingPlopAsset )
			{
				Progress = e.Progress;
				StatusText = e.Status;
			}
		}

		private void Plop_ModifyAssetStopped(object sender, EventArgs e)
		{
			if( CurrentStatus == StatusType.ModifyingPlopAsset )
			{
				Progress = 0;
				RevertStatus();
				StatusText = "Completed";
			}
		}

		#endregion

		#region Status Bar Event Handlers

		private void sbStatusBar_DrawItem(object sender, StatusBarDrawItemEventArgs sbdevent)
		{
			if( sbdevent.Panel == StatusProgressBar )
			{
				// Only the StatusProgressBar panel is owner-drawn here; DrawItem for any other
				// panel is ignored.
				PaintStatusProgressBar(sbdevent);
			}
		}

		#endregion

		#region Blog Event Handlers

		private void Blog_PlopSynchronizeStarted(object sender, Plop.PlopEventArgs e)
		{
			Log("Synchronizing blog \"" + ((Blog) sender).Name + "\" with plop \"" + e.Plop.Name + "\"");
		}

		private void Blog_PlopSynchronizeProgress(object sender, StatusUpdateEventArgs e)
		{
			Plop plop = null;
			// No break, so the last context object whose type is exactly Plop wins; a subclass
			// instance does not match this exact type test.
			for (int i = 0; i < e.ContextObjects.Length; i++)
			{
				if ( e.ContextObjects[i].GetType() == typeof(Plop) )
				{
					plop = (Plop)e.ContextObjects.GetValue(i);
				}
			}
			// A positive Progress puts the percentage in the message, e.g. Progress 40 and Status
			// "Uploading" logs "... progress (40%): Uploading"; zero or less omits the percentage.
			if( e.Progress > 0 )
			{
				if (plop != null)
				{
					Log("Blog " + ((Blog) sender).Name + " synchronization with plop " + plop.Name + " progress (" + e.Progress + "%): " + e.Status);
				}
				else
				{
					Log("Blog " + ((Blog) sender).Name + " synchronization with a plop progress (" + e.Progress + "%): " + e.Status);
				}
			}
			else
			{
				if (plop != null)
				{
					Log("Blog " + ((Blog) sender).Name + " synchronization with plop " + plop.Name + " progress: " + e.Status);
				}
				else
				{
					Log("Blog " + ((Blog) sender).Name + " synchronization with a plop progress: " + e.Status);
				}
			}
		}

		private void Blog_PlopSynchronizeStopped(object sender, Plop.PlopEventArgs e)
		{
			Log("Blog \"" + ((Blog) sender).Name + "\" synchronization with plop \"" + e.Plop.Name + "\" ended.", LogLevel.Verbose, LogEventSeverity.Info);
		}

		private void Blog_OtherLogEvent(object sender, LogEventArgs e)
		{
			string message = e.Message;
			// A non-empty Function is appended after a colon, e.g. Message "Failed" and Function
			// "Save" give "Failed: (Save) "; an empty Function leaves the message as is.
			if( e.Function != "" )
			{
				message += ": (" + e.Function + ") ";
			}
			Log(message, e.LogLevel, e.LogEventSeverity);
		}

		private void Blog_PublishStarted(object sender, EventArgs e)
		{
			// Only the status type is claimed here; Progress keeps whatever value it had until
			// progress events arrive.
			CurrentStatus = StatusType.PublishingBlog;
			Log("Publishing blog \"" + ((Blog) sender).Name + "\" (" + ((Blog) sender).Id + ") ...", LogLevel.Normal, LogEventSeverity.Info);
		}

		private void Blog_PlopArticlePublishedStateChanged(object sender, Article.ArticleEventArgs e)
		{
			UpdateArticle(e.Article);
		}

		private void Blog_PublishProgress(object sender, StatusUpdateEventArgs e)
		{
		}

		private void Blog_ArticlePublishProgress(object sender, StatusUpdateEventArgs e)
		{
			// CurrentStatus is reasserted on every progress event, so blog publishing retakes the
			// status even if another operation claimed it, and text goes to TempStatusText rather
			// than StatusText.
			CurrentStatus = StatusType.PublishingBlog;
			Progress = e.Progress;
			TempStatusText = e.Status;
			// Logged at Verbose, so per-step progress stays out of Normal-level logs.
			Log("Blog \"" + ((Blog) sender).Name + "\" (" + ((Blog) sender).Id + ") publish progress: " + e.Progress + "% - " + e.Status, LogLevel.Verbose, LogEventSeverity.Info);
		}

		private void Blog_PublishStopped(object sender, Plop.PublishResultsEventArgs e)
		{
			// The status is only reverted if blog publishing still owns it, leaving any newer
			// operation's status in place.
			if( CurrentStatus == StatusType.PublishingBlog )
			{
				RevertStatus();
			}
			bool publSucc = e.Result.PublishSuccess;
			bool postSucc = e.Result.PostSuccess;
			// Three outcomes: PublishSuccess plays the success sound; otherwise PostSuccess plays
			// the semi-success sound; otherwise the fail sound, with non-empty Details logged as a
			// warning.
			if( publSucc )
			{
				Log("Blog \"" + ((Blog)sender).Name + "\" (" + ((Blog) sender).Id + ") publish completed successfully.", LogLevel.Normal, LogEventSeverity.Info);
				App.PlayEventSound(App.SoundEvent.BlogPublishSuccess);
			}
			else if( postSucc )
			{
				Log("Blog \"" + ((Blog)sender).Name + "\" (" + ((Blog) sender).Id + ") publish completed or was stopped.", LogLevel.Normal, LogEventSeverity.Info);
				App.PlayEventSound(App.SoundEvent.BlogPublishSemiSuccess);
			}
			else
			{
				Log("Blog \"" + ((Blog)sender).Name + "\" (" + ((Blog) sender).Id + ") publish completed or was stopped.", LogLevel.Normal, LogEventSeverity.Info);
				if (e.Result.Details != "" && e.Result.Details != null)
				{
					Log(e.Result.Details, LogLevel.Normal, LogEventSeverity.Warning);
				}
				App.PlayEventSound(App.SoundEvent.BlogPublishFail);
			}
			TempStatusText = "Blog publish ended.";
			// Auto-save runs after every blog publish end, whatever the outcome.
			ExecAutoSaveBlog((Blog) sender);
		}

		private void Blog_PlopPublishStarted(object sender, Plop.PublishEventArgs e)
		{
			Log("Starting publish of blog \"" + ((Blog) sender).Name +  "\" (" + ((Blog) sender).Id + ") to plop \"" + e.Plop.Name + "\" (" + e.Plop.Id + ").", LogLevel.Normal, LogEventSeverity.Info);
		}

		private void Blog_PlopPublishBlogProgress(object sender, StatusUpdateEventArgs e)
		{
			Plop plop = null;
			for (int i = 0; i < e.ContextObjects.Length; i++)
			{
				// Takes the first context object whose type derives from Plop; IsSubclassOf is
				// false for Plop itself, so only derived plop types match here.
				if (e.ContextObjects.GetValue(i).GetType().IsSubclassOf(typeof (Plop)))
				{
					plop = (Plop) e.ContextObjects.GetValue(i);
					break;
				}
			}
			// An empty status, or exactly "Publishing blog", is neither logged nor shown; the
			// progress value below is still applied.
			if( e.Status != "" && e.Status != "Publishing blog" )
			{
				if (plop != null)
				{
					Log("Blog \"" + ((Blog) sender).Name +  "\" (" + ((Blog) sender).Id + ") publish progress in plop \"" + plop.Name + "\" (" + plop.Id + ") [" + e.Progress + "%]: " + e.Status, LogLevel.Verbose, LogEventSeverity.Info);
				}
				else
				{
					Log("Blog \"" + ((Blog) sender).Name +  "\" (" + ((Blog) sender).Id + ") publish progress in current plop (" + e.Progress + "%): " + e.Status, LogLevel.Verbose, LogEventSeverity.Info);
				}
				TempStatusText = e.Status;
			}
			// Only positive values move the bar, so events that carry no percentage (zero) leave
			// the last shown progress in place.
			if( e.Progress > 0 )
			{
				Progress = e.Progress;
			}
		}

		private void Blog_PlopPublishArticleProgress(object sender, StatusUpdateEventArgs e)
		{
			Article theArt = null;
			for (int i = 0; i < e.ContextObjects.Length; i++)
			{
				// First context object whose type is exactly Article; if none is found nothing is
				// logged or updated, but the status text below is still set.
				if (e.ContextObjects.GetValue(i).GetType() == typeof (Article))
				{
					theArt = (Article) e.ContextObjects.GetValue(i);
					break;
				}
			}
			if( theArt != null )
			{
				Log("Article \"" + theArt.Title +  "\" (" + theArt.Id + ") publish progress in current plop (" + e.Progress + "%): " + e.Status, LogLevel.Verbose, LogEventSeverity.Info);
				UpdateArticle(theArt);
			}
			TempStatusText = e.Status;
		}

		private void Blog_PlopLogEvent(object sender, Plop.PlopLogEventArgs e)
		{
			// Every plop log message is also flashed as temporary status text before being logged.
			TempStatusText = e.Message;
			Log("Plop \"" + e.Plop.Name + "\" (" + e.Plop.Id + "): " + e.Message, e.LogLevel, e.LogEventSeverity);
		}

		private void Blog_PlopPublishStopped(object sender, Plop.PublishResultsEventArgs e)
		{
			Log("Publishing ended for blog \"" + ((Blog) sender).Name + "\" (" + ((Blog) sender).Id + ") on plop \"" + e.Plop.Name + "\" (" + e.Plop.Id + ").", LogLevel.Normal, LogEventSeverity.Info);
			// Non-empty result details are logged as a warning, prefixed with the plop's name and
			// id.
			if( e.Result.Details != "" && e.Result.Details != null )
			{
				Log("Plop \"" + e.Plop.Name + "\" (" + e.Plop.Id + "): " + e.Result.Details, LogLevel.Normal, LogEventSeverity.Warning);
			}
		}

		private void Blog_PlopCredentialsRequested(object sender, CredentialsRequestedEventArgs e)
		{
			ShowCredentialsDialog(e);
		}

		#endregion

		#region Article Event Handlers

		private void Article_PublishStarted(object sender, EventArgs e)
		{
			CurrentStatus = StatusType.PublishingArticle;
			// Sender is cast to Article here and in the other Article_ handlers, so they must only
			// be attached to article events.
			Log("Publishing article \"" + ((Article) sender).Title + "\" (" + ((Article) sender).Id + ") ...", LogLevel.Normal, LogEventSeverity.Info);
		}

		private void Article_PublishProgress(object sender, StatusUpdateEventArgs e)
		{
			// As with blog publishing, each progress event reclaims CurrentStatus for article
			// publishing.
			CurrentStatus = StatusType.PublishingArticle;
			Progress = e.Progress;
			TempStatusText = e.Status;
			Log("Article \"" + ((Article) sender).Title +  "\" (" + ((Article) sender).Id + ") publish progress: " + e.Progress + "% - " + e.Status, LogLevel.Verbose, LogEventSeverity.Info);
		}

		private void Article_PublishStopped(object sender, Plop.PublishResultsEventArgs e)
		{
			// Reverted only if article publishing still owns the status.
			if( CurrentStatus == StatusType.PublishingArticle )
			{
				RevertStatus();
			}
			bool publSucc = e.Result.PublishSuccess;
			bool postSucc = e.Result.PostSuccess;
			// Same three-way outcome as blog publishing, using the article sounds; Details are not
			// logged in the failure branch here.
			if( publSucc )
			{
				Log("Article \"" + ((Article) sender).Title + "\" (" + ((Article) sender).Id + ") post and publish completed successfully.", LogLevel.Normal, LogEventSeverity.Info);
				App.PlayEventSound(App.SoundEvent.ArticlePublishSuccess);
			}
			else if( postSucc )
			{
				Log("Article \"" + ((Article) sender).Title + "\" (" + ((Article) sender).Id + ") publish completed or " + "was stopped.", LogLevel.Normal, LogEventSeverity.Info);
				App.PlayEventSound(App.SoundEvent.ArticlePublishSemiSuccess);
			}
			else
			{
				Log("Article \"" + ((Article) sender).Title + "\" (" + ((Article) sender).Id + ") publish completed or " + "was stopped.", LogLevel.Normal, LogEventSeverity.Info);
				App.PlayEventSound(App.SoundEvent.ArticlePublishFail);
			}
			TempStatusText = "Publish article ended.";
			// With AutoSaveBlogs set, the owning blog is saved directly here; ExecAutoSaveBlog is
			// then called on that blog in every case.
			if( UserConfig.AutoSaveBlogs )
			{
				((Article)sender).OwnerBlog.Save();
			}
			ExecAutoSaveBlog(((Article)sender).OwnerBlog);
		}

		private void Article_PlopPublishStarted(object sender, Plop.PublishEventArgs e)
		{
			Log("Starting publish of article \"" + ((Article) sender).Title +  "\" (" + ((Article) sender).Id + ") to plop \"" + e.Plop.Name + "\" (" + e.Plop.Id + ").", LogLevel.Normal, LogEventSeverity.Info);
		}

		private void Article_PlopPublishProgress(object sender, StatusUpdateEventArgs e)
		{
			// Same filter as for blog progress: an empty status or exactly "Publishing blog" is
			// not logged or shown.
			if( e.Status != "" && e.Status != "Publishing blog" )
			{
				Log("Article \"" + ((Article) sender).Title +  "\" (" + ((Article) sender).Id + ") publish progress in current plop (" + e.Progress + "%): " + e.Status, LogLevel.Verbose, LogEventSeverity.Info);
				TempStatusText = e.Status;
			}
			// Zero progress does not reset the bar.
			if( e.Progress > 0 )
			{
				Progress = e.Progress;
			}
		}

		private void Article_PlopLogEvent(object sender, Plop.PlopLogEventArgs e)
		{
			Log("Plop \"" + e.Plop.Name + "\" (" + e.Plop.Id + "): " + e.Message, e.LogLevel, e.LogEventSeverity);
		}

		private void Article_PlopPublishStopped(object sender, Plop.PublishResultsEventArgs e)
		{
			Log("Publishing ended for article \"" + ((Article) sender).Title + "\" (" + ((Article) sender).Id + ") on plop \"" + e.Plop.Name + "\" (" + e.Plop.Id + ").", LogLevel.Normal, LogEventSeverity.Info);
		}

		private void Article_PlopCredentialsRequested(object sender, CredentialsRequestedEventArgs e)
		{
			ShowCredentialsDialog(e);
		}

		#endregion

		#region UI event handlers

		private void MainToolbar_MouseUp(object sender, MouseEventArgs e)
		{
			if ( e.Button == MouseButtons.Right )
			{
				
				// On right-click, a popup is built from each command under the View > Toolbar menu
				// and shown at the cursor.
				PopupMenu popup = new PopupMenu();
				MenuCommand mcViewToolbar = MenuCmdByName("View", "Toolbar");
				for(int i= 0; i < mcViewToolbar.MenuCommands.Count; i++)
				{
					popup.MenuCommands.Add(mcViewToolbar.MenuCommands[i]);
				}
				// e.X and e.Y are relative to the toolbar, so its origin is converted to screen
				// coordinates and the offset added, e.g. toolbar at screen (100, 50) and click at
				// (10, 5) gives a popup at (110, 55).
				Point mp = ((Control) sender).PointToScreen(new Point(0, 0));
				popup.TrackPopup(new Point(mp.X + e.X, mp.Y + e.Y));
			}
		}

		private void BlogTree_TreeUpdated(object sender, EventArgs e)
		{
			UpdateView();
		}

		private void BlogTree_BlogNameChanged(object sender, BasicBlogEventArgs e)
		{
			// The title is updated only when the renamed blog is the one shown in the selected
			// browser; e.Value is cast to string as the new name.
			if ( SelectedBlogBrowser != null && SelectedBlogBrowser.Blog == e.Blog )
			{
				BlogTitle.Text = (string) e.Value;
			}
		}

		#endregion

		#endregion
	}
}
