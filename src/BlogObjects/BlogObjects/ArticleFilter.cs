using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// Decides which articles a view shows: by deleted state, by words the fields must contain,
	/// by values the fields must match, and by sub-filters.
	/// </summary>
	public class ArticleFilter
	{
		/// <summary>
		/// How the sub-filters combine: All must match, or Any one must.
		/// </summary>
		public enum MatchQuality
		{
			All,
			Any
		}

		private string description = "";
		private bool showDeleted = false;
		private bool showUndeleted = true;
		private NameValueCollection requireContains = new NameValueCollection();
		private NameValueCollection requireMatch = new NameValueCollection();
		private List<ArticleFilter> subFilters = new List<ArticleFilter>();
		private MatchQuality subFiltersMatchQuality = MatchQuality.All;

		/// <summary>
		/// A filter showing all undeleted articles.
		/// </summary>
		public ArticleFilter()
		{
		}

		/// <summary>
		/// A label for the filter.
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value == null ? "" : value; }
		}

		/// <summary>
		/// Whether deleted articles match.
		/// </summary>
		public bool ShowDeleted
		{
			get { return showDeleted; }
			set { showDeleted = value; }
		}

		/// <summary>
		/// Whether undeleted articles match.
		/// </summary>
		public bool ShowUndeleted
		{
			get { return showUndeleted; }
			set { showUndeleted = value; }
		}

		/// <summary>
		/// Field name ("Body", "Title", "Category", ...) to text the field must contain
		/// (case-insensitive). A field may be added several times; all its values are required.
		/// </summary>
		public NameValueCollection RequireContains
		{
			get { return requireContains; }
		}

		/// <summary>
		/// Field name to the value the field must equal. For the date fields ("CreateDate",
		/// "ModifyDate", "PublishDate") equal means the same day.
		/// </summary>
		public NameValueCollection RequireMatch
		{
			get { return requireMatch; }
		}

		/// <summary>
		/// Sub-filters, combined by SubFiltersMatchQuality. An empty list matches everything.
		/// </summary>
		public List<ArticleFilter> SubFilters
		{
			get { return subFilters; }
		}

		/// <summary>
		/// How the sub-filters combine; All by default.
		/// </summary>
		public MatchQuality SubFiltersMatchQuality
		{
			get { return subFiltersMatchQuality; }
			set { subFiltersMatchQuality = value; }
		}

		/// <summary>
		/// Whether an article passes the filter.
		/// </summary>
		public bool Match(Article article)
		{
			if (article.Deleted ? !showDeleted : !showUndeleted)
			{
				return false;
			}
			foreach (string field in requireContains.AllKeys)
			{
				string text = FieldValue(article, field);
				foreach (string word in requireContains.GetValues(field))
				{
					if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) < 0)
					{
						return false;
					}
				}
			}
			foreach (string field in requireMatch.AllKeys)
			{
				string text = FieldValue(article, field);
				foreach (string value in requireMatch.GetValues(field))
				{
					if (!FieldMatches(field, text, value))
					{
						return false;
					}
				}
			}
			if (subFilters.Count == 0)
			{
				return true;
			}
			foreach (ArticleFilter sub in subFilters)
			{
				bool m = sub.Match(article);
				if (m && subFiltersMatchQuality == MatchQuality.Any)
				{
					return true;
				}
				if (!m && subFiltersMatchQuality == MatchQuality.All)
				{
					return false;
				}
			}
			return subFiltersMatchQuality == MatchQuality.All;
		}

		/// <summary>
		/// Dates match when both parse (MiscUtil.ParseDateTime, to local time) to the same day;
		/// other fields match when equal ignoring case.
		/// </summary>
		private static bool FieldMatches(string field, string text, string value)
		{
			switch (field.ToLower())
			{
				case "createdate":
				case "modifydate":
				case "publishdate":
					if (text == "" || value == null || value.Trim() == "")
					{
						return false;
					}
					try
					{
						return Galvirel.MiscUtil.ParseDateTime(text).Date == Galvirel.MiscUtil.ParseDateTime(value).Date;
					}
					catch (FormatException)
					{
						return false;
					}
				default:
					return string.Compare(text, value == null ? "" : value, StringComparison.OrdinalIgnoreCase) == 0;
			}
		}

		/// <summary>
		/// The text of an article field by name; "" for an unknown name.
		/// </summary>
		private static string FieldValue(Article a, string field)
		{
			switch (field.ToLower())
			{
				case "id": return a.Id;
				case "title": return a.Title;
				case "body": return a.Body;
				case "category": return a.Category;
				case "author": return a.Author;
				case "authornickname": return a.AuthorNickname;
				case "authoremail": return a.AuthorEmail;
				case "authorurl": return a.AuthorUrl;
				case "url": return a.Url;
				case "createdate": return a.CreateDate;
				case "modifydate": return a.ModifyDate;
				case "publishdate": return a.PublishDate;
				default: return "";
			}
		}
	}
}
