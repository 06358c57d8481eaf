using System;
using System.Collections;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Collections
{
	/// <summary>
	/// A list of blogs that reports every change through CollectionChanged.
	/// </summary>
	public class BlogCollection : CollectionBase
	{
		/// <summary>
		/// Raised after a blog is added or removed, or the list is cleared.
		/// </summary>
		public event EventHandler CollectionChanged;

		/// <summary>
		/// An empty list.
		/// </summary>
		public BlogCollection()
		{
		}

		/// <summary>
		/// A list holding the given blogs.
		/// </summary>
		public BlogCollection(Blog[] blogs)
		{
			foreach (Blog b in blogs)
			{
				List.Add(b);
			}
		}

		/// <summary>
		/// The blog at a position.
		/// </summary>
		public Blog this[int index]
		{
			get { return (Blog)List[index]; }
		}

		/// <summary>
		/// The blog with an id; throws ArgumentException when there is none.
		/// </summary>
		public Blog this[string id]
		{
			get
			{
				foreach (Blog b in List)
				{
					if (b.Id == id)
					{
						return b;
					}
				}
				throw new ArgumentException("No blog with id \"" + id + "\" is in the list.");
			}
		}

		/// <summary>
		/// Adds a blog.
		/// </summary>
		public void Add(Blog blog)
		{
			List.Add(blog);
		}

		/// <summary>
		/// Removes a blog.
		/// </summary>
		public void Remove(Blog blog)
		{
			List.Remove(blog);
		}

		private void OnChanged()
		{
			if (CollectionChanged != null)
			{
				CollectionChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises CollectionChanged after an insert.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			OnChanged();
		}

		/// <summary>
		/// Raises CollectionChanged after a removal.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			OnChanged();
		}

		/// <summary>
		/// Raises CollectionChanged after Clear.
		/// </summary>
		protected override void OnClearComplete()
		{
			OnChanged();
		}
	}
}
