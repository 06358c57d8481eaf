namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	public partial class Blog
	{
		/// <summary>
		/// The RSS 2.0 document of the blog's non-deleted articles.
		/// </summary>
		public Rss.RssDocument ToRss()
		{
			return new Rss.RssDocument(this);
		}
	}
}
