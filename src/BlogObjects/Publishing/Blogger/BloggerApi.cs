using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Blogger
{
	/// <summary>
	/// A plop that posts to a weblog host through the Blogger API (XML-RPC). Url is the XML-RPC
	/// endpoint, Settings["blogId"] the host's blog id (taken from the host's first blog when
	/// empty), LoginId / Password the account. The article title travels in the content as
	/// &lt;title&gt;..&lt;/title&gt;. Templates "main" and "archiveIndex" are the host's.
	/// </summary>
	public class BloggerApi : Plop
	{
		private static readonly Regex TitleRegex = new Regex(@"^\s*<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		/// <summary>What the Blogger API lets the plop do.</summary>
		protected override string[] SupportedFeatures
		{
			get { return new string[] { "ImportRecentPosts", "ImportAllPosts", "ImportTemplates", "Synchronize" }; }
		}

		/// <summary>Makes the two templates of a Blogger blog.</summary>
		protected override void InitNew()
		{
			string[] ids = RemoteTemplateIds;
			for (int i = 0; i < ids.Length; i++)
			{
				if (Templates[ids[i]] == null)
				{
					Template t = new Template(ids[i], "");
					t.Locked = true;
					Templates.Add(t);
				}
			}
		}

		/// <summary>The endpoint, blog id and login form.</summary>
		protected override IPlopConfigForm CreateConfigForm()
		{
			return new BloggerConfigForm(this);
		}

		private XmlRpcClient Client
		{
			get
			{
				if (Url.Trim() == "")
				{
					throw new PlopException("Plop \"" + Name + "\" has no endpoint URL.");
				}
				return new XmlRpcClient(Url.Trim());
			}
		}

		private static string AppKey
		{
			get { return Globals.LicenseKey; }
		}

		private string BlogId
		{
			get { return Settings["blogId"]; }
		}

		/// <summary>The post content: the title as &lt;title&gt; and the body (plain text made HTML).</summary>
		private static string Content(Article a)
		{
			string body = a.BodyEncoding == Article.BodyTextEncoding.PlainText ? Util.TextToHtml(a.Body) : a.Body;
			return "<title>" + HttpUtility.HtmlEncode(a.Title) + "</title>" + body;
		}

		/// <summary>
		/// Checks the login with blogger.getUsersBlogs; a fault means the host refused it. Takes
		/// the first blog's id when the plop has none.
		/// </summary>
		protected override bool RemoteLogin()
		{
			object[] blogs;
			try
			{
				blogs = Client.Call("blogger.getUsersBlogs", AppKey, CurrentLoginId, CurrentPassword) as object[];
			}
			catch (XmlRpcFaultException ex)
			{
				Log("Login refused: " + ex.Message, Util.LogLevel.Verbose, Util.LogEventSeverity.Warning);
				return false;
			}
			if (BlogId == "" && blogs != null && blogs.Length > 0)
			{
				IDictionary<string, object> first = blogs[0] as IDictionary<string, object>;
				if (first != null && first.ContainsKey("blogid"))
				{
					Settings["blogId"] = Convert.ToString(first["blogid"]);
				}
			}
			return true;
		}

		/// <summary>blogger.newPost.</summary>
		protected override string RemoteNewPost(Article a, bool publish)
		{
			return Convert.ToString(Client.Call("blogger.newPost", AppKey, BlogId, CurrentLoginId, CurrentPassword, Content(a), publish));
		}

		/// <summary>blogger.editPost.</summary>
		protected override void RemoteEditPost(string postId, Article a, bool publish)
		{
			Client.Call("blogger.editPost", AppKey, postId, CurrentLoginId, CurrentPassword, Content(a), publish);
		}

		/// <summary>blogger.deletePost.</summary>
		protected override void RemoteDeletePost(string postId, bool publish)
		{
			Client.Call("blogger.deletePost", AppKey, postId, CurrentLoginId, CurrentPassword, publish);
		}

		/// <summary>blogger.getRecentPosts.</summary>
		protected override RemotePost[] RemoteGetRecentPosts(int max)
		{
			object[] items = Client.Call("blogger.getRecentPosts", AppKey, BlogId, CurrentLoginId, CurrentPassword, max) as object[];
			List<RemotePost> posts = new List<RemotePost>();
			if (items == null) return posts.ToArray();
			for (int i = 0; i < items.Length; i++)
			{
				IDictionary<string, object> s = items[i] as IDictionary<string, object>;
				if (s == null) continue;
				RemotePost p = new RemotePost();
				p.PostId = s.ContainsKey("postid") ? Convert.ToString(s["postid"]) : "";
				p.Author = s.ContainsKey("userid") ? Convert.ToString(s["userid"]) : "";
				if (s.ContainsKey("dateCreated") && s["dateCreated"] is DateTime)
				{
					p.Date = (DateTime)s["dateCreated"];
				}
				string content = s.ContainsKey("content") ? Convert.ToString(s["content"]) : "";
				Match m = TitleRegex.Match(content);
				if (m.Success)
				{
					p.Title = HttpUtility.HtmlDecode(m.Groups[1].Value);
					content = content.Substring(m.Length);
				}
				p.Body = content;
				posts.Add(p);
			}
			return posts.ToArray();
		}

		/// <summary>The Blogger template types.</summary>
		protected override string[] RemoteTemplateIds
		{
			get { return new string[] { "main", "archiveIndex" }; }
		}

		/// <summary>blogger.getTemplate.</summary>
		protected override string RemoteGetTemplate(string templateId)
		{
			return Convert.ToString(Client.Call("blogger.getTemplate", AppKey, BlogId, CurrentLoginId, CurrentPassword, templateId));
		}

		/// <summary>blogger.setTemplate.</summary>
		protected override void RemoteSetTemplate(string templateId, string text)
		{
			Client.Call("blogger.setTemplate", AppKey, BlogId, CurrentLoginId, CurrentPassword, text, templateId);
		}
	}
}
