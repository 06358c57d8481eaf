using System;
using System.Threading;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// The publishing side of an article: posting it alone through the blog's default plop.
	/// </summary>
	public partial class Article
	{
		/// <summary>Posting the article starts.</summary>
		public event EventHandler PublishStarted;
		/// <summary>Posting progress.</summary>
		public event StatusUpdateEventHandler PublishProgress;
		/// <summary>Posting ended.</summary>
		public event Plop.PublishResultsEventHandler PublishStopped;
		/// <summary>The plop's publish starts.</summary>
		public event Plop.PublishEventHandler PlopPublishStarted;
		/// <summary>The plop's progress; the Plop (and this Article) are in ContextObjects.</summary>
		public event StatusUpdateEventHandler PlopPublishProgress;
		/// <summary>The plop's log message.</summary>
		public event Plop.PlopLogEventHandler PlopLogEvent;
		/// <summary>The plop's publish ended.</summary>
		public event Plop.PublishResultsEventHandler PlopPublishStopped;
		/// <summary>The plop asks for a login.</summary>
		public event CredentialsRequestedEventHandler PlopCredentialsRequested;

		private volatile bool busyPublishing;
		private PlopReferenceList plopReferences;

		/// <summary>True while Async_Post runs.</summary>
		public bool BusyPublishing
		{
			get { return busyPublishing; }
		}

		/// <summary>What each plop knows of this article (post id, publish date).</summary>
		public PlopReferenceList PlopReferences
		{
			get
			{
				if (plopReferences == null)
				{
					plopReferences = new PlopReferenceList(this);
				}
				return plopReferences;
			}
		}

		/// <summary>
		/// Posts the article through the blog's default plop on a thread (a new post, or an edit
		/// of its post there); publish asks the host to publish it too. The events have the
		/// article as sender.
		/// </summary>
		public void Async_Post(bool publish)
		{
			busyPublishing = true;
			SynchronizationContext ui = Plop.CaptureUi();
			new AsyncCaller(delegate()
			{
				try
				{
					RunPost(publish, ui);
				}
				finally
				{
					busyPublishing = false;
				}
			});
		}

		private void RunPost(bool publish, SynchronizationContext ui)
		{
			Plop.Send(ui, delegate()
			{
				if (PublishStarted != null) PublishStarted(this, EventArgs.Empty);
			});
			Plop p = OwnerBlog.DefaultPlop;
			Plop.Result result;
			if (p == null || !p.PublishEnabled || !p.CanPost)
			{
				result = new Plop.Result();
				result.Details = "The blog has no enabled plop to post through.";
			}
			else
			{
				Plop.Send(ui, delegate()
				{
					if (PublishProgress != null) PublishProgress(this, new StatusUpdateEventArgs("Posting through plop \"" + p.Name + "\"", 10, p, this));
				});
				Plop.PublishEventHandler started = delegate(object s, Plop.PublishEventArgs e)
				{
					if (PlopPublishStarted != null) PlopPublishStarted(this, e);
				};
				StatusUpdateEventHandler progress = delegate(object s, StatusUpdateEventArgs e)
				{
					if (PlopPublishProgress != null) PlopPublishProgress(this, e);
				};
				Plop.PlopLogEventHandler log = delegate(object s, Plop.PlopLogEventArgs e)
				{
					if (PlopLogEvent != null) PlopLogEvent(this, e);
				};
				Plop.PublishResultsEventHandler stopped = delegate(object s, Plop.PublishResultsEventArgs e)
				{
					if (PlopPublishStopped != null) PlopPublishStopped(this, e);
				};
				CredentialsRequestedEventHandler credentials = delegate(object s, CredentialsRequestedEventArgs e)
				{
					if (PlopCredentialsRequested != null) PlopCredentialsRequested(this, e);
				};
				p.PublishBlogStarted += started;
				p.PublishBlogProgress += progress;
				p.LogEvent += log;
				p.PublishBlogStopped += stopped;
				if (PlopCredentialsRequested != null) p.CredentialsRequested += credentials;
				try
				{
					result = p.RunPublish(Plop.PublishMode.NewAndUpdated, null, this, publish, ui);
				}
				finally
				{
					p.PublishBlogStarted -= started;
					p.PublishBlogProgress -= progress;
					p.LogEvent -= log;
					p.PublishBlogStopped -= stopped;
					p.CredentialsRequested -= credentials;
				}
				Plop.Send(ui, delegate()
				{
					if (PublishProgress != null) PublishProgress(this, new StatusUpdateEventArgs("Posting ended", 100, p, this));
				});
			}
			Plop.Send(ui, delegate()
			{
				if (PublishStopped != null) PublishStopped(this, new Plop.PublishResultsEventArgs(p, result));
			});
		}
	}
}
