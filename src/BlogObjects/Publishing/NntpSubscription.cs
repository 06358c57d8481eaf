using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing
{
	/// <summary>
	/// A read-only plop that reads a newsgroup into its blog. Url is news://host[:port]/group;
	/// Settings["lastArticle"] is the number of the last article fetched.
	/// </summary>
	public class NntpSubscription : Plop
	{
		/// <summary>Article setting holding the news article's Message-ID.</summary>
		internal const string MessageIdSetting = "messageId";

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
		/// Splits a news://host[:port]/group address. Throws a FormatException when it is not one.
		/// </summary>
		internal static void ParseUrl(string url, out string host, out int port, out string group)
		{
			string rest = url == null ? "" : url.Trim();
			int scheme = rest.IndexOf("://");
			if (scheme < 0 || (rest.Substring(0, scheme).ToLower() != "news" && rest.Substring(0, scheme).ToLower() != "nntp"))
			{
				throw new FormatException("Not a newsgroup address (news://host/group): " + url);
			}
			rest = rest.Substring(scheme + 3);
			int slash = rest.IndexOf('/');
			string authority = slash < 0 ? rest : rest.Substring(0, slash);
			group = slash < 0 ? "" : rest.Substring(slash + 1).Trim('/');
			port = 119;
			int colon = authority.LastIndexOf(':');
			if (colon >= 0)
			{
				if (!int.TryParse(authority.Substring(colon + 1), out port))
				{
					throw new FormatException("Bad port in newsgroup address: " + url);
				}
				authority = authority.Substring(0, colon);
			}
			host = authority;
			if (host == "" || group == "")
			{
				throw new FormatException("Not a newsgroup address (news://host/group): " + url);
			}
		}

		/// <summary>
		/// Fetches the group's articles after the last one fetched and adds them to the blog.
		/// </summary>
		protected override void SynchronizeCore()
		{
			string host, group;
			int port;
			ParseUrl(Url, out host, out port, out group);
			OnSynchronizeProgress("Connecting to " + host, 5);
			using (TcpClient client = new TcpClient(host, port))
			{
				client.ReceiveTimeout = 60000;
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.UTF8);
				StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
				writer.NewLine = "\r\n";
				writer.AutoFlush = true;

				Expect(reader.ReadLine(), "20");
				writer.WriteLine("MODE READER");
				reader.ReadLine();
				writer.WriteLine("GROUP " + group);
				string[] status = Expect(reader.ReadLine(), "211").Split(' ');
				int first = int.Parse(status[2]);
				int last = int.Parse(status[3]);
				int fetched;
				int.TryParse(Settings["lastArticle"], out fetched);

				Dictionary<string, bool> known = new Dictionary<string, bool>();
				for (int i = 0; i < OwnerBlog.Articles.Count; i++)
				{
					string id = OwnerBlog.Articles[i].Settings[MessageIdSetting];
					if (id != "")
					{
						known[id] = true;
					}
				}
				int added = 0;
				for (int n = Math.Max(first, fetched + 1); n <= last; n++)
				{
					OnSynchronizeProgress("Reading article " + n + " of " + last, (short)(10 + 85 * (n - first + 1) / Math.Max(1, last - first + 1)));
					writer.WriteLine("ARTICLE " + n);
					string reply = reader.ReadLine();
					if (reply == null)
					{
						throw new IOException("The news server closed the connection.");
					}
					if (!reply.StartsWith("220"))
					{
						// 423: no article with that number (cancelled or expired).
						continue;
					}
					List<string> lines = ReadMultiLine(reader);
					OnUi(delegate()
					{
						if (AddArticle(lines, known))
						{
							added++;
						}
						Settings["lastArticle"] = n.ToString();
					});
				}
				writer.WriteLine("QUIT");
				reader.ReadLine();
				Log(added + " new article(s) from " + group, Util.LogLevel.Normal, Util.LogEventSeverity.Info);
			}
			OnSynchronizeProgress("Newsgroup synchronized", 100);
		}

		private static string Expect(string reply, string code)
		{
			if (reply == null || !reply.StartsWith(code))
			{
				throw new IOException("The news server answered: " + (reply == null ? "(connection closed)" : reply));
			}
			return reply;
		}

		/// <summary>
		/// Reads a multi-line response up to the lone ".", undoing the dot-stuffing.
		/// </summary>
		private static List<string> ReadMultiLine(StreamReader reader)
		{
			List<string> lines = new List<string>();
			string line;
			while ((line = reader.ReadLine()) != null && line != ".")
			{
				lines.Add(line.StartsWith("..") ? line.Substring(1) : line);
			}
			return lines;
		}

		/// <summary>
		/// Adds one article (header lines, blank line, body) unless its Message-ID is already held.
		/// </summary>
		private bool AddArticle(List<string> lines, Dictionary<string, bool> known)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string lastName = null;
			int i = 0;
			for (; i < lines.Count && lines[i] != ""; i++)
			{
				string line = lines[i];
				if ((line.StartsWith(" ") || line.StartsWith("\t")) && lastName != null)
				{
					headers[lastName] += " " + line.Trim();
					continue;
				}
				int colon = line.IndexOf(':');
				if (colon > 0)
				{
					lastName = line.Substring(0, colon).Trim();
					headers[lastName] = line.Substring(colon + 1).Trim();
				}
			}
			StringBuilder body = new StringBuilder();
			for (i++; i < lines.Count; i++)
			{
				body.Append(lines[i]).Append("\r\n");
			}
			string messageId = Header(headers, "Message-ID");
			if (messageId != "" && known.ContainsKey(messageId))
			{
				return false;
			}
			if (messageId != "")
			{
				known[messageId] = true;
			}
			Article a = OwnerBlog.CreateArticle();
			a.Settings[MessageIdSetting] = messageId;
			a.Title = Header(headers, "Subject");
			a.Author = Header(headers, "From");
			a.BodyEncoding = Article.BodyTextEncoding.PlainText;
			a.Body = body.ToString().TrimEnd();
			string date = Rss.RssDocument.NormalizeDate(Header(headers, "Date"));
			if (date != "")
			{
				a.CreateDate = date;
				a.PublishDate = date;
			}
			a.Modified = false;
			return true;
		}

		private static string Header(Dictionary<string, string> headers, string name)
		{
			string value;
			return headers.TryGetValue(name, out value) ? value : "";
		}

		/// <summary>The form for the newsgroup address.</summary>
		protected override IPlopConfigForm CreateConfigForm()
		{
			return new NntpSubscriptionConfigForm(this);
		}
	}

	/// <summary>
	/// Config form of an NntpSubscription: the newsgroup address.
	/// </summary>
	public class NntpSubscriptionConfigForm : UserControl, IPlopConfigForm
	{
		private NntpSubscription m_Plop;
		private TextBox m_Url = new TextBox();
		private Button m_Save = new Button();

		/// <summary>Raised when the address is saved to the plop.</summary>
		public event EventHandler ConfigSaved;
		/// <summary>Never raised: subscriptions have no scripts.</summary>
		public event DescribedEventHandler ShowScriptEditor;
		/// <summary>Never raised: subscriptions have no templates.</summary>
		public event DescribedEventHandler ShowTemplateEditor;

		/// <summary>Makes the form for a subscription.</summary>
		public NntpSubscriptionConfigForm(NntpSubscription plop)
		{
			m_Plop = plop;
			Size = new Size(400, 80);
			Label urlLabel = new Label();
			urlLabel.Text = "Newsgroup (news://host/group):";
			urlLabel.SetBounds(8, 12, 200, 20);
			m_Url.SetBounds(210, 10, 180, 20);
			m_Url.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			m_Url.Text = plop.Url;
			m_Save.Text = "Save";
			m_Save.SetBounds(315, 45, 75, 25);
			m_Save.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_Save.Click += new EventHandler(Save_Click);
			Controls.AddRange(new Control[] { urlLabel, m_Url, m_Save });
		}

		/// <summary>The plop being configured.</summary>
		public Plop Plop
		{
			get { return m_Plop; }
		}

		private void Save_Click(object sender, EventArgs e)
		{
			string host, group;
			int port;
			try
			{
				NntpSubscription.ParseUrl(m_Url.Text, out host, out port, out group);
			}
			catch (FormatException ex)
			{
				MessageBox.Show(this, ex.Message, "Newsgroup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (m_Plop.Url != m_Url.Text.Trim())
			{
				// Another server or group: start again from its first article.
				m_Plop.Settings["lastArticle"] = "";
			}
			m_Plop.Url = m_Url.Text.Trim();
			if (ConfigSaved != null)
			{
				ConfigSaved(this, EventArgs.Empty);
			}
		}
	}
}
