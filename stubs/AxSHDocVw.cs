// Stand-in for the Internet Explorer ActiveX browser wrapper (AxSHDocVw, made by aximp from shdocvw.dll) and the
// part of its HTML DOM (mshtml) the program uses. It is a plain renderer: it loads about:blank, local files,
// file: URLs and http(s) URLs on the UI thread once the message loop runs after Navigate, raises the browser
// events there, and shows the page as plain text in a read-only text box.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AxSHDocVw
{
	/// <summary>Raised before a navigation starts; setting cancel stops it.</summary>
	public class DWebBrowserEvents2_BeforeNavigate2Event
	{
		/// <summary>The URL about to be loaded (a string).</summary>
		public object uRL;
		/// <summary>Set true to cancel the navigation.</summary>
		public bool cancel;

		/// <summary>Creates the event data for a URL.</summary>
		public DWebBrowserEvents2_BeforeNavigate2Event(object uRL, bool cancel)
		{
			this.uRL = uRL;
			this.cancel = cancel;
		}
	}

	/// <summary>Raised when a page has been loaded.</summary>
	public class DWebBrowserEvents2_NavigateComplete2Event
	{
		/// <summary>The URL that was loaded (a string).</summary>
		public object uRL;

		/// <summary>Creates the event data for a URL.</summary>
		public DWebBrowserEvents2_NavigateComplete2Event(object uRL)
		{
			this.uRL = uRL;
		}
	}

	/// <summary>Raised when the page title changes.</summary>
	public class DWebBrowserEvents2_TitleChangeEvent
	{
		/// <summary>The new title.</summary>
		public string text;

		/// <summary>Creates the event data for a title.</summary>
		public DWebBrowserEvents2_TitleChangeEvent(string text)
		{
			this.text = text;
		}
	}

	/// <summary>Raised when the status text changes.</summary>
	public class DWebBrowserEvents2_StatusTextChangeEvent
	{
		/// <summary>The new status text.</summary>
		public string text;

		/// <summary>Creates the event data for a status text.</summary>
		public DWebBrowserEvents2_StatusTextChangeEvent(string text)
		{
			this.text = text;
		}
	}

	/// <summary>Raised when a page asks for a new window (never raised by this stand-in).</summary>
	public class DWebBrowserEvents2_NewWindow2Event
	{
	}

	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);
	public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object sender, DWebBrowserEvents2_NavigateComplete2Event e);
	public delegate void DWebBrowserEvents2_TitleChangeEventHandler(object sender, DWebBrowserEvents2_TitleChangeEvent e);
	public delegate void DWebBrowserEvents2_StatusTextChangeEventHandler(object sender, DWebBrowserEvents2_StatusTextChangeEvent e);
	public delegate void DWebBrowserEvents2_NewWindow2EventHandler(object sender, DWebBrowserEvents2_NewWindow2Event e);

	/// <summary>
	/// The browser control. Navigate raises BeforeNavigate2 and returns with Busy true; the page then loads on the
	/// next timer tick of the message loop, which raises NavigateComplete2, TitleChange and StatusTextChange.
	/// </summary>
	public class AxWebBrowser : UserControl, ISupportInitialize
	{
		private TextBox view;
		private mshtml.HTMLDocumentClass document = null;
		private List<string> history = new List<string>();
		private int historyIndex = -1;
		private bool busy = false;
		private string locationUrl = "";

		/// <summary>Raised before each navigation; the handler may cancel it.</summary>
		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
		/// <summary>Raised after a page has been loaded into Document.</summary>
		public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
		/// <summary>Raised with the page's title (or its URL when it has none).</summary>
		public event DWebBrowserEvents2_TitleChangeEventHandler TitleChange;
		/// <summary>Raised with "Done" after a load, or an error text.</summary>
		public event DWebBrowserEvents2_StatusTextChangeEventHandler StatusTextChange;
		/// <summary>Never raised: the plain view has no links to open.</summary>
		public event DWebBrowserEvents2_NewWindow2EventHandler NewWindow2;

		/// <summary>Creates the browser with an empty text view.</summary>
		public AxWebBrowser()
		{
			view = new TextBox();
			view.Multiline = true;
			view.ReadOnly = true;
			view.WordWrap = true;
			view.ScrollBars = ScrollBars.Vertical;
			view.BackColor = System.Drawing.SystemColors.Window;
			view.Dock = DockStyle.Fill;
			Controls.Add(view);
		}

		/// <summary>Saved ActiveX state from the resources; accepted and ignored.</summary>
		public AxHost.State OcxState { get; set; }

		/// <summary>The form or control that hosts the browser.</summary>
		public ContainerControl ContainingControl { get; set; }

		/// <summary>Part of ISupportInitialize; does nothing.</summary>
		public void BeginInit()
		{
		}

		/// <summary>Part of ISupportInitialize; does nothing.</summary>
		public void EndInit()
		{
		}

		/// <summary>The loaded page (an mshtml.HTMLDocument), null until the first navigation completes.</summary>
		public object Document
		{
			get { return document; }
		}

		/// <summary>True only while a page is being loaded.</summary>
		public bool Busy
		{
			get { return busy; }
		}

		/// <summary>The URL of the loaded page, "" before the first navigation.</summary>
		public string LocationURL
		{
			get { return locationUrl; }
		}

		/// <summary>Loads a URL (about:blank, a file path, a file: URL or an http(s) URL); the other arguments are ignored.</summary>
		public void Navigate(string url, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			Go(url, true);
		}

		/// <summary>Loads the previous page of the history; throws when there is none.</summary>
		public void GoBack()
		{
			if(historyIndex < 1)
				throw new InvalidOperationException("There is no previous page.");
			if(Go(history[historyIndex - 1], false))
				historyIndex--;
		}

		/// <summary>Loads the next page of the history; throws when there is none.</summary>
		public void GoForward()
		{
			if(historyIndex < 0 || historyIndex >= history.Count - 1)
				throw new InvalidOperationException("There is no next page.");
			if(Go(history[historyIndex + 1], false))
				historyIndex++;
		}

		/// <summary>Loads the current URL again into the current document; the level is ignored.</summary>
		public void Refresh2(ref object level)
		{
			if(document == null)
				return;
			busy = true;
			document.SetHtml(ReadPage(locationUrl));
			busy = false;
			OnTitleChange(TitleOf(document));
			OnStatusTextChange("Done");
		}

		/// <summary>
		/// Starts one navigation; returns false when BeforeNavigate2 cancelled it. As in the real browser the
		/// page loads after Navigate returns, once the message loop runs (a timer tick), and Busy is true till then.
		/// </summary>
		private bool Go(string url, bool addToHistory)
		{
			if(url == null)
				url = "";
			DWebBrowserEvents2_BeforeNavigate2Event before = new DWebBrowserEvents2_BeforeNavigate2Event(url, false);
			if(BeforeNavigate2 != null)
				BeforeNavigate2(this, before);
			if(before.cancel)
				return false;

			busy = true;
			if(addToHistory)
			{
				if(historyIndex < history.Count - 1)
					history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
				history.Add(url);
				historyIndex = history.Count - 1;
			}
			Timer load = new Timer();
			load.Interval = 1;
			load.Tick += delegate { load.Dispose(); Complete(url); };
			load.Start();
			return true;
		}

		/// <summary>Loads the page of a started navigation and raises its completion events.</summary>
		private void Complete(string url)
		{
			string html = ReadPage(url);
			mshtml.HTMLDocumentClass doc = new mshtml.HTMLDocumentClass(html);
			doc.Changed += new EventHandler(Document_Changed);
			document = doc;
			locationUrl = url;
			ShowDocument();
			busy = false;

			if(NavigateComplete2 != null)
				NavigateComplete2(this, new DWebBrowserEvents2_NavigateComplete2Event(url));
			OnTitleChange(TitleOf(doc));
			OnStatusTextChange("Done");
		}

		private string TitleOf(mshtml.HTMLDocumentClass doc)
		{
			return doc.title != "" ? doc.title : locationUrl;
		}

		private void OnTitleChange(string title)
		{
			if(TitleChange != null)
				TitleChange(this, new DWebBrowserEvents2_TitleChangeEvent(title));
		}

		private void OnStatusTextChange(string text)
		{
			if(StatusTextChange != null)
				StatusTextChange(this, new DWebBrowserEvents2_StatusTextChangeEvent(text));
		}

		private void Document_Changed(object sender, EventArgs e)
		{
			if(sender == document)
				ShowDocument();
		}

		private void ShowDocument()
		{
			view.Text = HtmlToText(document.Html);
			view.Select(0, 0);
		}

		/// <summary>Reads the page at a URL; a failure gives an error page instead of an exception.</summary>
		private static string ReadPage(string url)
		{
			try
			{
				if(url == "" || url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
					return "<html><head></head><body></body></html>";
				if(url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
					return Download(url);
				string path = url;
				if(url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
					path = new Uri(url).LocalPath;
				return File.ReadAllText(path);
			}
			catch(Exception ex)
			{
				return "<html><head><title>Cannot display the page</title></head><body><p>Cannot display the page " + WebUtility.HtmlEncode(url) + "</p><p>" + WebUtility.HtmlEncode(ex.Message) + "</p></body></html>";
			}
		}

		private static string Download(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.UserAgent = "Mozilla/4.0 (compatible)";
			request.Timeout = 30000;
			using(HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using(MemoryStream buffer = new MemoryStream())
			{
				response.GetResponseStream().CopyTo(buffer);
				Encoding encoding = Encoding.UTF8;
				try
				{
					if(response.CharacterSet != null && response.CharacterSet != "")
						encoding = Encoding.GetEncoding(response.CharacterSet);
				}
				catch(ArgumentException)
				{
				}
				return encoding.GetString(buffer.ToArray());
			}
		}

		private static readonly Regex Invisible = new Regex(@"<!--.*?-->|<(script|style|head|title)\b[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex Space = new Regex(@"\s+");
		private static readonly Regex ListItem = new Regex(@"<li\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex Cell = new Regex(@"</?t[dh]\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex Block = new Regex(@"</?(br|p|div|tr|table|ul|ol|dl|dt|dd|h[1-6]|blockquote|pre|hr|form|center|address|body|html)\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex AnyTag = new Regex(@"<[^>]*>");
		private static readonly Regex BlankLines = new Regex(@"\n{3,}");

		/// <summary>Turns HTML into the text shown: invisible parts dropped, block tags become line breaks, entities decoded.</summary>
		private static string HtmlToText(string html)
		{
			string text = Invisible.Replace(html, "");
			text = Space.Replace(text, " ");
			text = ListItem.Replace(text, "\n- ");
			text = Cell.Replace(text, " ");
			text = Block.Replace(text, "\n");
			text = AnyTag.Replace(text, "");
			text = WebUtility.HtmlDecode(text).Replace('\u00A0', ' ');
			string[] lines = text.Split('\n');
			for(int i = 0; i < lines.Length; i++)
				lines[i] = lines[i].Trim();
			text = BlankLines.Replace(string.Join("\n", lines), "\n\n").Trim();
			return text.Replace("\n", "\r\n");
		}
	}
}

namespace mshtml
{
	/// <summary>An element of the page; only the body is exposed.</summary>
	public interface IHTMLElement
	{
		/// <summary>The HTML inside the element; setting it changes what the browser shows.</summary>
		string innerHTML { get; set; }
	}

	/// <summary>The dispatch view of a page.</summary>
	public interface DispHTMLDocument
	{
		/// <summary>The page's body element.</summary>
		IHTMLElement body { get; }
		/// <summary>The text of the page's &lt;title&gt;, "" when it has none.</summary>
		string title { get; }
	}

	/// <summary>A page loaded by the browser.</summary>
	public interface HTMLDocument : DispHTMLDocument
	{
	}

	/// <summary>The page object the browser's Document property returns; it holds the page's HTML text.</summary>
	public class HTMLDocumentClass : HTMLDocument, IHTMLElement
	{
		private string html;

		/// <summary>Raised when the body's HTML is written.</summary>
		internal event EventHandler Changed;

		internal HTMLDocumentClass(string html)
		{
			SetHtml(html);
		}

		/// <summary>The whole page's HTML.</summary>
		internal string Html
		{
			get { return html; }
		}

		internal void SetHtml(string value)
		{
			html = value == null ? "" : value;
			if(Changed != null)
				Changed(this, EventArgs.Empty);
		}

		private static readonly Regex BodyOpen = new Regex(@"<body\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex BodyClose = new Regex(@"</body\s*>", RegexOptions.IgnoreCase);
		private static readonly Regex HeadClose = new Regex(@"</head\s*>", RegexOptions.IgnoreCase);
		private static readonly Regex Title = new Regex(@"<title\b[^>]*>(.*?)</title\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		/// <summary>The body element (this object).</summary>
		public IHTMLElement body
		{
			get { return this; }
		}

		/// <summary>The text of the page's &lt;title&gt;, "" when it has none.</summary>
		public string title
		{
			get
			{
				Match m = Title.Match(html);
				return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value).Trim() : "";
			}
		}

		/// <summary>Finds where the body's content starts and ends in the page's HTML.</summary>
		private void BodyRange(out int start, out int end)
		{
			Match open = BodyOpen.Match(html);
			if(open.Success)
			{
				start = open.Index + open.Length;
			}
			else
			{
				Match head = HeadClose.Match(html);
				start = head.Success ? head.Index + head.Length : 0;
			}
			Match close = BodyClose.Match(html, start);
			end = close.Success ? close.Index : html.Length;
		}

		string IHTMLElement.innerHTML
		{
			get
			{
				int start, end;
				BodyRange(out start, out end);
				return html.Substring(start, end - start);
			}
			set
			{
				int start, end;
				BodyRange(out start, out end);
				SetHtml(html.Substring(0, start) + (value == null ? "" : value) + html.Substring(end));
			}
		}
	}
}
