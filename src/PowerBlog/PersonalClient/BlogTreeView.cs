using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Galvirel.Applications.PowerBlog.BlogObjects;
using Galvirel.Applications.PowerBlog.BlogObjects.Collections;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Summary description for BlogListTreeView.
	/// </summary>
	public class BlogTreeView : TreeView
	{
		/// <summary>
		/// Occurs whenever the tree has been updated.
		/// </summary>
		public event EventHandler TreeUpdated;

        public event BasicBlogEventHandler BlogNameChanged;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The collection of loaded blogs which the view shows.
		/// </summary>
		private BlogCollection clnLoadedBlogs = new BlogCollection();

		/// <summary>
		/// Image indices of the plop icons, keyed by plop type.
		/// </summary>
		private Hashtable TypedIcons16 = new Hashtable();

		/// <summary>
		/// The collection of loaded blogs which the view shows.
		/// </summary>
		public BlogCollection LoadedBlogs
		{
			get
			{
				return this.clnLoadedBlogs;
			}
		}

		public BlogTreeView()
		{
			InitializeComponent();
			
			this.LoadedBlogs.CollectionChanged += new EventHandler(OpenBlogs_CollectionChanged);
		}

		/// <summary>
		///		Handles Collection change events.
		///	</summary>
		///	<param name="sender"></param>
		///	<param name="e"></param>
		private void OpenBlogs_CollectionChanged(object sender, EventArgs e)
		{
			// update the tree view
			this.UpdateTree();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Returns the already-loaded blog when one has the same Id and SourceFile. Callers should
		/// use the returned instance, not their argument. Errors are shown to the user, and the
		/// argument is returned.
		/// </summary>
		public Blog AddBlog(Blog blog)
		{
			try
			{
				for (int i = 0; i < this.LoadedBlogs.Count; i++)
				{
					if (this.LoadedBlogs[i].Id == blog.Id && 
						this.LoadedBlogs[i].SourceFile == blog.SourceFile)
					{
						return this.LoadedBlogs[i];
					}
				}

				// add the blog to the collection
				this.LoadedBlogs.Add(blog);
				
				// subscribe to will-soon-be events..
				blog.SettingChanged += new StringModifiedEventHandler(Blog_SettingChanged);
			}
			catch (Exception ex)
			{
				App.ShowErrorMessage(ex);
			}
			return blog;
		}
		/// <summary>
		/// Open a blog. Add it to the collection of loaded blogs.
		/// </summary>
		/// <param name="blogFile"></param>
		public Blog LoadBlog(string blogFile)
		{
			Blog b = null;
			try
			{
				// build and thrust it
				b = new Blog(blogFile);

				for (int i = 0; i < this.LoadedBlogs.Count; i++)
				{
					if (this.LoadedBlogs[i].Id == b.Id && 
						this.LoadedBlogs[i].SourceFile == b.SourceFile)
					{
						return this.LoadedBlogs[i];
					}
				}

				// add the blog to the collection
				this.LoadedBlogs.Add(b);
				// subscribe to will-soon-be events..
				b.SettingChanged += new StringModifiedEventHandler(Blog_SettingChanged);
			}
			catch (Exception ex)
			{
				App.ShowErrorMessage(ex);
			}
			return b;
		}

		/// <summary>
		/// Refreshes the tree view to reflect whatever blogs are open. Handles addnig/removing
		/// blogs from the tree.
		/// </summary>
		public void UpdateTree()
		{
			// Blog nodes freshly created in this pass; they are expanded only after the plop sync
			// below, so the expansion shows their final children.
			ArrayList expansionPending = new ArrayList();

			for (int i = 0; i < this.LoadedBlogs.Count; i++)
			{
				Blog b = this.LoadedBlogs[i];
				
				// add a new node if necessary
				if (this.Nodes.Count <= i)
				{
					// CREATE
					TreeNode n = CreateBlogNode(b);

					this.Nodes.Insert(i, n);
					expansionPending.Add(n);
				}

				// ensure it's the right node (blog)
				if (this.Nodes[i].Tag.ToString() != b.Id + "__BLOG")
				{
					// CREATE
					TreeNode n = CreateBlogNode(b);

					this.Nodes.Insert(i, n);
					expansionPending.Add(n);
				}
			}

			// remove the unnessecary nodes..
			while (this.Nodes.Count > this.LoadedBlogs.Count)
			{
				this.Nodes.RemoveAt(this.Nodes.Count - 1);
			}

			// get any plop updates..
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				if (this.IsBlogNode(this.Nodes[i]))
				{
					this.CheckBlogPlopsNode(this.Nodes[i]);
				}
			}



			// expand all nodes..
			for (int i = 0; i < expansionPending.Count; i++)
			{
				((TreeNode)expansionPending[i]).Expand();
			}
            // Raised before the text reset below, so handlers see the node text as it stands at
            // this point.
            if (TreeUpdated != null)
            {
                TreeUpdated(this, new EventArgs());
            }

            // hack: ensure the blog node text is correct
            for (int i = 0; i < this.Nodes.Count; i++)
            {
                Blog blog = this.BlogFromNode(this.Nodes[i]);
                this.ResetBlogNodeText(this.Nodes[i], blog, blog.Name);
            }
		}

		#region TreeView helpers
		
		#region Node Type Testers

		public bool IsArticlesTypeNode(TreeNode node)
		{
			return this.IsArticlesNode(node) || this.IsDeletedArticlesNode(node);
		}

		/// <summary>
		/// Tests whether the given TreeNode is an articles node. Doesn't traverse up or
		/// anything like that. Returns false if null.
		/// </summary>
		/// <returns></returns>
		public bool IsArticlesNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			string tag = node.Tag.ToString();
			string tagPart = "";
			try
			{
				// A tag shorter than the suffix makes Substring throw. The empty catch leaves
				// tagPart as "", so the result is false.
				tagPart = tag.Substring(tag.Length - 10);
			}
			catch {}

			// The suffixes never collide. The last 10 chars of "x__DELETEDARTICLES" are
			// "EDARTICLES", not "__ARTICLES".
			if (tagPart == "__ARTICLES")
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Tests whether the given TreeNode is an deleted articles (trash-can) node. Doesn't 
		/// traverse up or anything like that. Returns false if null.
		/// </summary>
		/// <returns></returns>
		public bool IsDeletedArticlesNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			string tag = node.Tag.ToString();
			string tagPart = "";
			try
			{
				tagPart = tag.Substring(tag.Length - 17);
			}
			catch {}

			if (tagPart == "__DELETEDARTICLES")
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Tests whether the given TreeNode is a blog node. Doesn't traverse up or
		/// anything like that. Returns false if null.
		/// </summary>
		/// <returns></returns>
		public bool IsBlogNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			string tag = node.Tag.ToString();
			string tagPart = "";
			try
			{
				tagPart = tag.Substring(tag.Length - 6);
			}
			catch {}

			if (tagPart == "__BLOG")
			{
				return true;
			}

			return false;
		}

		public bool IsPlopsNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			if (node.Tag.ToString().Length >= 7 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 7) == "__PLOPS")
			{
				return true;
			}

			return false;
		}

		public bool IsPlopNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			// "__PLOP" does not match a plops tag: the last 6 chars of "x__PLOPS" are "_PLOPS".
			if (node.Tag.ToString().Length >= 6 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 6) == "__PLOP")
			{
				return true;
			}

			return false;
		}

		public bool IsTemplatesNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			if (node.Tag.ToString().Length >= 11 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 11) == "__TEMPLATES")
			{
				return true;
			}

			return false;
		}

		public bool IsTemplateNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			// Likewise, the last 10 chars of "x__TEMPLATES" are "_TEMPLATES", so a templates node
			// never passes this test.
			if (node.Tag.ToString().Length >= 10 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 10) == "__TEMPLATE")
			{
				return true;
			}

			return false;
		}

		public bool IsPlopTemplatesNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			// A "__TEMPLATES" tag counts as a plop's templates only when its parent is a plop
			// node.
			if (this.IsTemplatesNode(node) && this.IsPlopNode(node.Parent))
			{
				return true;
			}

			return false;
		}

		public bool IsPlopTemplateNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			if (this.IsTemplateNode(node) && this.IsPlopTemplatesNode(node.Parent))
			{
				return true;
			}

			return false;
		}

		public bool IsScriptsNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			if (node.Tag.ToString().Length >= 9 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 9) == "__SCRIPTS")
			{
				return true;
			}

			return false;
		}

		public bool IsScriptNode(TreeNode node)
		{
			if (node == null)
			{
				return false;
			}

			if (node.Tag.ToString().Length >= 8 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 8) == "__SCRIPT")
			{
				return true;
			}

			return false;
		}

		public bool IsPlopScriptsNode(TreeNode node)
		{
			if (node == null)
				return false;

			if (this.IsScriptsNode(node) && this.IsPlopNode(node.Parent))
			{
				return true;
			}

			return false;
		}

		public bool IsPlopScriptNode(TreeNode node)
		{
			// No null check of its own; IsScriptNode returns false for null.
			if (this.IsScriptNode(node) && this.IsPlopScriptsNode(node.Parent))
			{
				return true;
			}

			return false;
		}


		#endregion

		#region Node Updaters

		// returns false if the tree blog is gone.
		// also fixes any other recent-blog problems
		public bool CheckBlogPlopsNode(TreeNode blogNode)
		{
			// first get the blog object
			Blog b = this.BlogFromNode(blogNode);

			if (b == null)
			{
				return false;
			}

			TreeNode plopsNode = null;

			// find the proper thing..
			for (int i = 0; i < blogNode.Nodes.Count; i++)
			{
				TreeNode node = blogNode.Nodes[i];
				// The length guard stops Substring from throwing on short tags such as the
				// articles node's.
				if (node.Tag.ToString().Length >= 7 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 7) == "__PLOPS")
				{
					plopsNode = node;
					break;
				}
			}

			if (plopsNode == null)
			{
				// create it at the end of the tree (since it's expensive to add nodes)
				plopsNode = this.CreatePlopsNode(b);
				blogNode.Nodes.Add(plopsNode);
			}
			
			// now with the plops node in hand, check out the proper blog plops
			for (int i = 0; i < b.Plops.Count; i++)
			{
				Plop plop = b.Plops[i];

				// add a new node if necessary
				if (plopsNode.Nodes.Count <= i)
				{
					// CREATE
					TreeNode node = this.CreatePlopNode(plop);

					plopsNode.Nodes.Insert(i, node);
				}

				// ensure it's the right node (blog)
				if (plopsNode.Nodes[i].Tag.ToString() != plop.Id + "__PLOP")
				{
					// CREATE
					TreeNode node = this.CreatePlopNode(plop);

					plopsNode.Nodes.Insert(i, node);
				}

				// run it's checker
				bool success = this.CheckBlogPlopNode(plopsNode.Nodes[i]);
				// regard res
				if (!success)
				{
					// the user must've deleting it in the dialog
					// so remove that node
					plopsNode.Nodes.RemoveAt(i);
					// Removal shifts the next node into slot i. Decrementing makes the loop
					// revisit the same index.
					i--; // backup

					// reexamine this Node..
					continue;
				}
			}

			// blowaway any extraneous plops..
			while (plopsNode.Nodes.Count > b.Plops.Count)
			{
				plopsNode.Nodes.RemoveAt(plopsNode.Nodes.Count - 1);
			}

			return true;
		}

		// returns false if the tree plop is gone
		public bool CheckBlogPlopNode(TreeNode plopNode)
		{
			bool mustExpandTemplates = false;
			bool mustExpandScripts = false;

			// first get the template object
			Plop plop = this.PlopFromNode(plopNode);

			if (plop == null)
				return false;

			// then do something w/ your win32 name..
			plopNode.Text = plop.Name;
            
			// remember to subscribe, once however often the tree is updated
			plop.SettingChanged -= new StringModifiedEventHandler(Plop_SettingChanged);
			plop.SettingChanged += new StringModifiedEventHandler(Plop_SettingChanged);

			TreeNode templatesNode = null;

			// find the proper stuff..
			for (int i = 0; i < plopNode.Nodes.Count; i++)
			{
				TreeNode node = plopNode.Nodes[i];
				// The length guard keeps Substring from throwing on tags shorter than
				// "__TEMPLATES" (11 chars).
				if (node.Tag.ToString().Length >= 11 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 11) == "__TEMPLATES")
				{
					templatesNode = node;
					break;
				}
			}

			if (templatesNode == null)
			{
				// create it at the end of the tree (since it's expensive to add nodes)
				templatesNode = this.CreatePlopTemplatesNode(plop);
				plopNode.Nodes.Add(templatesNode);
			}

			for (int i=0; i < plop.Templates.Count; i++)
			{
				Template tmpl = plop.Templates[i];

				// add a new node if necessary
				if (templatesNode.Nodes.Count <= i)
				{
					// CREATE
					TreeNode node = this.CreatePlopTemplateNode(tmpl);

					templatesNode.Nodes.Insert(i, node);
				}

				// ensure it's the right node (template)
				if (templatesNode.Nodes[i].Tag.ToString() != tmpl.Id + "__TEMPLATE")
				{
					// CREATE
					TreeNode node = this.CreatePlopTemplateNode(tmpl);

					templatesNode.Nodes.Insert(i, node);
				}
			}

			// blowaway any extraneous templates..
			while (templatesNode.Nodes.Count > plop.Templates.Count)
			{
				templatesNode.Nodes.RemoveAt(templatesNode.Nodes.Count - 1);
			}

			///
			/// now plop scripts
			///
			TreeNode scriptsNode = null;

			// find the proper stuff..
			for (int i = 0; i < plopNode.Nodes.Count; i++)
			{
				TreeNode node = plopNode.Nodes[i];
				// "__SCRIPTS" is 9 chars; shorter tags are skipped by the length guard.
				if (node.Tag.ToString().Length >= 9 && node.Tag.ToString().Substring(node.Tag.ToString().Length - 9) == "__SCRIPTS")
				{
					scriptsNode = node;
					break;
				}
			}

			if (scriptsNode == null)
			{
				// create it at the end of the tree (since it's expensive to add nodes)
				scriptsNode = this.CreatePlopScriptsNode(plop);
				plopNode.Nodes.Add(scriptsNode);
			}

			for (int i=0; i < plop.Scripts.Count; i++)
			{
				Script scr = plop.Scripts[i];

				// add a new node if necessary
				if (scriptsNode.Nodes.Count <= i)
				{
					// CREATE
					TreeNode node = this.CreateScriptNode(scr);
					
					scriptsNode.Nodes.Insert(i, node);
				}

				// ensure it's the right node (script)
				if (scriptsNode.Nodes[i].Tag.ToString() != scr.Id + "__SCRIPT")
				{
					// CREATE
					TreeNode node = this.CreateScriptNode(scr);

					scriptsNode.Nodes.Insert(i, node);
				}
			}

			// blowaway any extraneous scripts..
			while (scriptsNode.Nodes.Count > plop.Scripts.Count)
			{
				scriptsNode.Nodes.RemoveAt(scriptsNode.Nodes.Count - 1);
			}

			
			// Both flags start false and nothing in this method sets them.
			if (mustExpandTemplates)
			{
				templatesNode.EnsureVisible();
				templatesNode.Expand();
			}
			if (mustExpandScripts)
			{
				scriptsNode.EnsureVisible();
				scriptsNode.Expand();
			}

			return true;
		}
		#endregion

		#region Node Factories
		
		private TreeNode CreateBlogNode(Blog blog)
		{
			// Image indices 61/62 and the ones below index into this control's ImageList. Plop
			// icons are appended to the same list at run time.
			TreeNode n = new TreeNode(blog.Name, MainForm.ICON_BLOG_CLOSED, MainForm.ICON_BLOG_OPEN);
			n.Tag = blog.Id + "__BLOG";

			// May add " [file name]" to the text when the source file exists on disk.
			ResetBlogNodeText(n, blog, blog.Name);
			
			TreeNode articlesNode = new TreeNode("Articles", 0x1a, 0x1a);
			articlesNode.Tag = blog.Id + "__ARTICLES";
			n.Nodes.Add(articlesNode);

			TreeNode deletedArticlesNode = new TreeNode("Deleted Articles", 0x3f, 0x3f);
			deletedArticlesNode.Tag = blog.Id + "__DELETEDARTICLES";
			n.Nodes.Add(deletedArticlesNode);

			// This also subscribes to the blog's plop list, so any list change rebuilds through
			// UpdateTree.
			TreeNode plopsNode = this.CreatePlopsNode(blog);
			n.Nodes.Add(plopsNode);
			
			return n;
		}

		private void ResetBlogNodeText(TreeNode node, Blog blog, string blogName)
		{
			if (blog.SourceFile != "" && File.Exists(blog.SourceFile))
			{
				// add this to the string
				node.Text = blogName + " [" + blog.SourceFile.Substring(blog.SourceFile.LastIndexOf("\\") + 1) + "]";
			}
			else
			{
				node.Text = blogName;
			}
		}
		
		public void ResetBlogNodeText(Blog blog, string blogName)
		{
			bool present = false;

			// don't muck around if it's not there!
			int i;
			// Matches by tag, so a blog that is loaded but not yet in the tree is left alone.
			for (i = 0; i < this.Nodes.Count; i ++)
			{
				if (this.Nodes[i].Tag.ToString() == blog.Id + "__BLOG")
				{
					present = true;
					break;
				}
			}

			if (!present) 
			{
				return;
			}

			TreeNode n = this.Nodes[i];
			this.ResetBlogNodeText(n, blog, blogName);
		}

		private void Blog_SettingChanged(object sender, StringModifiedEventArgs e)
		{
            switch (e.Name)
            {
                // Only the "Name" setting is handled; all other setting changes are ignored here.
                case "Name":
                    this.ResetBlogNodeText((Blog)sender, e.NewValue);

                    if (BlogNameChanged != null)
                    {
                        // Raised after the node text changes, so listeners see the tree already
                        // updated.
                        BlogNameChanged(this, new BasicBlogEventArgs((Blog)sender, "Name", e.NewValue));
                    }

                    break;
            }
		}

		private TreeNode CreatePlopsNode(Blog blog)
		{
			TreeNode n = new TreeNode("Plops", 0x27, 0x27);
			n.Tag = blog.Id + "__PLOPS";
			
			for (int i=0; i < blog.Plops.Count; i++)
			{
				TreeNode pn = this.CreatePlopNode(blog.Plops[i]);
				n.Nodes.Add(pn);
			}

			blog.Plops.PlopListChanged += new EventHandler(Plops_PlopListChanged);

			return n;
		}

		private TreeNode CreatePlopNode(Plop plop)
		{
			int imageIndex = -1;
			// One icon per plop type. The first plop of a type appends its Icon16 to the ImageList
			// and caches the index. Later plops of that type reuse the cached index. ImageList
			// must be set before any plop node is made.
			if (!this.TypedIcons16.ContainsKey(plop.GetType()))
			{
				lock (base.ImageList)
				{
					this.ImageList.Images.Add(plop.Icon16);
					imageIndex = this.ImageList.Images.Count - 1;
				}
				this.TypedIcons16.Add(plop.GetType(), imageIndex);
			}
			else
			{
				imageIndex = (int)this.TypedIcons16[plop.GetType()];
			}
			TreeNode n = new TreeNode(plop.Name, imageIndex, imageIndex);
			n.Tag = plop.Id + "__PLOP";
			// Scripts come before templates here. The sync methods look these nodes up by tag, so
			// the order is not relied on.
			n.Nodes.Add(this.CreatePlopScriptsNode(plop));
			n.Nodes.Add(this.CreatePlopTemplatesNode(plop));

			return n;
		}

		private TreeNode CreatePlopScriptsNode(Plop plop)
		{
			TreeNode n = new TreeNode("Scripts", 0x38, 0x38);
			n.Tag = plop.Id + "__SCRIPTS";

			for (int i=0; i < plop.Scripts.Count; i++)
			{
				PlopScript scr = plop.Scripts[i];
				TreeNode cn = this.CreateScriptNode(scr); 
				
				n.Nodes.Add(cn);
			}
	
			return n;
		}

		private TreeNode CreateScriptNode(Script scr)
		{
			// Script nodes are labelled with the script Id.
			TreeNode n = new TreeNode(scr.Id, 15, 15);
			n.Tag = scr.Id + "__SCRIPT";

			return n;
		}

		private TreeNode CreatePlopTemplatesNode(Plop plop)
		{
			TreeNode n = new TreeNode("Templates", 0x37, 0x37);
			n.Tag = plop.Id + "__TEMPLATES";

			for (int i=0; i < plop.Templates.Count; i++)
			{
				Template temp = plop.Templates[i];
				TreeNode cn = this.CreatePlopTemplateNode(temp); 
				
				n.Nodes.Add(cn);
			}

			return n;
		}

		private TreeNode CreatePlopTemplateNode(Template tmpl)
		{
			TreeNode n = new TreeNode(tmpl.Id, 60, 60);
			n.Tag = tmpl.Id + "__TEMPLATE";

			return n;
		}


		#endregion

		#region Node-to-Active-Object conversion
		/// <summary>
		/// Gets the Blog object which owns this node. Walks up the parent hierarchy
		/// (at most 20 levels) until a blog node is found.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public Blog BlogFromNode(TreeNode node)
		{
			// Walks up through Parent. Once it passes the root, Parent of null throws. That
			// exception is caught, reported in a message box, and rethrown as a plain Exception.
			if (!this.IsBlogNode(node))
			{
				try
				{
					// Limited to 20 steps. A blog node deeper than that is not reached and raises
					// the exception below.
					for (int i = 0; i < 20; i++)
					{
						node = node.Parent;
						if (this.IsBlogNode(node))
						{
							break;
						}
					}
				}
				catch
				{
					MessageBox.Show("Ouch. Invalid BlogTree node tree!", "Error");
					throw new Exception("Invalid BlogTree node tree");
				}
			}

			// if we're still off base..
			if (!IsBlogNode(node))
			{
				MessageBox.Show("Ouch. BlogTreeBlog failed.", "Error");
				throw new Exception("Node isn't a blog tree blog, couldn't nav up enough.");
			}

			// we should now be sitting comfortably on our blog node
			string tagblah = node.Tag.ToString();
			try
			{
				// Strips "__BLOG" (6 chars): "abc__BLOG" gives "abc". A lookup failure is
				// swallowed, and the method returns null.
				return this.LoadedBlogs[tagblah.Substring(0, tagblah.Length - 6)];
			}
			catch
			{
			}
			return null;
			

		}

		/// <summary>
		/// Gets a Plop object directly from a plop node, or indirectly from its
		/// templates or scripts nodes and their children.
		/// </summary>
		/// <param name="plopNode"></param>
		/// <returns></returns>
		public Plop PlopFromNode(TreeNode plopNode)
		{
			try
			{
				// if we were sent templates or scripts node or any child thereof
				if (this.IsPlopTemplateNode(plopNode) || this.IsPlopScriptNode(plopNode))
				{
					// move two nodes up...
					plopNode = plopNode.Parent.Parent;
				}
				
				// if we hit either template or script nodes (w/o childrien)
				if (this.IsPlopTemplatesNode(plopNode) || this.IsScriptsNode(plopNode))
				{
					plopNode = plopNode.Parent;
				}

				// if is now a plop node we got it goin on!
				if (this.IsPlopNode(plopNode))
				{
					Blog b = this.BlogFromNode(plopNode);

					// Strips "__PLOP" (6 chars) to get the plop Id within the owning blog's Plops.
					// Any failure falls to the catch and returns null.
					return b.Plops[plopNode.Tag.ToString().Substring(0, plopNode.Tag.ToString().Length - 6)];
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Gets directly from the plop node, no hacks
		/// </summary>
		/// <param name="tmplNode"></param>
		/// <returns></returns>
		public PlopTemplateList TemplatesFromNode(TreeNode tmplNode)
		{
			try
			{
				// if we were sent children
				if (this.IsPlopTemplateNode(tmplNode))
				{
					// move one node up...
					tmplNode = tmplNode.Parent;
				}

				if (this.IsPlopTemplatesNode(tmplNode))
				{
					Plop p = this.PlopFromNode(tmplNode);
					return p.Templates;
				}
			}
			catch 
			{
			}
			return null;
		}

		/// <summary>
		/// Gets the template from the node. No hacks involved.
		/// </summary>
		/// <param name="tmplNode"></param>
		/// <returns></returns>
		public Template TemplateFromNode(TreeNode tmplNode)
		{
			try
			{
				// if we're really talking about a template
				if (this.IsPlopTemplateNode(tmplNode))
				{
					// get the plop
					Plop plop = this.PlopFromNode(tmplNode);

					// collection..sh
					string tempId = tmplNode.Tag.ToString();
					// "__TEMPLATE" is 10 chars, so "t1__TEMPLATE" gives "t1".
					tempId = tempId.Substring(0, tempId.Length - 10);

					return plop.Templates[tempId];
				}
			}
			catch 
			{
			}
			return null;
		}

		/// <summary>
		/// gets directly from the scripts node, no parent-hack ins available
		/// </summary>
		/// <param name="scrNode"></param>
		/// <returns></returns>
		public PlopScriptList PlopScriptsFromNode(TreeNode scrNode)
		{
			try
			{
				// if we were sent children
				if (this.IsPlopScriptNode(scrNode))
				{
					// move one node up...
					scrNode = scrNode.Parent;
				}

				if (this.IsScriptsNode(scrNode))
				{
					Plop p = this.PlopFromNode(scrNode);
					return p.Scripts;
				}
			}
			catch 
			{
			}
			return null;
		}

		/// <summary>
		/// Gets the plop-script object directly from the node, no parent-hacks
		/// </summary>
		/// <param name="scrNode"></param>
		/// <returns></returns>
		public Script ScriptFromNode(TreeNode scrNode)
		{
			try
			{
				// if we're really talking about a script
				if (this.IsPlopScriptNode(scrNode))
				{
					// get the plop
					Plop plop = this.PlopFromNode(scrNode);

					// collection..sh
					string scrId = scrNode.Tag.ToString();
					// "__SCRIPT" is 8 chars, so "s1__SCRIPT" gives "s1".
					scrId = scrId.Substring(0, scrId.Length - 8);

					return plop.Scripts[scrId];
				}
			}
			catch 
			{
			}
			return null;
		}

		private void Plops_PlopListChanged(object sender, EventArgs e)
		{
			// A change in any blog's plop list rebuilds the whole tree, not just that blog.
			this.UpdateTree();
		}

		private void Plop_SettingChanged(object sender, StringModifiedEventArgs e)
		{
			Plop plop = (Plop)sender;
			// Plops report their name as "plopName", while blogs use "Name".
			if (e.Name == "plopName")
			{
				TreeNode n = FindPlopNode(plop);
				if (n != null)
				{
					n.Text = e.NewValue;
				}
			}
		}

		/// <summary>
		/// Finds the tree node of the given plop, or null if it isn't shown.
		/// </summary>
		/// <param name="plop"></param>
		/// <returns></returns>
		public TreeNode FindPlopNode(Plop plop)
		{
			TreeNode parentLocation = null;
			// find the proper thing..
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				if (this.Nodes[i].Tag.ToString() == plop.OwnerBlog.Id + "__BLOG")
				{
					parentLocation = this.Nodes[i];
					break;
				}
			}

			if (parentLocation == null)
			{
				return null;
			}

			// find the proper thing..
			for (int i = 0; i < parentLocation.Nodes.Count; i++)
			{
				if (parentLocation.Nodes[i].Tag.ToString() == plop.OwnerBlog.Id + "__PLOPS")
				{
					parentLocation = parentLocation.Nodes[i];
				}
			}


			// find the proper thing..
			for (int i = 0; i < parentLocation.Nodes.Count; i++)
			{
				if (parentLocation.Nodes[i].Tag.ToString() == plop.Id + "__PLOP")
				{
					return parentLocation.Nodes[i];
				}
			}

			return null;
		}

		#endregion
		#endregion
	}
}
