using System;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Collections
{
	/// <summary>
	/// The scripts of a plop, kept as &lt;script&gt; children of its &lt;scripts&gt; element.
	/// </summary>
	public class PlopScriptList : PlopItemList<PlopScript>
	{
		/// <summary>
		/// The list backed by a plop's &lt;scripts&gt; element.
		/// </summary>
		public PlopScriptList(XmlElement container) : base(container, "script")
		{
		}

		/// <summary>
		/// A script object for a &lt;script&gt; element.
		/// </summary>
		protected override PlopScript Wrap(XmlElement node)
		{
			return new PlopScript(node);
		}

		/// <summary>
		/// Removes a script (matched by its element, else by its id).
		/// </summary>
		public void Remove(Script item)
		{
			RemoveItem(item);
		}
	}
}
