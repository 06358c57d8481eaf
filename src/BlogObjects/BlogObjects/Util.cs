using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// Shared helpers of the blog library, and the log level and severity scales.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Detail level of a log message; a larger value means more detail. Several names share a
		/// value because callers use both spellings of one scale.
		/// </summary>
		public enum LogLevel
		{
			None = 0,
			NONE = None,
			Basic = 1,
			BASIC = Basic,
			Normal = Basic,
			Info = Basic,
			Information = Basic,
			Error = Basic,
			Exception = Basic,
			Warning = Basic,
			Detailed = 2,
			DETAILED = Detailed,
			UserDetail = Detailed,
			High = Detailed,
			Verbose = Detailed,
			Debug = 3,
			DEBUG = Debug
		}

		/// <summary>
		/// Severity of a log message; a larger value is more severe.
		/// </summary>
		public enum LogEventSeverity
		{
			None = 0,
			Normal = None,
			Info = None,
			Warning = 1,
			Error = 2,
			High = 3,
			MajorError = High,
			CriticalError = 4,
			Critical = 5
		}

		private static object sharedHtmlDocument;

		/// <summary>
		/// The HTML document of the hidden browser, set after each of its navigations.
		/// </summary>
		public static object SharedHtmlDocument
		{
			get { return sharedHtmlDocument; }
			set { sharedHtmlDocument = value; }
		}

		/// <summary>
		/// Turns a local path into a "file:" URL.
		/// </summary>
		public static string FileUrlEncode(string path)
		{
			return new Uri(Path.GetFullPath(path)).AbsoluteUri;
		}

		/// <summary>
		/// Turns a "file:" URL back into a local path.
		/// </summary>
		public static string FileUrlDecode(string url)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				return new Uri(url).LocalPath;
			}
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				return Uri.UnescapeDataString(url.Substring(5));
			}
			return url;
		}

		/// <summary>
		/// Encodes a query-string value.
		/// </summary>
		public static string UrlEncode(string text)
		{
			return HttpUtility.UrlEncode(text == null ? "" : text);
		}

		/// <summary>
		/// Converts plain text to HTML: characters are escaped and line breaks become &lt;br&gt;.
		/// </summary>
		public static string TextToHtml(string text)
		{
			if (text == null)
			{
				return "";
			}
			string html = HttpUtility.HtmlEncode(text.Replace("\r\n", "\n").Replace("\r", "\n"));
			return html.Replace("\n", "<br>\n");
		}

		/// <summary>
		/// A complete HTML page showing one article: title, dates, author and body.
		/// </summary>
		public static string GenerateArticleHtml(Article article)
		{
			StringBuilder sb = new StringBuilder();
			string title = HttpUtility.HtmlEncode(article.Title);
			sb.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>").Append(title).Append("</title>\n</head>\n<body>\n");
			sb.Append("<h1>");
			if (article.Url != "")
			{
				sb.Append("<a href=\"").Append(HttpUtility.HtmlAttributeEncode(article.Url)).Append("\">").Append(title).Append("</a>");
			}
			else
			{
				sb.Append(title);
			}
			sb.Append("</h1>\n<p>\n");
			AppendDate(sb, "Created", article.CreateDate);
			AppendDate(sb, "Modified", article.ModifyDate);
			AppendDate(sb, "Published", article.PublishDate);
			if (article.Author != "" || article.AuthorEmail != "")
			{
				string author = article.Author != "" ? article.Author : article.AuthorEmail;
				sb.Append("Author: ");
				if (article.AuthorUrl != "")
				{
					sb.Append("<a href=\"").Append(HttpUtility.HtmlAttributeEncode(article.AuthorUrl)).Append("\">").Append(HttpUtility.HtmlEncode(author)).Append("</a>");
				}
				else
				{
					sb.Append(HttpUtility.HtmlEncode(author));
				}
				if (article.AuthorEmail != "")
				{
					sb.Append(" (<a href=\"mailto:").Append(HttpUtility.HtmlAttributeEncode(article.AuthorEmail)).Append("\">").Append(HttpUtility.HtmlEncode(article.AuthorEmail)).Append("</a>)");
				}
				sb.Append("<br>\n");
			}
			sb.Append("</p>\n<div>\n");
			if (article.BodyEncoding == Article.BodyTextEncoding.PlainText)
			{
				sb.Append(TextToHtml(article.Body));
			}
			else
			{
				sb.Append(article.Body);
			}
			sb.Append("\n</div>\n</body>\n</html>\n");
			return sb.ToString();
		}

		private static void AppendDate(StringBuilder sb, string label, string date)
		{
			if (date == "")
			{
				return;
			}
			string shown = date;
			try
			{
				shown = Galvirel.MiscUtil.ParseDateTime(date).ToString();
			}
			catch (FormatException)
			{
			}
			sb.Append(label).Append(": ").Append(HttpUtility.HtmlEncode(shown)).Append("<br>\n");
		}

		/// <summary>
		/// Fetches a URL with HTTP GET and returns the response body (no headers); "" on failure.
		/// </summary>
		public static string StringFromURL(string url)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					return client.DownloadString(url);
				}
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// Would reset the script engine. There is no script engine in this library, so this does
		/// nothing (and logs nothing).
		/// </summary>
		public static void ResetScriptControl()
		{
		}
	}
}
