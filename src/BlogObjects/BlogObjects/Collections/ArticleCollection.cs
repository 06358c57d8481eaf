using System;
using System.Collections.Generic;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Collections
{
	/// <summary>
	/// The articles of a blog, in document order. Changed only by the blog; safe to read while a
	/// worker thread adds articles.
	/// </summary>
	public class ArticleCollection
	{
		private List<Article> list = new List<Article>();

		internal ArticleCollection()
		{
		}

		/// <summary>
		/// Number of articles.
		/// </summary>
		public int Count
		{
			get { lock (list) { return list.Count; } }
		}

		/// <summary>
		/// The article at a position.
		/// </summary>
		public Article this[int index]
		{
			get { lock (list) { return list[index]; } }
		}

		/// <summary>
		/// The article with an id; null when there is none.
		/// </summary>
		public Article this[string id]
		{
			get
			{
				lock (list)
				{
					foreach (Article a in list)
					{
						if (a.Id == id)
						{
							return a;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The articles as an array.
		/// </summary>
		public Article[] ToArray()
		{
			lock (list)
			{
				return list.ToArray();
			}
		}

		internal void Add(Article article)
		{
			lock (list)
			{
				list.Add(article);
			}
		}

		internal bool Remove(Article article)
		{
			lock (list)
			{
				return list.Remove(article);
			}
		}

		internal bool Contains(Article article)
		{
			lock (list)
			{
				return list.Contains(article);
			}
		}
	}
}
