using System;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// Handler for a change of a blog value.
	/// </summary>
	public delegate void BasicBlogEventHandler(object sender, BasicBlogEventArgs e);

	/// <summary>
	/// A named value of a blog changed (e.g. "Name").
	/// </summary>
	public class BasicBlogEventArgs : EventArgs
	{
		private Blog blog;
		private string name;
		private object value;

		/// <summary>
		/// Creates the arguments.
		/// </summary>
		public BasicBlogEventArgs(Blog blog, string name, object value)
		{
			this.blog = blog;
			this.name = name == null ? "" : name;
			this.value = value;
		}

		/// <summary>
		/// The blog.
		/// </summary>
		public Blog Blog
		{
			get { return blog; }
		}

		/// <summary>
		/// Name of the changed value.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The new value.
		/// </summary>
		public object Value
		{
			get { return value; }
		}
	}
}
