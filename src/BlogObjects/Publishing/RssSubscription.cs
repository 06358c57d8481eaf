using System;
using System.Drawing;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;
using Galvirel.Applications.PowerBlog.BlogObjects.Rss;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing
{
	/// <summary>
	/// A read-only plop that keeps its blog in step with an RSS feed: Url is the feed's address,
	/// Settings["syncInterval"] the minutes between timed synchronizations.
	/// </summary>
	public class RssSubscription : Plop
	{
		/// <summary>Minutes between timed synchronizations when none is set.</summary>
		internal const string DefaultSyncInterval = "60";

		/// <summary>A new subscription checks its feed every 60 minutes.</summary>
		protected override void InitNew()
		{
			Settings["syncInterval"] = DefaultSyncInterval;
		}

		/// <summary>Subscriptions never publish.</summary>
		public override bool PublishEnabled
		{
			get { return false; }
			set { }
		}

		/// <summary>The plop synchronizes only.</summary>
		protected override string[] SupportedFeatures
		{
			get { return new string[] { "Synchronize" }; }
		}

		/// <summary>
		/// Fetches the feed and adds its new items to the blog (updating the changed ones).
		/// </summary>
		protected override void SynchronizeCore()
		{
			OnSynchronizeProgress("Fetching " + Url, 10);
			string data = Util.StringFromURL(Url);
			RssDocument rss = new RssDocument(data);
			OnSynchronizeProgress("Reading feed " + rss.Channel.Title, 50);
			int changed = 0;
			OnUi(delegate() { changed = rss.MergeInto(OwnerBlog); });
			Log(changed + " new or changed item(s) from " + Url, Util.LogLevel.Normal, Util.LogEventSeverity.Info);
			OnSynchronizeProgress("Feed synchronized", 100);
		}

		/// <summary>The form for the feed address and the interval.</summary>
		protected override IPlopConfigForm CreateConfigForm()
		{
			return new RssSubscriptionConfigForm(this);
		}
	}

	/// <summary>
	/// Config form of an RssSubscription: feed address and synchronize interval.
	/// </summary>
	public class RssSubscriptionConfigForm : UserControl, IPlopConfigForm
	{
		private RssSubscription m_Plop;
		private TextBox m_Url = new TextBox();
		private NumericUpDown m_Interval = new NumericUpDown();
		private Button m_Save = new Button();

		/// <summary>Raised when the settings are saved to the plop.</summary>
		public event EventHandler ConfigSaved;
		/// <summary>Never raised: subscriptions have no scripts.</summary>
		public event DescribedEventHandler ShowScriptEditor;
		/// <summary>Never raised: subscriptions have no templates.</summary>
		public event DescribedEventHandler ShowTemplateEditor;

		/// <summary>Makes the form for a subscription.</summary>
		public RssSubscriptionConfigForm(RssSubscription plop)
		{
			m_Plop = plop;
			Size = new Size(400, 110);
			Label urlLabel = new Label();
			urlLabel.Text = "Feed address:";
			urlLabel.SetBounds(8, 12, 140, 20);
			m_Url.SetBounds(150, 10, 240, 20);
			m_Url.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			m_Url.Text = plop.Url;
			Label intervalLabel = new Label();
			intervalLabel.Text = "Check every (minutes):";
			intervalLabel.SetBounds(8, 42, 140, 20);
			m_Interval.SetBounds(150, 40, 80, 20);
			m_Interval.Minimum = 1;
			m_Interval.Maximum = 10080;
			int minutes;
			m_Interval.Value = int.TryParse(plop.Settings["syncInterval"], out minutes) && minutes >= 1 && minutes <= 10080
				? minutes : int.Parse(RssSubscription.DefaultSyncInterval);
			m_Save.Text = "Save";
			m_Save.SetBounds(315, 75, 75, 25);
			m_Save.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_Save.Click += new EventHandler(Save_Click);
			Controls.AddRange(new Control[] { urlLabel, m_Url, intervalLabel, m_Interval, m_Save });
		}

		/// <summary>The plop being configured.</summary>
		public Plop Plop
		{
			get { return m_Plop; }
		}

		private void Save_Click(object sender, EventArgs e)
		{
			m_Plop.Url = m_Url.Text.Trim();
			m_Plop.Settings["syncInterval"] = ((int)m_Interval.Value).ToString();
			if (ConfigSaved != null)
			{
				ConfigSaved(this, EventArgs.Empty);
			}
		}
	}
}
